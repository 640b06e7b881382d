/*
 * These xUnit tests drive the plug-in's MainForm the way a user would, through the shared Window
 * helper, which hands each body the shown form and two folders. Folder a holds chair.max and
 * table.max. User input is simulated by focusing controls and raising their protected handlers
 * with Ui.Raise, and the message loop is pumped with Ui.Pump until a condition holds or the wait
 * runs out. Menu items that open a modal dialog block until that dialog closes, so a 200 ms timer
 * polls Application.OpenForms, works the dialog from inside the nested loop, and stops itself.
 * Tests that change saved settings (shortcuts, preferences, search flags) set them back so the
 * tests that follow start from the defaults.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Manager;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.Tests.Browser;
using Xunit;
using static Prinotix.Tests.Host.MainWindowFileTests;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The main window's address bar, list keys, status panel labels, customize dialog, shortcuts and smart
    /// categories as the user uses them, on the folders MainWindowFileTests' window adds; and the host example's end.
    /// </summary>
    public class MainWindowListTests
    {
        [Fact]
        public void AddressBar_EnterBrowsesTheTypedFolder_AndAMissingOnesNearestFolder()
        {
            // Window supplies the shown form, folder a (holding chair.max and table.max, as the
            // rename test's listing shows) and folder b.
            Window((form, a, b) =>
            {
                // Each pair is the typed path and the folder the list should end on. Typing b
                // browses b itself, while a/missing/room, which does not exist, is expected to
                // land on a.
                foreach (var (typed, shown) in new[] { (b, b), (Path.Combine(a, "missing", "room"), a) })
                {
                    Browse(form, typed);
                    // Browsing finishes later, so the loop is pumped for up to ten seconds; if the
                    // wait times out, the assert then reports the folder actually shown.
                    Ui.Pump(10000, () => Current(form) == shown);
                    Assert.Equal(shown, Current(form));
                }
            });
        }

        [Fact]
        public void F2AndDelete_RenameAndDeleteTheSelectedFile_AfterAnEdit()
        {
            Window((form, a, b) =>
            {
                var list = form.ExplorerFilesList;
                Select(form, "chair.max");
                // F2 again when the editor lost the focus as it opened (Mono's then ends the edit), at most three times.
                for (var tries = 0; tries < 3 && !list.LabelEdit; tries++)
                    Key(list, Keys.F2);
                // The test fails here if none of the three F2 presses left the list in label edit.
                Assert.True(list.LabelEdit);
                // Enter ends the edit; Mono's editor keeps it as a line break.
                var chair = list.Items.Cast<ListViewItem>().Single(item => item.Text == "chair.max");
                // The commit is sent through OnAfterLabelEdit, as the editor would send it, with
                // the text still carrying the kept line break; the disk check below expects the
                // file to be named without it.
                typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new LabelEditEventArgs(chair.Index, "armchair.max\n") });
                Assert.False(list.LabelEdit);
                // The names are sorted so the check does not depend on the order
                // Directory.GetFiles returns.
                Assert.Equal(new[] { "armchair.max", "table.max" }, Directory.GetFiles(a).Select(Path.GetFileName).OrderBy(n => n));

                Select(form, "table.max");
                // Key pumps 300 ms after the key, so by the next line the deletion must already
                // show on disk, not only in the list.
                Key(list, Keys.Delete);
                Assert.Equal(new[] { "armchair.max" }, Directory.GetFiles(a).Select(Path.GetFileName));
                // A filter pass (a colour of the status panel clicked) shows the folder's items that it lets through.
                typeof(MainForm).GetMethod("ApplyFilterColorsBatch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new ListViewItem[0] });
                Assert.DoesNotContain("table.max", Names(form));
            });
        }

        [Fact]
        public void LabelMenu_AssignsTheLabelItWasOpenedOn_NotTheTickedOne()
        {
            Window((form, a, b) =>
            {
                Select(form, "chair.max");
                // StatusDataPanel is declared on MainFormBase, so Field needs that type to find
                // the private field on the form.
                var status = Field<StatusData>(form, typeof(MainFormBase), "StatusDataPanel");
                var labels = Field<object>(status, typeof(StatusData), "colorLabelsSectionPanel");
                // A label whose colour has zero alpha counts as having no colour. The wait needs
                // at least two coloured labels: one to tick and another to right-click.
                Ui.Pump(10000, () => Checkboxes(labels).Count(label => label.CheckboxColor.A != 0) > 1);
                var named = Checkboxes(labels).Where(label => label.CheckboxColor.A != 0).ToArray();
                // Ticking the first label makes the ticked label differ from the clicked one,
                // which is the difference the final assert checks.
                named[0].Checked = true;
                // The user right-clicks the second label (the window system then asks for the control's menu) and moves
                // into the menu.
                var panel = labels.GetType().GetProperties().Where(property => property.PropertyType == typeof(Prinotix.Forms.VirtualCheckBoxPanel))
                    .Select(property => (Prinotix.Forms.VirtualCheckBoxPanel)property.GetValue(labels))
                    .First(each => each.Items.Contains(named[1]));
                // Four pixels inside the label's top-left corner, in panel coordinates, so the
                // right press hits named[1] and not a neighbour.
                var at = new Point(named[1].Bounds.X + 4, named[1].Bounds.Y + 4);
                Ui.Raise(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, at.X, at.Y, 0));
                // The message is built on the panel's own handle and passed to Control.WndProc,
                // the route the window system takes, so the panel opens its ContextMenuStrip after
                // the right press has marked the label.
                var contextMenu = Message.Create(panel.Handle, 0x7B, panel.Handle, new IntPtr(-1));
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { contextMenu });
                Ui.Raise(panel, "OnMouseLeave", EventArgs.Empty);
                ItemClicked(Field<ToolStripItem>(status, typeof(StatusData), "itemColorLabelsAssign"));
                // The strip is closed through a null check in case the panel has no menu, so no
                // open strip outlives the test.
                panel.ContextMenuStrip?.Close();

                var catalogue = form.PluginContext.DataBase;
                // The catalogue row is found by the file's full path in the filedata table. Its
                // ColorLabel value must equal the second label's colour as ARGB, not the ticked
                // first one.
                var row = catalogue.GetDbService().GetDataItemID(Path.Combine(a, "chair.max"), VelroRen.Core.Types.Tables.filedata);
                Assert.Equal(named[1].CheckboxColor.ToArgb(), catalogue.GetItemData<long>(row, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.ColorLabel));
            });
        }

        [Fact]
        public void CustomMenu_AnEntryAddedInTheDialogRunsFromTheListsMenuAndItsToolbarButton()
        {
            Window((form, a, b) =>
            {
                // The entry's text is the script's name without extension, sort_chairs, which both
                // clicks below look for.
                var script = Path.Combine(a, "sort_chairs.ms");
                File.WriteAllText(script, "print 1");
                Customize(form, dialog =>
                {
                    // Add new item: Mono's file dialog takes the typed file name.
                    var chooser = new Timer { Interval = 200 };
                    chooser.Tick += (sender, e) =>
                    {
                        var files = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == "Open");
                        // Returning keeps the timer ticking until the Open dialog appears.
                        if (files == null) return;
                        // Stopped before the dialog is used, so a later tick cannot act on another
                        // form titled Open.
                        chooser.Stop();
                        files.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = script;
                        files.Controls.OfType<Button>().Single(button => button.Text == "Open").PerformClick();
                    };
                    chooser.Start();
                    ((Button)Find(dialog, "buttonAddItem")).PerformClick();
                    chooser.Dispose();
                    ((CheckBox)Find(dialog, "checkBoxDisplayToolbar")).Checked = true;
                    ((CheckBox)Find(dialog, "checkBoxMaterials")).Checked = true;
                });
                // The window is enabled again once the modal Customize dialog has closed.
                Assert.True(form.Enabled);

                // Cleared so the count below sees only the runs made by this test.
                ManagedServices.MaxscriptSDK.Executed.Clear();
                var custom = (ToolStripMenuItem)Find(form.ExplorerFilesList.ContextMenuStrip.Items, "customMenuToolStripMenuItem");
                // OnDropDownShow is raised so the custom menu builds its entries as it does on
                // opening; the entry is looked up only after that.
                typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(custom, new object[] { EventArgs.Empty });
                custom.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "sort_chairs").PerformClick();
                form.ExplorerUtilityToolStrip.ExplorerMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "sort_chairs").PerformClick();
                // One run from the list's menu and one from the toolbar button, each logged with
                // the script path, make two.
                Assert.Equal(2, ManagedServices.MaxscriptSDK.Executed.Count(line => line.Contains(script)));
            });
        }

        [Fact]
        public void Shortcut_SwitchedOffInTheCustomizeDialog_StaysOffAfterARestart_UntilTheHotkeysWindowAllowsIt()
        {
            Window((form, a, b) =>
            {
                Customize(form, dialog =>
                {
                    // Controls walks the whole control tree, so the one check-box ListView is
                    // found however deeply it is nested.
                    var shortcuts = Controls(dialog).OfType<ListView>().Single(list => list.CheckBoxes);
                    // Every row whose second column reads Delete is unticked, which switches off
                    // each shortcut bound to that key.
                    foreach (var row in shortcuts.Items.Cast<ListViewItem>().Where(item => item.SubItems[1].Text == "Delete"))
                        row.Checked = false;
                });
                // The list's menu, opened on the file, takes the change too.
                Select(form, "table.max");
                // The menu is shown and closed before the key press, so it has taken the changed
                // shortcuts.
                form.ExplorerFilesList.ContextMenuStrip.Show(form.ExplorerFilesList, 10, 10);
                form.ExplorerFilesList.ContextMenuStrip.Close();
                Key(form.ExplorerFilesList, Keys.Delete);
                // The file is still there, so the Delete key no longer reaches the delete command.
                Assert.True(File.Exists(Path.Combine(a, "table.max")));

                // The window's close keeps the shortcuts; the next window starts with them. (It browses a folder outside
                // the catalogue.)
                new SystemShortcuts(form.PluginContext.Paths.Settings).UpdateShortcuts(CommandManager.Shortcuts.Where(shortcut => shortcut.Customizable));
                form.Dispose();
                // Folder c sits beside a, in a's parent folder.
                var c = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(a), "c")).FullName;
                File.WriteAllText(Path.Combine(c, "table.max"), "table");
                using var next = new MainForm((int)Product.Plugin.ProjectManager_3);
                next.Show();
                // Waits up to thirty seconds for loading to end and for the list's menu, which the
                // shown window gives it.
                Ui.Pump(30000, () => !next.BeforeLoad && next.ExplorerFilesList.ContextMenuStrip != null);
                Browse(next, c);
                Ui.Pump(10000, () => Names(next).Contains("table.max"));
                Select(next, "table.max");
                Key(next.ExplorerFilesList, Keys.Delete);
                // The file is still present, so the switched-off shortcut stayed off across the
                // restart.
                Assert.True(File.Exists(Path.Combine(c, "table.max")));

                // The hotkeys window also opens modally. The timer ticks each customizable Delete
                // row and presses the button whose result is OK.
                var allow = new Timer { Interval = 200 };
                allow.Tick += (sender, e) =>
                {
                    var hotkeys = Application.OpenForms.OfType<Manager.Forms.HotkeysForm>().FirstOrDefault();
                    if (hotkeys == null) return;
                    allow.Stop();
                    var rows = Controls(hotkeys).OfType<ListView>().Single().Items.Cast<ListViewItem>();
                    foreach (var row in rows.Where(item => ((Prinotix.Configuration.Shortcut)item.Tag).Customizable && ((Prinotix.Configuration.Shortcut)item.Tag).Key == Keys.Delete))
                        row.Checked = true;
                    Controls(hotkeys).OfType<Button>().Single(button => button.DialogResult == DialogResult.OK).PerformClick();
                };
                allow.Start();
                // Menu_Item_Help is a private field; the click returns once the hotkeys window has
                // closed.
                ItemClicked(Find(Field<ContextMenuStrip>(next, typeof(MainForm), "Menu_Item_Help").Items, "HotKeysMenuItem"));
                allow.Dispose();
                Select(next, "table.max");
                Key(next.ExplorerFilesList, Keys.Delete);
                // The file is gone, so Delete works again, as the later tests expect.
                Assert.False(File.Exists(Path.Combine(c, "table.max")));
            });
        }

        [Fact]
        public void Preferences_HidingDeleteFromDrive_SwitchesItsKeysOff()
        {
            Window((form, a, b) =>
            {
                // Preferences opens modally. The timer ticks the option that hides
                // delete-from-drive and closes the form, and the setting is expected to apply on
                // close.
                var user = new Timer { Interval = 200 };
                user.Tick += (sender, e) =>
                {
                    var preferences = Application.OpenForms.OfType<Manager.Forms.PreferencesForm>().FirstOrDefault();
                    if (preferences == null) return;
                    user.Stop();
                    ((CheckBox)Find(preferences, "checkBoxDisableDeleteFromMenu")).Checked = true;
                    preferences.Close();
                };
                user.Start();
                var menu = Field<Manager.Controls.ManagerContextMenu.CustomizeContextMenu>(form, typeof(MainForm), "customizeContextMenu").Menu;
                ItemClicked(Find(menu.Items, "preferencesToolStripMenuItem"));
                user.Dispose();

                // The asserts below read this array, which is taken after the preference has
                // applied, so they check its effect and not the restore that follows.
                var keys = CommandManager.Shortcuts.Where(shortcut => shortcut.Name == nameof(CommandNames.DeleteFromDrive) || shortcut.Name == nameof(CommandNames.DeleteNode)).ToArray();
                // The other tests keep the Delete key.
                form.PluginContext.Config.FormSettings.DisableDeleteFromMenu = false;
                foreach (var shortcut in keys)
                {
                    var allowed = shortcut;
                    allowed.Enabled = true;
                    CommandManager.UpdateShortcut(allowed);
                }
                // NotEmpty keeps DoesNotContain from passing on an empty match.
                Assert.NotEmpty(keys);
                Assert.DoesNotContain(keys, shortcut => shortcut.Enabled);
            });
        }

        [Fact]
        public void SmartCategory_MadeFromASearchListsWhatItFinds_AndTheEditFormChangesItsSearch()
        {
            Window((form, a, b) =>
            {
                // The name carries a's parent folder name, which is the part it shares with the
                // test's own folders.
                var name = "Tables " + Path.GetFileName(Path.GetDirectoryName(a));
                // The search menu's AI Search is off (no AI service here): the search looks for the text in the names of
                // the catalogue's files, which the two files are once they have comments.
                var preferences = form.PluginContext.Config.Preferences;
                // Only the AiSearch bit is cleared; it is set again at the end of the test so the
                // other tests keep the default flags.
                preferences.SearchFlag &= ~SearchFlags.AiSearch;
                File.WriteAllText(Path.Combine(a, "table.max"), Chair);
                // Going to b and back to a makes the list read folder a again after table.max is
                // rewritten.
                Go(form, b);
                Go(form, a);
                Comment(form, "table.max", "Oak");
                Comment(form, "chair.max", "Leather");
                // SaveSearchAsSmartCategory shows SmartCategoryForm modally. The timer fills in
                // the name and presses Apply.
                var saver = new Timer { Interval = 200 };
                saver.Tick += (sender, e) =>
                {
                    var dialog = Application.OpenForms.OfType<Manager.Controls.SmartCategories.SmartCategoryForm>().FirstOrDefault();
                    if (dialog == null) return;
                    saver.Stop();
                    Find(dialog, "textBoxName").Text = name;
                    ((Button)Find(dialog, "buttonApply")).PerformClick();
                };
                saver.Start();
                // This returns once the category dialog has closed.
                form.SaveSearchAsSmartCategory("table");
                saver.Dispose();
                // The new category is expected to be the selected node of the category tree.
                var category = (SmartCategory)form.CurrentCategoryInfo.CatTreeView.SelectedNode;
                Assert.Equal(name, category.Text);
                Found(form, a, "table.max");

                // The edit form is handled the same way: the query becomes chair and OK is
                // pressed.
                var editor = new Timer { Interval = 200 };
                editor.Tick += (sender, e) =>
                {
                    var dialog = Application.OpenForms.OfType<Manager.Controls.SmartCategories.SmartCategoryEditForm>().FirstOrDefault();
                    if (dialog == null) return;
                    editor.Stop();
                    Find(dialog, "textBoxQuery").Text = "chair";
                    ((Button)Find(dialog, "buttonOk")).PerformClick();
                };
                editor.Start();
                form.EditSmartCategory(category);
                editor.Dispose();
                Found(form, a, "chair.max");
                // The stored query is read back to confirm the edit was saved, not only shown.
                Assert.Equal("chair", form.LoadSmartCategoryQuery(category).Text);
                preferences.SearchFlag |= SearchFlags.AiSearch;
            });
        }

        [Fact]
        public void HostExample_EndsWhenItsWindowIsClosed()
        {
            Ui.Run(() =>
            {
                // A plug-in of its own: the window's close ends the plug-in's catalogue, which the other tests keep.
                using var form = MainWindow.Open(Product.Plugin.MaterialsManager_2);
                var closed = false;
                form.FormClosed += (sender, e) => closed = true;
                // EndWithWindow ties the host example's end to this form's closing before Close is
                // called.
                global::Host.Program.EndWithWindow(form);
                form.Close();
                // Waits up to twenty seconds for FormClosed to set the flag.
                Ui.Pump(20000, () => closed);
                Assert.True(closed);
            });
        }

        /// <summary>The list shows what the search finds in the catalogue: of folder a's files, <paramref name="name"/>.</summary>
        private static void Found(MainForm form, string a, string name)
        {
            // Item names hold full paths. Only files directly in a are kept, so catalogue hits
            // from other folders do not count.
            Func<string[]> found = () => form.ExplorerFilesList.Items.Cast<ListViewItem>().Select(item => item.Name)
                .Where(path => Path.GetDirectoryName(path) == a).Select(Path.GetFileName).ToArray();
            // The list must hold exactly that one name; the assert after the pump reports a
            // timeout with the names actually found.
            Ui.Pump(20000, () => found().SequenceEqual(new[] { name }));
            Assert.Equal(new[] { name }, found());
        }

        /// <summary>The path is typed into the address bar and Enter pressed.</summary>
        private static void Browse(MainForm form, string path)
        {
            var address = form.ExplorerNavigationPanel.AddressComboBox;
            // Focus goes to the text box first, so the Enter handler acts as it does after typing.
            address.TextBox.Focus();
            address.Text = path;
            Ui.Raise(address.TextBox, "OnKeyDown", new KeyEventArgs(Keys.Return));
        }

        /// <summary>
        /// This is null when the current node is not a FolderBase or has no shell, so the waits
        /// keep pumping instead of throwing.
        /// </summary>
        private static string Current(MainForm form) => (form.ExplorerFilesList.CurrentNode as FolderBase)?.NodeShell?.ParsingName;

        /// <summary>The key is pressed and released in the focused list.</summary>
        private static void Key(Control list, Keys key)
        {
            // The focus change is pumped before the key is raised; only OnKeyUp is raised, and the
            // 300 ms pump afterwards lets the command's work finish.
            list.Focus();
            Ui.Pump(100);
            Ui.Raise(list, "OnKeyUp", new KeyEventArgs(key));
            Ui.Pump(300);
        }

        /// <summary>Customize's Customize User Interface opens its dialog; the user does what <paramref name="use"/> does and closes it.</summary>
        private static void Customize(MainForm form, Action<Form> use)
        {
            // Same timer pattern as the other dialogs: use runs inside the modal wait, then Close
            // is pressed.
            var user = new Timer { Interval = 200 };
            user.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.OfType<Manager.Forms.CustomizeInterfaceForm>().FirstOrDefault();
                if (dialog == null) return;
                user.Stop();
                use(dialog);
                ((Button)Find(dialog, "buttonClose")).PerformClick();
            };
            user.Start();
            var menu = Field<Manager.Controls.ManagerContextMenu.CustomizeContextMenu>(form, typeof(MainForm), "customizeContextMenu").Menu;
            // The click returns only after the dialog has closed, so the timer can be disposed
            // straight after.
            ItemClicked(Find(menu.Items, "customizeToolbarMenuItem"));
            user.Dispose();
        }

        /// <summary>
        /// Depth-first: each child comes before its own descendants, and every control below the
        /// parent is included.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
    }
}
