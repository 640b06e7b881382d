/*
 * Runs the update helper's non-public static Main in-process against a local web server fixture.
 * The constructor rewrites the server's update XML for each test instance with a release of 2.1.0,
 * a beta of 2.2.0 and a download URL. RunHelper starts Main on an STA thread and, through an
 * Application.Idle handler, reads the texts of the update window once it opens and then closes it.
 * The tests check which version and notes appear, that a held mutex ends a second start, and that
 * an automatic update writes the served file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager.Settings;
using Xunit;

namespace Prinotix.Tests
{
    /// <summary>The update helper (CheckUpdate.exe) started through its Main, against stubs/WebServer.</summary>
    public class UpdateHelperTests : IClassFixture<WebServer>
    {
        /// <summary>
        /// The product id for the helper's command line: the enum's number as text.
        /// </summary>
        private static readonly string ProjectManager = ((int)Product.Plugin.ProjectManager_3).ToString();
        private readonly WebServer _server;

        public UpdateHelperTests(WebServer server)
        {
            _server = server;
            // WebInfo.Site is static, so each test instance points it at the shared server before
            // Main runs.
            WebInfo.Site = server.Site;
            File.WriteAllText(server.Xml, $@"<UpdateVersion>
  <productName>Project Manager</productName>
  <versionbeta>2.2.0</versionbeta>
  <versionrelease>2.1.0</versionrelease>
  <fullversion>2.1.0</fullversion>
  <whatnew version=""2.1.0"">Tag filters.</whatnew>
  <whatnew version=""2.2.0"">Beta captions.</whatnew>
  <url>{server.AddFile("Setup.zip", "setup 2.1.0")}</url>
</UpdateVersion>");
        }

        /// <summary>Runs Main on its own UI thread; the window it opens, if any, is read and closed once shown.</summary>
        private static string RunHelper(params string[] args) => RunHelper(true, args);

        /// <summary>
        /// With closeWindow false no handler is attached, so Main must end by itself, as it does in
        /// the download test.
        /// </summary>
        private static string RunHelper(bool closeWindow, params string[] args)
        {
            string shown = null;
            var thread = new Thread(() =>
            {
                EventHandler idle = null;
                // The handler removes itself at the first UpdateInfoForm so the texts are read
                // only once; closing that form lets Main return.
                idle = (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<Manager.UpdateInfoForm>().FirstOrDefault();
                    if (form == null) return;
                    Application.Idle -= idle;
                    shown = string.Join("\n", Texts(form));
                    form.Close();
                };
                if (closeWindow) Application.Idle += idle;
                Assembly.Load("CheckUpdate").GetType("Prinotix.Manager.Program")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
                // Removed again after Main returns, for the case where no window ever opened.
                Application.Idle -= idle;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the helper did not end");
            return shown;
        }

        /// <summary>
        /// Hidden controls give an empty string, so only visible text can satisfy the Contains
        /// checks.
        /// </summary>
        private static string[] Texts(Control control) =>
            new[] { control.Visible ? control.Text : "" }.Concat(control.Controls.Cast<Control>().SelectMany(Texts)).ToArray();

        [Fact]
        public void WithoutArgumentsEndsAtOnce()
        {
            // With no arguments Main opens no window, so shown stays null.
            Assert.Null(RunHelper());
        }

        [Fact]
        public void SecondStartForSameHandleEnds()
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var owner = new Thread(() =>
                {
                    // The owner thread takes a named mutex ending in the same 4242 handle passed
                    // to the helper, and holds it until release is set.
                    using (var mutex = new Mutex(false, @"Global\c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9" + 4242))
                    {
                        mutex.WaitOne();
                        held.Set();
                        release.Wait();
                        mutex.ReleaseMutex();
                    }
                });
                owner.Start();
                // Waiting on held ensures the mutex is taken before the helper starts.
                held.Wait();
                Console.SetOut(output);
                try
                {
                    Assert.Null(RunHelper("4242", ProjectManager, "2024", "1.0.0", "", "false", "true", "false"));
                }
                finally
                {
                    Console.SetOut(oldOut);
                    // Set and joined in finally so the owner thread ends even if the assert fails;
                    // ReleaseMutex has to run on the thread that acquired the mutex.
                    release.Set();
                    owner.Join();
                }
            }
            Assert.StartsWith("Process already exist", output.ToString());
        }

        [Fact]
        public void OffersNewerVersionToUnlicensedProduct()
        {
            // Installed 1.0.0 against a release of 2.1.0: the notes for the release are shown, the
            // beta's are not.
            var shown = RunHelper("0", ProjectManager, "2024", "1.0.0", "", "false", "true", "false");

            Assert.Contains("Project Manager 2.1.0 is available. Installed version: 1.0.0.", shown);
            Assert.Contains("2.1.0: Tag filters.", shown);
            Assert.DoesNotContain("Beta captions", shown);
            Assert.Contains("Download", shown);
        }

        [Fact]
        public void SaysWhenCurrentVersionIsNewest()
        {
            // An installed version equal to the release gives the newest-version text and no
            // Download button.
            var shown = RunHelper("0", ProjectManager, "2024", "2.1.0", "", "false", "true", "false");

            Assert.Contains("You have the newest version: 2.1.0.", shown);
            Assert.DoesNotContain("Download", shown);
        }

        [Fact]
        public void AutoUpdateDownloadsIntoOutputFile()
        {
            var output = Path.Combine(TestFiles.NewFolder("update-download"), "Setup.zip");

            // The last argument is the output path. The helper downloads the URL from the XML into
            // it, and no window is read.
            RunHelper(false, "0", ProjectManager, "2024", "1.0.0", "", "true", "false", "false", "false", output);

            Assert.Equal("setup 2.1.0", File.ReadAllText(output));
        }
    }
}
