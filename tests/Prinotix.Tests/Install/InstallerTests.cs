/*
 * Exercises the setup program in three ways. Its non-public static Main is called in-process
 * through reflection with the console output captured. The built installer is started under Mono
 * as a separate silent process inside a throwaway profile. The wizard runs on an STA thread,
 * driven from an Application.Idle handler. The silent runs install into a plug-in folder under
 * common application data named for a random host year, and each such test deletes that folder in
 * finally. The wizard test records the names of the visible pages and compares them with the
 * expected sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager.Install;
using Prinotix.Settings;
using Xunit;

namespace Prinotix.Tests
{
    /// <summary>
    /// The installer (Project_Manager_Setup.exe): its command line through Main, a silent
    /// installation run from the build's output folder on a profile with a 3ds Max version, and the
    /// wizard's pages.
    /// </summary>
    public class InstallerTests
    {
        // Not 2024: the host example links that plug-in folder to its build; an install would copy into it and the test remove the link.
        private static readonly int Year = new Random().Next(2016, 2024);

        /// <summary>
        /// Loads the installer assembly by name and calls its Main; the int it returns is the exit
        /// code the tests check.
        /// </summary>
        private static int RunMain(params string[] args)
        {
            var program = Assembly.Load("Project_Manager_Setup").GetType("Prinotix.Manager.Install.Program");
            // Wrapping args in an object[] passes the whole array as Main's single parameter.
            return (int)program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        private static (int code, string output) RunMainWithOutput(params string[] args)
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            // Console output goes to a StringWriter while Main runs and is restored in finally, so
            // a throwing Main still leaves Console.Out as it was.
            Console.SetOut(output);
            try
            {
                return (RunMain(args), output.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
            }
        }

        /// <summary>A user profile whose local application data holds the given 3ds Max version's folder.</summary>
        private static string NewProfile(string name)
        {
            // The version folder is named from Year with a " - 64bit" suffix and holds an ENU
            // subfolder; for a Year of 2019 that is "2019 - 64bit/ENU" under HOME/.local/share.
            var home = TestFiles.NewFolder(name);
            Directory.CreateDirectory(Path.Combine(home, ".local", "share", "Autodesk", "3dsMax", Year + " - 64bit", "ENU"));
            return home;
        }

        /// <summary>
        /// Runs the installed package's installer silently, for the test's 3ds Max version, with the
        /// Visual C++ runtime that Mono's registry and the working folder hold.
        /// </summary>
        private static (int code, string home) RunSilent(params string[] args)
        {
            // Each silent run gets a new profile that serves as HOME, as the working folder and as
            // the root of the Mono registry.
            var home = NewProfile("setup-home");
            var registry = Path.Combine(home, "registry");
            // Mono's file-based registry keeps each key as a folder with a values.xml. This builds
            // the runtime's key so the installer finds version 14.50 marked as installed.
            var runtimeKey = Path.Combine(registry, "LocalMachine", "software", "microsoft", "visualstudio", "14.0", "vc", "runtimes", "x64");
            Directory.CreateDirectory(runtimeKey);
            File.WriteAllText(Path.Combine(runtimeKey, "values.xml"),
                "<values><value name=\"Installed\" type=\"int\">1</value><value name=\"Major\" type=\"int\">14</value>" +
                "<value name=\"Minor\" type=\"int\">50</value><value name=\"Bld\" type=\"int\">0</value></values>");
            // An empty runtime DLL in the working folder, the second place the summary says the
            // runtime is found.
            File.WriteAllText(Path.Combine(home, "vcruntime140_1.dll"), string.Empty);

            // The installer is taken from the build output, three folders up from the test
            // binaries, not from the assembly that RunMain loads.
            var installer = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../build/bin/Debug/Project_Manager_Setup.exe"));
            // The silent and profile switches come first, then the test's own. /MAXVERSIONS limits
            // the install to the year whose folder NewProfile made.
            var arguments = new[] { "/SILENT", "/NOAI", "/ALLOWADMINPROFILE", "/MAXVERSIONS=" + Year }.Concat(args);
            var start = new ProcessStartInfo("mono", $"\"{installer}\" " + string.Join(" ", arguments))
            {
                UseShellExecute = false,
                WorkingDirectory = home,
            };
            start.EnvironmentVariables["HOME"] = home;
            // Removing XDG_DATA_HOME makes local application data fall back to HOME/.local/share,
            // which is the profile's folder.
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            // MONO_IOMAP=all makes Mono match paths without regard to case and accept backslashes
            // as separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // The process gets 120000 ms; if it runs longer the test fails instead of
                // blocking.
                Assert.True(process.WaitForExit(120000), "the installer did not end");
                return (process.ExitCode, home);
            }
        }

        /// <summary>
        /// Computed from Year on every use, so it names the same folder the silent install writes
        /// to and the finally blocks delete.
        /// </summary>
        private static string PluginRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Autodesk", "ApplicationPlugins", $"Prinotix Project Manager 3ds Max {Year}");

        [Fact]
        public void HelpPrintsTheSwitches()
        {
            // /? prints the usage and returns 0 without installing anything.
            var (code, output) = RunMainWithOutput("/?");

            Assert.Equal(0, code);
            Assert.Contains("Usage: Project_Manager_Setup.exe [/SILENT | /VERYSILENT] [options]", output);
            Assert.Contains("/MAXVERSIONS=<list>", output);
            Assert.Contains("Supported interface languages: en-US", output);
        }

        [Fact]
        public void BadSwitchEndsWithItsMessage()
        {
            var (code, output) = RunMainWithOutput("/SILENT", "/MAXVERSIONS=next");

            // An unparsable /MAXVERSIONS value gives exit code 1 and quotes the value back in the
            // message.
            Assert.Equal(1, code);
            Assert.Contains("Invalid /MAXVERSIONS value 'next'. Expected a year (e.g. 2026) or 'all'.", output);
        }

        [Fact]
        public void SilentInstallCopiesThePluginAndWritesItsSettings()
        {
            try
            {
                // /DBTYPE=sqlite selects the SQLite catalogue, which the written Settings.ini is
                // checked for below.
                var (code, home) = RunSilent("/DBTYPE=sqlite");

                Assert.Equal(0, code);
                Assert.True(File.Exists(Path.Combine(PluginRoot, "bin", "Prinotix.dll")));
                // The package's folders: its bin (the asset viewer) joins the assemblies, the upscaler is in AI beside them.
                Assert.True(File.Exists(Path.Combine(PluginRoot, "bin", "AssetViewer.exe")));
                Assert.True(File.Exists(Path.Combine(PluginRoot, "bin", "AI", "Prinotix.Upscale.Native.dll")));
                Assert.True(Directory.Exists(Path.Combine(PluginRoot, "bin", "runtimes")));
                // The setup program itself is not among the copied files.
                Assert.False(File.Exists(Path.Combine(PluginRoot, "bin", "Project_Manager_Setup.exe")));
                Assert.Equal("4.0.0", IniSettings.GetIniSetting(Path.Combine(PluginRoot, "version.ini"), "Main", "Version"));
                // Per-user settings go under the profile's Prinotix/ProjectManager_4 folder for
                // the host year.
                var settings = Path.Combine(home, ".local", "share", "Prinotix", "ProjectManager_4", "3ds Max " + Year, "Settings", "Settings.ini");
                Assert.Equal("SQLite", IniSettings.GetIniSetting(settings, "DataBase", "SQLType"));
                // The same [install] update=true flag that the MariaDB tests write by hand.
                Assert.True(IniSettings.GetIniSettingType(settings, "install", "update", false));
                Assert.True(File.Exists(Path.Combine(home, ".local", "share", "Prinotix", "data", "assets", "Renderer.xml")));
            }
            finally
            {
                // Removed even when an assert fails, because the plug-in root is machine-wide and
                // depends only on Year.
                if (Directory.Exists(PluginRoot)) Directory.Delete(PluginRoot, true);
            }
        }

        [Fact]
        public void LicenseCodeIsNotActivated()
        {
            try
            {
                // A license code on the command line ends the run with exit code 4.
                Assert.Equal(4, RunSilent("/LICENSE=AAAA-BBBB-CCCC-DDDD").code);
            }
            finally
            {
                if (Directory.Exists(PluginRoot)) Directory.Delete(PluginRoot, true);
            }
        }

        [Fact]
        public void WizardStepsThroughItsPages()
        {
            var pages = new List<string>();
            // The previous value is kept and put back after the thread ends, because environment
            // variables are process-wide.
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Points per-user data at a new profile holding the host year's folder, so a version
            // check box is offered.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(NewProfile("wizard-home"), ".local", "share"));
            var thread = new Thread(() =>
            {
                // Mono raises Idle on every thread's message loop for the whole process: the handler goes with the wizard.
                EventHandler idle = (sender, e) =>
                {
                    // The open forms are copied into a list before scanning. A message box, found
                    // by its type name, is handled first and the handler then returns.
                    var forms = Application.OpenForms.Cast<Form>().ToList();
                    var box = forms.FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        var buttons = Descendants(box).OfType<System.Windows.Forms.Button>().ToList();
                        // The Yes button is clicked when there is one. Otherwise the box's texts
                        // are recorded as a "message:" entry, which makes the page list differ,
                        // and its first button is clicked.
                        var yes = buttons.FirstOrDefault(button => button.Text.Contains("Yes"));
                        if (yes == null) pages.Add("message: " + string.Join(" ", Descendants(box).Select(c => c.Text)));
                        (yes ?? buttons.First()).PerformClick();
                        return;
                    }

                    var wizard = forms.OfType<FormWizard>().FirstOrDefault();
                    var page = wizard == null ? null : Descendants(wizard).OfType<WizardPage>().FirstOrDefault(p => ((Control)p).Visible);
                    // Idle fires again and again while a page stays shown. Skipping a page equal
                    // to the last recorded one means each page is recorded and advanced once.
                    if (page == null || pages.LastOrDefault() == page.GetType().Name) return;

                    pages.Add(page.GetType().Name);
                    // The final page closes the wizard instead of pressing its default button,
                    // which lets Main return.
                    if (page is PageInstallFinal)
                    {
                        wizard.Close();
                        return;
                    }
                    // Every enabled version check box is ticked so the version page has a
                    // selection to continue with.
                    foreach (var version in Descendants((Control)page).OfType<Prinotix.Forms.CheckBox>().Where(c => c.Text.StartsWith("3ds Max") && c.Enabled))
                    {
                        version.Checked = true;
                    }
                    page.DefaultButton.PerformClick();
                };
                // The handler is attached before Main starts its message loop and removed in
                // finally, so it stops driving forms once the wizard is done.
                Application.Idle += idle;
                try
                {
                    RunMain();
                }
                finally
                {
                    Application.Idle -= idle;
                }
            });
            // A WinForms message loop needs an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The join waits up to 60 seconds; on a timeout the pages recorded so far go into the
            // failure message.
            var ended = thread.Join(TimeSpan.FromSeconds(60));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            Assert.True(ended, "the wizard did not end: " + string.Join(", ", pages));
            Assert.Equal(new[] { "PageInstallStart", "PageLicense", "PageSelectMaxVersion", "PagePluginSettings", "PageInstallFinal" }, pages);
        }

        /// <summary>
        /// Depth-first: each child comes before its own descendants.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}
