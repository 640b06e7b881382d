/*
 * Exercises the database-restore dialog end to end on the UI thread. The first test raises the
 * updater's private static begin and end events by reflection while a plain modal form is the
 * active window holding the X11 input focus, then checks that no visible progress window is left
 * once the end event is handled. The second installs a plug-in whose settings put its catalogue on
 * a MariaDB server, saves a backup, deletes the file table, and drives the real restore form to
 * bring the saved file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.Manager.Forms;
using Prinotix.Shared;
using Prinotix.Tests.Browser;
using Prinotix.Tests.Database;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class RestoreDatabaseTests
    {
        /// <summary>
        /// Direct Xlib calls let the test move input focus itself; they take the display handle
        /// that the WinForms X11 backend keeps in a private static field.
        /// </summary>
        [DllImport("libX11")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
        [DllImport("libX11")] private static extern int XSync(IntPtr display, bool discard);

        [Fact]
        public void UpdateWindowCloses_WhileTheRestoreDialogIsTheActiveWindow()
        {
            // The "Updating database" window of a catalogue update that the modal restore form started.
            Manager.Controls.DatabaseUpdateProgress.Initialize("Updating");
            // An instance made without running any constructor, used only as the sender when the
            // updater's events are raised.
            var service = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(VelroRen.Core.Services.MySqlService));
            // Reads the updater's static event field of that name and invokes its delegate
            // directly, which raises the event from outside its class; the null-conditional makes
            // it a no-op when nothing has subscribed.
            void Raise(string name) => ((EventHandler)typeof(VelroRen.Core.Services.Updater)
                .GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Invoke(service, EventArgs.Empty);
            // Only a visible progress form counts, so a hidden one still listed in OpenForms does
            // not match.
            Form Progress() => Application.OpenForms.OfType<Manager.Controls.ProgressBarForm>().FirstOrDefault(form => form.Visible);
            // Set inside the dialog's Shown handler and asserted only after Ui.Run has returned.
            Form left = null;
            Ui.Run(() =>
            {
                using var restore = new Form();
                // The steps run from Shown, so the modal loop of ShowDialog is already pumping
                // when the update begins.
                restore.Shown += (sender, e) =>
                {
                    Raise(nameof(VelroRen.Core.Services.Updater.BeginUpdateDatabase));
                    // Waits up to 5000 ms for the progress window to appear before focus is moved
                    // to the restore form.
                    Ui.Pump(5000, () => Progress() != null);
                    // The restore form keeps the input focus (the active window where no window manager says otherwise).
                    var display = (IntPtr)typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")
                        .GetField("DisplayHandle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    // XSync flushes the focus request and waits for the server, so the pump that
                    // follows sees the resulting focus events.
                    XSetInputFocus(display, restore.Handle, 2, IntPtr.Zero);
                    XSync(display, false);
                    Ui.Pump(500);
                    Raise(nameof(VelroRen.Core.Services.Updater.EndUpdateDatabase));
                    // Gives the progress window up to 5000 ms to close after the end event.
                    Ui.Pump(5000, () => Progress() == null);
                    // Null when it closed; otherwise the still-visible form is kept so it can be
                    // dismissed after the loop.
                    left = Progress();
                    // Setting DialogResult on a modal form ends its ShowDialog loop, which lets
                    // Ui.Run return.
                    restore.DialogResult = DialogResult.Cancel;
                };
                restore.ShowDialog();
            });
            // A leftover progress window is cancelled on its own thread through Invoke before the
            // assertion, so it does not stay open.
            left?.Invoke(new Action(() => left.DialogResult = DialogResult.Cancel));
            Assert.Null(left);
        }

        [Fact]
        public void MariaDbCatalogueIsRestoredWholeFromItsBackup()
        {
            // A plug-in of its own, whose catalogue the installer's settings put on MariaDB.
            const Product.Plugin plugin = Product.Plugin.MaterialsManager_2;
            global::Host.Program.Install(plugin);
            // The [DataBase] section names SQLType=MySql and the MariaDB fixture's host, port and
            // credentials, so the plug-in context created below opens its catalogue on that
            // server.
            File.WriteAllText(new PluginPaths(plugin, MaxOps.MaxScript.MaxVersion).CommonSettingsIniFile,
                $"[install]\nupdate=true\n[DataBase]\nSQLType=MySql\nHost={MariaDb.Host}\nPort={MariaDb.Port}\nUser={MariaDb.User}\nPassword={MariaDb.Password}\n");
            // The chair path is never written to disk; only its entry in the catalogue matters.
            var chair = Path.Combine(TestFiles.NewFolder("restored"), "chair.max");
            var backups = TestFiles.NewFolder("backups");

            Ui.Run(() =>
            {
                // Message boxes shown during the restore are answered while this timer lives;
                // their texts go into a list nobody reads.
                using var answer = Host.ApiTests.AnswerMessageBoxes(new List<string>());
                var context = PluginContext.Get(plugin);
                var db = context.DataBase.GetDbService();
                // A top-level Favorites directory for models; Value takes the new directory out of
                // the call's result.
                var wood = db.AddDirectory(DirectoryType.Favorites, "Wood", null, 0, DbCategory.Models).Value;
                db.AddShortCuts(wood, new List<string> { chair });
                // The backup runs synchronously, so the saved copy exists before the rows are
                // deleted below.
                db.BackupDatabase(Path.Combine(backups, "saved"), inBackground: false);
                // Empties the file table directly, so only the restore can bring the chair back.
                db.DbConnector.UpdateTable($"DELETE FROM {Tables.file}");

                using (var form = new RestoreDataBaseForm(backups, context))
                {
                    form.Show();
                    // The form lists the backups found in the folder it was given; the first item
                    // is the one saved above.
                    ConvertImagesTests.Find<ListView>(form, list => true).Items[0].Selected = true;
                    ConvertImagesTests.Click(form, Prinotix.Manager.Localization.Properties.Resources.Forms_RestoreDatabase);
                    // Waits up to 30 seconds for the form to report success.
                    Ui.Pump(30000, () => form.DialogResult == DialogResult.OK);
                }

                // The service's cache is refreshed before it is read.
                db.UpdateCache();
                // The chair is again in the Wood category, and nothing else is.
                Assert.Equal(new[] { chair }, db.GetItemsByCategories(new[] { wood }).ToArray());
            });
        }
    }
}
