/*
 * Opens a temp-folder file with the program that the registry names for its extension, then waits
 * on a pool thread for that program to exit. The outcome of the wait is posted back to the context
 * that called Edit. There it raises either a timeout event or a finish event that says whether the
 * file's bytes changed.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace Welvotec.DocumentComponent
{
    public class EditHelper
    {
        // How long the editor may stay open: four hours, in milliseconds.
        private const int DefaultTimeout = 4 * 60 * 60 * 1000;

        private readonly int timeout;

        public event EditStartingEventHandler EditStarting;
        public event EditStartedEventHandler EditStarted;
        public event EditTimedOutEventHandler EditTimedOut;
        public event EditFinishedEventHandler EditFinished;

        public EditHelper(int timeout = DefaultTimeout)
        {
            this.timeout = timeout;
        }

        // Opens the temp folder's file in its editor and reports, on the caller's context, how the edit ended.
        public void Edit(string file)
        {
            var path = Path.Combine(Path.GetTempPath(), file);
            // The contents are kept before launch so that the finish event can compare bytes, e.g.
            // "text" then "text changed" gives true.
            var before = File.ReadAllBytes(path);
            if (EditStarting != null)
                EditStarting(file);
            var editor = Process.Start(OpenCommand(path));
            if (EditStarted != null)
                EditStarted(file);

            // Created on the caller's thread before queueing, so it captures that thread's
            // synchronization context; the events below run there and not on the pool thread.
            var operation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem(state =>
                {
                    // With the default of 14,400,000 ms this waits at most four hours; on a
                    // timeout the editor is left running and the file is not compared.
                    var exited = editor.WaitForExit(timeout);
                    editor.Dispose();
                    operation.PostOperationCompleted(done =>
                        {
                            if (!exited)
                            {
                                if (EditTimedOut != null)
                                    EditTimedOut(file);
                            }
                            else if (EditFinished != null)
                                EditFinished(file, !before.SequenceEqual(File.ReadAllBytes(path)));
                        }, null);
                });
        }

        // The "open" command that HKEY_CLASSES_ROOT associates with the file's extension.
        private static ProcessStartInfo OpenCommand(string path)
        {
            var type = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(path)).GetValue("");
            var command = (string) Registry.ClassesRoot.OpenSubKey(type + @"\shell\open\command").GetValue("");
            // A quoted program is taken whole, otherwise the first run of non-space characters;
            // the rest becomes arguments with %1 replaced, so "C:\Ed\ed.exe" /n "%1" gives program
            // C:\Ed\ed.exe and arguments /n "path".
            var parts = Regex.Match(command, @"^(""(?<program>[^""]*)""|(?<program>\S+))\s*(?<arguments>.*)$");
            return new ProcessStartInfo(parts.Groups["program"].Value, parts.Groups["arguments"].Value.Replace("%1", path))
                {
                    UseShellExecute = false
                };
        }
    }
}
