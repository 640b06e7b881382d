/*
 * Drives the main window's Materials tab through its tree, file list, material tree, context
 * menus, toolbar items and drag-drop handlers, then checks the outcome by reading library files
 * back through the host's API or by inspecting the scripts collected in
 * ManagedServices.MaxscriptSDK.Executed. Window builds a fresh folder for each test, opens the
 * form, drops the folder on the Materials tab and runs the test body inside Ui.Run. Go, Click and
 * Answer pump messages or poll timers until the list, menu or dialog settles, so each step runs in
 * the order a user would take it. Tests that change host-wide state (scene materials, the current
 * material library, static flags, HostSettings values, the PasteMaterials event) undo it in
 * finally blocks, so later tests see the host unchanged even when an assertion fails. Executed is
 * cleared just before the action under test, so a Contains check can only match scripts that the
 * action sent.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The material libraries of the main window's Materials tab, as the host example opens it: a folder of two
    /// library files (a: Brick and Wood, each with a bitmap map; b: empty), the jobs through the list's and the
    /// trees' menus, the files read back through the host's API.
    /// </summary>
    public class MaterialLibraryTests
    {
        /// <summary>
        /// Test flow: a library created from the folder node's menu starts empty, receives a scene
        /// material by copy and paste, and its list item then gets a thumbnail rendered from that
        /// material's map.
        /// </summary>
        [Fact]
        public void NewLibrary_KeepsTheSceneMaterialPastedIntoItWithItsPreview()
        {
            var scene = GlobalInterface.Instance.COREInterface.SceneMtls;
            // A random six-character suffix keeps the name distinct from materials that other
            // tests leave in the shared scene; the blue PNG sits in its own folder and is the
            // colour that the thumbnail check reads back.
            var mine = Material("Mine " + Guid.NewGuid().ToString("N").Substring(0, 6), TestFiles.Png(TestFiles.NewFolder("scene"), "mine.png", Color.Blue));
            // The material is added to the scene so that the scene material node lists it; the
            // finally block removes it even if an assertion throws.
            scene.Add(mine);
            try
            {
                Window((form, dir, a, b) =>
                {
                    var tree = form.CurrentTreeView;
                    // The menu is opened at the folder node itself, so the new library is created
                    // in dir; Find with true searches every level by key, and Single fails unless
                    // exactly one node matches.
                    Click(tree, "NewMaterialLibrary", tree.Nodes.Find(dir, true).Single());
                    // The new file is found as the only .mat in dir other than a and b; Single
                    // fails if the command created no file or more than one.
                    var created = Directory.GetFiles(dir, "*.mat").Except(new[] { a, b }).Single();
                    // Names loads the file through LoadMaterialLib, so an empty array means the
                    // host read the new file as a library with no materials.
                    Assert.Empty(Names(created));

                    // Go returns only once the file list shows the scene node, so the selection
                    // below acts on the scene materials.
                    Go(form, SceneMaterialFolder.GetSceneMaterialNode<SceneMaterialLibrary>(tree));
                    Select(form, mine.Name);
                    Click(form.ExplorerFilesList, "copyToolStripMenuItem");
                    // Moving to the new library does not clear what the copy put on the clipboard,
                    // so the paste below uses it.
                    Go(form, tree.Nodes.Find(created, true).Single());
                    Click(form.ExplorerFilesList, "pasteToolStripMenuItem");

                    Assert.Equal(new[] { mine.Name }, Names(created));
                    var item = form.ExplorerFilesList.Items.Cast<MaterialListItem>().Single();
                    // The thumbnail is filled in later than the paste, so messages are pumped
                    // until Thumbnail is set, bounded by the first argument.
                    Ui.Pump(20000, () => item.Thumbnail != null);
                    // The stand-in's stamp shows the material's map: blue.
                    Assert.Equal(Color.Blue.ToArgb(), new Bitmap(item.Thumbnail).GetPixel(item.Thumbnail.Width / 2, item.Thumbnail.Height / 2).ToArgb());
                });
            }
            finally
            {
                // Removing the material in finally leaves the scene as it was before the test.
                scene.Remove(mine);
            }
        }

        /// <summary>
        /// Test flow: once rows exist for a and b, the status bar's materials section lists each
        /// library by file name together with its full path.
        /// </summary>
        [Fact]
        public void TheStatusBarsMaterialCategories_ListTheLibrariesOfTheCatalogue()
        {
            Window((form, dir, a, b) =>
            {
                // The libraries' rows, as the material cache writes one before it keeps a library's materials.
                foreach (var library in new[] { a, b })
                    PluginContext.Get(Prinotix.Product.Plugin.ProjectManager_3).DataBase.AddNode((FolderBase)form.CurrentTreeView.Nodes.Find(library, true).Single());
                // The status bar reads the tab's categories when the tab is chosen.
                MainWindow.Tab(form, AssetCategory.Models);
                // Choosing Materials after Models is the tab change that makes the section read
                // the rows added just above.
                MainWindow.Tab(form, AssetCategory.Materials);

                // Field reads private fields by reflection: StatusDataPanel is declared on
                // MainFormBase and materialsSectionPanel on StatusData, which is why each call
                // names its declaring type.
                var status = MainWindowFileTests.Field<Manager.ToolStripStatus.StatusData>(form, typeof(MainFormBase), "StatusDataPanel");
                var materials = MainWindowFileTests.Field<Manager.ToolStripStatus.CategorySectionPanel>(status, typeof(Manager.ToolStripStatus.StatusData), "materialsSectionPanel");
                // Each General list item carries a CategoriesData array in its Tag; pairing the
                // item's Text with each category's FullPath checks both the shown name and the
                // path it stands for.
                var listed = materials.GeneralList.Items.SelectMany(item => ((Prinotix.DataBase.CategoriesData[])item.Tag).Select(category => (item.Text, category.FullPath)));
                // For example, the row for a shows "a.mat" as its text while its category holds
                // the whole path a.
                Assert.Contains(("a.mat", a), listed);
                Assert.Contains(("b.mat", b), listed);
            });
        }

        /// <summary>
        /// Test flow: after the Materials tab fills the section with a and b, going back to Models
        /// must leave that section's general list without them.
        /// </summary>
        [Fact]
        public void TheStatusBarsMaterialCategories_OnTheModelsTab_ListNoneOfTheMaterialsTabsLibraries()
        {
            Window((form, dir, a, b) =>
            {
                // Adds the same rows as the previous test, but through the form's own
                // PluginContext.
                foreach (var library in new[] { a, b })
                    form.PluginContext.DataBase.AddNode((FolderBase)form.CurrentTreeView.Nodes.Find(library, true).Single());
                MainWindow.Tab(form, AssetCategory.Models);
                // Materials is chosen once so that its libraries are in the list before the switch
                // that is checked below.
                MainWindow.Tab(form, AssetCategory.Materials);

                // The Models tab's query returns no library, so its general list shows none (it showed the Materials tab's).
                MainWindow.Tab(form, AssetCategory.Models);
                // General returns an empty array when the list is hidden, so this passes whether
                // the Models tab clears the list or hides it.
                Assert.Empty(General(form, "materialsSectionPanel"));
            });
        }

        /// <summary>
        /// Test flow: a user category shown on the Materials tab must not remain in the categories
        /// section once the IES tab is chosen.
        /// </summary>
        [Fact]
        public void TheStatusBarsCategories_OnATabWithoutCategories_ListNoneOfAnotherTabs()
        {
            Window((form, dir, a, b) =>
            {
                var explorer = form.PluginContext.Config.Explorer;
                // The setting's old value is kept so that finally can restore it; it is forced on
                // so that user categories reach categoriesSectionPanel.
                var showUserCategories = explorer.ShowUserCategories;
                explorer.ShowUserCategories = true;
                try
                {
                    // AddDirectory's result carries the new category's id in Value, which is
                    // compared with CategoriesData.ID below; the random suffix keeps the name from
                    // matching an earlier test's category.
                    var oak = form.PluginContext.DataBase.GetDbService().AddDirectory(VelroRen.Core.Types.DirectoryType.Favorites,
                        "Oak " + Guid.NewGuid().ToString("N").Substring(0, 6), null, 0, VelroRen.Core.Types.DbCategory.Materials).Value;
                    MainWindow.Tab(form, AssetCategory.Models);
                    MainWindow.Tab(form, AssetCategory.Materials);
                    // Seeing the category on Materials first shows that the DoesNotContain check
                    // below is not passing merely because the category was never listed.
                    Assert.Contains(General(form, "categoriesSectionPanel"), category => category.ID == oak);

                    // The IES tab has no category: its general list shows none of the Materials tab's.
                    MainWindow.Tab(form, AssetCategory.IES);
                    Assert.DoesNotContain(General(form, "categoriesSectionPanel"), category => category.ID == oak);
                }
                finally
                {
                    // Restored inside the window body, so the form is still open when the setting
                    // goes back.
                    explorer.ShowUserCategories = showUserCategories;
                }
            });
        }

        /// <summary>
        /// Test flow: previews are rendered by the explorer panel's RenderMaterial, and once that
        /// renderer is disposed no preview comes back.
        /// </summary>
        [Fact]
        public void MaterialPreviews_AreRenderedByTheWindowsRendererThatItsCloseDisposes()
        {
            Window((form, dir, a, b) =>
            {
                Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                // Single throws unless exactly one list item in a is named Wood.
                var wood = form.ExplorerFilesList.Items.Cast<MaterialListItem>().Single(item => item.Text == "Wood");
                // A local function makes the same call before and after disposal; MaterialData
                // wraps the Wood list item, with null as its second argument.
                Image Preview() => Prinotix.MaxOps.MaxScript.OnRenderMaterialPreview(form.ExplorerFilesList, new Thumbnail.InteractiveRender.MaterialData(wood, null));
                Assert.NotNull(Preview());

                // The window's close disposes its renderer; then nothing renders (a renderer the handlers made of their own was never
                // disposed, and its waiting thread kept the host example from ending).
                ((Manager.Controls.ExplorerPanel)typeof(MainForm).GetField("ExplorerPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).RenderMaterial.Dispose();
                // A null result after disposal shows that the handler uses the panel's renderer
                // rather than building one of its own.
                Assert.Null(Preview());
            });
        }

        /// <summary>
        /// Test flow: the render thumbnail command for a selected library material sends a render
        /// script naming that material.
        /// </summary>
        [Fact]
        public void RenderThumbnails_RendersTheLibraryMaterialsPreview()
        {
            Window((form, dir, a, b) =>
            {
                Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                Select(form, "Wood");
                // Cleared right before the click, so only scripts from this command are searched.
                ManagedServices.MaxscriptSDK.Executed.Clear();
                MainWindowFileTests.Click(form, "renderThumbnailToolStripMenuItem");
                // The check only needs the script to mention "Rendered: Wood", which ties it to
                // the selected material.
                Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.Contains("Rendered: Wood"));
            });
        }

        /// <summary>
        /// Test flow: Brick is copied and Wood is cut from a, each pasted into b in turn, and both
        /// files and the list are checked afterwards.
        /// </summary>
        [Fact]
        public void CopyAndCut_PasteMaterialsIntoAnotherLibrary()
        {
            Window((form, dir, a, b) =>
            {
                var tree = form.CurrentTreeView;
                foreach (var (name, command) in new[] { ("Brick", "copyToolStripMenuItem"), ("Wood", "cutToolStripMenuItem") })
                {
                    // The loop goes back to a on each pass because the previous paste left the
                    // list showing b.
                    Go(form, tree.Nodes.Find(a, true).Single());
                    Select(form, name);
                    Click(form.ExplorerFilesList, command);
                    Go(form, tree.Nodes.Find(b, true).Single());
                    Click(form.ExplorerFilesList, "pasteToolStripMenuItem");
                }

                // The cut took Wood out of a while the copy left Brick there.
                Assert.Equal(new[] { "Brick" }, Names(a));
                Assert.Equal(new[] { "Brick", "Wood" }, Names(b));
                // The list shows b, the last library visited; its items are sorted before
                // comparison because only their names are checked, not their order.
                Assert.Equal(new[] { "Brick", "Wood" }, form.ExplorerFilesList.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(n => n));
            });
        }

        /// <summary>
        /// Test flow: materials dragged from the c.vrmat library node onto b are copied into b, and
        /// c keeps them.
        /// </summary>
        [Fact]
        public void DraggedFromAVRayLibrary_MaterialsAreCopiedIntoTheLibrary()
        {
            // A host with V-Ray's scanned materials (asked once, then kept).
            var support = typeof(Prinotix.MaxBindings.Plugin.PluginManager).GetField("isVRayScannedMtlSupport", BindingFlags.NonPublic | BindingFlags.Static);
            // The static field's previous value is saved so that finally can restore it for other
            // tests.
            var supported = support.GetValue(null);
            support.SetValue(null, true);
            try
            {
                Window((form, dir, a, b) =>
                {
                    // c.vrmat is written with the host's SaveMaterialLib, holding the single
                    // material Stone.
                    var c = Path.Combine(dir, "c.vrmat");
                    var library = GlobalInterface.Instance.MtlBaseLib.Create();
                    library.Add(Material("Stone", TestFiles.Png(dir, "stone.png", Color.Gray)));
                    GlobalInterface.Instance.UtilGetCOREInterface9().SaveMaterialLib(c, library);
                    var tree = form.CurrentTreeView;
                    ((Prinotix.Forms.ShellControls.ShellTreeNode)tree.Nodes.Find(dir, true).Single()).UpdateNodes(true);
                    // The folder was refreshed just above so that the new file has a node; casting
                    // it to MaterialLibrary fails if it is shown as another kind of node.
                    var vray = (MaterialLibrary)tree.Nodes.Find(c, true).Single();
                    Go(form, vray);
                    // The drag carries the source library node and every item in its list, so all
                    // of c's materials are dropped.
                    var dragged = new Prinotix.Forms.ShellControls.DragData(vray, form.ExplorerFilesList.Items.Cast<ListViewItem>().ToList(), true);

                    // HandleDrop is called directly with a DataObject holding the DragData, which
                    // skips the mouse drag; GetDragDropHandler picks the handler for b's node in
                    // this tree.
                    var effect = Prinotix.Forms.ShellControls.DragDropHandler.GetDragDropHandler(tree, (FolderBase)tree.Nodes.Find(b, true).Single()).HandleDrop(new DataObject(dragged));
                    // Copy as the effect, with Stone in both files, means the drop copied the
                    // materials rather than moving them out of c.
                    Assert.Equal(DragDropEffects.Copy, effect);
                    Assert.Equal(new[] { "Stone" }, Names(b));
                    Assert.Equal(new[] { "Stone" }, Names(c));
                });
            }
            finally
            {
                support.SetValue(null, supported);
            }
        }

        /// <summary>
        /// Test flow: a drop of a text file together with a .vrscan file reaches the paste handler
        /// with only the .vrscan file.
        /// </summary>
        [Fact]
        public void AScanFileDroppedWithAnotherFile_IsPastedAlone()
        {
            var support = typeof(Prinotix.MaxBindings.Plugin.PluginManager).GetField("isVRayScannedMtlSupport", BindingFlags.NonPublic | BindingFlags.Static);
            var supported = support.GetValue(null);
            support.SetValue(null, true);
            // A V-Ray host's paste makes a scanned material of each file that it is given.
            var pasted = new System.Collections.Generic.List<string>();
            // Replaces the host's paste for the test: each file name it receives is recorded, and
            // its mapping item is swapped for a cache item named after the file without extension.
            EventHandler<Prinotix.MaxOps.MaterialsEventArgs> scan = (sender, e) =>
            {
                for (var i = 0; i < e.MappingItems.Count; i++)
                {
                    pasted.Add(e.MappingItems[i].Name);
                    // CreateItem is given i + 1 as its index; for the only file here,
                    // stone.vrscan, that gives 1 and a material named "stone".
                    var item = MaterialsCache.CreateItem(Material(Path.GetFileNameWithoutExtension(e.MappingItems[i].Name), string.Empty), i + 1, 0, (MaterialLibrary)e.TargetTreeNode);
                    // Writing back into MappingItems lets the paste go on with the made item in
                    // place of the file entry.
                    e.MappingItems[i] = new Prinotix.MaxOps.MatDictionary(item, item.Name);
                }
            };
            // PasteMaterials is static, so the handler is attached before the window opens and
            // detached in finally, keeping it out of other tests.
            Prinotix.MaxOps.MaxScript.PasteMaterials += scan;
            try
            {
                Window((form, dir, a, b) =>
                {
                    var notes = Path.Combine(dir, "notes.txt");
                    var stone = Path.Combine(dir, "stone.vrscan");
                    // The files are empty because only their names and extensions matter to the
                    // drop.
                    File.WriteAllText(notes, string.Empty);
                    File.WriteAllText(stone, string.Empty);
                    var tree = form.CurrentTreeView;
                    Prinotix.Forms.ShellControls.DragDropHandler.GetDragDropHandler(tree, (FolderBase)tree.Nodes.Find(b, true).Single())
                        .HandleDrop(new DataObject(DataFormats.FileDrop, new[] { notes, stone }));
                    // Only stone reached the paste; notes.txt was left out even though both came
                    // in one FileDrop.
                    Assert.Equal(new[] { stone }, pasted);
                });
            }
            finally
            {
                Prinotix.MaxOps.MaxScript.PasteMaterials -= scan;
                support.SetValue(null, supported);
            }
        }

        /// <summary>
        /// Test flow: materials dropped on a category are each cached in a file of their own, and
        /// the user's current library keeps its contents and order.
        /// </summary>
        [Fact]
        public void DroppedOnACategory_EachMaterialIsCachedAlone_AndTheHostsLibraryKeepsItsMaterials()
        {
            var current = GlobalInterface.Instance.COREInterface.MaterialLibrary;
            // The held material is added to the current library so that the final check can see
            // whether the drop cleared or reordered it.
            var held = Material("Held " + Guid.NewGuid().ToString("N").Substring(0, 6), string.Empty);
            current.Add(held);
            try
            {
                Window((form, dir, a, b) =>
                {
                    var library = (MaterialLibrary)form.CurrentTreeView.Nodes.Find(a, true).Single();
                    Go(form, library);
                    var items = form.ExplorerFilesList.Items.Cast<MaterialListItem>().ToList();
                    // The ids that the host's custom attribute gives the materials.
                    items.ForEach(item => item.MaterialInfo.CustAttrib = 100 + items.IndexOf(item));
                    // The user's current library holds a material of its own and Wood.
                    var wood = (IMtlBase)GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)(ulong)items.Single(item => item.Text == "Wood").MaterialInfo.AnimHandle);
                    current.Add(wood);
                    // The category is created through Manager.API under the Materials name with a
                    // random suffix, then cast to FolderBase so that it can be a drop target.
                    var category = (FolderBase)Prinotix.Manager.API.AddCategory(form, "Oak " + Guid.NewGuid().ToString("N").Substring(0, 6), 0, "Materials");

                    // The handler is looked up for the category's own tree, which is cast to
                    // TreeviewAsset, rather than for the form's current tree.
                    Prinotix.Forms.ShellControls.DragDropHandler.GetDragDropHandler((TreeviewAsset)category.TreeView, category)
                        .HandleDrop(new DataObject(new Prinotix.Forms.ShellControls.DragData(library, items.Cast<ListViewItem>().ToList(), true)));
                    foreach (var item in items)
                        Assert.Equal(new[] { item.Text }, Names(Manager.Assets.MaterialDependents.GetCacheMatLibFile(item, library.DbIndex)));
                    // The current library must still be exactly held, then wood, in that order.
                    Assert.Equal(new[] { held, wood }, Enumerable.Range(0, current.Count).Select(i => current[i]));
                    // Wood is taken out inside the body because it belongs to the window's
                    // library; held is removed in finally.
                    current.Remove(wood);
                });
            }
            finally
            {
                current.Remove(held);
            }
        }

        /// <summary>
        /// Test flow: renaming a material from the list renames it inside the library file and in
        /// its cache file, and leaves the current library untouched.
        /// </summary>
        [Fact]
        public void Rename_RenamesTheMaterialInTheLibraryFile()
        {
            // The user's current library holds a material of its own.
            var current = GlobalInterface.Instance.COREInterface.MaterialLibrary;
            var held = Material("Held " + Guid.NewGuid().ToString("N").Substring(0, 6), string.Empty);
            current.Add(held);
            try
            {
                Window((form, dir, a, b) =>
                {
                    var library = (MaterialLibrary)form.CurrentTreeView.Nodes.Find(a, true).Single();
                    // The library's row, as the material cache writes one before it keeps a library's materials.
                    form.PluginContext.DataBase.AddNode(library);
                    Go(form, library);
                    Select(form, "Brick");
                    var list = form.ExplorerFilesList;
                    var brick = list.SelectedItems.Cast<MaterialListItem>().Single();
                    // The id is set before the rename, as in the drop test, because the cache file
                    // checked below is found from this item.
                    brick.MaterialInfo.CustAttrib = 100;
                    // The rename command starts a label edit; OnAfterLabelEdit is then invoked by
                    // reflection with the new text, as when a user finishes typing in the label.
                    Click(list, "renameToolStripMenuItem");
                    typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(list, new object[] { new LabelEditEventArgs(list.SelectedIndices[0], "Red brick") });
                    // Red brick keeps Brick's position ahead of Wood, so the material was renamed
                    // in place rather than re-added.
                    Assert.Equal(new[] { "Red brick", "Wood" }, Names(a));
                    // The material's cache library holds it alone; the current library is left as it was.
                    Assert.Equal(new[] { "Red brick" }, Names(Manager.Assets.MaterialDependents.GetCacheMatLibFile(brick, library.DbIndex)));
                    // The current library still holds only held; the rename added nothing to it.
                    Assert.Equal(new[] { held }, Enumerable.Range(0, current.Count).Select(i => current[i]));
                });
            }
            finally
            {
                current.Remove(held);
            }
        }

        /// <summary>
        /// Test flow: deleting a selected material after confirming the prompt removes it from both
        /// the file and the list.
        /// </summary>
        [Fact]
        public void Delete_TakesTheMaterialOutOfTheLibraryFileAndTheList()
        {
            Window((form, dir, a, b) =>
            {
                Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                Select(form, "Wood");
                // Answer waits for the confirmation form, found by its type name, and sets
                // DialogResult to Yes, which closes a modal form, while the click runs.
                Answer<Form>(box => box.GetType().Name == "MessageBoxForm", box => box.DialogResult = DialogResult.Yes,
                    () => Click(form.ExplorerFilesList, "deleteFromHardDriveToolStripMenuItem"));
                // The file and the list both keep Brick alone.
                Assert.Equal(new[] { "Brick" }, Names(a));
                Assert.Equal(new[] { "Brick" }, form.ExplorerFilesList.Items.Cast<ListViewItem>().Select(item => item.Text));
            });
        }

        /// <summary>
        /// Test flow: SetPath on the map node of a selected material writes the given file as that
        /// map's path in the library.
        /// </summary>
        [Fact]
        public void SetPath_PointsTheMaterialsMapAtTheGivenFile()
        {
            Window((form, dir, a, b) =>
            {
                // The new map file is written into dir as blue.png; its full path is what the
                // answered dialog enters.
                var blue = TestFiles.Png(dir, "blue.png", Color.Blue);
                Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                // Once it has read its items, the list sorts them and selects its selection again, which refills the material
                // tree with its first node selected: the library is waited for until then, as a user sees it settle.
                var sorted = false;
                // The handler is attached right after Go; the first sort after loading sets the
                // flag.
                form.ExplorerFilesList.BeforeSortItems += (sender, e) => sorted = true;
                Ui.Pump(10000, () => sorted);
                Select(form, "Brick");
                var materials = ((Manager.Controls.ExplorerPanel)typeof(MainForm).GetField("ExplorerPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).MaterialTree;
                // Waits until the material tree has one root with one child, the material and its
                // map, so that the node selected below exists.
                Ui.Pump(10000, () => materials.Nodes.Count == 1 && materials.Nodes[0].Nodes.Count == 1);
                // The map node is selected so that SetPath acts on that map.
                materials.SelectedNode = materials.Nodes[0].Nodes[0];
                Answer<Manager.Forms.RenameAssetFileForm>(_ => true, path =>
                {
                    // The dialog's only TextBox receives the path; Single fails if the form holds
                    // more than one.
                    path.Controls.OfType<TextBox>().Single().Text = blue;
                    path.DialogResult = DialogResult.OK;
                }, () => Click(materials, "SetPath"));

                // Map reloads a and reads the path of Brick's slot-0 bitmap, so the change must
                // have been saved to the file.
                Assert.Equal(blue, Map(a, "Brick"));
            });
        }

        /// <summary>
        /// Test flow: after a library material is copied, replace on a scene material sends the
        /// host a script that swaps the scene material's instances for the library one.
        /// </summary>
        [Fact]
        public void Replace_SendsTheLibraryMaterialForTheSceneMaterialToTheHost()
        {
            var scene = GlobalInterface.Instance.COREInterface.SceneMtls;
            var old = Material("Old " + Guid.NewGuid().ToString("N").Substring(0, 6), string.Empty);
            scene.Add(old);
            try
            {
                Window((form, dir, a, b) =>
                {
                    var tree = form.CurrentTreeView;
                    Go(form, tree.Nodes.Find(a, true).Single());
                    Select(form, "Wood");
                    // Wood is copied first because the replace command uses the copied material.
                    Click(form.ExplorerFilesList, "copyToolStripMenuItem");
                    Go(form, SceneMaterialFolder.GetSceneMaterialNode<SceneMaterialLibrary>(tree));
                    Select(form, old.Name);
                    ManagedServices.MaxscriptSDK.Executed.Clear();
                    Click(form.ExplorerFilesList, "replaceMaterialToolStripMenuItem");

                    // The old material's handle comes from the host, so the script must address
                    // the scene material by that exact handle.
                    var handle = (ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(old);
                    Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.Contains("m.name == \"Wood\"")
                        && script.Contains($"old = getAnimByHandle {handle};") && script.Contains("replaceInstances old m"));
                });
            }
            finally
            {
                scene.Remove(old);
            }
        }

        /// <summary>
        /// Test flow: ShowMatMap on a scene material's map node sends a script naming both the
        /// material and its slot-0 map by handle.
        /// </summary>
        [Fact]
        public void ShowMapInViewport_SendsTheSceneMaterialsBitmapMapWithItsMaterialToTheHost()
        {
            var scene = GlobalInterface.Instance.COREInterface.SceneMtls;
            // A green map in its own folder gives the material a bitmap map whose node appears
            // under it in the material tree.
            var mine = Material("Shown " + Guid.NewGuid().ToString("N").Substring(0, 6), TestFiles.Png(TestFiles.NewFolder("shown"), "shown.png", Color.Green));
            scene.Add(mine);
            try
            {
                Window((form, dir, a, b) =>
                {
                    Go(form, SceneMaterialFolder.GetSceneMaterialNode<SceneMaterialLibrary>(form.CurrentTreeView));
                    Select(form, mine.Name);
                    var materials = ((Manager.Controls.ExplorerPanel)typeof(MainForm).GetField("ExplorerPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).MaterialTree;
                    // Waits until the material tree holds the material and its single map node.
                    Ui.Pump(10000, () => materials.Nodes.Count == 1 && materials.Nodes[0].Nodes.Count == 1);
                    // The bitmap map sits directly in the material's slot.
                    materials.SelectedNode = materials.Nodes[0].Nodes[0];
                    ManagedServices.MaxscriptSDK.Executed.Clear();
                    Click(materials, "ShowMatMap");

                    var animatable = GlobalInterface.Instance.Animatable;
                    // Both handles are read from the host at check time, one for the material and
                    // one for its slot-0 texmap, so the script must name those objects.
                    Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.Contains($"mat = getAnimByHandle {animatable.GetHandleByAnim(mine)};")
                        && script.Contains($"map = getAnimByHandle {animatable.GetHandleByAnim(mine.GetSubTexmap(0))};") && script.Contains("showTextureMap mat map true"));
                });
            }
            finally
            {
                scene.Remove(mine);
            }
        }

        /// <summary>
        /// Test flow: the toolbar's place-to-editor item sends a script that looks up Wood by its
        /// handle and puts it into the editor's slots.
        /// </summary>
        [Fact]
        public void PutToMaterialEditor_SendsTheLibraryMaterialToTheHost()
        {
            Window((form, dir, a, b) =>
            {
                Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                Select(form, "Wood");
                ManagedServices.MaxscriptSDK.Executed.Clear();
                // The item is found by key anywhere in the explorer toolbar's menu; Single fails
                // unless exactly one matches.
                form.ExplorerUtilityToolStrip.ExplorerMenuStrip.Items.Find("explorer_place_mat_to_medit", true).Single().PerformClick();

                // The handle comes from Wood's list item, and the script has to start with the
                // lookup of that handle.
                var wood = form.ExplorerFilesList.Items.Cast<MaterialListItem>().Single(item => item.Text == "Wood").MaterialInfo.AnimHandle;
                Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.StartsWith($"(local m = getAnimByHandle {wood};")
                    && script.Contains("m.name == \"Wood\"") && script.Contains("meditMaterials["));
            });
        }

        /// <summary>
        /// Test flow: assigning a library material to the selection, once from the context menu and
        /// once from the toolbar, sends a script that loops over the selected handles.
        /// </summary>
        [Fact]
        public void AssignToSelection_FromTheMenuAndTheToolbar_SendsTheLibraryMaterialForTheSelectedObjectsToTheHost()
        {
            // Two objects are selected in the host's scene (the stand-in's Selection setting).
            var settings = (System.Collections.Generic.Dictionary<string, string>)typeof(HostSettings)
                .GetField("Values", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Values is a private static dictionary read by reflection; its Selection entry
            // "1001;1002" is expected to appear in the script as #(1001, 1002).
            settings["Selection"] = "1001;1002";
            try
            {
                Window((form, dir, a, b) =>
                {
                    Go(form, form.CurrentTreeView.Nodes.Find(a, true).Single());
                    foreach (var name in new[] { "Wood", "Brick" })
                    {
                        Select(form, name);
                        ManagedServices.MaxscriptSDK.Executed.Clear();
                        // Wood goes through the context menu and Brick through the toolbar button,
                        // so both routes are checked against the same script shape.
                        if (name == "Wood")
                            Click(form.ExplorerFilesList, "assignToSelectionToolStripMenuItem");
                        else
                            form.ExplorerUtilityToolStrip.ExplorerMenuStrip.Items.Find("explorer_material_button", true).Single().PerformClick();

                        Assert.Contains(ManagedServices.MaxscriptSDK.Executed, script => script.Contains($"m.name == \"{name}\"")
                            && script.Contains("for h in #(1001, 1002)") && script.Contains("n.material = m"));
                    }
                });
            }
            finally
            {
                // Removing the entry in finally keeps the selection out of later tests.
                settings.Remove("Selection");
            }
        }

        /// <summary>A Standard material with a bitmap map of the file in its first slot, made in the host's scene.</summary>
        private static IMtlBase Material(string name, string map)
        {
            var core = GlobalInterface.Instance.UtilGetCOREInterface13();
            // Both the material and its map are created through COREInterface13's CreateInstance,
            // by superclass and class id.
            var material = (IMtlBase)core.CreateInstance(SClass_ID.Material, GlobalInterface.Instance.Class_ID.Create(2, 0));
            var bitmap = (IBitmapTex)core.CreateInstance(SClass_ID.Texmap, GlobalInterface.Instance.Class_ID.Create(0x240, 0));
            material.Name = name;
            bitmap.Name = name + " map";
            bitmap.SetMapName(map, false);
            // The map goes into slot 0, which Map, the material tree tests and the ShowMatMap
            // script all read.
            material.SetSubTexmap(0, bitmap);
            return material;
        }

        /// <summary>
        /// Each call fills a new library from the file, so results show what was saved rather than
        /// any library already in memory.
        /// </summary>
        private static IMtlBaseLib Load(string file)
        {
            var library = GlobalInterface.Instance.MtlBaseLib.Create();
            GlobalInterface.Instance.UtilGetCOREInterface9().LoadMaterialLib(file, library);
            return library;
        }

        /// <summary>
        /// Names come back in the library's own order, which the tests compare exactly.
        /// </summary>
        private static string[] Names(string file)
        {
            var library = Load(file);
            return Enumerable.Range(0, library.Count).Select(i => library[i].Name).ToArray();
        }

        /// <summary>
        /// Single throws if the file holds no material of that name or more than one; slot 0 is
        /// cast to IBitmapTex to read its MapName.
        /// </summary>
        private static string Map(string file, string material)
        {
            var library = Load(file);
            var found = Enumerable.Range(0, library.Count).Select(i => library[i]).Single(m => m.Name == material);
            return ((IBitmapTex)found.GetSubTexmap(0)).MapName;
        }

        /// <summary>The window on the Materials tab, with the folder of libraries a and b dropped on its tree.</summary>
        private static void Window(Action<MainForm, string, string, string> body)
        {
            Ui.Run(() =>
            {
                // Each call makes a new folder, so tests never share library files; the libraries
                // subfolder is the node that the tests look up by dir.
                var dir = Directory.CreateDirectory(Path.Combine(TestFiles.NewFolder("materials"), "libraries")).FullName;
                var a = Path.Combine(dir, "a.mat");
                var b = Path.Combine(dir, "b.mat");
                var library = GlobalInterface.Instance.MtlBaseLib.Create();
                library.Add(Material("Brick", TestFiles.Png(dir, "brick.png", Color.Firebrick)));
                library.Add(Material("Wood", TestFiles.Png(dir, "wood.png", Color.SaddleBrown)));
                GlobalInterface.Instance.UtilGetCOREInterface9().SaveMaterialLib(a, library);
                // b is written as an empty file; the tests paste into it and read it back through
                // the host.
                File.WriteAllText(b, string.Empty);

                // The using declaration disposes the form once the body returns or throws.
                using var form = MainWindow.Open();
                // The folder is dropped on the Materials tab's tree and expanded, so nodes for a
                // and b exist for Find.
                MainWindow.Drop(MainWindow.Tab(form, AssetCategory.Materials), dir).Expand();
                body(form, dir, a, b);
            });
        }

        /// <summary>The categories that the status bar's section shows in its General list (none while the list is hidden).</summary>
        private static Prinotix.DataBase.CategoriesData[] General(MainForm form, string section)
        {
            var status = MainWindowFileTests.Field<Manager.ToolStripStatus.StatusData>(form, typeof(MainFormBase), "StatusDataPanel");
            var list = MainWindowFileTests.Field<Manager.ToolStripStatus.CategorySectionPanel>(status, typeof(Manager.ToolStripStatus.StatusData), section).GeneralList;
            // When the list is hidden, an empty array is returned instead of its items, so callers
            // cannot see stale entries.
            return list.Visible ? list.Items.SelectMany(item => (Prinotix.DataBase.CategoriesData[])item.Tag).ToArray() : new Prinotix.DataBase.CategoriesData[0];
        }

        private static void Go(MainForm form, TreeNode node)
        {
            // Selecting through TreeView.SelectedNode works for any tree, including the scene node
            // and the category tree.
            node.TreeView.SelectedNode = node;
            // Returns only once the file list reports the node as current, bounded by 10000, so
            // later steps see its items.
            Ui.Pump(10000, () => form.ExplorerFilesList.CurrentNode == node);
        }

        private static void Select(MainForm form, string name) => MainWindowFileTests.Select(form, name);

        /// <summary>The control's menu is opened with the mouse on the node (for a tree) and its item is clicked.</summary>
        private static void Click(Control control, string item, TreeNode node = null)
        {
            // For a tree the point is the node's centre: bounds X=20, Width=100, Y=40, Height=16
            // give (70, 48); any other control uses (10, 10).
            var at = node == null ? new Point(10, 10) : new Point(node.Bounds.X + node.Bounds.Width / 2, node.Bounds.Y + node.Bounds.Height / 2);
            Cursor.Position = control.PointToScreen(at);
            // The real cursor is moved and messages pumped until it is reported there, so anything
            // reading Control.MousePosition while the menu opens sees this point.
            Ui.Pump(200, () => Control.MousePosition == control.PointToScreen(at));
            var menu = control.ContextMenuStrip;
            menu.Show(control, at);
            var menuItem = menu.Items.Find(item, true).Single();
            // The message names the item, so a disabled command fails with its name instead of
            // doing nothing when clicked.
            Assert.True(menuItem.Enabled, item + " is disabled");
            menuItem.PerformClick();
            menu.Close();
            // Pumping after the menu closes lets work that the click queued run before the test
            // checks anything.
            Ui.Pump(500);
        }

        /// <summary>While <paramref name="action"/> runs, the first open form that matches is answered.</summary>
        private static void Answer<T>(Func<T, bool> match, Action<T> answer, Action action) where T : Form
        {
            // A Forms timer ticks through the thread's message loop, so its ticks run while the
            // action shows a modal dialog; it polls every 200 ms.
            using var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var open = Application.OpenForms.OfType<T>().FirstOrDefault(match);
                if (open == null) return;
                // The timer is stopped before answering, so a form still open on a later tick is
                // not answered twice.
                timer.Stop();
                answer(open);
            };
            timer.Start();
            // The action runs on this thread; if no matching form opens, answer is not called and
            // the timer is disposed when the method returns.
            action();
        }
    }
}
