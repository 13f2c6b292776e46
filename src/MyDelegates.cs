/*
 * Defines the delegate types behind DocumentComponent's public events. Each signature mirrors the
 * IExposedComEvents method of the same name, so that ComSourceInterfaces can connect each event to
 * its interface method.
 */
using System;
using System.Runtime.InteropServices;
namespace Welvotec.DocumentComponent
{

    /// <summary>
    /// Parameter order and types must match IExposedComEvents.UploadProgress, since both describe
    /// the same event to COM clients.
    /// </summary>
    [ComVisible(true)]
    public delegate void UploadProgressEventHandler(String file, int num, int total, int percentDone);

    [ComVisible(true)]
    public delegate void UploadStartedEventHandler(String file, int num, int total);

    [ComVisible(true)]
    public delegate void UploadFinishedEventHandler(String file, int num, int total);
    /// <summary>
    /// Carries only the batch total; DocumentComponent raises it with 0 when the file dialog is
    /// cancelled.
    /// </summary>
    [ComVisible(true)]
    public delegate void AllUploadsFinishedEventHandler(int total);

    [ComVisible(true)]
    public delegate void DownloadProgressEventHandler(String file, int num, int total, int percentDone);

    [ComVisible(true)]
    public delegate void DownloadStartedEventHandler(String file, int num, int total);

    [ComVisible(true)]
    public delegate void DownloadFinishedEventHandler(String file, int num, int total);

    /// <summary>
    /// In DocumentComponent.Edit, changed is true only when an upload finishes; every other path
    /// passes false.
    /// </summary>
    [ComVisible(true)]
    public delegate void EditFinishedEventHandler(String file, bool changed);

    [ComVisible(true)]
    public delegate void EditStartedEventHandler(String file);

    [ComVisible(true)]
    public delegate void EditTimedOutEventHandler(String file);

    [ComVisible(true)]
    public delegate void EditStartingEventHandler(String file);
}
