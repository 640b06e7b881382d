using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Viewer
{
    public class AssetViewerTests
    {
        /// <summary>The viewer program's panel shows a picture it is given and clears when the file is gone.</summary>
        [Fact]
        public void ShowsAPictureAndClearsForAMissingFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var picture = new Bitmap(64, 48))
                picture.Save(file, ImageFormat.Png);
            try
            {
                using var panel = new AssetViewPanel();
                panel.Update(file, null);
                Assert.Equal(AssetViewer.MediaType.Static, panel.CurrentMediaType);
                Assert.Equal(file, panel.FileName);

                panel.Update(file + ".gone", null);
                Assert.Equal(AssetViewer.MediaType.Unknown, panel.CurrentMediaType);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The viewer program's folder holds the logger that the library's proxy loads from its own folder, and NLog.</summary>
        [Fact]
        public void ViewerProgramHasItsLogger()
        {
            var folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../build/bin/Debug/bin"));
            Assert.True(File.Exists(Path.Combine(folder, "AssetViewer.exe")));
            Assert.True(File.Exists(Path.Combine(folder, "Prinotix.Logging.dll")));
            Assert.True(File.Exists(Path.Combine(folder, "NLog.dll")));
        }

        /// <summary>An IFL of PNG pictures plays: its frames load on the viewer's thread and step on the window's.</summary>
        [Fact]
        public void PlaysAnIflOfPictures()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("ifl");
                TestFiles.Png(dir, "a.png", Color.Red, 64, 48);
                TestFiles.Png(dir, "b.png", Color.Blue, 64, 48);
                var ifl = Path.Combine(dir, "frames.ifl");
                File.WriteAllLines(ifl, new[] { "a.png", "b.png" });
                using var viewer = new Form();
                var panel = new AssetViewPanel { Dock = DockStyle.Fill };
                viewer.Controls.Add(panel);
                viewer.Show();

                panel.Update(ifl, null);
                var field = typeof(AssetViewer).GetField("animator", BindingFlags.NonPublic | BindingFlags.Instance);
                Prinotix.Forms.ImageAnimator Animator() => (Prinotix.Forms.ImageAnimator)field.GetValue(panel);
                Ui.Pump(20000, () => Animator()?.NumImages() == 2 && Animator().CurrentFrame == 1);

                Assert.Equal(2, Animator().NumImages());
                Assert.Equal(1, Animator().CurrentFrame);
            });
        }

        /// <summary>
        /// The main window hands the chosen file to the viewer program on the port both derive from its handle, and
        /// the viewer shows it (the viewer's listener runs here, in a window of its own).
        /// </summary>
        [Fact]
        public void MainWindowSendsTheChosenFileToTheViewer()
        {
            Ui.Run(() =>
            {
                var file = TestFiles.Png(TestFiles.NewFolder("viewer"), "chosen.png", Color.Green, 64, 48);
                Host.BatchRenderRelinkTests.Install();
                using var main = new MainForm((int)Product.Plugin.ProjectManager_3);
                using var viewer = new Form();
                var panel = new AssetViewPanel { Dock = DockStyle.Fill };
                viewer.Controls.Add(panel);
                viewer.Show();
                var listener = new TcpListener(IPAddress.Loopback, new Random((int)main.Handle).Next(4000, 65535));
                listener.Start();
                var listen = typeof(AssetViewPanel).Assembly.GetType("Prinotix.Manager.Program").GetMethod("Listen", BindingFlags.NonPublic | BindingFlags.Static);
                new Thread(() => listen.Invoke(null, new object[] { listener, viewer, panel })) { IsBackground = true }.Start();
                try
                {
                    using (var picture = new Bitmap(file))
                        typeof(MainForm).GetMethod("SendImage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { picture, file, AssetViewerShow.Activate });
                    Ui.Pump(20000, () => panel.FileName == file);
                    Assert.Equal(file, panel.FileName);
                    Assert.Equal(AssetViewer.MediaType.Static, panel.CurrentMediaType);
                }
                finally
                {
                    listener.Stop();
                }
            });
        }

        /// <summary>
        /// The viewer program shows the first file that the main window sends the moment its port answers, before the
        /// viewer's window exists: the program is held here just before its message loop makes the window (Mono's table
        /// of window threads is locked while the file is sent).
        /// </summary>
        [Fact]
        public void ViewerProgramShowsAFileSentBeforeItsWindowExists()
        {
            Ui.Run(() =>
            {
                var file = TestFiles.Png(TestFiles.NewFolder("viewer"), "first.png", Color.Green, 64, 48);
                Host.BatchRenderRelinkTests.Install();
                using var main = new MainForm((int)Product.Plugin.ProjectManager_3);
                var port = new Random((int)main.Handle).Next(4000, 65535);
                var program = new Thread(() => typeof(AssetViewPanel).Assembly.EntryPoint.Invoke(null, new object[] { new[] { main.Handle.ToString() } })) { IsBackground = true };
                lock (typeof(Application).GetNestedType("MWFThread", BindingFlags.NonPublic).GetField("threads", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                {
                    program.Start();
                    SpinWait.SpinUntil(() => Answers(port), 20000);
                    using (var picture = new Bitmap(file))
                        typeof(MainForm).GetMethod("SendImage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { picture, file, AssetViewerShow.ActivateAlways });
                }

                Form Viewer() => Enumerable.Range(0, Application.OpenForms.Count).Select(i => Application.OpenForms[i])
                    .FirstOrDefault(form => form.Controls.OfType<AssetViewPanel>().Any(panel => panel.FileName == file));
                Ui.Pump(20000, () => Viewer() != null);
                var viewer = Viewer();
                Assert.NotNull(viewer);
                viewer.Invoke(new MethodInvoker(viewer.Close));
                program.Join();
            });
        }

        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
