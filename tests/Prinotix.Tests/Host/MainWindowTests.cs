using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.MaxBindings.Plugin;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The plug-in's main window as the host example starts it (the installer's data files, then
    /// <c>new MainForm(51)</c>, shown), and the browse jobs through its own tree, list and boxes.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void HostStart_OpensTheMainWindowWithItsExplorerTreesAndMenus()
        {
            Ui.Run(() =>
            {
                HostTests.ForgetLoadedRenderers();
                using var form = MainWindow.Open();

                // The panels ask the host for its renderer classes: its scanline renderer takes the host's class name.
                Assert.Equal("Default_Scanline_Renderer", PluginManager.Instance.Renderers.Single(renderer => renderer.RenderFlags == RenderFlags.Scanline).ClassName);
                var header = form.HeaderMenu.MenuStrip;
                Assert.True(header.Height > 0 && header.Width > header.Height);
                Assert.Equal(new[] { "File", "Tools", "Customize", "Help" }, header.Items.Cast<ToolStripItem>().Select(item => item.Text));
                // File opens the shown list's menu, once the window is shown.
                Assert.Same(form.ExplorerFilesList.ContextMenuStrip, ((HeaderMenuItem)header.Items[0]).DropDown);
                Assert.NotEmpty(form.ExplorerFilesList.ContextMenuStrip.Items);

                Assert.Same(form.ExplorerFilesList, form.CurrentList);
                Assert.Equal(new[] { AssetCategory.Models, AssetCategory.Materials, AssetCategory.Textures, AssetCategory.IES },
                    form.CategoryInfoDictionary.Keys.OrderBy(category => category).ToArray());
                // A new settings folder opens the folder tree beside the list.
                Assert.True(form.CurrentTreeView.Visible && form.CurrentTreeView.Height > 100);
                Assert.True(File.Exists(form.PluginContext.Paths.DataBasePath));
            });
        }

        [Fact]
        public void HostStart_ImportsTheDefaultIconsAndStartsTheIconIndex()
        {
            Ui.Run(() =>
            {
                // The product's default icons, not shipped here: a set of one icon made for the test.
                global::Host.Program.Install(Product.Plugin.ProjectManager_3);
                var defaults = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets", "defaultIcons.db");
                var set = "Defaults " + Guid.NewGuid().ToString("N");
                Assert.True(new Manager.ColorProvider.ColorProvider(new Manager.ColorProvider.Connectors.SQLiteConnector(defaults), 2).StoreSvgToDatabase(set, "test",
                    new System.Collections.Generic.List<Manager.ColorProvider.IconsLoader.IconData> { new() { Name = "star", Data = "<svg xmlns=\"http://www.w3.org/2000/svg\"/>" } }));
                // The AI tray's program counts the AI engine as installed; it is made once the window has started, so that
                // no embedding scanner runs beside the other tests.
                var tray = Path.Combine(Prinotix.Shared.AssetAI.Constants.RootPath, "bin", "Prinotix.AssetAI.Tray.exe");
                try
                {
                    using var form = MainWindow.Open();
                    var colors = form.TreeNodesData.ColorProvider;
                    colors.RemoveFont(Assert.Single(colors.IconsLoader.GetFonts(false), font => font.Name == set).ID);
                    Directory.CreateDirectory(Path.GetDirectoryName(tray));
                    File.WriteAllText(tray, string.Empty);
                    Assert.True(Manager.Controls.ToolMenuStrip.IconAiIndex.IsAvailable);
                }
                finally
                {
                    File.Delete(defaults);
                    File.Delete(tray);
                }
            });
        }

        [Fact]
        public void DroppedFolder_IsBrowsedWithThumbnailsAndKeptInTheCatalogue()
        {
            Ui.Run(() =>
            {
                var dir = Assets("browse");
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var list = form.ExplorerFilesList;
                // The window's handler shows the loading in the status bar, which only the window's thread may touch.
                var cacheStarts = new System.Collections.Generic.List<System.Threading.Thread>();
                list.CacheStart += (sender, e) => cacheStarts.Add(System.Threading.Thread.CurrentThread);

                var node = MainWindow.Drop(tree, dir);
                Ui.Pump(20000, () => list.Items.Count == 2 && list.Items.Cast<ListItemBase>().All(item => item.HasRealThumbnail));
                // The items' catalogue data loads after the list's own previews, and loads the previews it keeps.
                Ui.Pump(5000, () => cacheStarts.Count > 1);
                Assert.True(cacheStarts.Count > 1, "the catalogue data did not load the previews");
                Assert.All(cacheStarts, thread => Assert.Same(System.Threading.Thread.CurrentThread, thread));

                Assert.Same(node, tree.SelectedNode);
                Assert.Equal(dir, list.CurrentNode.NodeShell.ParsingName);
                Assert.Equal(new[] { "grass.png", "wood.png" }, list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(name => name));
                Assert.All(list.Items.Cast<ListItemBase>(), item => Assert.True(item.HasRealThumbnail));

                // The catalogue gives the folder back to a tree it fills.
                var stored = new TreeviewAsset(form.Plugin, AssetCategory.Textures);
                form.PluginContext.DataBase.FillTreeView(stored);
                Assert.Contains(stored.Nodes.Cast<TreeNode>(), stored => stored.Name == dir);
            });
        }

        [Fact]
        public void FilterBox_ShowsOnlyTheItemsWhoseNamesHoldItsText()
        {
            Ui.Run(() =>
            {
                var dir = Assets("filter");
                using var form = MainWindow.Open();
                MainWindow.Drop(MainWindow.Textures(form), dir);
                var list = form.ExplorerFilesList;
                Ui.Pump(20000, () => list.Items.Count == 2);

                form.ExplorerUtilityToolStrip.TextBoxFilter.Text = "wood";
                Ui.Pump(20000, () => list.Items.Count == 1);
                Assert.Equal(new[] { "wood.png" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));

                form.ExplorerUtilityToolStrip.TextBoxFilter.Text = string.Empty;
                Ui.Pump(20000, () => list.Items.Count == 2);
                Assert.Equal(2, list.Items.Count);
            });
        }

        [Fact]
        public void TextureTypeFilter_HidesTheUntickedTypeWithNoTreeNodeSelected()
        {
            Ui.Run(() =>
            {
                var dir = Assets("texturetypes");
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                MainWindow.Drop(tree, dir);
                var list = form.ExplorerFilesList;
                Ui.Pump(20000, () => list.Items.Count == 2);
                tree.SelectedNode = null;

                var types = MainWindowFileTests.Field<ToolStripDropDownItem>(form.ExplorerUtilityToolStrip, typeof(Manager.Controls.ToolMenuStrip.ExplorerToolStrip), "explorerTexturesFilter");
                types.ShowDropDown();
                // What a click on the menu's item raises.
                typeof(ToolStripDropDownItem).GetMethod("OnDropDownItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(types, new object[] { new ToolStripItemClickedEventArgs(types.DropDownItems[".png"]) });
                Ui.Pump(20000, () => list.Items.Count == 0);
                Assert.Empty(list.Items);
                // Ticked again, so the saved type filter of the tests that follow is the default.
                typeof(ToolStripDropDownItem).GetMethod("OnDropDownItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(types, new object[] { new ToolStripItemClickedEventArgs(types.DropDownItems[".png"]) });
                Ui.Pump(20000, () => list.Items.Count == 2);
            });
        }

        [Fact]
        public void SearchBox_FindsTheFilesOfTheCatalogueFolderByName()
        {
            Ui.Run(() =>
            {
                var dir = Assets("search");
                using var form = MainWindow.Open();
                MainWindow.Drop(MainWindow.Textures(form), dir);
                var list = form.ExplorerFilesList;
                Ui.Pump(20000, () => list.Items.Count == 2);

                // Typing searches at once (the default): the search looks in the selected folder.
                form.ExplorerNavigationPanel.TextBoxSearch.Text = "grass";
                Ui.Pump(20000, () => list.Items.Count == 1);
                Assert.Equal(new[] { Path.Combine(dir, "grass.png") }, list.Items.Cast<ListViewItem>().Select(item => item.Name));
            });
        }

        [Fact]
        public void TargaPicture_ShowsItsThumbnailInTheList()
        {
            Ui.Run(() =>
            {
                // An 8 x 8 red Targa (24 bits, uncompressed), which System.Drawing does not read and the host does.
                var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder("targa"), "assets")).FullName;
                var targa = new byte[18 + 8 * 8 * 3];
                targa[2] = 2;
                targa[12] = targa[14] = 8;
                targa[16] = 24;
                for (var at = 18 + 2; at < targa.Length; at += 3)
                    targa[at] = 255;
                File.WriteAllBytes(Path.Combine(dir, "red.tga"), targa);
                using var form = MainWindow.Open();
                MainWindow.Drop(MainWindow.Textures(form), dir);
                var list = form.ExplorerFilesList;
                Ui.Pump(20000, () => list.Items.Count == 1 && ((ListItemBase)list.Items[0]).Thumbnail != null);

                var thumbnail = (Bitmap)((ListItemBase)list.Items[0]).Thumbnail;
                Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(thumbnail.Width / 2, thumbnail.Height / 2).ToArgb());
            });
        }

        /// <summary>
        /// A folder of two pictures and a scene, inside a new folder: the list watches the shown folder's parent
        /// with its subfolders, and Mono's watcher overflows its stack on a large tree such as the shared temp folder.
        /// </summary>
        private static string Assets(string name)
        {
            var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder(name), "assets")).FullName;
            TestFiles.Png(dir, "wood.png", Color.SaddleBrown);
            TestFiles.Png(dir, "grass.png", Color.Green);
            File.WriteAllText(Path.Combine(dir, "chair.max"), string.Empty);
            return dir;
        }
    }

    /// <summary>The main window as the host example opens it, and what a user does on it.</summary>
    internal static class MainWindow
    {
        public static MainForm Open(Product.Plugin plugin = Product.Plugin.ProjectManager_3)
        {
            global::Host.Program.Install(plugin);
            var form = new MainForm((int)plugin);
            form.Show();
            // Shown gives the lists their menus.
            Ui.Pump(30000, () => form.ExplorerFilesList.ContextMenuStrip != null);
            return form;
        }

        /// <summary>Selects the Textures tab as a click on it does.</summary>
        public static TreeviewAsset Textures(MainForm form) => Tab(form, AssetCategory.Textures);

        /// <summary>Selects a category's tab as a click on it does (the window opens on the tab it closed on).</summary>
        public static TreeviewAsset Tab(MainForm form, AssetCategory category)
        {
            var tabs = (TabControl)form.Controls.Find("CategoryTabs", true).Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => Equals(page.Tag, category));
            Ui.Pump(10000, () => form.CurrentTreeView?.Type == category);
            return form.CurrentTreeView;
        }

        /// <summary>Drops a folder from the file manager below the tree's nodes, and selects its new node.</summary>
        public static TreeNode Drop(TreeviewAsset tree, string folder)
        {
            var point = tree.PointToScreen(new Point(10, tree.Height - 10));
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { folder }), 0, point.X, point.Y,
                DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.Copy);
            Ui.Raise(tree, "OnDragDrop", drop);
            var node = tree.Nodes.Cast<TreeNode>().Single(added => added.Name == folder);
            tree.SelectedNode = node;
            return node;
        }
    }
}
