/*
 * Drives the main window's folder trees, meaning the Textures tab's tree and the categories tree
 * named TexturesFavorites, through the MainWindow helpers and the local ones at the end of the
 * class. Many tests open the window twice in a row: the first window makes a change and is
 * disposed, and the second checks that the change comes back on the next start. NewCatalog leaves
 * the new node in label edit, so Edit must follow it while the node is still editing. Run executes
 * a menu command inside a tree-target scope. Timers play the user's part on any dialog that opens
 * while a call is still running.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>The main window's folder trees: what the user does on their nodes, and what is kept for the next start.</summary>
    public class MainWindowTreeTests
    {
        [Fact]
        public void CatalogueFolder_IsBrowsedAfterARestart_WithItsFilesSubfoldersAndPath()
        {
            Ui.Run(() =>
            {
                var dir = Folder("restart");
                // The first window only adds the folder and is disposed, so the second window can
                // show the folder only if it was kept for the next start.
                using (var form = MainWindow.Open())
                    MainWindow.Drop(MainWindow.Textures(form), dir);

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    // Find with false searches only the top-level nodes, by Name, and Drop gives
                    // that Name the folder's full path. Single fails if the folder was stored
                    // twice.
                    var node = tree.Nodes.Find(dir, false).Cast<ShellTreeNode>().Single();
                    tree.SelectedNode = node;
                    Ui.Pump(20000, () => Names(form).Contains("wood.png"));

                    Assert.Equal(dir, form.ExplorerNavigationPanel.AddressComboBox.Text);
                    node.Expand();
                    // Folder made exactly one subfolder, "sub", so expanding the node must give
                    // that single child.
                    Assert.Equal(new[] { "sub" }, node.Nodes.Cast<TreeNode>().Select(child => child.Text));
                }
            });
        }

        [Fact]
        public void RestingTheMouseOnANode_ShowsItsTooltip_AndTheWindowStays()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var node = MainWindow.Drop(tree, Folder("tooltip"));
                // The private field is read through reflection. If it were renamed, GetField would
                // return null and GetValue would throw, so the test fails here rather than later.
                var tooltip = (ToolTipAdvanced)typeof(TreeviewAsset).GetField("treeViewToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree);

                // The move lands 4 pixels inside the node's bounds, on its label rather than on
                // its edge.
                Ui.Raise(tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, node.Bounds.X + 4, node.Bounds.Y + 4, 0));
                Ui.Pump(5000, () => tooltip.Visible);
                // The tooltip draws itself over the node.
                Ui.Pump(1000);

                // form.Visible is asserted too, because the window must stay open once the tooltip
                // shows.
                Assert.True(tooltip.Visible && form.Visible);
            });
        }

        [Fact]
        public void RenamedFolderCatalogAndCategory_TakeTheirNewNamesOnDiskAndInTheCatalogue()
        {
            Ui.Run(() =>
            {
                var dir = Folder("rename");
                // A sibling of dir: for <new>/assets it is <new>/renamed.
                var renamed = Path.Combine(Path.GetDirectoryName(dir), "renamed");
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var folder = MainWindow.Drop(tree, dir);
                    // F2 on the selected node starts its label edit. Edit asserts IsEditing, so
                    // the test fails there if F2 starts nothing.
                    Ui.Raise(tree, "OnKeyUp", new KeyEventArgs(Keys.F2));
                    Edit(tree, folder, "renamed");
                    Assert.True(Directory.Exists(renamed) && !Directory.Exists(dir));
                    // The node's Name is its full path, so a rename must change the key as well as
                    // the label.
                    Assert.Equal(renamed, folder.Name);

                    Edit(tree, NewCatalog(tree), "Shelf");
                    var categories = Categories(form);
                    // NewCatalog with NewCategory adds the new node to the categories tree instead
                    // of the folder tree.
                    Edit(categories, NewCatalog(categories, CommandNames.NewCategory), "Oak");
                    // Once the edit ends, the categories tree no longer allows label editing.
                    Assert.False(categories.LabelEdit);
                }

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    // Found by the new path. This proves the rename was stored, and not only shown
                    // in the first window.
                    Assert.Single(tree.Nodes.Find(renamed, false));
                    Assert.Contains(tree.Nodes.OfType<Catalog>(), catalog => catalog.Text == "Shelf");
                    Assert.Contains(Categories(form).Nodes.OfType<Favorites>(), category => category.Text == "Oak");
                }
            });
        }

        [Fact]
        public void AFolderRenamedToANameWithAColon_KeepsItsOldLabel_AndItsFolder()
        {
            Ui.Run(() =>
            {
                var dir = Folder("badname");
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var folder = MainWindow.Drop(tree, dir);
                Ui.Raise(tree, "OnKeyUp", new KeyEventArgs(Keys.F2));
                // A colon in the new name is refused. Label, Name and directory are all expected
                // to stay as they were.
                Edit(tree, folder, "a:b");

                // "assets" is the last segment of the path Folder made.
                Assert.Equal("assets", folder.Text);
                Assert.Equal(dir, folder.Name);
                Assert.True(Directory.Exists(dir));
            });
        }

        [Fact]
        public void ANewCatalogWhoseNameIsRefused_IsGone_AlsoAfterARestart()
        {
            Ui.Run(() =>
            {
                // Declared outside both windows, so that the first window's DbIndex can be looked
                // for in the second.
                Catalog catalog;
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    catalog = NewCatalog(tree);
                    // A colon ends the new catalog's edit as cancelled, and the new catalog goes.
                    Edit(tree, catalog, "a:b");
                    // The refused catalog is removed from the tree; it does not keep an old label.
                    Assert.DoesNotContain(catalog, tree.Nodes.Cast<TreeNode>());
                }

                using (var form = MainWindow.Open())
                    Assert.DoesNotContain(MainWindow.Textures(form).Nodes.OfType<Catalog>(), node => node.DbIndex == catalog.DbIndex);
            });
        }

        [Fact]
        public void ShowFilesInSubfolders_ListsASubfoldersFile_WithTheFoldersOwn_AndIsKeptForTheNextStart()
        {
            Ui.Run(() =>
            {
                var dir = Folder("subfiles");
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    MainWindow.Drop(tree, dir);
                    // Both the name and real thumbnails are required, so the setting is changed
                    // only after the list has finished its first load.
                    Ui.Pump(20000, () => Names(form).Contains("wood.png") && form.ExplorerFilesList.Items.Cast<ListItemBase>().All(item => item.HasRealThumbnail));

                    ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSubdirectories"].PerformClick();
                    // With subfolder files shown, grass.png from "sub" joins the folder's own
                    // wood.png.
                    Ui.Pump(20000, () => Names(form).Contains("grass.png"));
                    Assert.Contains("grass.png", Names(form));
                }

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    // Selecting the folder in a new window must list grass.png again, and this
                    // comes only from the kept setting.
                    tree.SelectedNode = tree.Nodes.Find(dir, false).Single();
                    Ui.Pump(20000, () => Names(form).Contains("grass.png"));
                    Ui.Pump(1000);
                    // An exact, ordered comparison rather than Contains, so a duplicate or
                    // left-over item also fails the test.
                    Assert.Equal(new[] { "grass.png", "wood.png" }, Names(form).OrderBy(name => name));
                    Assert.Equal(dir, form.ExplorerNavigationPanel.AddressComboBox.Text);
                }
            });
        }

        [Fact]
        public void SortByName_DrawsTheNodesInTheirNewOrder()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var parent = TestFiles.NewFolder("sort");
                // zeta is dropped before alpha, so the order they were added in is the reverse of
                // name order and the sort has work to do.
                var zeta = MainWindow.Drop(tree, Directory.CreateDirectory(Path.Combine(parent, "zeta")).FullName);
                var alpha = MainWindow.Drop(tree, Directory.CreateDirectory(Path.Combine(parent, "alpha")).FullName);

                Run(tree, CommandNames.SortByName);

                Assert.True(alpha.Index < zeta.Index);
                // Bounds.Y checks where the nodes are drawn, not only their order in the
                // collection.
                Assert.True(alpha.Bounds.Y < zeta.Bounds.Y);
            });
        }

        [Fact]
        public void RenameWithAFolderAndACatalogSelected_OpensTheMassRename_WhichRenamesBoth_AndWhatFollowsTheirNames()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var dir = Folder("mass");
                // Cast to ShellTreeNode so the node fits the SelectedNodes array below.
                var folder = (ShellTreeNode)MainWindow.Drop(tree, dir);
                // The folder's stored setting: it shows the files of its subfolders.
                ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSubdirectories"].PerformClick();
                // A catalog named "Crate" is the second node of the mass rename.
                var catalog = NewCatalog(tree);
                Edit(tree, catalog, "Crate");

                tree.SelectedNode = folder;
                // SelectedNode is set first, then the two-node selection. With more than one node
                // selected, F2 opens the mass renamer instead of an inline edit.
                tree.SelectedNodes = new[] { folder, catalog };
                // The renamer's Find and Replace put a "2" after each "e"; the timer answers it as a user does.
                var answer = new Timer { Interval = 300 };
                // Each tick looks for the renamer. Until the renamer exists, find is null and the
                // tick does nothing.
                answer.Tick += (sender, e) =>
                {
                    var renamer = Application.OpenForms.OfType<AdvancedFileRenamerForm>().SingleOrDefault();
                    var find = renamer?.Controls.Find("textBoxFind", true).Single();
                    if (find == null)
                        return;
                    // The fields are filled only once, so later ticks do not retype them and
                    // restart the preview.
                    if (find.Text != "e")
                    {
                        find.Text = "e";
                        renamer.Controls.Find("textBoxReplace", true).Single().Text = "e2";
                    }
                    // The new names are worked out a moment after the typing.
                    var list = Controls(renamer).OfType<ListView>().Single();
                    // Column 1 of the renamer's list holds the new names. "Crate" becomes "Crate2"
                    // and "assets" becomes "asse2ts".
                    var names = Enumerable.Range(0, list.Items.Count).Select(index => list.Items[index].SubItems[1].Text);
                    // Apply only once the preview shows the replaced name; until then the next
                    // tick tries again.
                    if (!names.Contains("Crate2"))
                        return;
                    // Stopped before Apply, so the button is never clicked twice.
                    answer.Stop();
                    ((IButtonControl)renamer.Controls.Find("buttonApply", true).Single()).PerformClick();
                };
                answer.Start();
                // Any message box shown during the rename is answered and its text collected here,
                // and the test expects none.
                var warnings = new System.Collections.Generic.List<string>();
                using (ApiTests.AnswerMessageBoxes(warnings))
                    Ui.Raise(tree, "OnKeyUp", new KeyEventArgs(Keys.F2));
                // Disposed after the F2 call, so the timer cannot act on a later test's windows.
                answer.Dispose();

                Assert.Empty(warnings);
                // "assets" has one "e", and replacing it with "e2" gives "asse2ts".
                var renamed = Path.Combine(Path.GetDirectoryName(dir), "asse2ts");
                Assert.True(Directory.Exists(renamed));
                Assert.Equal(renamed, folder.Name);
                Assert.Equal("Crate2", catalog.Text);
                // The folder's subfolder-files setting, stored under its old path, must follow it
                // to the new one.
                Assert.True(form.TreeNodesData.GetFlagAndUpdateNode((FolderBase)folder).FilesInSubDirs);
                // The address box must show the new path of the folder that is being browsed.
                Assert.Equal(renamed, form.ExplorerNavigationPanel.AddressComboBox.Text);
            });
        }

        [Fact]
        public void AnEmptyTreesAddFolderLink_OpensTheFolderDialogOfTheAddFolderCommand_AndGoesWhenAFolderIsAdded()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tabs = (TabControl)form.Controls.Find("CategoryTabs", true).Single();
                // The tab is chosen by hand, as MainWindow.Tab does, so the IES tree is the one
                // shown.
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => Equals(page.Tag, AssetCategory.IES));
                Ui.Pump(10000, () => form.CurrentTreeView?.Type == AssetCategory.IES);
                // The first visible Label in the tree is the add-folder link that an empty tree
                // shows.
                var link = form.CurrentTreeView.Controls.OfType<Prinotix.Forms.Label>().First(label => label.Visible);

                string dialog = null;
                var answer = new Timer { Interval = 300 };
                answer.Tick += (sender, e) =>
                {
                    // Any modal form other than the main window is the one the link opened. Its
                    // title is recorded and it is cancelled.
                    var open = Application.OpenForms.Cast<Form>().FirstOrDefault(shown => shown.Modal && shown != form);
                    if (open == null)
                        return;
                    answer.Stop();
                    dialog = open.Text;
                    // Setting DialogResult on a modal WinForms form closes it, so the link's click
                    // can return.
                    open.DialogResult = DialogResult.Cancel;
                };
                answer.Start();
                Ui.Raise(link, "OnClick", System.EventArgs.Empty);
                answer.Dispose();

                Assert.Equal("Browse For Folder", dialog);
                // Adding a folder makes the tree non-empty, so the link must hide.
                MainWindow.Drop(form.CurrentTreeView, Folder("link"));
                Assert.False(link.Visible);
            });
        }

        [Fact]
        public void ClickingTheCategoriesTitle_OpensOrClosesTheirTree_AndTheTitleStays()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                // The tree's grandparent is the split whose splitter bar serves as the categories'
                // title.
                var split = (SplitContainerAdvanced)MainWindow.Textures(form).Parent.Parent;
                // Two clicks at the centre of the splitter, each recording Panel2's height
                // afterwards. Without ToArray, the Max and Min calls below would each run the lazy
                // Select again and click twice more.
                var heights = Enumerable.Range(0, 2).Select(click =>
                {
                    var title = split.SplitterRectangle;
                    var at = new MouseEventArgs(MouseButtons.Left, 1, title.X + title.Width / 2, title.Y + title.Height / 2, 0);
                    Ui.Raise(split, "OnMouseDown", at);
                    Ui.Raise(split, "OnMouseUp", at);
                    // Closing shrinks the panel rather than collapsing it, which is what keeps the
                    // title in view.
                    Assert.False(split.Panel2Collapsed);
                    return split.Panel2.Height;
                }).ToArray();

                // One click opens and the other closes, in either order: one height is over 100
                // and the other is at most 1.
                Assert.True(heights.Max() > 100 && heights.Min() <= 1);
            });
        }

        [Fact]
        public void TheTreeSettingsGear_OpensThePanelInTheTreesPlace_AndClosesIt_LeavingTheStrip()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var strip = form.Controls.Find("treeSettingsPanel", true).Single();
                // The strip's height is recorded so the test can check it comes back unchanged
                // after the panel closes.
                var height = strip.Height;
                var gear = ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSettings"];

                gear.PerformClick();
                // The settings panel takes the tree's place, so the tree is hidden while the panel
                // is open.
                Assert.True(form.Controls.Find("treeViewSettingsPanel", true).Single().Visible && !tree.Visible);
                gear.PerformClick();
                Assert.True(tree.Visible);
                Assert.Equal(height, strip.Height);
            });
        }

        [Fact]
        public void TheGearPanel_ListsAHiddenCatalogAndFolder_AndShowsEachAgainWhenRemoved()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                // The Models tab is used here rather than Textures.
                var tree = MainWindow.Tab(form, AssetCategory.Models);
                var dir = Folder("hidden");
                var folder = (ShellTreeNode)MainWindow.Drop(tree, dir);
                var catalog = NewCatalog(tree);
                Edit(tree, catalog, "Hidden crate");
                tree.SelectedNode = folder;
                tree.SelectedNodes = new[] { folder, catalog };
                // The folder's question is answered with its first button, Hide by full path.
                using (var answer = new Timer { Interval = 200 })
                {
                    // Each tick clicks the first Prinotix button found at any depth in any open
                    // CustomMessageForm. Controls below walks the whole control tree.
                    answer.Tick += (sender, e) => Application.OpenForms.OfType<CustomMessageForm>().SelectMany(Controls)
                        .OfType<Prinotix.Forms.Button>().FirstOrDefault()?.PerformClick();
                    answer.Start();
                    Run(tree, CommandNames.HideFolder);
                }
                // The hidden folder is no longer a top-level node.
                Assert.Empty(tree.Nodes.Find(dir, false));
                var gear = ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSettings"];

                gear.PerformClick();
                var list = (ListView)form.Controls.Find("hideDirectoriesListView", true).Single();
                // Sorting by length puts the catalog entry first, as the expected array does. The
                // test therefore relies on the folder's full path being longer than "Catalog:
                // Hidden crate".
                Assert.Equal(new[] { "Catalog: Hidden crate", dir }, list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(text => text.Length));
                // ToArray copies the items, because each Remove changes list.Items during the
                // loop.
                foreach (var item in list.Items.Cast<ListViewItem>().ToArray())
                {
                    // The selection is cleared so that each Remove acts on one item only.
                    list.SelectedItems.Clear();
                    item.Selected = true;
                    ((IButtonControl)form.Controls.Find("buttonRemove", true).Single()).PerformClick();
                }
                // The second gear click closes the panel. Both nodes must be back by then.
                gear.PerformClick();

                Assert.Empty(list.Items);
                Assert.Single(tree.Nodes.Find(dir, false));
                Assert.Contains(tree.Nodes.OfType<Catalog>(), node => node.Text == "Hidden crate");
            });
        }

        [Fact]
        public void ACategorySelectedAfterTheCategoriesTreesSelectionWasCleared_IsBrowsed()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                MainWindow.Textures(form);
                var categories = Categories(form);
                // The category Pine is created and selected, so the next NewCategory starts from a
                // selected node.
                Edit(categories, NewCatalog(categories, CommandNames.NewCategory), "Pine");
                categories.SelectedNode = categories.Nodes.OfType<Favorites>().Single(node => node.Text == "Pine");
                // The new category's command clears the tree's selection first.
                Edit(categories, NewCatalog(categories, CommandNames.NewCategory), "Fir");
                // Fir is selected after the command has cleared the tree's selection.
                var fir = categories.Nodes.OfType<Favorites>().Single(node => node.Text == "Fir");
                categories.SelectedNode = fir;

                // The list must browse Fir: its current node is that same node object.
                Assert.Same(fir, form.ExplorerFilesList.CurrentNode);
            });
        }

        [Fact]
        public void TheGearPanel_ListsAHiddenCategory_AndShowHiddenOrRemovingItShowsItInTheCategoriesTreeAtOnce()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                MainWindow.Textures(form);
                var categories = Categories(form);
                Edit(categories, NewCatalog(categories, CommandNames.NewCategory), "Hidden oak");
                // A local function that queries the tree again on each call, so every check sees
                // the tree as it is at that moment.
                bool Shown() => categories.Nodes.OfType<Favorites>().Any(node => node.Text == "Hidden oak");
                categories.SelectedNode = categories.Nodes.OfType<Favorites>().Single(node => node.Text == "Hidden oak");
                // The hidden category drops out of the tree straight away.
                Run(categories, CommandNames.HideFolderFromTreeview);
                Assert.False(Shown());
                var gear = ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSettings"];

                gear.PerformClick();
                var list = (ListView)form.Controls.Find("hideDirectoriesListView", true).Single();
                Assert.Equal("Category: Hidden oak", list.Items.Cast<ListViewItem>().Single().Text);
                var showHidden = (Prinotix.Forms.CheckBox)form.Controls.Find("checkBoxShowHiddenDirectories", true).Single();
                // Ticking and unticking Show Hidden must each change the tree at once, before the
                // panel closes.
                showHidden.Checked = true;
                Assert.True(Shown());
                showHidden.Checked = false;
                Assert.False(Shown());
                // Removing the only entry unhides the category. The test checks this after the
                // panel closes.
                list.Items[0].Selected = true;
                ((IButtonControl)form.Controls.Find("buttonRemove", true).Single()).PerformClick();
                gear.PerformClick();

                Assert.True(Shown());
            });
        }

        [Fact]
        public void AColourPickedInTheStripsPalette_ColoursTheSelectedSubfolder_AndIsKeptForTheNextStart_TillItsReset()
        {
            Ui.Run(() =>
            {
                var dir = Folder("colour");
                // ColorIndex holds the colour's ARGB value, not an index into the palette, so Blue
                // is compared as its ARGB int.
                var blue = NodeColorsPanel.GetPaletteDictionary().Single(color => color.Name == "Blue").Color.ToArgb();
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var sub = Sub(MainWindow.Drop(tree, dir));
                    tree.SelectedNode = sub;
                    var palette = Palette(form);
                    // Opening the palette picks nothing; a click on Blue (second row, second cell) colours the folder's image.
                    Assert.Equal(0, sub.ColorIndex);
                    var grid = palette.Controls.OfType<ColorGridControl>().Single().Controls.OfType<System.Windows.Forms.DataGridView>().Single();
                    // Column 1, row 1 is the second row's second cell. The Contains check makes
                    // sure the click point lies on the visible grid.
                    var cell = grid.GetCellDisplayRectangle(1, 1, false);
                    Assert.True(grid.ClientRectangle.Contains(cell));
                    Click(grid, cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
                    palette.ButtonClose.PerformClick();
                    Assert.Equal(blue, sub.ColorIndex);
                    // The private GetNodeImage is called through reflection, for the node now
                    // coloured, and must return an image.
                    Assert.NotNull(typeof(TreeviewAsset).GetMethod("GetNodeImage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { sub }));
                }

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    // Sub expands the folder and takes its only child, the same "sub" that was
                    // coloured before the restart.
                    var sub = Sub(tree.Nodes.Find(dir, false).Single());
                    // The subfolder is drawn in its colour as soon as its folder is opened.
                    Assert.Equal(blue, sub.ColorIndex);
                    tree.SelectedNode = sub;
                    var palette = Palette(form);
                    // (3, 5) is just inside the reset link's top-left corner, on its text.
                    Click(palette.Controls.OfType<LinkLabel>().Single(link => link.Text == Prinotix.Manager.Localization.Properties.Resources.NodeColorsPanel_ResetToDefaultColor), 3, 5);
                    palette.ButtonClose.PerformClick();
                    // After the reset the subfolder has no colour again, so 0.
                    Assert.Equal(0, sub.ColorIndex);
                }
            });
        }

        [Fact]
        public void ThePointerMovingFromTheOpenPaletteOntoTheGear_ClosesThePalette_AndItsButtonTurnsBlackAndWhite()
        {
            Ui.Run(() =>
            {
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                tree.SelectedNode = MainWindow.Drop(tree, Folder("hover"));
                var strip = (ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single();
                var button = (ToolStripDropDownButton)strip.Items["stripButtonTreenodesColorPalette"];
                var gear = strip.Items["buttonSettings"];
                // Calls the protected OnMouseEnter through reflection, as the strip does when the
                // pointer enters an item.
                void Enter(ToolStripItem item) =>
                    typeof(ToolStripItem).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { System.EventArgs.Empty });
                Enter(button);
                Palette(form);
                // The real pointer is put on the gear as well, so the pointer's position agrees
                // with the entry simulated next.
                var at = strip.PointToScreen(new Point(gear.Bounds.X + 4, gear.Bounds.Y + 4));
                Cursor.Position = at;
                Ui.Pump(200, () => Control.MousePosition == at);

                // As the strip does when the pointer reaches the gear: it is selected, and the open palette closes.
                Enter(gear);
                Ui.Pump(500);

                Assert.False(button.DropDown.Visible);
                // The button shows the black-and-white image once the palette has closed.
                Assert.Same(Prinotix.Resources.ImageResources.set_folder_color_bw, button.Image);
            });
        }

        [Fact]
        public void IncludeToCatalog_ListsTheCatalogs_AndPutsTheFolderInTheChosenOne_OrInANewOne_WhileItStaysWhereItWas()
        {
            Ui.Run(() =>
            {
                var dir = Folder("include");
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var folder = MainWindow.Drop(tree, dir);
                    Edit(tree, NewCatalog(tree), "Included");
                    // The first include picks the catalog named "Included" from the submenu.
                    Include(tree, folder, entries => entries.Single(entry => entry.Text == "Included"));
                    // The new catalog's name dialog is answered with the name it offers.
                    using var timer = new Timer { Interval = 200 };
                    // Each tick accepts the name dialog of a new catalog through its AcceptButton,
                    // which keeps the offered name.
                    timer.Tick += (sender, e) => Application.OpenForms.OfType<NameForm>().FirstOrDefault()?.AcceptButton.PerformClick();
                    timer.Start();
                    // The last entry of the submenu makes a new catalog, whose name dialog the
                    // timer answers.
                    Include(tree, folder, entries => entries.Last());
                }

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    // Including the folder in catalogs leaves it at the top level as well.
                    Assert.Single(tree.Nodes.Find(dir, false));
                    // A lazy query that expands each catalog. Count and Contains each enumerate
                    // it, and so expand the catalogs again.
                    var catalogs = tree.Nodes.OfType<Catalog>().Where(catalog => { catalog.Expand(); return catalog.Nodes.ContainsKey(dir); });
                    // Two catalogs hold the folder: "Included", and the one made through the name
                    // dialog.
                    Assert.Equal(2, catalogs.Count());
                    Assert.Contains(catalogs, catalog => catalog.Text == "Included");
                }
            });
        }

        [Fact]
        public void ASubfolderDraggedOntoACatalog_JoinsIt_AndStaysUnderItsFolder()
        {
            Ui.Run(() =>
            {
                var dir = Folder("drag-sub");
                var sub = Path.Combine(dir, "sub");
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var folder = MainWindow.Drop(tree, dir);
                    var catalog = NewCatalog(tree);
                    Edit(tree, catalog, "Dragged");
                    // Expanding fills folder.Nodes, so that the "sub" node exists for the drag
                    // data.
                    folder.Expand();
                    // The tree's own drag: its nodes in a DragData, dropped on the catalog without Ctrl.
                    DragDropHandler.GetDragDropHandler(tree, catalog).HandleDrop(new DataObject(new DragData(folder.Nodes.Cast<ShellTreeNode>())));
                }

                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var folder = tree.Nodes.Find(dir, false).Single();
                    folder.Expand();
                    // The subfolder must still be under its folder after the restart.
                    Assert.True(folder.Nodes.ContainsKey(sub));
                    var catalog = tree.Nodes.OfType<Catalog>().Single(node => node.Text == "Dragged");
                    catalog.Expand();
                    // The subfolder must also be a child of the catalog.
                    Assert.True(catalog.Nodes.ContainsKey(sub));
                }
            });
        }

        [Fact]
        public void ASubfolderDraggedOntoAnotherWithNoNodeSelected_MovesIntoItOnDiskAndInTheTree()
        {
            Ui.Run(() =>
            {
                var dir = Folder("drag-move");
                // A second subfolder beside the "sub" that Folder made. It is the drop target.
                var other = Directory.CreateDirectory(Path.Combine(dir, "other")).FullName;
                using (var form = MainWindow.Open())
                {
                    var tree = MainWindow.Textures(form);
                    var folder = MainWindow.Drop(tree, dir);
                    folder.Expand();
                    // Cast to FolderBase, the type of node that the drop handler is asked for
                    // here.
                    var target = (FolderBase)folder.Nodes.Find(other, false).Single();
                    var sub = folder.Nodes.Find(Path.Combine(dir, "sub"), false).Cast<ShellTreeNode>();
                    // Both selections are cleared, so the drop can act only on the nodes in the
                    // drag data.
                    tree.SelectedNode = null;
                    tree.SelectedNodes = new ShellTreeNode[0];
                    DragDropHandler.GetDragDropHandler(tree, target).HandleDrop(new DataObject(new DragData(sub.ToList())));

                    // grass.png, which Folder put in "sub", must now be in other/sub on disk.
                    Assert.True(File.Exists(Path.Combine(other, "sub", "grass.png")));
                    Assert.Contains(target.Nodes.Cast<TreeNode>(), node => node.Text == "sub");
                }
            });
        }

        /// <summary>The folder's subfolder, shown.</summary>
        private static ShellTreeNode Sub(TreeNode folder)
        {
            folder.Expand();
            // Single fails unless the folder has exactly one child. Folder gives it one.
            return folder.Nodes.Cast<ShellTreeNode>().Single();
        }

        /// <summary>The colour palette of the strip above the tree, opened on the selected folder.</summary>
        internal static NodeColorsPanel Palette(MainForm form)
        {
            var button = (ToolStripDropDownButton)((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["stripButtonTreenodesColorPalette"];
            // The palette is a NodeColorsPanel hosted in a ToolStripControlHost inside the
            // button's drop-down.
            button.ShowDropDown();
            Ui.Pump(500);
            // Single fails if the drop-down holds no panel or more than one.
            return button.DropDown.Items.OfType<ToolStripControlHost>().Select(host => host.Control).OfType<NodeColorsPanel>().Single();
        }

        /// <summary>A left click at the point of the control.</summary>
        internal static void Click(Control control, int x, int y)
        {
            // Down and up at the same point with a click count of 1, as one left click does.
            var at = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Ui.Raise(control, "OnMouseDown", at);
            Ui.Raise(control, "OnMouseUp", at);
        }

        /// <summary>The tree's menu, opened on the selected folder, and the entry of its Include to Catalog submenu that is chosen, clicked.</summary>
        private static void Include(TreeviewAsset tree, TreeNode folder, System.Func<ToolStripItem[], ToolStripItem> choose)
        {
            folder.TreeView.SelectedNode = folder;
            // EnsureVisible scrolls the node into view, so its bounds fall inside the tree and the
            // point below lands on it.
            folder.EnsureVisible();
            var at = new Point(folder.Bounds.X + folder.Bounds.Width / 2, folder.Bounds.Y + folder.Bounds.Height / 2);
            // The real pointer is moved to the node's centre too, matching a right-click there.
            Cursor.Position = tree.PointToScreen(at);
            Ui.Pump(200, () => Control.MousePosition == tree.PointToScreen(at));
            tree.ContextMenuStrip.Show(tree, at);
            var include = (ToolStripMenuItem)tree.ContextMenuStrip.Items["IncludeToCatalog"];
            // The choose function picks the entry from the submenu's menu items; any other kind of
            // item is skipped.
            choose(include.DropDownItems.OfType<ToolStripMenuItem>().ToArray()).PerformClick();
            // The menu is closed by hand, because PerformClick on a submenu entry is not a real
            // click on it.
            tree.ContextMenuStrip.Close();
            Ui.Pump(500);
        }

        /// <summary>Runs the command of the tree's menu on the tree, as its item or shortcut does.</summary>
        private static void Run(TreeviewAsset tree, CommandNames name)
        {
            // The scope lasts only for Execute. Items without a command are skipped, and Single
            // fails if the tree's menu has none, or more than one, with that name.
            using (TreeCommandTargetState.Scope(TreeCommandTarget.Resolve(tree)))
                tree.ContextMenuStrip.Items.OfType<ToolStripMenuItemWithCommand>().Single(item => item.Command?.Name == name).Command.Execute();
        }

        /// <summary>Types the label of the node being edited and presses Enter.</summary>
        private static void Edit(TreeviewAsset tree, TreeNode node, string label)
        {
            // Asserts that the edit started, so a command that began no edit fails here rather
            // than on a stray text box.
            Assert.True(node.IsEditing);
            // The visible TextBox among the tree's children is the edit box that belongs to the
            // node.
            tree.Controls.OfType<TextBox>().Single(box => box.Visible).Text = label;
            // EndEdit(false) ends the edit without cancelling it, so the typed label is committed.
            node.EndEdit(false);
        }

        /// <summary>A new catalog at the top level, through the tree's menu; its label is being edited.</summary>
        private static Catalog NewCatalog(TreeviewAsset tree, CommandNames name = CommandNames.NewCatalog)
        {
            // With no node selected, the new catalog is added at the top level.
            tree.SelectedNode = null;
            tree.SelectedNodes = new ShellTreeNode[0];
            Run(tree, name);
            // The node still in label edit is the new one.
            return tree.Nodes.OfType<Catalog>().Single(catalog => catalog.IsEditing);
        }

        /// <summary>
        /// Found by name anywhere in the form, whichever tab is shown.
        /// </summary>
        private static TreeviewAsset Categories(MainForm form) => (TreeviewAsset)form.Controls.Find("TexturesFavorites", true).Single();

        /// <summary>
        /// Depth-first, each parent before its children, across the whole control tree.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));

        private static string[] Names(MainForm form) =>
            form.ExplorerFilesList.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();

        /// <summary>A folder with a picture and a subfolder with another, inside a new folder (see MainWindowTests.Assets).</summary>
        private static string Folder(string name)
        {
            // Layout: <new>/assets/wood.png and <new>/assets/sub/grass.png. The subfolder's file
            // shows only when subfolder files are listed.
            var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder(name), "assets")).FullName;
            TestFiles.Png(dir, "wood.png", Color.SaddleBrown);
            TestFiles.Png(Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName, "grass.png", Color.Green);
            return dir;
        }
    }
}
