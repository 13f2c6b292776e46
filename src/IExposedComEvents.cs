/*
 * Declares the dispatch-only source interface through which COM clients receive
 * DocumentComponent's events. Each method name matches a public event on that class, and the
 * DispId routes each late-bound call.
 */
using System;
using System.Runtime.InteropServices;

namespace Welvotec.DocumentComponent
{
    [ComVisible(true), Guid("68BD4E0D-D7BC-4cf6-BEB7-CAB950161E19")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExposedComEvents
    {
        /// <summary>
        /// Dispatch calls are routed by these numbers, so each must stay unique and unchanged once
        /// clients are built against them.
        /// </summary>
        [DispId(1610743809)]
        void UploadProgress(String file, int num, int total, int percentDone);

        [DispId(1610743810)]
        void UploadStarted(String file, int num, int total);

        [DispId(1610743811)]
        void UploadFinished(String file, int num, int total);

        [DispId(1610743812)]
        void DownloadProgress(String file, int num, int total, int percentDone);

        [DispId(1610743813)]
        void DownloadStarted(String file, int num, int total);

        [DispId(1610743814)]
        void DownloadFinished(String file, int num, int total);

        [DispId(1610743815)]
        void EditFinished(String file, bool changed);

        [DispId(1610743816)]
        void EditStarted(String file);

        [DispId(1610743817)]
        void EditTimedOut(String file);

        [DispId(1610743818)]
        void EditStarting(String file);

        [DispId(1610743819)]
        void AllUploadsFinished(int total);
    }
}
