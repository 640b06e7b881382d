/*
 * Runs the main window's public API on a window opened as the host opens it, each test naming its
 * categories uniquely so runs on the same catalogue do not collide. The tests cover adding
 * categories and the parents refused, finding tree nodes by name, by path and at the root,
 * assigning files, and merging selected models, where the scripts sent to the host are read from
 * ManagedServices.MaxscriptSDK.Executed. AnswerMessageBoxes is shared with other test classes to
 * close message boxes while collecting their text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The public API on the main window as the host runs it (plug-in 51, its own catalogue): each call, and the
    /// requests its comments say it refuses.
    /// </summary>
    public sealed class ApiTests
    {
        /// <summary>
        /// Appends the first six hex digits of a new GUID, as in "Wood 3fa2c1", so categories left
        /// from earlier runs never match.
        /// </summary>
        private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>Runs <paramref name="test"/> on the main window as the host example opens it.</summary>
        private static void OnMainWindow(Action<MainForm> test) => Ui.Run(() =>
        {
            using var form = MainWindow.Open();
            test(form);
        });

        [Fact]
        public void AddCategory_StoresACategoryOnce_AndRefusesAParentThatCannotHoldIt()
        {
            // A category that the AI indexer made, in the catalogue when the window starts.
            var aiCategory = Unique("Chairs");
            // The plug-in is installed and the AI-made category written through the service before
            // the window opens, so the window loads it from the catalogue.
            global::Host.Program.Install(Product.Plugin.ProjectManager_3);
            PluginContext.Get(Product.Plugin.ProjectManager_3).DataBase.GetDbService()
                .AddDirectory(DirectoryType.AiFavorites, aiCategory, null, 0, DbCategory.Models);
            var wood = Unique("Wood");
            OnMainWindow(form =>
            {
                // Parent 0 adds at the root level.
                var root = Assert.IsType<Favorites>(API.AddCategory(form, wood, 0, "Models"));
                // The same name under the same parent, with the type in another case, returns the
                // existing node rather than a second one.
                Assert.Same(root, API.AddCategory(form, wood, 0, "models"));
                var oak = Assert.IsType<Favorites>(API.AddCategory(form, "Oak", root.DbIndex, "Models"));
                Assert.Same(root, oak.Parent);

                // Both are in the catalogue: a tree filled from it anew holds them.
                var fresh = new TreeviewCategory(form.Plugin, AssetCategory.Models);
                form.PluginContext.DataBase.FillCategories(fresh);
                Assert.Equal(root.DbIndex, fresh.FindNode(oak.DbIndex).Parent.DbIndex);

                // Refused requests return null: an unknown category type, a negative parent, and a
                // parent from the AI-made tree, which is left with no children.
                Assert.Null(API.AddCategory(form, "Pine", 0, "NoSuchCategory"));
                Assert.Null(API.AddCategory(form, "Pine", -1, "Models"));
                var ai = Assert.IsType<AiFavorites>(API.GetTreeNodes(form, aiCategory, "Models").Single());
                Assert.Null(API.AddCategory(form, "Pine", ai.DbIndex, "Models"));
                Assert.Empty(ai.Nodes);
            });
        }

        [Fact]
        public void GetTreeNodes_FindsCategoriesByName_ByPath_AndTheRoots()
        {
            var wood = Unique("Wood");
            OnMainWindow(form =>
            {
                var root = API.AddCategory(form, wood, 0, "Models");
                var oak = API.AddCategory(form, "Oak", ((FolderBase)root).DbIndex, "Models");

                Assert.Contains(oak, API.GetTreeNodes(form, "Oak", "Models"));
                // A path is names joined by backslashes, matched regardless of case ("oak" finds
                // "Oak"), and yields only the node at its end.
                Assert.Equal(new[] { oak }, API.GetTreeNodes(form, wood + "\\oak", "Models"));
                // A path whose first name is not a root finds nothing, although an Oak exists.
                Assert.Empty(API.GetTreeNodes(form, "Pine\\Oak", "Models"));
                // A null name asks for the roots: the root is listed, its child is not.
                Assert.Contains(root, API.GetTreeNodes(form, null, "Models"));
                Assert.DoesNotContain(oak, API.GetTreeNodes(form, null, "Models"));
                Assert.Empty(API.GetTreeNodes(form, wood, "NoSuchCategory"));
            });
        }

        [Fact]
        public void AssignCategory_PutsFilesInACategory_ButNotAtTheRootOrAnUnknownOne()
        {
            // The chair path is never created on disk; only the catalogue entry is checked.
            var chair = Path.Combine(TestFiles.NewFolder("assign"), "chair.max");
            OnMainWindow(form =>
            {
                MainWindow.Tab(form, AssetCategory.Models);
                var wood = (FolderBase)API.AddCategory(form, Unique("Wood"), 0, "Models");

                Assert.True(API.AssignCategory(form, wood.DbIndex, new[] { chair }, "Models"));
                Assert.Equal(new[] { chair }, form.PluginContext.DataBase.GetItemsByCategory(wood));

                // Index 0 is the root level, which cannot hold files; a negative index and an
                // unknown type are refused too, each returning false.
                Assert.False(API.AssignCategory(form, 0, new[] { chair }, "Models"));
                Assert.False(API.AssignCategory(form, -1, new[] { chair }, "Models"));
                Assert.False(API.AssignCategory(form, wood.DbIndex, new[] { chair }, "NoSuchCategory"));
            });
        }

        [Fact]
        public void MergeSelectedFiles_SendsTheHostAMergeOfEachSelectedModel_OrAsksForOne()
        {
            var folder = TestFiles.NewFolder("merge");
            var chair = Path.Combine(folder, "chair.max");
            var lamp = Path.Combine(folder, "lamp.max");
            // Both models exist on disk before the merge.
            File.WriteAllText(chair, "scene");
            File.WriteAllText(lamp, "scene");
            string[] scripts = null;
            var prompts = new List<string>();
            OnMainWindow(form =>
            {
                // The category with both models is opened in its tree, and the chair is selected in the list.
                MainWindow.Tab(form, AssetCategory.Models);
                var wood = (FolderBase)API.AddCategory(form, Unique("Wood"), 0, "Models");
                API.AssignCategory(form, wood.DbIndex, new[] { chair, lamp }, "Models");
                // Selecting the category fills the file list; the pump waits up to 20 seconds for
                // both models to be listed.
                wood.TreeView.SelectedNode = wood;
                var list = form.ExplorerFilesList;
                Ui.Pump(20000, () => list.Items.Count == 2);
                // The chair's index is looked up by name instead of assuming the list's order.
                list.SelectedIndices.Add(list.Items.Cast<ListItemBase>().ToList().FindIndex(item => item.Name == chair));

                // Only scripts added after this count are taken, since Executed keeps those of
                // earlier calls.
                var sent = ManagedServices.MaxscriptSDK.Executed.Count;
                API.MergeSelectedFiles(form);
                scripts = ManagedServices.MaxscriptSDK.Executed.Skip(sent).ToArray();

                // With nothing selected the merge asks for a model and sends nothing.
                list.SelectedIndices.Clear();
                sent = ManagedServices.MaxscriptSDK.Executed.Count;
                using (AnswerMessageBoxes(prompts))
                    API.MergeSelectedFiles(form);
                Assert.Equal(sent, ManagedServices.MaxscriptSDK.Executed.Count);
            });

            // Exactly one merge script, for the chair only; the unselected lamp is not sent.
            Assert.Equal(new[] { $"mergeMAXFile \"{chair}\" #select #mergeDups #promptMtlDups" }, scripts);
            // The empty-selection merge showed exactly one message box.
            Assert.Single(prompts);
        }

        /// <summary>
        /// Answers each message box the window shows (its first button, as a user would), keeping its text in
        /// <paramref name="texts"/>, until disposed.
        /// </summary>
        internal static Timer AnswerMessageBoxes(List<string> texts)
        {
            // A WinForms timer ticks on the thread pumping messages, so it also runs while a modal
            // message box's own loop waits.
            var answer = new Timer { Interval = 100 };
            answer.Tick += (sender, e) =>
            {
                // Boxes are matched by the runtime type name, and the matches are copied before
                // any is closed, since closing changes OpenForms.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(open => open.GetType().Name == "MessageBoxForm").ToArray())
                {
                    // The title comes first, then each child control's text, joined by spaces.
                    texts.Add(string.Join(" ", box.Controls.Cast<Control>().Select(control => control.Text).Prepend(box.Text)));
                    box.Close();
                }
            };
            answer.Start();
            // The caller disposes the returned timer, which stops the answers.
            return answer;
        }
    }
}
