/*
 * Drives the main plug-in window through its list's context menu, its status panel and the dialogs
 * these open. Each test runs inside Window, which copies the renderer files, builds folder a with
 * chair.max and table.max and an empty folder b, opens the window, drops both folders on the tree
 * and goes to a. The helpers follow the user's steps. Select waits for the list's
 * ItemsSelectionCompleted event. Click opens the context menu, checks that the item is enabled and
 * clicks it. Go selects a tree node and pumps until the list shows that folder. Modal dialogs are
 * handled by a WinForms timer started first, whose ticks run inside the dialog's own message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The main window as the host example creates it, on two folders of its tree that the test makes: the file
    /// jobs through the list's menu, as the user picks them.
    /// </summary>
    public class MainWindowFileTests
    {
        /// <summary>
        /// Stored as an int because MainForm takes the plug-in's number. PluginContext.Get casts it
        /// back to the enum.
        /// </summary>
        private const int Plugin = (int)Product.Plugin.ProjectManager_3;

        [Fact]
        public void Merge_SendsTheSceneFileToTheHost()
        {
            Window((form, a, b) =>
            {
                var chair = Path.Combine(a, "chair.max");
                Select(form, "chair.max");
                // Cleared after the selection, so the assertion sees only the scripts the click
                // itself sent.
                ManagedServices.MaxscriptSDK.Executed.Clear();

                Click(form, "mergeWithDefault3dsMaxDialogToolStripMenuItem");

                Assert.Contains($"mergeMAXFile \"{chair}\" #prompt", ManagedServices.MaxscriptSDK.Executed);

                // The toolbar's Merge: no dialog, the objects selected, duplicates handled as the merge options say.
                ManagedServices.MaxscriptSDK.Executed.Clear();
                // The toolbar's button is reached through a private field of the explorer tool
                // strip, and its button part is clicked, not its drop-down.
                Field<ToolStripSplitButton>(form.ExplorerUtilityToolStrip, typeof(Manager.Controls.ToolMenuStrip.ExplorerToolStrip), "MergeObjectsToScene").PerformButtonClick();
                // Only the start of the script is fixed. What follows "#mergeDups #" comes from
                // the merge options.
                Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.StartsWith($"mergeMAXFile \"{chair}\" #select #mergeDups #"));
            });
        }

        [Fact]
        public void CopyAndPaste_PutTheFileInTheOtherFolder()
        {
            Window((form, a, b) =>
            {
                Select(form, "chair.max");
                Click(form, "copyToolStripMenuItem");
                // The list now shows b, so the paste goes into the current folder.
                Go(form, b);
                Click(form, "pasteToolStripMenuItem");

                Assert.True(File.Exists(Path.Combine(b, "chair.max")));
                Assert.True(File.Exists(Path.Combine(a, "chair.max")));
                Assert.Contains("chair.max", Names(form));

                // Pasted again: the copy takes a free name beside the first.
                Click(form, "pasteToolStripMenuItem");
                Assert.Equal(2, Directory.GetFiles(b).Length);
                // Both copies in b hold the original content.
                Assert.All(Directory.GetFiles(b), file => Assert.Equal(Chair, File.ReadAllText(file)));
            });
        }

        [Fact]
        public void Rename_RenamesSeveralFilesThroughTheRenamerAndOneInPlace()
        {
            Window((form, a, b) =>
            {
                // Two items: Rename hands them to the mass renamer, whose mask names them.
                var list = form.ExplorerFilesList;
                // Both files are selected, so Rename goes to the mass renamer.
                foreach (ListViewItem each in list.Items) each.Selected = true;
                // The user types the mask and applies it (again while the preview still held the old names), then closes
                // the dialog when the files have their new names (or after a minute).
                var renamer = new Timer { Interval = 300 };
                var opened = DateTime.Now;
                renamer.Tick += (sender, e) =>
                {
                    var dialog = Application.OpenForms.OfType<Manager.Forms.FormAdvancedFileRenamerBase>().FirstOrDefault();
                    if (dialog == null) return;
                    var mask = Find(dialog, "textBoxFileMask");
                    var apply = (Button)Find(dialog, "buttonApply");
                    if (mask.Text != "seat_[C][E]")
                        mask.Text = "seat_[C][E]";
                    else if (File.Exists(Path.Combine(a, "seat_02.max")) || DateTime.Now - opened > TimeSpan.FromMinutes(1))
                    {
                        renamer.Stop();
                        ((Button)Find(dialog, "buttonCancel")).PerformClick();
                    }
                    else if (apply.Enabled)
                        apply.PerformClick();
                };
                renamer.Start();
                // Blocks until the timer closes the renamer.
                Click(form, "renameToolStripMenuItem");
                renamer.Dispose();
                // Sorted, because the drive does not list files in a fixed order.
                Assert.Equal(new[] { "seat_01.max", "seat_02.max" }, Directory.GetFiles(a).Select(Path.GetFileName).OrderBy(n => n));

                // One item: its name is edited in the list.
                Select(form, "seat_01.max");
                Click(form, "renameToolStripMenuItem");
                Assert.True(list.LabelEdit);
                var item = list.Items.Cast<ListViewItem>().Single(i => i.Text == "seat_01.max");
                // The end of the edit is raised directly through the protected method with the new
                // label. The window then renames the file on the drive, as the next assertion
                // shows.
                typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new LabelEditEventArgs(item.Index, "armchair.max") });
                Assert.Equal(new[] { "armchair.max", "seat_02.max" }, Directory.GetFiles(a).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Contains("armchair.max", Names(form));
            });
        }

        [Fact]
        public void Delete_RemovesTheFileFromTheDriveAndTheList()
        {
            Window((form, a, b) =>
            {
                Select(form, "table.max");
                // The file leaves both the drive and the list, and the other file is left as it
                // was.
                Click(form, "deleteFromHardDriveToolStripMenuItem");

                Assert.False(File.Exists(Path.Combine(a, "table.max")));
                Assert.DoesNotContain("table.max", Names(form));
                Assert.True(File.Exists(Path.Combine(a, "chair.max")));

                // A file already gone from the drive leaves the list.
                File.Delete(Path.Combine(a, "chair.max"));
                Select(form, "chair.max");
                Click(form, "deleteFromHardDriveToolStripMenuItem");
                // The list is empty, because table.max went earlier.
                Assert.Empty(Names(form));
            });
        }

        [Fact]
        public void SelectingAnIesFile_ShowsTheIesPage_WithTheRendererOfThePluginsBin()
        {
            // The renderer's stand-in where the build puts it: in the plug-in's bin folder, which is on the PATH, and
            // in the bin folder beside the library.
            var renderer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../build/bin/Debug/bin/IesRender.dll");
            // A folder named like the plug-in's install folder, whose bin subfolder is appended to
            // PATH below.
            var plugin = Path.Combine(TestFiles.NewFolder("Prinotix Project Manager 3ds Max"), "bin");
            foreach (var bin in new[] { plugin, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin") })
                File.Copy(renderer, Path.Combine(Directory.CreateDirectory(bin).FullName, "IesRender.dll"), true);
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + Path.PathSeparator + plugin);
            // Makes the renderer search its paths again after PATH has changed.
            Manager.Thumbnail.IesRender.UpdatePaths();
            Window((form, a, b) =>
            {
                File.WriteAllText(Path.Combine(a, "spot.ies"), "IESNA:LM-63-2002\r\nTILT=NONE\r\n1 1000 1 3 1 1 2 0.1 0.1 0\r\n1 1 10\r\n0 45 90\r\n0\r\n100 80 50\r\n");
                // The folder is dropped on the IES tab, so the list shows spot.ies there.
                MainWindow.Drop(MainWindow.Tab(form, Prinotix.Configuration.AssetCategory.IES), a);
                Go(form, a);
                // A click focuses the item, which the preview shows.
                form.ExplorerFilesList.FocusedItem = form.ExplorerFilesList.Items.Cast<ListViewItem>().Single(item => item.Text == "spot.ies");
                Select(form, "spot.ies");

                Assert.True(Find(form, "IesRenderViewport").Visible);
            });
        }

        [Fact]
        public void ManageCategories_TagsTheFileWithTheCheckedCategory()
        {
            Window((form, a, b) =>
            {
                // Includes the root folder's name, so each run's category name differs with each
                // root folder TestFiles makes.
                var name = "Chairs " + Path.GetFileName(Path.GetDirectoryName(a));
                var category = (TreeNode)API.AddCategory(form, name, 0, "Models");
                // The user opens the dialog on the selection, reads the category's check and sets it, and picks OK.
                CheckState? Manage(CheckState set)
                {
                    // The check state the dialog showed before the change. It stays null if the
                    // dialog never opened.
                    CheckState? shown = null;
                    var tagger = new Timer { Interval = 200 };
                    tagger.Tick += (sender, e) =>
                    {
                        var dialog = Application.OpenForms.OfType<Manager.Forms.CategoriesForm>().FirstOrDefault();
                        if (dialog == null) return;
                        // Stopped on the first tick that finds the dialog, so the check is read
                        // and set only once for each opening.
                        tagger.Stop();
                        // The predicate accepts any CheckedListBox, so the first one found in the
                        // dialog is used.
                        var categories = Dialogs.ConvertImagesTests.Find<CheckedListBox>(dialog, box => true);
                        var index = categories.Items.Cast<object>().Select(item => item.ToString()).ToList().IndexOf(name);
                        shown = categories.GetItemCheckState(index);
                        categories.SetItemCheckState(index, set);
                        Dialogs.ConvertImagesTests.Find<Button>(dialog, button => button.DialogResult == DialogResult.OK).PerformClick();
                    };
                    tagger.Start();
                    Click(form, "manageCategoriesMenuItem");
                    tagger.Dispose();
                    // The caller compares this state before the change, which is how the mixed
                    // state is observed.
                    return shown;
                }
                Select(form, "chair.max");
                // The category starts unchecked for chair.max.
                Assert.Equal(CheckState.Unchecked, Manage(CheckState.Checked));

                // The category lists the file.
                category.TreeView.SelectedNode = category;
                // Selecting the node loads asynchronously. Pumping up to 10 seconds until the
                // list's current node is the category keeps the assertion from reading the old
                // list.
                Ui.Pump(10000, () => form.ExplorerFilesList.CurrentNode == category);
                Assert.Equal(new[] { "chair.max" }, Names(form));

                // Opened again on both files: the category is mixed, and checked once both have it; cleared, it lists none.
                Go(form, a);
                foreach (ListViewItem each in form.ExplorerFilesList.Items) each.Selected = true;
                Ui.Pump(200);
                // Only chair.max has the category, so with both files selected it shows mixed.
                // Checking it gives the category to both.
                Assert.Equal(CheckState.Indeterminate, Manage(CheckState.Checked));
                // Opened again, the category is fully checked. It is cleared for both here, so the
                // category lists no files below.
                Assert.Equal(CheckState.Checked, Manage(CheckState.Unchecked));
                category.TreeView.SelectedNode = category;
                Ui.Pump(10000, () => form.ExplorerFilesList.CurrentNode == category);
                Assert.Empty(Names(form));
            });
        }

        [Fact]
        public void RevealFileLocation_FromACategory_OpensTheFilesFolderOnItsTab()
        {
            Window((form, a, b) =>
            {
                var name = "Reveal " + Path.GetFileName(Path.GetDirectoryName(a));
                // The catalogue ID of the new category, used to assign the file to it directly.
                var id = ((FolderBase)API.AddCategory(form, name, 0, "Models")).DbIndex;
                Assert.True(API.AssignCategory(form, id, new[] { Path.Combine(a, "chair.max") }, "Models"));
                var category = API.GetTreeNodes(form, name, "Models").Single();
                category.TreeView.SelectedNode = category;
                // Waits until the category node is current and lists chair.max, so Select finds
                // the item.
                Ui.Pump(10000, () => form.ExplorerFilesList.CurrentNode == category && Names(form).Contains("chair.max"));
                Select(form, "chair.max");
                // Reveal File Location: the Project Manager's first tab, the file's folder, the file selected.
                Click(form, "browseInPMExplorerToolStripMenuItem");
                var list = form.ExplorerFilesList;
                // The command goes through the tree and the list asynchronously. Pumping until the
                // single selected item is chair.max marks its end.
                Ui.Pump(10000, () => list.SelectedItems.Count == 1 && list.SelectedItems[0].Text == "chair.max");
                Assert.Equal(Prinotix.Configuration.AssetCategory.Models, form.CurrentTreeView.Type);
                // The list's current node must be folder a, compared by its shell parsing name.
                Assert.Equal(a, (list.CurrentNode as FolderBase)?.NodeShell?.ParsingName);
                Assert.Equal("chair.max", list.SelectedItems[0].Text);
            });
        }

        [Fact]
        public void RevealFileLocation_InTheAssetManager_TakesAPictureToTheTexturesTab()
        {
            Window((form, a, b) =>
            {
                // A zero-byte file is enough, because only its extension is used to pick a tab.
                File.WriteAllBytes(Path.Combine(a, "wood.png"), new byte[0]);
                MainWindow.Drop(MainWindow.Tab(form, Prinotix.Configuration.AssetCategory.Textures), a);
                Go(form, a);
                Ui.Pump(10000, () => Names(form).Contains("wood.png"));
                var wood = form.ExplorerFilesList.Items.Cast<ListViewItem>().Single(item => item.Text == "wood.png");
                // The Asset Manager's tabs are Materials and Textures.
                global::Host.Program.Install(Product.Plugin.AssetManager);
                var reveal = new Manager.Commands.BrowseInPmExplorer(Product.Plugin.AssetManager, form.ExplorerFilesList);
                var tab = typeof(Manager.Commands.BrowseInPmExplorer).GetMethod("GetCategoryTabIndex", BindingFlags.NonPublic | BindingFlags.Instance);
                // Index 1 is the second of the tabs, Materials and Textures, so a picture is taken
                // to Textures.
                Assert.Equal(1, tab.Invoke(reveal, new object[] { wood }));
            });
        }

        [Fact]
        public void ColorLabel_IsWrittenToTheFilesCatalogueRow()
        {
            Window((form, a, b) =>
            {
                Select(form, "chair.max");
                // The status panel's label section follows the selection; the user checks a label and picks Assign.
                var status = Field<Manager.ToolStripStatus.StatusData>(form, typeof(MainFormBase), "StatusDataPanel");
                var labels = Field<object>(status, typeof(Manager.ToolStripStatus.StatusData), "colorLabelsSectionPanel");
                // Waits until the label section holds labels with a visible colour. An alpha of 0
                // marks a label without one.
                Ui.Pump(10000, () => Checkboxes(labels).Any(label => label.CheckboxColor.A != 0));
                var urgent = Checkboxes(labels).First(label => label.CheckboxColor.A != 0);
                urgent.Checked = true;
                var assign = Field<ToolStripItem>(status, typeof(Manager.ToolStripStatus.StatusData), "itemColorLabelsAssign");
                // The Assign item is clicked through its owner's ItemClicked, which is where the
                // panel handles it.
                ItemClicked(assign);

                var catalogue = PluginContext.Get((Product.Plugin)Plugin).DataBase;
                var row = catalogue.GetDbService().GetDataItemID(Path.Combine(a, "chair.max"), VelroRen.Core.Types.Tables.filedata);
                Assert.NotNull(row);
                // The label's colour is stored in the row as its ARGB value.
                Assert.Equal(urgent.CheckboxColor.ToArgb(), catalogue.GetItemData<long>(row, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.ColorLabel));
                // table.max was not selected, so it has no catalogue row at all.
                Assert.Null(catalogue.GetDbService().GetDataItemID(Path.Combine(a, "table.max"), VelroRen.Core.Types.Tables.filedata));
            });
        }

        [Fact]
        public void Comment_IsWrittenToTheFilesCatalogueRow()
        {
            Window((form, a, b) =>
            {
                // Comment selects the file, types the text and saves it through the status panel.
                Comment(form, "chair.max", "Worn leather");

                var catalogue = PluginContext.Get((Product.Plugin)Plugin).DataBase;
                var row = catalogue.GetDbService().GetDataItemID(Path.Combine(a, "chair.max"), VelroRen.Core.Types.Tables.filedata);
                Assert.NotNull(row);
                // The text is stored in the row's user comment column.
                Assert.Equal("Worn leather", catalogue.GetItemData<string>(row, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.UserComment));
            });
        }

        /// <summary>
        /// The user selects the file, clicks into the status panel's description box (the Models tab's files take comments),
        /// types, and picks Save.
        /// </summary>
        internal static void Comment(MainForm form, string name, string text)
        {
            // Select waits for the status panel to take the file before the box is used.
            Select(form, name);
            var status = Field<Manager.ToolStripStatus.StatusData>(form, typeof(MainFormBase), "StatusDataPanel");
            var box = status.DescriptionTextBox;
            // A left-button release at (5, 5) is raised on the box, which must then be editable.
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            Assert.False(box.ReadOnly);
            box.Text = text;
            // Focus moves to Save before its click is raised, as the user's click on it would move
            // it.
            status.SaveDescriptionButton.Select();
            // Raises ButtonClick on the split button's main part.
            typeof(ToolStripSplitButton).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(status.SaveDescriptionButton, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void Preferences_OpenFromTheCustomizeMenuAndSaveTheChangedSetting()
        {
            Window((form, a, b) =>
            {
                var context = PluginContext.Get((Product.Plugin)Plugin);
                // The inverse of the current value, so the save is seen as a change.
                var restoreLastFolder = !context.Config.Explorer.RestoreLastFolder;
                // A change the window holds and has not saved yet (its comment box's template switch): the window saves
                // it before the preferences read the file.
                var useTemplate = context.Config.Explorer.UseDescriptionTemplate = !context.Config.Explorer.UseDescriptionTemplate;
                // Set by the timer while the preferences are open. It is true only if the file
                // already held the flipped template value.
                bool? savedBeforeOpen = null;
                var closer = new Timer { Interval = 200 };
                closer.Tick += (sender, e) =>
                {
                    // The first tick that finds the dialog stops the timer, checks the file, sets
                    // the box and closes the dialog, which saves the change.
                    var preferences = Application.OpenForms.OfType<Manager.Forms.PreferencesForm>().FirstOrDefault();
                    if (preferences == null) return;
                    closer.Stop();
                    savedBeforeOpen = Prinotix.Configuration.Settings.Load(context.Paths.ConfigFile).Explorer.UseDescriptionTemplate == useTemplate;
                    Dialogs.ConvertImagesTests.Find<CheckBox>(preferences, c => c.Name == "checkBoxRestoreLastFolder").Checked = restoreLastFolder;
                    preferences.Close();
                };
                closer.Start();
                // The Customize menu is a private field of MainForm, and its Menu holds the
                // Preferences item.
                var menu = Field<Manager.Controls.ManagerContextMenu.CustomizeContextMenu>(form, typeof(MainForm), "customizeContextMenu").Menu;
                // Find searches the menu's drop-downs too, and ItemClicked runs the menu's own
                // handler, which opens the modal preferences.
                ItemClicked(Find(menu.Items, "preferencesToolStripMenuItem"));
                closer.Dispose();

                // Fails when the timer never saw the dialog, because the value is then still null.
                Assert.True(savedBeforeOpen);
                Assert.Equal(restoreLastFolder, Prinotix.Configuration.Settings.Load(context.Paths.ConfigFile).Explorer.RestoreLastFolder);
            });
        }

        /// <summary>
        /// What the host and the installer do (the host example's Install, Program's Main): the window is made with the
        /// plug-in's number and shown; the user adds folder a (chair.max, table.max) and folder b (empty) to the tree and
        /// opens a.
        /// </summary>
        internal static void Window(Action<MainForm, string, string> body)
        {
            // Every window and its test body run on the UI thread that Ui.Run provides.
            Ui.Run(() =>
            {
                // The renderer files are copied only when they are missing, so an earlier copy is
                // reused rather than replaced.
                var assets = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets")).FullName;
                foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                    if (!File.Exists(Path.Combine(assets, file)))
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", file), Path.Combine(assets, file));
                // The plug-in's settings folder must exist before the window is made.
                Directory.CreateDirectory(new Shared.PluginPaths((Product.Plugin)Plugin, MaxOps.MaxScript.MaxVersion).Settings);

                var root = TestFiles.NewFolder("main-window");
                var a = Directory.CreateDirectory(Path.Combine(root, "a")).FullName;
                var b = Directory.CreateDirectory(Path.Combine(root, "b")).FullName;
                // chair.max gets the longer content, which is at least 32 bytes, so it can take a
                // comment. table.max gets a short text.
                File.WriteAllText(Path.Combine(a, "chair.max"), Chair);
                File.WriteAllText(Path.Combine(a, "table.max"), "table");

                var form = new MainForm(Plugin);
                try
                {
                    form.Show();
                    // Waits up to 30 seconds until loading has finished and the list has its
                    // context menu, because Click needs that menu.
                    Ui.Pump(30000, () => !form.BeforeLoad && form.ExplorerFilesList.ContextMenuStrip != null);
                    // The Models tab (the window opens on the tab it was closed on).
                    MainWindow.Tab(form, Prinotix.Configuration.AssetCategory.Models);
                    // The tree's Add Folder: the chosen folders are dropped on the tree.
                    var folders = new DataObject();
                    folders.SetData(DataFormats.FileDrop, new[] { a, b });
                    // Both folders are handed to the tree's drop handler, as a drop of the two
                    // folders would.
                    DragDropHandler.GetDragDropHandler(form.CurrentTreeView, null).HandleDrop(folders);
                    Go(form, a);
                    // Sorted, because the list's order is not relied on.
                    Assert.Equal(new[] { "chair.max", "table.max" }, Names(form).OrderBy(n => n));
                    body(form, a, b);
                }
                finally
                {
                    // Disposed in a finally block, so a failing body still closes the window.
                    form.Dispose();
                }
            });
        }

        /// <summary>A scene file's content; files under 32 bytes get no comment.</summary>
        internal const string Chair = "chair, leather, four legs, one back, two arms";

        /// <summary>
        /// Nodes.Find searches all levels by key. Single requires exactly one node whose key is the
        /// folder path.
        /// </summary>
        internal static void Go(MainForm form, string folder)
        {
            var tree = form.CurrentTreeView;
            tree.SelectedNode = tree.Nodes.Find(folder, true).Single();
            // Waits up to 10 seconds until the list shows that folder, matched by its shell
            // parsing name.
            Ui.Pump(10000, () => (form.ExplorerFilesList.CurrentNode as FolderBase)?.NodeShell?.ParsingName == folder);
        }

        /// <summary>
        /// The texts of the list's items, in the list's order.
        /// </summary>
        internal static string[] Names(MainForm form) => form.ExplorerFilesList.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();

        /// <summary>The item is selected; the window's panels have taken the selection when the list reports it complete.</summary>
        internal static void Select(MainForm form, string name)
        {
            // The handler is attached before the selection changes, so the completion event cannot
            // be missed.
            var list = form.ExplorerFilesList;
            var completed = false;
            EventHandler handler = (sender, e) => completed = true;
            list.ItemsSelectionCompleted += handler;
            // Clearing first leaves only the named item selected. Single throws if the name is
            // missing or appears twice.
            list.SelectedIndices.Clear();
            list.Items.Cast<ListViewItem>().Single(item => item.Text == name).Selected = true;
            Ui.Pump(10000, () => completed);
            list.ItemsSelectionCompleted -= handler;
            // A short extra pump after the event, for the panels' work that follows it.
            Ui.Pump(100);
        }

        /// <summary>The list's menu is opened (its items take the selection's state) and the item is clicked.</summary>
        internal static void Click(MainForm form, string item)
        {
            // The list's own context menu, the one Window waits for before the test body runs.
            var menu = form.ExplorerFilesList.ContextMenuStrip;
            // Shown first, because showing it sets each item's enabled state from the selection. A
            // disabled item fails with its name in the message.
            menu.Show(form.ExplorerFilesList, 10, 10);
            var menuItem = Find(menu.Items, item);
            Assert.True(menuItem.Enabled, item + " is disabled");
            menuItem.PerformClick();
            menu.Close();
            // A pump after the menu closes, for work the clicked item posted.
            Ui.Pump(200);
        }

        /// <summary>
        /// Searches depth-first through the drop-down items and returns the first item, in menu
        /// order, whose name matches. It returns null when none does.
        /// </summary>
        internal static ToolStripItem Find(ToolStripItemCollection items, string name) =>
            items.Cast<ToolStripItem>().Select(item => item.Name == name ? item : item is ToolStripDropDownItem dropDown ? Find(dropDown.DropDownItems, name) : null)
                .FirstOrDefault(item => item != null);

        /// <summary>A click on a menu's item as the menu reports it to its ItemClicked handlers (Mono's PerformClick does not).</summary>
        internal static void ItemClicked(ToolStripItem item) =>
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item.Owner, new object[] { new ToolStripItemClickedEventArgs(item) });

        /// <summary>
        /// The declaring type is given explicitly, because GetField on a derived type does not find
        /// a private field declared on its base.
        /// </summary>
        internal static T Field<T>(object owner, Type type, string name) =>
            (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Calls the section's GetCheckboxes with Indeterminate as its argument and returns the
        /// result as an array.
        /// </summary>
        internal static Prinotix.Forms.VirtualCheckItem[] Checkboxes(object section) =>
            ((System.Collections.IEnumerable)section.GetType().GetMethod("GetCheckboxes").Invoke(section, new object[] { CheckState.Indeterminate }))
                .Cast<Prinotix.Forms.VirtualCheckItem>().ToArray();

        /// <summary>
        /// Checks the parent itself first and then its children depth-first. The first control with
        /// the name wins, and null means none was found.
        /// </summary>
        internal static Control Find(Control parent, string name) =>
            parent.Name == name ? parent : parent.Controls.Cast<Control>().Select(child => Find(child, name)).FirstOrDefault(found => found != null);
    }
}
