/*
 * Drives the support request form against a local web server: the test fills the name, email and
 * description boxes, clicks Send and waits for the form to close after its upload. A custom
 * SynchronizationContext queues whatever the upload posts back, and the test's own loop runs those
 * callbacks between DoEvents calls, so they complete on the test's thread. Afterwards it checks
 * that exactly one report zip for this product and address reached the server's files folder and
 * that it holds the summary entry.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class SupportRequestTests
    {
        /// <summary>
        /// The window's thread, as the host's message loop: what the upload hands back to it runs
        /// here when pumped (Mono's own context would post to the process's first window thread).
        /// </summary>
        private sealed class WindowThread : SynchronizationContext
        {
            /// <summary>
            /// Callbacks posted from any thread land here; the queue is concurrent because Post may
            /// be called off this thread while Pump drains it.
            /// </summary>
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> _posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            /// <summary>
            /// Post only queues; nothing runs until Pump. Send is not overridden, so it keeps the
            /// base behaviour of running the callback at once on the caller's thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue(Tuple.Create(d, state));

            public void Pump()
            {
                // Window messages are handled first, then every queued callback, including any
                // posted while the queue is being drained.
                Application.DoEvents();
                while (_posted.TryDequeue(out var posted))
                    posted.Item1(posted.Item2);
            }
        }

        [Fact]
        public void ReportIsWrittenAndUploadedToTheSite()
        {
            using (var server = new WebServer())
            {
                // The site address is global state: it is swapped for the local server's and put
                // back in the outer finally even when the test fails.
                var site = WebInfo.Site;
                WebInfo.Site = server.Site;
                // A fresh settings folder per run; the form gets a config path inside it.
                var settings = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder("support"), "Settings")).FullName;
                var closed = false;
                try
                {
                    using (var form = new SupportRequest((int)Product.Plugin.ProjectManager_4, "4.2.0", Path.Combine(settings, "ProjectManager_4.config")))
                    using (var reader = new System.Windows.Forms.Timer { Interval = 200 })
                    {
                        form.FormClosed += (sender, e) => closed = true;
                        form.Show();
                        ConvertImagesTests.Find<TextBox>(form, t => t.Name == "textBoxName").Text = "Ann Tester";
                        ConvertImagesTests.Find<TextBox>(form, t => t.Name == "textBoxEmail").Text = "ann@example.test";
                        ConvertImagesTests.Find<TextBox>(form, t => t.Name == "textBoxDescription").Text = "The gallery does not refresh after a rename.";
                        // The answer shown after the upload is closed as its reader would.
                        reader.Tick += (sender, e) =>
                        {
                            // Every 200 ms each open form other than the support request is
                            // closed; the list is copied first because closing changes OpenForms.
                            foreach (var box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                                box.Close();
                        };
                        reader.Start();
                        // The context is installed before the click, so callbacks that the upload
                        // posts back come to WindowThread; the previous one is restored in the
                        // finally.
                        var previous = SynchronizationContext.Current;
                        var windowThread = new WindowThread();
                        SynchronizationContext.SetSynchronizationContext(windowThread);
                        try
                        {
                            ConvertImagesTests.Find<Button>(form, b => b.Name == "buttonSend").PerformClick();
                            // The upload ends on the window's thread; the window closes once it is through.
                            for (var waited = Stopwatch.StartNew(); !closed && waited.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(20))
                                windowThread.Pump();
                        }
                        finally
                        {
                            SynchronizationContext.SetSynchronizationContext(previous);
                        }
                    }
                }
                finally
                {
                    WebInfo.Site = site;
                }

                Assert.True(closed, "the support request did not close after its upload");
                // Single fails unless exactly one zip matching the pattern, built from the product
                // name and the entered address, was stored.
                var report = Directory.GetFiles(Path.Combine(server.Folder, "files"), "ProjectManager_4_annexample.test_*.zip").Single();
                using (var archive = ZipFile.OpenRead(report))
                    Assert.Contains(archive.Entries, entry => entry.FullName == "temp/Debug/ProjectManager_4_Summary.info");
            }
        }
    }
}
