/*
 * Declares the COM IObjectSafety interface and the flag and result types its two methods use.
 * ComImport with this Guid binds the declaration to an existing COM interface instead of defining
 * a new one.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Welvotec.DocumentComponent
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    public interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig returns the raw COM result to the caller instead of turning a failure result
        /// into an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IObjectSafetyRetVals GetInterfaceSafetyOptions(ref Guid riid,
          out IObjectSafetyOpts supportedOpts,
          out IObjectSafetyOpts enabledOpts);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IObjectSafetyRetVals SetInterfaceSafetyOptions(ref Guid riid,
          IObjectSafetyOpts optsMask, IObjectSafetyOpts enabledOpts);
    }

    /// <summary>
    /// Flags allows values to be combined bitwise, as DocumentComponent does with the first two.
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum IObjectSafetyOpts : int
    {
        INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
        INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
        INTERFACE_USES_DISPEX = 0x00000004,
        INTERFACE_USES_SECURITY_MANAGER = 0x00000008
    }
    [ComVisible(true)]
    public enum IObjectSafetyRetVals : uint
    {
        S_OK = 0,
        E_NOINTERFACE = 0x80000004
    }
}
