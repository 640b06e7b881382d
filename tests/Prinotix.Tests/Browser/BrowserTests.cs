/*
 * Tests of the asset browser, each run inside Ui.Run. Ui.Run installs a synchronization context
 * that posts work to a hidden control, so background results and continuations reach the test
 * thread only while Ui.Pump calls Application.DoEvents. Most tests build a Window, whose
 * constructor first calls Context() so the plug-in context and its settings folder exist before
 * the tree is made. A test then fills a fresh temp folder from TestFiles, navigates the list or
 * starts a search, and pumps until a condition holds or a timeout passes. It then checks list
 * items, history, search results, status labels or the catalogue's connector. All of them use one
 * plug-in, and PluginContext.Get hands back the context already made in the process, so later
 * tests reuse the first one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Microsoft.WindowsAPICodePack.Shell;
using OpenMcdf;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO.WinApi;
using Prinotix.Manager;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using Prinotix.MaxOps;
using Prinotix.Shared;
using Prinotix.Tests.Database;
using Xunit;
using SearchFlags = Prinotix.Configuration.SearchFlags;

namespace Prinotix.Tests.Browser
{
    /// <summary>
    /// The asset browser as the plug-in's main window joins it: the plug-in's context, a list and its tree,
    /// the address bar, the searches and the status panel, on a window of their own.
    /// </summary>
    public class BrowserTests
    {
        /// <summary>
        /// Every context, path, list and search here is for this one plug-in, so all tests in the
        /// process work on the same context and catalogue.
        /// </summary>
        private const Product.Plugin Plugin = Product.Plugin.ProjectManager_3;

        [Fact]
        public void PluginContext_MakesItsSettingsAndSQLiteCatalogueInANewSettingsFolder()
        {
            // The body runs with the marshalling context installed, so anything the catalogue
            // posts back comes to this thread while the body pumps.
            Ui.Run(() =>
            {
                // Creates the settings folder only if no context exists yet, so the first context
                // starts from an empty folder and writes its own files there.
                var context = Context();

                Assert.Equal(SQLType.SQLite, context.SQLType);
                // GetFullPath puts the settings path in the same form GetDirectoryName returns, so
                // the check holds only if the database file sits directly in the settings folder.
                Assert.Equal(Path.GetFullPath(context.Paths.Settings), Path.GetDirectoryName(context.Paths.DataBasePath));
                Assert.True(File.Exists(context.Paths.DataBasePath));
                Assert.True(File.Exists(context.Paths.ConfigFile));
                // Tables.None means the service found no expected table missing once the context
                // was made.
                Assert.Equal(VelroRen.Core.Types.Tables.None, context.DataBase.GetDbService().GetMissingTableNames());
            });
        }

        [Fact]
        public void ShellListView_ListsTheFilesOfAFolderWithTheirColumns()
        {
            Ui.Run(() =>
            {
                // Three kinds of file, so each gets its own type column: a real PNG, an empty
                // compound file named .max and a material library saved through the host's core
                // interface.
                var dir = TestFiles.NewFolder("browse");
                TestFiles.Png(dir, "wood.png", System.Drawing.Color.SaddleBrown);
                using (RootStorage.Create(Path.Combine(dir, "chair.max"))) { }
                var core = GlobalInterface.Instance.UtilGetCOREInterface9();
                core.SaveMaterialLib(Path.Combine(dir, "woods.mat"), core.MaterialLibrary);

                var window = new Window();
                // The list fills after Navigate returns; the pump lets the posted results reach
                // it.
                window.List.Navigate(new SystemFolder(ShellObject.FromParsingName(dir)));
                Ui.Pump(300);

                // Maps each item's name to all its sub-item texts. Sub-item 0 is the name, so
                // indices 1 to 3 are type, path and size, in the order the Window adds its
                // columns.
                var rows = window.List.Items.Cast<ListViewItem>().ToDictionary(item => item.Text, item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray());
                // The keys are sorted here, so the list's own sort order plays no part in the
                // check.
                Assert.Equal(new[] { "chair.max", "wood.png", "woods.mat" }, rows.Keys.OrderBy(name => name));
                // A .max file gets its own item class, not a plain list item.
                Assert.IsType<MaxFileListItem>(window.List.Items.Cast<ListViewItem>().Single(item => item.Text == "chair.max"));
                // The size column is the byte count plus " bytes": a 120-byte file reads "120
                // bytes".
                Assert.Equal(new[] { "PNG File", dir, new FileInfo(Path.Combine(dir, "wood.png")).Length + " bytes" }, rows["wood.png"].Skip(1).Take(3));
                Assert.Equal("MAX File", rows["chair.max"][1]);
                Assert.Equal("MAT File", rows["woods.mat"][1]);
                window.Close();
            });
        }

        [Fact]
        public void ShellListView_ReportsItemsAddedJustBeforeOthersAreRemoved()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("swap");
                TestFiles.Png(dir, "wood.png", System.Drawing.Color.SaddleBrown);
                var window = new Window();
                window.List.Navigate(new SystemFolder(ShellObject.FromParsingName(dir)));
                // The longer pump makes sure wood.png is listed before it is looked up and removed
                // below. The handler is attached only afterwards, so the first listing is never
                // counted as an addition.
                Ui.Pump(600);
                var added = new System.Collections.Generic.List<string>();
                window.List.ItemsChanged += (sender, e) =>
                {
                    if (e.Type == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                        added.AddRange(e.Items.Select(item => item.Text));
                };

                // A new picture is shown and the old one taken away within the list's wait: the new one is still reported.
                TestFiles.Png(dir, "stone.png", System.Drawing.Color.Gray);
                // Adding by hand and removing straight after puts an add and a remove into the
                // list's same pending batch.
                window.List.Items.Add(window.List.CreateListItem(Path.Combine(dir, "stone.png")));
                window.List.Items.Cast<ListItemBase>().Single(item => item.Text == "wood.png").Remove();
                // Returns as soon as an addition is reported, or after one second at most.
                Ui.Pump(1000, () => added.Count > 0);

                // Exactly one name must be reported: the new file, and nothing from the removal.
                Assert.Equal(new[] { "stone.png" }, added);
                window.Close();
            });
        }

        [Fact]
        public void AddressComboBox_NavigatesAndHistoryGoesBack()
        {
            Ui.Run(() =>
            {
                var root = TestFiles.NewFolder("address");
                var models = Directory.CreateDirectory(Path.Combine(root, "models")).FullName;
                File.WriteAllText(Path.Combine(models, "chair.max"), string.Empty);
                File.WriteAllText(Path.Combine(root, "readme.txt"), string.Empty);

                var window = new Window();
                var history = new History();
                // Each navigation with a target is recorded with the node left, the node entered
                // with its tree, and the selection, so a later step back can restore them.
                window.List.BeforeNavigate += (sender, e) =>
                {
                    if (e.NextNode != null)
                        history.HistoryNavigate(window.List, e.PrevNode, new History.PathInfo(e.NextNode, (TreeViewBase)e.NextNode.TreeView), e.SelectedIndices);
                };
                // The address bar's navigation drives the list, and each finished list navigation
                // updates the crumbs (next line), so the two stay in step.
                window.Address.Navigate += (sender, e) => window.List.Navigate(new SystemFolder(e.Node.NodeShell));
                window.List.NavigationComplete += (sender, e) => window.Address.UpdateNode(window.List.CurrentNode);
                // The test folder becomes the tree's root, so FindNodeByName can find the models
                // subfolder under it.
                window.Tree.Nodes.Add(new SystemFolder(ShellObject.FromParsingName(root)));
                window.List.Navigate((FolderBase)window.Tree.FindNodeByName(window.Tree.Nodes, models));
                Ui.Pump(300);

                // A click on the address's parent folder.
                var parent = window.Address.Controls.OfType<Crumb>().Single().Controls.OfType<CrumbElement>().Single(element => element.Text == Path.GetFileName(root));
                // Moves the real cursor to the same point the event reports: x 4, at half the
                // element's height.
                Cursor.Position = parent.PointToScreen(new System.Drawing.Point(4, parent.Height / 2));
                // OnMouseDown is called through reflection because the test sends no window
                // messages.
                Ui.Raise(parent, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 4, parent.Height / 2, 0));
                Ui.Pump(300);
                Assert.Equal(root, window.List.CurrentNode.NodeShell.ParsingName);
                // The root holds readme.txt and the models folder, but only the file is expected
                // as an item.
                Assert.Equal(new[] { "readme.txt" }, window.List.Items.Cast<ListViewItem>().Select(item => item.Text));

                // Steps back to the newest Back entry with true. The folder being left, the root,
                // then appears in Forward, as checked below.
                history.HistoryNavigate(window.List, history.Back.First(), true);
                Ui.Pump(300);
                Assert.Equal(models, window.List.CurrentNode.NodeShell.ParsingName);
                Assert.Equal(new[] { "chair.max" }, window.List.Items.Cast<ListViewItem>().Select(item => item.Text));
                Assert.Equal(root, history.Forward.Single().ShellPath);
                window.Close();
            });
        }

        [Fact]
        public void SearchTreeAndAssetSearch_FindFilesByName()
        {
            Ui.Run(() =>
            {
                var root = TestFiles.NewFolder("search");
                var oak = Directory.CreateDirectory(Path.Combine(root, "textures", "oak")).FullName;
                // Empty files are enough because the search below matches file names only.
                foreach (var file in new[] { Path.Combine(root, "wood.png"), Path.Combine(oak, "wood_dark.png"), Path.Combine(oak, "stone.png") })
                    File.WriteAllText(file, string.Empty);

                var window = new Window();
                var rootNode = new SystemFolder(ShellObject.FromParsingName(root));
                window.Tree.Nodes.Add(rootNode);
                // A textures search over the tree that holds the root node.
                var search = new SearchTree(AssetCategory.Textures, window.Tree);
                var found = new System.Collections.Generic.List<string>();
                var done = false;
                // The list is locked because FoundItems may be raised from the search's own
                // thread.
                search.FoundItems += (sender, e) => { lock (found) found.AddRange(e.FoundItems.Cast<FileFindData>().Select(file => file.Path)); };
                search.Completed += (sender, e) => done = true;
                // "wood" with FileName and AND matches wood.png and oak/wood_dark.png, but not
                // stone.png.
                search.StartSearch(Plugin, new ShellTreeNode[] { rootNode }, new[] { "wood" }, SearchFlags.FileName | SearchFlags.AND);
                // Waits up to 20 seconds, ending once Completed has set done.
                Ui.Pump(20000, () => done);
                Assert.Equal(new[] { Path.Combine(oak, "wood_dark.png"), Path.Combine(root, "wood.png") }, found.OrderBy(path => path));

                // Searches the root for the exact name stone.png. The results are read as soon as
                // Start returns.
                var assetSearch = new AssetSearch(Plugin, new[] { root }, new[] { "stone.png" }, true);
                assetSearch.Start(window);
                Assert.Equal(new[] { Path.Combine(oak, "stone.png") }, assetSearch.FoundFiles.Select(file => file.Path));
                // Cancel stays false when the search ran to its end.
                Assert.False(assetSearch.Cancel);
                window.Close();
            });
        }

        [Fact]
        public void StatusData_ShowsTheDetailsOfTheFocusedFile()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("status");
                // 64 by 48 pixels, so the asset label's size lines can be checked against known
                // numbers.
                var picture = TestFiles.Png(dir, "wood.png", System.Drawing.Color.SaddleBrown, 64, 48);
                File.WriteAllText(Path.Combine(dir, "chair.max"), string.Empty);

                var window = new Window();
                // Docked below the list and 250 pixels high, so its labels have room to lay out.
                var status = new StatusData { Dock = DockStyle.Bottom, Height = 250 };
                window.Controls.Add(status);
                window.List.Navigate(new SystemFolder(ShellObject.FromParsingName(dir)));
                // Binds the panel to this list in the textures category before the listing has
                // arrived.
                status.UpdateCurrentList(window.List, AssetCategory.Textures);
                Ui.Pump(300);

                var wood = window.List.Items.Cast<ListViewItem>().Single(item => item.Text == "wood.png");
                // Focus and selection are both set, as a click would set them, and then the panel
                // is asked to refresh.
                window.List.FocusedItem = wood;
                wood.Selected = true;
                status.UpdateStatusDataPanel();
                var label = status.Controls.Find("labelFileInfo", true).Single();
                // The label fills later; waits up to ten seconds for it to start with the file
                // name.
                Ui.Pump(10000, () => label.Text.StartsWith("wood.png"));

                // Lines of the file label: name first, then type, with the size on the last line.
                var fileInfo = label.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal(new[] { "wood.png", "PNG File" }, fileInfo.Take(2));
                Assert.Equal(new FileInfo(picture).Length + " bytes", fileInfo.Last());
                var assetInfo = status.Controls.Find("labelAssetInfo", true).Single().Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // The asset label's first two lines are the width and the height.
                Assert.Equal(new[] { "64 px", "48 px" }, assetInfo.Take(2));
                var strip = status.Controls.Find("StatusStripExplorer", true).OfType<StatusStrip>().Single().Items;
                Assert.Equal("wood.png", strip["StatusName"].Text);
                Assert.Equal(picture, strip["StatusLocation"].Text);
                window.Close();
            });
        }

        [Fact]
        public void DataBaseSettings_SwitchesTheCatalogueToMariaDbAndBack()
        {
            Ui.Run(() =>
            {
                var context = Context();
                // Points the config at the test MariaDB server before switching, since
                // ChangeDataBaseType connects with these values.
                context.Config.DataBase.Host = MariaDb.Host;
                context.Config.DataBase.Port = MariaDb.Port;
                context.Config.DataBase.User = MariaDb.User;
                context.Config.DataBase.Password = MariaDb.Password;
                try
                {
                    Assert.True(DataBaseSettings.ChangeDataBaseType(context, SQLType.MySQL, true));
                    Assert.Equal(SQLType.MySQL, context.SQLType);
                    Assert.IsType<VelroRen.Core.Connectors.MySqlConnector>(context.DataBase.GetDbService().DbConnector);
                    // A row added through the plug-in's database must be found again by its path
                    // on the server.
                    var id = context.DataBase.AddFile("/models/chair.max");
                    Assert.True(id > 0);
                    Assert.Equal(id, context.DataBase.GetDbService().GetDataItemID("/models/chair.max"));
                }
                finally
                {
                    // Switching back in finally keeps later tests on SQLite even if an assertion
                    // above fails.
                    Assert.True(DataBaseSettings.ChangeDataBaseType(context, SQLType.SQLite, true));
                }
                Assert.Equal(SQLType.SQLite, context.SQLType);
                Assert.IsType<VelroRen.Core.Connectors.SQLiteConnector>(context.DataBase.GetDbService().DbConnector);
                // The SQLite catalogue never got this path, so a null here shows the switch really
                // changed the store.
                Assert.Null(context.DataBase.GetDbService().GetDataItemID("/models/chair.max"));
            });
        }

        /// <summary>The plug-in's context, made once, in a new settings folder (which the installer makes).</summary>
        private static PluginContext Context()
        {
            // The settings paths depend on both the plug-in and the host's version.
            var paths = new PluginPaths(Plugin, MaxScript.MaxVersion);
            if (PluginContext.GetExisting(Plugin) == null)
            {
                // Holds because DataHome gives each test run a new data folder, so the first
                // context always meets a folder that does not yet exist.
                Assert.False(Directory.Exists(paths.Settings));
                Directory.CreateDirectory(paths.Settings);
            }
            // After the first call Get returns the context it already made, so later calls skip
            // the folder check above.
            return PluginContext.Get(Plugin);
        }

        /// <summary>A window with the browser's tree, list (with the explorer's columns) and address bar.</summary>
        private sealed class Window : Form
        {
            public readonly ShellListView List = new ShellListView(Plugin) { Dock = DockStyle.Fill };
            public readonly TreeviewAsset Tree;
            public readonly AddressComboBox Address = new AddressComboBox { Dock = DockStyle.Top };

            public Window()
            {
                // Runs before the tree is made. The List field, though, was already initialised
                // before this body starts.
                Context();
                Tree = new TreeviewAsset(Plugin, AssetCategory.Textures) { ListView = List, Dock = DockStyle.Left };
                // This order fixes the sub-item indices the tests read: 1 type, 2 path, 3 size, 4
                // modified date.
                List.Columns.AddRange(new ColumnHeader[]
                {
                    new ListViewColumn(List), new ListViewColumn(List, ListColumnType.FileType), new ListViewColumn(List, ListColumnType.Path),
                    new ListViewColumn(List, ListColumnType.FileSize), new ListViewColumn(List, ListColumnType.ModifiedDate),
                });
                // Details view, so the columns and their sub-items are shown.
                List.View = ListViewType.Details;
                Size = new System.Drawing.Size(900, 600);
                // Docking follows the reverse of the order of adding: Address takes the full top,
                // Tree the left below it, and List fills the rest.
                Controls.Add(List);
                Controls.Add(Tree);
                Controls.Add(Address);
                // Shown at once, so the controls have handles before a test navigates.
                Show();
            }
        }
    }

    /// <summary>
    /// Runs a test's windows as the host runs the plug-in's: work posted to the window thread (a background worker's
    /// report, an awaited continuation) comes back through its message loop. Mono would hand it to the first window
    /// thread of the process, which may be another test's, and xunit's own context would wait for the catalogue's
    /// never-ending listener.
    /// </summary>
    internal static class Ui
    {
        public static void Run(Action body)
        {
            // The current context and the AutoInstall setting are kept, to be put back in finally.
            var previous = SynchronizationContext.Current;
            var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            // With AutoInstall off, creating the control below does not replace the context with a
            // WindowsFormsSynchronizationContext.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            var marshal = new Control();
            // Forces the handle on this thread, which BeginInvoke needs; posted work then runs in
            // this thread's message loop.
            marshal.CreateControl();
            SynchronizationContext.SetSynchronizationContext(new Context(marshal));
            try
            {
                body();
            }
            finally
            {
                // Restores the earlier context and setting. Disposing the control makes later
                // posts throw, and Context.Post catches that.
                SynchronizationContext.SetSynchronizationContext(previous);
                WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
                marshal.Dispose();
            }
        }

        /// <summary>
        /// Returns on timeout or once until yields true; without until it always waits the full
        /// time. For example, Pump(300) runs roughly fifteen rounds of DoEvents plus a 20 ms sleep.
        /// </summary>
        public static void Pump(int milliseconds, Func<bool> until = null)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // until?.Invoke() != true treats a missing condition as never met.
            while (DateTime.Now < end && until?.Invoke() != true)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Sends every post to one control's thread, whichever thread posts.
        /// </summary>
        private sealed class Context : SynchronizationContext
        {
            private readonly Control _marshal;

            public Context(Control marshal) => _marshal = marshal;

            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    // BeginInvoke queues the callback for the control's thread and returns at
                    // once, so Post never blocks the caller.
                    _marshal.BeginInvoke(callback, state);
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // The test is over: what it left running reports to no one.
                }
            }

            /// <summary>
            /// Returns the same instance, so every copy posts to the same control.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Raises a control's input event as the user's action would (for what the window system sends).</summary>
        public static void Raise(Control control, string method, EventArgs args) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
    }
}
