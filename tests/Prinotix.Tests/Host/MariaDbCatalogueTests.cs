/*
 * Drives the main window against a MariaDB catalogue. Each test first runs InstallOnMariaDb, which
 * writes the settings file that points the plug-in at the tests' MariaDB server. It then opens the
 * window inside Ui.Run, with ApiTests.AnswerMessageBoxes active for any message box. The first
 * test checks the connector that was chosen, adds a folder and a file comment, and reopens the
 * window to read both back from the database. The second test toggles the shared colour and icon
 * store in the gear panel and checks that the tree node's colour and icon switch between the local
 * and shared values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.DataBase;
using Prinotix.Manager;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;
using Prinotix.Tests.Browser;
using Prinotix.Tests.Database;
using Xunit;

namespace Prinotix.Tests.Host
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>The main window on a MariaDB catalogue, chosen by the settings the installer leaves for its first start.</summary>
    public class MariaDbCatalogueTests
    {
        [Fact]
        public void TheWindowStartsOnMariaDb_AndAFolderAddedAndAFileCommentedAreThereWhenItStartsAgain()
        {
            // A plug-in of its own: the other tests' windows keep their SQLite catalogues.
            const Product.Plugin plugin = Product.Plugin.ModelsManager_2;
            // A fresh folder for each run, holding one file whose content comes from
            // MainWindowFileTests.Chair, so the drop below has a known file to catalogue.
            var folder = TestFiles.NewFolder("mariadb-catalogue");
            var chair = Path.Combine(folder, "chair.max");
            File.WriteAllText(chair, MainWindowFileTests.Chair);
            // Installation must come before MainWindow.Open, because the settings file it writes
            // is what selects MySQL as the SQL type when the window starts.
            InstallOnMariaDb(plugin);

            Ui.Run(() =>
            {
                // A warning at the start (an older MariaDB than the plug-in asks for) is answered as a user would.
                using var answer = ApiTests.AnswerMessageBoxes(new List<string>());

                // First session: the window records the folder and the comment, and is disposed
                // before the second Open, which then has to read them back from the catalogue.
                using (var form = MainWindow.Open(plugin))
                {
                    // SQLType.MySQL and the MySqlConnector are what the MySql entry in the
                    // settings gives; a SQLite catalogue here would mean the settings were not
                    // read.
                    Assert.Equal(SQLType.MySQL, form.PluginContext.SQLType);
                    Assert.IsType<VelroRen.Core.Connectors.MySqlConnector>(form.PluginContext.DataBase.GetDbService().DbConnector);
                    MainWindow.Drop(form.CurrentTreeView, folder);
                    // The file list fills after the drop, so messages are pumped, with 10000 as
                    // the limit, until it holds an item; this keeps the comment step off an empty
                    // list.
                    Ui.Pump(10000, () => form.ExplorerFilesList.Items.Count > 0);
                    MainWindowFileTests.Comment(form, "chair.max", "Worn leather");
                }

                // Second session: nothing carries over from the first window except what the
                // catalogue stored.
                using (var form = MainWindow.Open(plugin))
                {
                    // Nodes.Find with false searches only the root nodes, by key; the dropped
                    // folder's node is keyed by its path, so exactly one match is expected.
                    var found = form.CurrentTreeView.Nodes.Find(folder, false).Cast<FolderBase>();
                    // A DbIndex above zero shows the folder node was loaded with a database row
                    // id.
                    Assert.True(Assert.Single(found).DbIndex > 0);
                    var catalogue = form.PluginContext.DataBase;
                    // The file's row id is looked up by its full path in the filedata table, and
                    // its UserComment column is then read as a string.
                    var row = catalogue.GetDbService().GetDataItemID(chair, VelroRen.Core.Types.Tables.filedata);
                    Assert.Equal("Worn leather", catalogue.GetItemData<string>(row, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.UserComment));
                }
            });
        }

        [Fact]
        public void UseSharedColorsTickedInTheGearPanel_TakesTheFoldersColourAndIconFromTheSharedStoreAtOnce_AndUntickedTheLocalOnes()
        {
            const Product.Plugin plugin = Product.Plugin.ModelsManager_2;
            // CreateDirectory returns the innermost "sub" folder, and its Parent is "assets". That
            // parent is what gets dropped, so the tree node has exactly one child to colour.
            var folder = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder("shared-colours"), "assets", "sub")).Parent.FullName;
            // SVG files for the icon picker, supplied when the palette's add-SVG action asks for
            // files.
            var svgs = MainWindowIconTests.Svgs("shared-icons");
            InstallOnMariaDb(plugin);

            Ui.Run(() =>
            {
                using var answer = ApiTests.AnswerMessageBoxes(new List<string>());
                using var form = MainWindow.Open(plugin);
                var node = MainWindow.Drop(form.CurrentTreeView, folder);
                node.Expand();
                // Single asserts that the expanded folder shows exactly one child.
                var sub = (FolderBase)node.Nodes.Cast<TreeNode>().Single();
                form.CurrentTreeView.SelectedNode = sub;
                // The palette opened on the subfolder, a colour of its second row (Cyan, Blue, …) picked, and the palette closed.
                void Pick(int column, Action<NodeColorsPanel> before = null)
                {
                    // Each Pick opens a new palette on the selected node. The optional callback
                    // runs before a colour is clicked, which is where icons are added or checked.
                    var palette = MainWindowTreeTests.Palette(form);
                    before?.Invoke(palette);
                    var grid = palette.Controls.OfType<Manager.Forms.ColorGridControl>().Single().Controls.OfType<DataGridView>().Single();
                    // Row 1 is the palette's second row. The click goes to the centre of the cell
                    // so it lands inside it whatever the cell size.
                    var cell = grid.GetCellDisplayRectangle(column, 1, false);
                    MainWindowTreeTests.Click(grid, cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
                    palette.ButtonClose.PerformClick();
                }
                // Set inside the first Pick's callback to the id of the activated icon; the node's
                // ImageKey is that id as a string.
                long icon = 0;
                Pick(1, palette =>
                {
                    MainWindowIconTests.Answer(svgs, () => MainWindowIconTests.Manage(palette, Resources.NodeColorsPanel_AddSvg));
                    icon = MainWindowIconTests.Activate(MainWindowIconTests.Icons(palette).Items[0]);
                });
                // The local colour index, kept for comparison after switching back from the shared
                // store.
                var local = sub.ColorIndex;
                Assert.NotEqual(0, local);
                Assert.Equal(icon.ToString(), sub.ImageKey);
                // The gear button is clicked before and after each change of the check box,
                // opening and closing the settings panel around it.
                var gear = ((ToolStrip)form.Controls.Find("treeSettingsToolStrip", true).Single()).Items["buttonSettings"];
                gear.PerformClick();
                var shared = (Prinotix.Forms.CheckBox)form.Controls.Find("checkBoxUseSharedColorsIcons", true).Single();

                // The node is read straight after this assignment, with no pump, so the switch has
                // to happen while Checked is being set.
                shared.Checked = true;
                // The shared store holds no colour, icon or icon set yet: the local icon's picture goes from the tree too.
                Assert.Equal(0, sub.ColorIndex);
                Assert.Equal(sub.DefaultImageKey, sub.ImageKey);
                // The image list itself loses the icon's entry, not only the node's key.
                Assert.False(sub.TreeView.ImageList.Images.ContainsKey(icon.ToString()));
                gear.PerformClick();
                // Under the shared store the palette's icon list starts empty. Column 2 is picked
                // so the shared colour differs from the local one taken from column 1.
                Pick(2, palette => Assert.Empty(MainWindowIconTests.Icons(palette).Items));
                Assert.NotEqual(local, sub.ColorIndex);
                gear.PerformClick();
                // Unticking returns to the local store, where the colour index and icon key set
                // earlier must come back unchanged.
                shared.Checked = false;
                gear.PerformClick();
                Assert.Equal(local, sub.ColorIndex);
                Assert.Equal(icon.ToString(), sub.ImageKey);
            });
        }

        /// <summary>What the installer leaves for the plug-in's next start: the catalogue on the tests' MariaDB.</summary>
        private static void InstallOnMariaDb(Product.Plugin plugin)
        {
            // Host.Program.Install lays the plug-in down first, and the common settings file is
            // overwritten after it, so this order matters.
            global::Host.Program.Install(plugin);
            // The INI keeps update=true under [install] and sets [DataBase] SQLType=MySql with the
            // MariaDb fixture's host, port, user and password.
            File.WriteAllText(new PluginPaths(plugin, MaxOps.MaxScript.MaxVersion).CommonSettingsIniFile,
                $"[install]\nupdate=true\n[DataBase]\nSQLType=MySql\nHost={MariaDb.Host}\nPort={MariaDb.Port}\nUser={MariaDb.User}\nPassword={MariaDb.Password}\n");
        }
    }
}
