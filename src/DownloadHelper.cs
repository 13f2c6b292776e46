/*
 * Fetches one URL into the temp folder with WebClient and reports start, progress, success or
 * failure as events that always count the file as 1 of 1.
 */
using System;
using System.IO;
using System.Net;

namespace Welvotec.DocumentComponent
{
    public class DownloadHelper
    {
        public event DownloadStartedEventHandler DownloadStarted;
        public event DownloadProgressEventHandler DownloadProgress;
        public event DownloadFinishedEventHandler DownloadFinished;
        public event DownloadFinishedEventHandler DownloadFailed;

        // Downloads url into the temp folder under the last segment of its path.
        public void DownloadFile(string url)
        {
            var uri = new Uri(url);
            // The unescaped last path segment, so a path of /a/my%20doc.txt gives my doc.txt; the
            // same name is used for the events and for the saved file.
            var name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
            var client = new WebClient();
            client.DownloadProgressChanged += (sender, e) =>
                {
                    if (DownloadProgress != null)
                        DownloadProgress(name, 1, 1, e.ProgressPercentage);
                };
            client.DownloadFileCompleted += (sender, e) =>
                {
                    // The client is disposed once its transfer has ended, whatever the outcome.
                    client.Dispose();
                    if (e.Error == null && DownloadFinished != null)
                        DownloadFinished(name, 1, 1);
                    else if (e.Error != null && DownloadFailed != null)
                        DownloadFailed(name, 1, 1);
                };

            if (DownloadStarted != null)
                DownloadStarted(name, 1, 1);
            client.DownloadFileAsync(uri, Path.Combine(Path.GetTempPath(), name));
        }
    }
}
