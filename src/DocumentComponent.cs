/*
 * A COM-visible component that lets a hosting client pick files and upload them, or download one
 * file, open it for editing and upload it back if it changed. Each public method creates new
 * helper objects, subscribes private relay methods to their events and then starts the work. The
 * relays re-raise each helper event as the component's own public event, which COM clients receive
 * through the IExposedComEvents source interface. Edit chains the helpers in a fixed order: the
 * download finishes, then the edit runs, then the user confirms, then the upload runs.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;

namespace Welvotec.DocumentComponent
{
    /// <summary>
    /// AutoDual exposes the public methods to COM clients, and ComSourceInterfaces connects each
    /// public event to the IExposedComEvents method of the same name, so names in both places must
    /// match.
    /// </summary>
    [ComVisible(true), ProgId("Welvotec.DocumentComponent"), Guid("208EA43A-119E-11DF-B535-3E3F56D89593"),
     ComSourceInterfaces(typeof(IExposedComEvents)),
     ClassInterface(ClassInterfaceType.AutoDual)]
    public class DocumentComponent : IObjectSafety
    {


        #region Version Method

        [ComVisible(true)]
        public string GetVersion()
        {
            // Returned as a literal; nothing else in the component reads it.
            return "1.01";
        }

        #endregion Version Method

        #region Upload Files

        [ComVisible(true)]
        public void UploadFiles(string url)
        {
            // The existence checks reject names that do not exist, and Multiselect lets FileNames
            // hold several paths for one upload batch.
            var dialog = new OpenFileDialog
                             {
                                 CheckFileExists = true,
                                 CheckPathExists = true,
                                 DereferenceLinks = true,
                                 Multiselect = true,
                                 SupportMultiDottedExtensions = true,
                                 Title = "Upload Files"
                             };

            // ShowDialog blocks the calling thread until the user closes the dialog.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Each call gets its own UploadHelper bound to url, so the handlers subscribed
                // here apply only to this batch.
                var uploader = new UploadHelper(url);
                uploader.UploadFinished +=
                    UploadFinishedHandler;
                uploader.UploadProgress +=
                    UploadProgressHandler;
                uploader.UploadStarted +=
                    UploadStartedHandler;
                // All subscriptions are in place before UploadFiles runs; events raised before a
                // subscription would reach no client.
                uploader.AllUploadsFinished += AllUploadsFinishedHandler;
                uploader.UploadFiles(dialog.FileNames);
            } else
            {
                // On cancel, AllUploadsFinished is still raised with a total of 0, so a client
                // waiting for the batch to end is told either way.
                AllUploadsFinishedHandler(0);
            }
        }
        /// <summary>
        /// Raises EditFinished on every way out: changed is true after an upload finishes, and
        /// false on a declined upload, an unchanged file, a failed download or an upload batch
        /// reporting a total of 0.
        /// </summary>
        [ComVisible(true)]
        public void Edit(string downUrl, string upUrl)
        {
            var uploader = new UploadHelper(upUrl);
            uploader.UploadStarted +=
                UploadStartedHandler;
            uploader.UploadFinished +=
                UploadFinishedHandler;
            uploader.UploadProgress +=
                UploadProgressHandler;
            // Besides the relayed UploadFinished, each finished upload also ends the edit with
            // changed true.
            uploader.UploadFinished +=
                (file, num, total) => EditFinishedHandler(file, true);

            var editHelper = new EditHelper();
            editHelper.EditStarted +=
                EditStartedHandler;
            editHelper.EditTimedOut +=
                EditTimedOutHandler;
            editHelper.EditStarting +=
                EditStartingHandler;
            editHelper.EditFinished +=
                (file, changed) =>
                    {
                        // Only a changed file prompts the user; an unchanged one ends the edit at
                        // once with changed false.
                        if (changed)
                        {
                            const string caption = "Upload?";
                            const string text = "Do you want to upload the changed file?";
                            var result = MessageBox.Show(text, caption, MessageBoxButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                // Subscribed just before the upload starts, so that a batch
                                // reporting a total of 0 still raises EditFinished, with changed
                                // false.
                                uploader.AllUploadsFinished += total => { if (total == 0) EditFinishedHandler(file, false); };
                                // The edited file is found by combining the name reported by
                                // EditFinished with the user's temp folder.
                                uploader.UploadFile(Path.Combine(Path.GetTempPath(), file));
                            }
                            else
                            {
                                EditFinishedHandler(file, false);
                            }
                        }
                        else
                        {
                            EditFinishedHandler(file, false);
                        }
                    };

            var downloader = new DownloadHelper();
            downloader.DownloadStarted += DownloadStartedHandler;
            downloader.DownloadFinished += DownloadFinishedHandler;
            downloader.DownloadProgress += DownloadProgressHandler;
            // Subscribed after the relay, and a multicast delegate calls handlers in subscription
            // order, so clients receive DownloadFinished before editing begins.
            downloader.DownloadFinished += (file, num, total) => editHelper.Edit(file);
            // A failed download also ends the edit with changed false.
            downloader.DownloadFailed += (file, num, total) => EditFinishedHandler(file, false);

            downloader.DownloadFile(downUrl);
        }

        /// <summary>
        /// The private relay methods below re-raise the upload helper's events through these.
        /// </summary>
        public event UploadProgressEventHandler UploadProgress;
        public event UploadStartedEventHandler UploadStarted;
        public event UploadFinishedEventHandler UploadFinished;
        public event AllUploadsFinishedEventHandler AllUploadsFinished;

        private void UploadStartedHandler(String file, int num, int total) {
            // The null check skips raising when no client has subscribed; invoking a null event
            // field would throw.
            if (UploadStarted != null)
                UploadStarted(file, num, total);
        }

        private void UploadProgressHandler(String file, int num, int total, int percentDone) {
            if (UploadProgress != null)
                UploadProgress(file, num, total, percentDone);
        }

        private void UploadFinishedHandler(String file, int num, int total) {
            if (UploadFinished != null)
                UploadFinished(file, num, total);
        }

        private void AllUploadsFinishedHandler(int total) {
            if (AllUploadsFinished != null)
                AllUploadsFinished(total);
        }

        #endregion Upload Files

        #region Download Files

        /// <summary>
        /// Only Edit creates a DownloadHelper, so these fire only during an edit.
        /// </summary>
        public event DownloadProgressEventHandler DownloadProgress;
        public event DownloadStartedEventHandler DownloadStarted;
        public event DownloadFinishedEventHandler DownloadFinished;

        private void DownloadStartedHandler(String file, int num, int total) {
            if (DownloadStarted != null)
                DownloadStarted(file, num, total);
        }

        private void DownloadProgressHandler(String file, int num, int total, int percentDone) {
            if (DownloadProgress != null)
                DownloadProgress(file, num, total, percentDone);
        }

        private void DownloadFinishedHandler(String file, int num, int total) {
            if (DownloadFinished != null)
                DownloadFinished(file, num, total);
        }

        #endregion Download Files

        #region Edit

        /// <summary>
        /// EditFinished is raised by the component itself from several paths in Edit; the other
        /// three relay EditHelper events.
        /// </summary>
        public event EditFinishedEventHandler EditFinished;
        public event EditStartedEventHandler EditStarted;
        public event EditTimedOutEventHandler EditTimedOut;
        public event EditStartingEventHandler EditStarting;

        #region Event Handlers

        private void EditFinishedHandler(string file, bool changed)
        {
            if (EditFinished != null)
                EditFinished(file, changed);
        }

        private void EditStartedHandler(string file)
        {
            if (EditStarted != null)
                EditStarted(file);
        }

        private void EditTimedOutHandler(string file)
        {
            if (EditTimedOut != null)
                EditTimedOut(file);
        }

        private void EditStartingHandler(string file)
        {
            if (EditStarting != null)
                EditStarting(file);
        }

        #endregion Event Handlers

        #endregion Edit

        #region IObjectSafety Members
        /// <summary>
        /// Reports the untrusted-caller and untrusted-data options as both supported and enabled
        /// for any riid, and always returns S_OK.
        /// </summary>
        public IObjectSafetyRetVals GetInterfaceSafetyOptions(ref
          Guid riid, out IObjectSafetyOpts supportedOpts,
          out IObjectSafetyOpts enabledOpts)
        {
            supportedOpts = IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_CALLER |
                IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            enabledOpts = IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_CALLER |
                          IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            return IObjectSafetyRetVals.S_OK;
        }

        /// <summary>
        /// Ignores the requested mask and options, so GetInterfaceSafetyOptions keeps reporting the
        /// same values afterwards.
        /// </summary>
        public IObjectSafetyRetVals SetInterfaceSafetyOptions(ref
          Guid riid, IObjectSafetyOpts optsMask, IObjectSafetyOpts enabledOpts)
        {

            //do nothing, as we will always just support running untrusted calls
            return IObjectSafetyRetVals.S_OK;
        }
        #endregion

    }
}
