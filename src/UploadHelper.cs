/*
 * Uploads a list of files to one URL strictly one after another, because each WebClient's
 * completion handler starts the next file. A failed file raises no finish event and is not
 * counted, but the sequence still moves on. A final event reports how many files succeeded.
 */
using System;
using System.IO;
using System.Net;

namespace Welvotec.DocumentComponent
{
    public class UploadHelper
    {
        private readonly string url;

        public event UploadStartedEventHandler UploadStarted;
        public event UploadProgressEventHandler UploadProgress;
        public event UploadFinishedEventHandler UploadFinished;
        public event AllUploadsFinishedEventHandler AllUploadsFinished;

        public UploadHelper(string url)
        {
            this.url = url;
        }

        public void UploadFile(string file)
        {
            UploadFiles(new[] { file });
        }

        // Posts the files one after another; each WebClient call reports back on the caller's context.
        public void UploadFiles(string[] files)
        {
            Upload(files, 0, 0);
        }

        private void Upload(string[] files, int index, int uploaded)
        {
            var total = files.Length;
            // An empty list reaches this at once, giving AllUploadsFinished(0) during the call;
            // for two files where the second fails the chain runs Upload(0,0), Upload(1,1),
            // Upload(2,1) and reports 1.
            if (index == total)
            {
                if (AllUploadsFinished != null)
                    AllUploadsFinished(uploaded);
                return;
            }

            var num = index + 1;
            var name = Path.GetFileName(files[index]);
            var client = new WebClient();
            client.UploadProgressChanged += (sender, e) =>
                {
                    if (UploadProgress != null)
                        UploadProgress(name, num, total, (int) Math.Min(100, e.BytesSent * 100 / Math.Max(1, new FileInfo(files[index]).Length)));
                };
            client.UploadFileCompleted += (sender, e) =>
                {
                    client.Dispose();
                    if (e.Error == null && UploadFinished != null)
                        UploadFinished(name, num, total);
                    Upload(files, num, e.Error == null ? uploaded + 1 : uploaded);
                };

            if (UploadStarted != null)
                UploadStarted(name, num, total);
            client.UploadFileAsync(new Uri(url), files[index]);
        }
    }
}
