/*
 * Drives the main window against a real temporary folder and changes that folder from outside, as
 * another program would, to check that the file list and the folder tree follow. Each test runs on
 * the UI thread through Ui.Run and drops the folder on one tab's tree. Ui.Pump then lets the
 * window handle events until a condition holds or the time runs out. The assertions after each
 * pump check what the condition did not cover.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>The main window's list follows what other programs do in the folder it shows.</summary>
    public class MainWindowDiskTests
    {
        [Fact]
        public void BrowsedFolder_TakesFilesOtherProgramsAddAndRename()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("watched");
                var wood = TestFiles.Png(dir, "wood.png", Color.SaddleBrown);
                using var form = MainWindow.Open();
                MainWindow.Drop(MainWindow.Textures(form), dir);
                var list = form.ExplorerFilesList;
                // The first pump waits for the initial listing, so the later counts measure only
                // the outside changes.
                Ui.Pump(20000, () => list.Items.Count == 1);

                TestFiles.Png(dir, "grass.png", Color.Green);
                // Nothing tells the window about grass.png, so a count of 2 can only come from the
                // list following the folder.
                Ui.Pump(30000, () => list.Items.Count == 2);
                Assert.Equal(new[] { "grass.png", "wood.png" }, Names(list));

                // A renamed file's item takes the new path as its key.
                var oak = Path.Combine(dir, "oak.png");
                File.Move(wood, oak);
                // The wait keys on an item whose Name is the full new path, not only on the shown
                // text.
                Ui.Pump(30000, () => list.Items.Cast<ListItemBase>().Any(item => item.Name == oak));
                Assert.Equal(new[] { "grass.png", "oak.png" }, Names(list));
                // The shell object behind the item must point at oak.png too, not at the old
                // wood.png.
                Assert.Equal(oak, list.Items.Cast<ListItemBase>().Single(item => item.Text == "oak.png").Shell.ParsingName);
            });
        }

        [Fact]
        public void BrowsedFolder_ShowsModelsAddedWhileAnotherIsDeletedWithTheirPictures()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("models");
                // m1.max starts with a picture beside it (m1.jpg), and m2.max starts without one.
                File.WriteAllText(Path.Combine(dir, "m1.max"), "m1");
                TestFiles.Png(dir, "m1.jpg", Color.Red);
                File.WriteAllText(Path.Combine(dir, "m2.max"), "m2");
                using var form = MainWindow.Open();
                MainWindow.Drop(MainWindow.Tab(form, AssetCategory.Models), dir);
                var list = form.ExplorerFilesList;
                // Three files give two items, so the picture is not listed as its own item in the
                // Models tab.
                Ui.Pump(20000, () => list.Items.Count == 2);

                // Another program adds two models, one with its picture beside it, and deletes a third, in one go.
                File.WriteAllText(Path.Combine(dir, "new3.max"), "new3");
                TestFiles.Png(dir, "new3.jpg", Color.Blue);
                File.WriteAllText(Path.Combine(dir, "new4.max"), "new4");
                File.Delete(Path.Combine(dir, "m2.max"));
                // After m2 is deleted, m1, new3 and new4 remain; the wait covers both that count
                // and every item having its real thumbnail.
                Ui.Pump(30000, () => list.Items.Count == 3 && list.Items.Cast<ListItemBase>().All(item => item.HasRealThumbnail));
                Assert.Equal(new[] { "m1.max", "new3.max", "new4.max" }, Names(list));
                Assert.All(list.Items.Cast<ListItemBase>(), item => Assert.True(item.HasRealThumbnail, item.Text));
                var picture = (Bitmap)list.Items.Cast<ListItemBase>().Single(item => item.Text == "new3.max").Thumbnail;
                // The centre pixel must be the blue of new3.jpg, showing that new3.max took the
                // picture with its own name.
                Assert.Equal(Color.Blue.ToArgb(), picture.GetPixel(picture.Width / 2, picture.Height / 2).ToArgb());

                // The status strip is read through a private field declared on the MainFormBase
                // base type.
                var status = MainWindowFileTests.Field<Manager.ToolStripStatus.StatusData>(form, typeof(Manager.MainFormBase), "StatusDataPanel");
                string Label(string name) => MainWindowFileTests.Field<ToolStripItem>(status, typeof(Manager.ToolStripStatus.StatusData), name).Text;
                // m1, new3 and new4 hold 2 + 4 + 4 bytes.
                Ui.Pump(5000, () => Label("StatusSize") == Strings.FormatSize(10));
                Assert.Equal(Strings.FormatSize(10), Label("StatusSize"));
                // The selected-items label only has to contain 3, the number of models listed.
                Assert.Contains("3", Label("StatusSelectedItems"));
            });
        }

        [Fact]
        public void TreeFolders_AreRenamedOnDiskAndInTheTree()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("folder");
                using var form = MainWindow.Open();
                var tree = MainWindow.Textures(form);
                var node = (ShellTreeNode)MainWindow.Drop(tree, dir);

                // The folders' mass rename, as the Rename command runs it after its dialog.
                var renamed = dir + "-renamed";
                // An empty item list and one folder mapping, from the old path to the new one.
                var request = new RenameRequest(new List<ListItemRename>(), true, new List<NameMapping> { new NameMapping(dir, renamed) });
                var result = new FoldersRenameExecutor(tree, new[] { node }).Execute(request);

                Assert.Equal(renamed, result.Mappings.Single().NewPath);
                Assert.True(Directory.Exists(renamed) && !Directory.Exists(dir));
                // The node's Name may end with a separator, so that is stripped before comparing.
                Assert.Equal(renamed, AssetPath.RemoveLastSeparator(node.Name));
            });
        }

        [Fact]
        public void SiblingFolderRenamedByAnotherProgram_TakesItsNewNameInTheTree()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("siblings");
                var sibA = Directory.CreateDirectory(Path.Combine(dir, "SibA")).FullName;
                var sibB = Directory.CreateDirectory(Path.Combine(dir, "SibB")).FullName;
                using var form = MainWindow.Open();
                var tree = MainWindow.Tab(form, AssetCategory.Models);
                var folder = MainWindow.Drop(tree, dir);
                // Expanding creates the child nodes, so SibA can be found by its path as key.
                folder.Expand();
                // SibA is browsed, so the watcher follows its parent, where SibB is.
                tree.SelectedNode = folder.Nodes[sibA];
                // Waits till the address box shows SibA, which marks the browse as done.
                Ui.Pump(20000, () => form.ExplorerNavigationPanel.AddressComboBox.Text == sibA);

                Directory.Move(sibB, Path.Combine(dir, "SibC"));
                // SibC is looked up by its full path, the key the tree gives folder nodes.
                Ui.Pump(30000, () => folder.Nodes.ContainsKey(Path.Combine(dir, "SibC")));
                // SibB must be gone, leaving SibA and SibC in that order.
                Assert.Equal(new[] { "SibA", "SibC" }, folder.Nodes.Cast<TreeNode>().Select(node => node.Text));
            });
        }

        /// <summary>
        /// Sorted, so the checks do not depend on the list's own order.
        /// </summary>
        private static string[] Names(ListView list) =>
            list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(name => name).ToArray();
    }
}
