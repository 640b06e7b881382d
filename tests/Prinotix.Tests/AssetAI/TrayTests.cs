using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.AssetAI.Tray;
using Prinotix.Shared;
using Xunit;

namespace Prinotix.Tests.AssetAI
{
    /// <summary>
    /// The AI tray as its program runs it: its context starts the indexer beside it, watches
    /// it, and its menu opens the settings dialog. The indexer gets the test's own profile.
    /// </summary>
    public class TrayTests
    {
        private static T Field<T>(TrayApplicationContext tray, string name) =>
            (T)typeof(TrayApplicationContext).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tray);

        private static void Pump(Func<bool> condition, string message, int seconds = 60) =>
            Indexer.Until(() => { Application.DoEvents(); return condition(); }, message, seconds);

        private static int Starts(Indexer indexer) =>
            File.Exists(indexer.Log) ? indexer.ReadLog().Split('\n').Count(line => line.Contains("=== Application starting ===")) : 0;

        /// <summary>Runs the tray with the indexer on the profile; Exit from its menu ends both.</summary>
        private static void WithTray(Indexer indexer, Action<TrayApplicationContext, ContextMenu> use)
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("HOME", indexer.Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            TrayApplicationContext tray = null;
            try
            {
                tray = new TrayApplicationContext();
                Pump(() => Starts(indexer) == 1 && indexer.ReadLog().Contains("Waiting for client connection"), "the tray did not start the indexer");
                var menu = Field<NotifyIcon>(tray, "trayIcon").ContextMenu;
                use(tray, menu);
                // Under Mono a command that arrives while the indexer still reads the one before is
                // lost (README): the tray's Close waits for the commands just sent.
                var settle = Stopwatch.StartNew();
                Pump(() => settle.ElapsedMilliseconds > 2000, string.Empty);
                Process last = Field<Process>(tray, "mainProcess");
                menu.MenuItems.Cast<MenuItem>().Last().PerformClick();
                Assert.True(last.WaitForExit(5000), "Exit did not end the indexer");
                // Exit ends the tray program's message loop (Application.Exit); the test runs none, so the quit it posts
                // is taken here by a loop of the test's own, and does not end the next dialog that another test shows.
                using (var loop = new Form { ShowInTaskbar = false })
                using (var end = new Timer { Interval = 200 })
                {
                    end.Tick += (s, e) => loop.Close();
                    end.Start();
                    loop.ShowDialog();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                try { Field<Process>(tray, "mainProcess")?.Kill(); } catch (Exception) { }
            }
        }

        [Fact]
        public void TheTrayStartsTheIndexerAndStartsItAgainOnceItIsKilled()
        {
            using (var indexer = new Indexer("tray-restart"))
            {
                WithTray(indexer, (tray, menu) =>
                {
                    Field<Process>(tray, "mainProcess").Kill();
                    Pump(() => Starts(indexer) == 2, "the tray did not start the indexer again");
                    Pump(() => indexer.Listens("=== Application starting ==="), "the new indexer did not listen");
                });
            }
        }

        [Fact]
        public void TheSettingsDialogSavesSettingsIniAndExcludedDirectories()
        {
            // The tray in this process keeps its settings in this process's profile: they are put back.
            string config = Prinotix.Shared.AssetAI.Constants.ConfigPath;
            bool madeConfig = !Directory.Exists(config);
            Directory.CreateDirectory(config);
            string settingsIni = Path.Combine(config, "Settings.ini");
            string excludedIni = Path.Combine(config, "ExcludedDirectories.ini");
            var saved = new[] { settingsIni, excludedIni }.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
            try
            {
                using (var indexer = new Indexer("tray-settings"))
                {
                    WithTray(indexer, (tray, menu) =>
                    {
                        EventHandler fill = null;
                        fill = (s, e) =>
                        {
                            var dialog = Application.OpenForms.OfType<FormSettings>().FirstOrDefault(f => f.Visible);
                            if (dialog == null)
                                return;
                            Application.Idle -= fill;
                            try
                            {
                                var controls = Descendants(dialog).ToList();
                                controls.OfType<TextBox>().Single(t => t.Multiline).Text = "/media/archive\n# old renders";
                                controls.OfType<ComboBox>().Single(c => c.Items.Cast<object>().All(i => i is string)).SelectedIndex = 0;
                            }
                            finally
                            {
                                ((Button)dialog.AcceptButton).PerformClick();
                            }
                        };
                        Application.Idle += fill;
                        menu.MenuItems[0].PerformClick();
                    });
                }

                Assert.Equal("/media/archive\n# old renders", File.ReadAllText(excludedIni));
                Assert.Equal("0", Settings.IniSettings.GetIniSetting(settingsIni, "Settings", "Priority", ""));
            }
            finally
            {
                foreach (var file in saved)
                {
                    if (file.Value == null) File.Delete(file.Key);
                    else File.WriteAllBytes(file.Key, file.Value);
                }
                if (madeConfig)
                    Directory.Delete(config, true);
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}
