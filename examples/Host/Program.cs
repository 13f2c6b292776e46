/*
 * Runs one component call from the command line and prints each event it raises as one line.
 * Before the call it asks the component which safety options it reports for IDispatch and prints
 * them. A Windows Forms synchronization context is installed first so that work started by the
 * call can post its events back to this thread. The message loop then runs until Finish sees the
 * call's last event. The version call answers at once and starts no loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Welvotec.DocumentComponent.Host
{
    // Example host: does the web page's part, as in Internet Explorer on Windows.
    // Usage: Host version | upload URL | edit DOWNURL UPURL
    public static class Program
    {
        /// <summary>
        /// Set by Finish and read after the call, to tell whether the last event has already come
        /// before any loop was started.
        /// </summary>
        private static bool done;

        [STAThread]
        public static void Main(string[] args)
        {
            var component = new DocumentComponent();
            IObjectSafetyOpts supported, enabled;
            var iidIDispatch = new Guid("00020400-0000-0000-C000-000000000046");
            var safety = ((IObjectSafety) component).GetInterfaceSafetyOptions(ref iidIDispatch, out supported, out enabled);
            Console.WriteLine("IObjectSafety: {0}, supported {1}, enabled {2}", safety, supported, enabled);

            component.UploadStarted += (file, num, total) => Print("UploadStarted", file, num, total);
            component.UploadProgress += (file, num, total, percentDone) => Print("UploadProgress", file, num, total, percentDone);
            component.UploadFinished += (file, num, total) => Print("UploadFinished", file, num, total);
            component.AllUploadsFinished += total => Finish("AllUploadsFinished", total);
            component.DownloadStarted += (file, num, total) => Print("DownloadStarted", file, num, total);
            component.DownloadProgress += (file, num, total, percentDone) => Print("DownloadProgress", file, num, total, percentDone);
            component.DownloadFinished += (file, num, total) => Print("DownloadFinished", file, num, total);
            component.EditStarting += file => Print("EditStarting", file);
            component.EditStarted += file => Print("EditStarted", file);
            component.EditTimedOut += file => Finish("EditTimedOut", file);
            component.EditFinished += (file, changed) => Finish("EditFinished", file, changed);

            // Set before the call so that asynchronous work started by it can post its events to
            // this thread's message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            switch (args.Length > 0 ? args[0] : null)
            {
                case "version":
                    Console.WriteLine(component.GetVersion());
                    return;
                case "upload":
                    component.UploadFiles(args[1]);
                    break;
                case "edit":
                    component.Edit(args[1], args[2]);
                    break;
                default:
                    Console.WriteLine("Usage: Host version | upload URL | edit DOWNURL UPURL");
                    return;
            }
            // When the last event came during the call itself, Finish has already run; a loop
            // started now would have nothing left to end it.
            if (!done)
                Application.Run();
        }

        private static void Print(string name, params object[] args)
        {
            Console.WriteLine("{0}({1})", name, string.Join(", ", args));
        }

        // The call's last event: print it and leave the message loop.
        private static void Finish(string name, params object[] args)
        {
            Print(name, args);
            done = true;
            Application.ExitThread();
        }
    }
}
