/*
 * Runs the component's jobs end to end against a local Python file server on port 18080, which
 * serves and receives files in a fresh temp folder, with an editor registered by a shell script.
 * Run hooks every event of the object under test into a list of text lines and pumps a Windows
 * Forms message loop, while a timer answers any dialog that opens. The tests then assert on the
 * recorded sequence and on the files the server holds. Picked is the temp-folder doc.txt, the same
 * path the download and edit helpers use for doc.txt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Xunit;

namespace Welvotec.DocumentComponent.Tests
{
    // The jobs as the page calls them, against the stand-ins of stubs/.
    public class DocumentComponentTests : IDisposable
    {
        private const string Url = "http://127.0.0.1:18080/";
        private static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../");
        private static readonly string Picked = Path.Combine(Path.GetTempPath(), "doc.txt");
        private readonly string uploaded;
        private readonly List<string> events = new List<string>();
        private readonly Process server;

        public DocumentComponentTests()
        {
            // A new folder per test instance keeps earlier uploads out of view; xUnit makes a new
            // instance for each test, so events also starts empty.
            var served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            uploaded = Path.Combine(served, "doc.txt");
            Process.Start("sh", Root + "stubs/register-editor.sh").WaitForExit();
            server = Process.Start(new ProcessStartInfo("python3", Root + "stubs/fileserver.py 18080 " + served) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the server's first output line makes the test wait for it before any request
            // is made.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
        }

        [Fact]
        public void GetVersionGivesTheVersion()
        {
            Assert.Equal("1.01", new DocumentComponent().GetVersion());
        }

        [Fact]
        public void ObjectSafetyAnswersSafeForUntrustedCallerAndData()
        {
            IObjectSafetyOpts supported, enabled;
            var iidIDispatch = new Guid("00020400-0000-0000-C000-000000000046");
            var result = ((IObjectSafety) new DocumentComponent()).GetInterfaceSafetyOptions(ref iidIDispatch, out supported, out enabled);

            const IObjectSafetyOpts safe = IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyOpts.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            Assert.Equal(IObjectSafetyRetVals.S_OK, result);
            Assert.Equal(safe, supported);
            Assert.Equal(safe, enabled);
        }

        [Fact]
        public void UploadFilesPostsThePickedFile()
        {
            File.WriteAllBytes(Picked, Enumerable.Range(0, 100000).Select(i => (byte) i).ToArray());

            // The file dialog is answered by typing the quoted path and clicking Open; the
            // expected events show that the component then uploads that one file.
            Run(new DocumentComponent(), component => component.UploadFiles(Url), "AllUploadsFinished", "Open", "\"" + Picked + "\"");

            Assert.Equal(File.ReadAllBytes(Picked), File.ReadAllBytes(uploaded));
            Assert.Equal(new[] { "UploadStarted doc.txt 1 1", "UploadFinished doc.txt 1 1", "AllUploadsFinished 1" }, events.Where(e => !e.Contains("Progress")));
            // The third-last line sits just before UploadFinished and AllUploadsFinished, so the
            // last progress report must reach 100.
            Assert.Equal("UploadProgress doc.txt 1 1 100", events[events.Count - 3]);
        }

        [Fact]
        public void CancelledUploadFinishesWithNoFiles()
        {
            Run(new DocumentComponent(), component => component.UploadFiles(Url), "AllUploadsFinished", "Cancel");

            Assert.Equal(new[] { "AllUploadsFinished 0" }, events);
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(uploaded)));
        }

        [Fact]
        public void FailedUploadDoesNotStopTheOthers()
        {
            File.WriteAllText(Picked, "second");

            // missing.txt doesn't exist, so its upload fails: it gets UploadStarted but no
            // UploadFinished, and only doc.txt is counted.
            Run(new UploadHelper(Url), uploader => uploader.UploadFiles(new[] { "missing.txt", Picked }), "AllUploadsFinished");

            Assert.Equal(new[] { "UploadStarted missing.txt 1 2", "UploadStarted doc.txt 2 2", "UploadFinished doc.txt 2 2", "AllUploadsFinished 1" },
                events.Where(e => !e.Contains("Progress")));
            Assert.Equal("second", File.ReadAllText(uploaded));
        }

        [Fact]
        public void EditUploadsTheChangedDocumentWhenTheUserAgrees()
        {
            Edit("Yes", " changed");

            Assert.Equal("text changed", File.ReadAllText(uploaded));
            Assert.Equal(new[]
                {
                    "DownloadStarted doc.txt 1 1", "DownloadFinished doc.txt 1 1", "EditStarting doc.txt", "EditStarted doc.txt",
                    "UploadStarted doc.txt 1 1", "UploadFinished doc.txt 1 1", "EditFinished doc.txt True"
                }, events.Where(e => !e.Contains("Progress")));
        }

        [Theory]
        [InlineData("Yes", null, "doc.txt")]
        [InlineData("No", " changed", "doc.txt")]
        [InlineData("Yes", null, "missing.txt")]
        public void EditUploadsNothingWhenUnchangedRefusedOrNotDownloaded(string button, string change, string document)
        {
            // The three cases end without an upload: edited but unchanged, changed but No clicked,
            // and a document the server lacks.
            Edit(button, change, document);

            Assert.Equal("text", File.ReadAllText(uploaded));
            Assert.Equal("EditFinished " + document + " False", events.Last());
            Assert.DoesNotContain(events, e => e.StartsWith("Upload"));
        }

        [Fact]
        public void EditorStillOpenPastTheTimeoutTimesOut()
        {
            File.WriteAllText(Picked, "text");

            // A 200 ms timeout ends the wait while the editor is still open; nothing is downloaded
            // here, so the file is written straight to the temp path first.
            Run(new EditHelper(200), editHelper => editHelper.Edit("doc.txt"), "EditTimedOut");

            Assert.Equal(new[] { "EditStarting doc.txt", "EditStarted doc.txt", "EditTimedOut doc.txt" }, events);
        }

        // Edits document, served doc.txt being "text", with the stand-in editor appending change, when given; button answers the upload question.
        private void Edit(string button, string change, string document = "doc.txt")
        {
            File.WriteAllText(uploaded, "text");
            Environment.SetEnvironmentVariable("EDITOR_APPEND", change);
            Run(new DocumentComponent(), component => component.Edit(Url + document, Url), "EditFinished", button);
            // Cleared after the run so that a change can't carry over into the next test in this
            // process.
            Environment.SetEnvironmentVariable("EDITOR_APPEND", null);
        }

        // Records source's events and makes the call in a message loop until lastEvent (30 s at most),
        // typing fileNames, when given, into each dialog and clicking button.
        private void Run<T>(T source, Action<T> call, string lastEvent, string button = null, string fileNames = null)
        {
            foreach (var sourceEvent in typeof(T).GetEvents())
            {
                // One parameter expression per argument of the event's delegate, so a handler can
                // be built for any event signature.
                var arguments = sourceEvent.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToList();
                var record = Expression.Call(Expression.Constant(this), "Record", null, Expression.Constant(sourceEvent.Name),
                    Expression.NewArrayInit(typeof(object), arguments.Select(a => Expression.Convert(a, typeof(object)))));
                // The compiled lambda boxes every argument and calls Record with the event's name,
                // e.g. UploadProgress(doc.txt, 1, 1, 100) is stored as "UploadProgress doc.txt 1 1
                // 100".
                sourceEvent.AddEventHandler(source, Expression.Lambda(sourceEvent.EventHandlerType, record, arguments).Compile());
            }

            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var ticks = 0;
            // This Windows Forms timer ticks on this thread every 200 ms, so 150 ticks make the
            // 30-second limit; a modal dialog opened inside call runs its own message loop, which
            // still delivers these ticks.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                    {
                        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            var controls = Controls(form).ToList();
                            if (fileNames != null)
                                controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fileNames;
                            controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                        }
                        // Checked after the dialogs have been answered, so the loop ends on the
                        // first tick after lastEvent has been recorded.
                        if (events.Any(line => line.StartsWith(lastEvent)) || ++ticks == 150)
                            Application.ExitThread();
                    };
                timer.Start();
                call(source);
                Application.Run();
            }
        }

        private void Record(string name, params object[] arguments)
        {
            events.Add(name + " " + string.Join(" ", arguments));
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first, each control before its own children, so controls nested inside panels
            // are found as well.
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }
    }
}
