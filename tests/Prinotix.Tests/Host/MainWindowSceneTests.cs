/*
 * Drives the main window through scene jobs on a generated compound file and checks either the
 * MaxScript recorded in MaxscriptSDK.Executed or the asset table rewritten in the file. Every test
 * runs inside Window, which builds a folder holding room.max (linking maps/brick.png and the
 * missing old/wood.jpg) plus lib/wood.jpg. Window then opens the Models tab, drops the folder into
 * the tree, selects room.max and clears Executed, so Sent returns only what the test body caused.
 * Dialogs are answered by Answer, whose timer finds the open form while the action that showed it
 * is still blocked, and InManager and AssetTabCommand build on it. Host replies come from
 * MaxscriptSDK.Answers entries and MaxScript.ExecuteMaxScript handlers, each removed in a finally
 * block so no test leaks them into the next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ManagedServices;
using OpenMcdf;
using Prinotix.AssetData;
using Prinotix.Configuration;
using Prinotix.Manager;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The main window as the host example starts it, on a scene file of the test's (room.max: maps/brick.png, and
    /// old/wood.jpg that is missing; lib/wood.jpg exists) in a folder of its Models tree: the scene jobs through the
    /// list's menu and the asset tab, and what reaches the host or the file.
    /// </summary>
    public class MainWindowSceneTests
    {
        [Fact]
        public void ExportTo_SendsTheSaveAsVersionAndTheExportOfTheFile()
        {
            Window((form, dir, room) =>
            {
                // These two answers make the host report exactly one exporter class, named FBX, so
                // the Export submenu holds one FBX item and the Single lookup below finds it.
                MaxscriptSDK.Answers["exporterPlugin.classes.Count"] = 1;
                MaxscriptSDK.Answers["exporterPlugin.classes[1].LocalizedName"] = "FBX";
                try
                {
                    // The menu is shown on the list, as a right click would show it, before its
                    // Export item is looked up by name.
                    var menu = form.ExplorerFilesList.ContextMenuStrip;
                    menu.Show(form.ExplorerFilesList, 10, 10);
                    var export = (ToolStripMenuItem)MainWindowFileTests.Find(menu.Items, "exportToolStripMenuItem");
                    // Opening the submenu lists the exporters.
                    typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, new object[] { EventArgs.Empty });
                    // 3ds Max version...: the user picks 2022.
                    Answer(dialog => dialog.Controls.Find("versions", true).Length > 0, dialog =>
                    {
                        ((ComboBox)dialog.Controls.Find("versions", true)[0]).SelectedItem = 2022;
                        // Accepting confirms the dialog with 2022 selected. Answer's third
                        // argument clicks the "3ds Max version..." item, and that click stays
                        // blocked while the dialog is modal, which is why the answer comes from
                        // Answer's timer.
                        dialog.AcceptButton.PerformClick();
                    }, () => export.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == Manager.Localization.Properties.Resources.Commands_3DsMaxVersionEllipsis).PerformClick());
                    // The FBX exporter, into the folder the picker opens at (the file's).
                    var fbx = export.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "FBX");
                    // The folder picker is matched only by being modal and having an accept
                    // button. Accepting it keeps the folder it opened at, dir, which gives the
                    // export path asserted below. The click is raised through the owner's
                    // OnItemClicked, the route a dropdown uses to dispatch item clicks.
                    Answer(dialog => dialog.Modal && dialog.AcceptButton != null, dialog => dialog.AcceptButton.PerformClick(),
                        () => typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fbx.Owner, new object[] { new ToolStripItemClickedEventArgs(fbx) }));
                    menu.Close();
                }
                finally
                {
                    // Removed in finally, so a failure inside the menu work does not leave an FBX
                    // exporter answered for later tests.
                    MaxscriptSDK.Answers.Remove("exporterPlugin.classes.Count");
                    MaxscriptSDK.Answers.Remove("exporterPlugin.classes[1].LocalizedName");
                }

                // The save-as job loads room.max and saves it beside itself with the version
                // appended to the name: room.max becomes dir/room_2022.max, saved with
                // saveAsVersion:2022.
                Assert.Contains(Sent(), script => script.Contains($"loadMaxFile \"{room}\"") && script.Contains($"saveMaxFile \"{Path.Combine(dir, "room_2022.max")}\" saveAsVersion:2022"));
                // The export merges the scene and passes the path without its extension, dir/room,
                // using exporter class 1, the one answered as FBX.
                Assert.Contains(Sent(), script => script.Contains($"mergeMAXFile \"{room}\"") && script.Contains($"exportFile \"{Path.Combine(dir, "room")}\" #noPrompt using:exporterPlugin.classes[1]"));
            });
        }

        [Fact]
        public void MergeAsXrefScene_AddsTheFileAsAnXrefSceneOfTheHost()
        {
            Window((form, dir, room) =>
            {
                // The click acts on room.max, which Window left selected.
                MainWindowFileTests.Click(form, "mergeAsXRefSceneToolStripMenuItem");

                Assert.Contains($"xrefs.addNewXRefFile \"{room}\"", Sent());
                // Checks that the xref job does not also merge the scene into the host.
                Assert.DoesNotContain(Sent(), script => script.StartsWith("mergeMAXFile"));
            });
        }

        [Fact]
        public void AssetManager_ListsTheScenesAssetsAndWritesTheStrippedAndRelinkedPathsIntoIt()
        {
            Window((form, dir, room) =>
            {
                // A brick.png beside the scene: the stripped link finds it.
                File.Copy(Path.Combine(dir, "maps", "brick.png"), Path.Combine(dir, "brick.png"));
                // The links the status panel shows for the file (its bitmaps and the missing ones).
                var item = (MaxFileListItem)form.ExplorerFilesList.Items.Cast<ListViewItem>().Single(listed => listed.Text == "room.max");
                (int, int) Links()
                {
                    // GetAssetFiles re-reads the file's links. Bitmaps is then read from the
                    // item's asset data as a pair of bitmap count and missing count.
                    item.FileInfo.GetAssetFiles(true, false);
                    return ((Manager.AssetData.MaxDataFile)item.ItemData.Asset).Bitmaps;
                }
                // Before any edit: two bitmaps, one missing, since old/wood.jpg does not exist.
                Assert.Equal((2, 1), Links());
                string[][] rows = null;
                InManager((manager, list) =>
                {
                    // Rows are captured before the edits, so the second column shows the folder
                    // each link pointed to in the file.
                    rows = list.Items.Cast<ListViewItem>().Select(row => new[] { row.SubItems[0].Text, row.SubItems[1].Text }).ToArray();
                    // Strip path on brick.png, Set path on wood.jpg, as the list's commands set them; then Apply.
                    Asset(list, "brick.png").AssetFile.SetAssetFileName("brick.png", false, false, SetPath.Default);
                    // The link is set to the existing lib/wood.jpg, so after Apply no link is
                    // missing.
                    Asset(list, "wood.jpg").AssetFile.SetAssetFileName(Path.Combine(dir, "lib", "wood.jpg"), false, true, SetPath.Default);
                    ((Button)manager.Controls.Find("buttonApply", true)[0]).PerformClick();
                }, form);

                // Rows are listed in the order of the scene's asset table: brick first, then wood.
                Assert.Equal(new[] { new[] { "brick.png", Path.Combine(dir, "maps") }, new[] { "wood.jpg", Path.Combine(dir, "old") } }, rows);
                // Apply writes the new names into the file's asset table: brick.png has no folder
                // left, and wood.jpg points into lib.
                Assert.Equal(new[] { "brick.png", Path.Combine(dir, "lib", "wood.jpg") }, MaxStreamData.GetAssetMetadata(room).Select(asset => asset.FileName));
                // The status panel reads the scene's links again: none is missing now.
                Assert.Equal((2, 0), Links());
            });
        }

        [Fact]
        public void AssetManagerCollect_CopiesTheAssetsAndRelinksTheSceneToTheCopies()
        {
            Window((form, dir, room) =>
            {
                // The target lies under dir and does not exist beforehand.
                var collected = Path.Combine(dir, "collected");
                InManager((manager, list) =>
                {
                    ((CheckBox)manager.Controls.Find("CollectFiles", true)[0]).Checked = true;
                    manager.Controls.Find("TextBoxCollectPath", true)[0].Text = collected;
                    // An empty subfolder name puts the copies straight into collected, which the
                    // paths checked below rely on.
                    manager.Controls.Find("CollectSubFolder", true)[0].Text = string.Empty;
                    ((Button)manager.Controls.Find("buttonStartSeacrhRelink", true)[0]).PerformClick();
                    ((Button)manager.Controls.Find("buttonApply", true)[0]).PerformClick();
                }, form);

                Assert.True(File.Exists(Path.Combine(collected, "brick.png")));
                // The source map is still in maps, so collecting copies the file rather than
                // moving it.
                Assert.True(File.Exists(Path.Combine(dir, "maps", "brick.png")));
                // Only the first link, brick.png, is checked; it now points at the copy.
                Assert.Equal(Path.Combine(collected, "brick.png"), MaxStreamData.GetAssetMetadata(room).First().FileName);
            });
        }

        [Fact]
        public void AssetManagerSearchRelink_RelinksEachMissingMapToTheFileFoundInTheSearchFolders()
        {
            Window((form, dir, room) =>
            {
                // The maps to be found sit in a folder of their own, outside dir.
                var maps = TestFiles.NewFolder("scene-maps");
                var found = new[] { TestFiles.Png(maps, "stone.png", Color.Gray), TestFiles.Png(maps, "moss.png", Color.Green) };
                // Rewrites room.max so that both links point into old, where neither file exists,
                // so both are missing.
                SceneFile(room, Path.Combine(dir, "old", "stone.png"), Path.Combine(dir, "old", "moss.png"));
                InManager((manager, list) =>
                {
                    // FillSearchGrid is invoked through reflection with a dictionary that maps the
                    // maps folder to true, which puts that folder into the search list as checked.
                    var collect = ((Manager.Controls.ExternalAssetManagerForm)manager).collectPanel;
                    collect.GetType().GetMethod("FillSearchGrid", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(collect, new object[] { new System.Collections.Generic.Dictionary<string, bool> { [maps] = true } });
                    ((CheckBox)manager.Controls.Find("CollectFiles", true)[0]).Checked = false;
                    ((CheckBox)manager.Controls.Find("SearchRelink", true)[0]).Checked = true;
                    ((Button)manager.Controls.Find("buttonStartSeacrhRelink", true)[0]).PerformClick();
                    ((Button)manager.Controls.Find("buttonApply", true)[0]).PerformClick();
                }, form);

                // The relinked table keeps the scene's order, stone then moss, and each entry is
                // now the full path Png returned for the file found.
                Assert.Equal(found, MaxStreamData.GetAssetMetadata(room).Select(asset => asset.FileName));
            });
        }

        [Fact]
        public void AssetList_OfTwoScenesThatXrefEachOther_ListsEachSceneOnceAndDoesNotLoop()
        {
            Window((form, dir, room) =>
            {
                var brick = Path.Combine(dir, "maps", "brick.png");
                // hall.max links back to room.max. room.max is then rewritten to link brick and
                // hall, which closes the loop room → hall → room.
                var hall = SceneFile(Path.Combine(dir, "hall.max"), room);
                SceneFile(room, brick, hall);
                var list = new AssetListViewBase();
                // Only room.max is added. hall reaches the list only through room's link.
                list.AddItems(form.ExplorerFilesList.Items.Cast<ListItemBase>().Where(listed => listed.Text == "room.max").ToList());

                // The expected rows are room, its brick, and its hall. Hall's link back to room
                // adds no second room row, and AddItems returns instead of following the loop.
                Assert.Equal(new[] { room, brick, hall }, list.Items.Cast<ListViewItem>().OfType<AssetListItem>().Select(row => row.AssetFile.AssetFileName));
            });
        }

        [Fact]
        public void AssetTab_ListsTheHostScenesAssetsAndSendsARenamedLinkToTheHost()
        {
            Window((form, dir, room) =>
            {
                var brick = Path.Combine(dir, "maps", "brick.png");
                // Makes the host report room.max as its open scene.
                MaxscriptSDK.Answers["maxFilePath + maxFileName"] = room;
                // Answers only object-typed queries for ATSOps.GetFiles. The reply lists the host
                // scene first, then its two links.
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    if (e is ExecuteMaxScriptEventArgs<object> query && query.Script.Contains("ATSOps.GetFiles"))
                        query.Result = new[] { room, brick, Path.Combine(dir, "old", "wood.jpg") };
                };
                MaxScript.ExecuteMaxScript += host;
                try
                {
                    var tabs = (TabControl)form.Controls.Find("PanelSwichTab", true).Single();
                    tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Name == "TabAssetFiles");
                    var list = form.AssetFilesList;
                    // Waits for both links. The scene itself goes to the scenes tree, not to these
                    // rows.
                    Ui.Pump(10000, () => list.Items.Count == 2);
                    Assert.Equal(new[] { "brick.png", "wood.jpg" }, list.Items.Cast<ListViewItem>().Select(row => row.SubItems[0].Text));
                    Assert.Equal(room, list.ScenesListView.Nodes.Cast<TreeListViewNode>().Single().File.AssetFileName);

                    // The user renames brick.png's link in the list.
                    typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(list, new object[] { new LabelEditEventArgs(Asset(list, "brick.png").Index, "stone.png") });
                }
                finally
                {
                    // Detached in finally, so later tests get no GetFiles answer from this
                    // handler.
                    MaxScript.ExecuteMaxScript -= host;
                    MaxscriptSDK.Answers.Remove("maxFilePath + maxFileName");
                }

                // The rename keeps brick's folder and replaces only the name, so the retarget
                // sends maps/brick.png to maps/stone.png.
                Assert.Contains(Sent(), script => script.Contains($"prinotixRetarget \"{brick}\" \"{Path.Combine(dir, "maps", "stone.png")}\""));
            });
        }

        [Fact]
        public void AssetTabRevealFileLocation_OfTheHostScene_BrowsesItsFolderOnTheTexturesTab()
        {
            Window((form, dir, room) =>
            {
                // Two pictures beside room.max let the browsed folder list more than one item, so
                // the filter below can narrow it to one.
                TestFiles.Png(dir, "grass.png", Color.Green);
                TestFiles.Png(dir, "sand.png", Color.SandyBrown);
                MaxscriptSDK.Answers["maxFilePath + maxFileName"] = room;
                try
                {
                    var tabs = (TabControl)form.Controls.Find("PanelSwichTab", true).Single();
                    tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Name == "TabAssetFiles");
                    var scenes = form.AssetFilesList.ScenesListView;
                    // The single node is the host scene answered by maxFilePath + maxFileName.
                    Ui.Pump(10000, () => scenes.Nodes.Count == 1);
                    scenes.SelectedNode = scenes.Nodes.Cast<TreeListViewNode>().Single();
                    // The scene tree's menu: Reveal File Location.
                    scenes.ContextMenuStrip.Show(scenes, 10, 10);
                    // Reveal File Location on the selected scene node.
                    MainWindowFileTests.Find(scenes.ContextMenuStrip.Items, "browseInPMExplorerToolStripMenuItem").PerformClick();
                    scenes.ContextMenuStrip.Close();
                }
                finally
                {
                    MaxscriptSDK.Answers.Remove("maxFilePath + maxFileName");
                }

                // Browsing finishes later, so this pumps until the list's current folder is dir.
                Ui.Pump(10000, () => (form.ExplorerFilesList.CurrentNode as FolderBase)?.NodeShell?.ParsingName == dir);
                // The reveal switches the tree to the Textures category.
                Assert.Equal(AssetCategory.Textures, form.CurrentTreeView.Type);
                Assert.Equal(dir, (form.ExplorerFilesList.CurrentNode as FolderBase)?.NodeShell?.ParsingName);

                // The filter box, hidden on the asset tab, filters the browsed folder.
                var list = form.ExplorerFilesList;
                Ui.Pump(10000, () => list.Items.Count > 1);
                form.ExplorerUtilityToolStrip.TextBoxFilter.Text = "grass";
                // "grass" matches only grass.png.
                Ui.Pump(10000, () => list.Items.Count == 1);
                Assert.Equal(new[] { "grass.png" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
                // Clearing the filter and waiting for the list to refill leaves the window
                // unfiltered before Window disposes it.
                form.ExplorerUtilityToolStrip.TextBoxFilter.Text = string.Empty;
                Ui.Pump(10000, () => list.Items.Count > 1);
            });
        }

        [Fact]
        public void AssetTabCopy_OntoAnotherFileOfTheSameNameWithKeepOldPathSet_KeepsTheOldLink()
        {
            Window((form, dir, room) =>
            {
                var brick = Path.Combine(dir, "maps", "brick.png");
                // other/brick.png has the same file name as the link but is a different file.
                var other = TestFiles.Png(Directory.CreateDirectory(Path.Combine(dir, "other")).FullName, "brick.png", Color.Blue);
                var relink = PluginContext.Get(form.Plugin).Config.Relink;
                // The shared Relink setting is saved here and restored in finally, so KeepOldPath
                // does not reach later tests.
                var option = relink.DuplicateFileCollect;
                relink.DuplicateFileCollect = Prinotix.Settings.DuplicateFileCollect.KeepOldPath;
                MaxscriptSDK.Answers["maxFilePath + maxFileName"] = room;
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    if (e is ExecuteMaxScriptEventArgs<object> query && query.Script.Contains("ATSOps.GetFiles"))
                        query.Result = new[] { room, brick, Path.Combine(dir, "old", "wood.jpg") };
                };
                MaxScript.ExecuteMaxScript += host;
                try
                {
                    var tabs = (TabControl)form.Controls.Find("PanelSwichTab", true).Single();
                    tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Name == "TabAssetFiles");
                    Ui.Pump(10000, () => form.AssetFilesList.Items.Count == 2);
                    // Copy assets to the folder "other", which holds another brick.png.
                    var row = Asset(form.AssetFilesList, "brick.png");
                    // Copying onto a folder that already holds a brick.png, with KeepOldPath set,
                    // leaves the link on its old path.
                    row.AssetFile.SetAssetFileName(other, false, true, SetPath.Copy);
                    Assert.Equal(brick, row.AssetFile.AssetFileName);
                }
                finally
                {
                    relink.DuplicateFileCollect = option;
                    MaxScript.ExecuteMaxScript -= host;
                    MaxscriptSDK.Answers.Remove("maxFilePath + maxFileName");
                }

                // Because the link kept its old path, no retarget to the other file reaches the
                // host.
                Assert.DoesNotContain(Sent(), script => script.Contains($"prinotixRetarget \"{brick}\" \"{other}\""));
            });
        }

        [Fact]
        public void AssetTabRetargetCommonRoot_RetargetsTheSelectedLinksAndUnlocksTheAssetTrackingAfterIt()
        {
            Window((form, dir, room) =>
            {
                // Both links are selected before the menu item runs.
                AssetTabCommand(form, dir, room, "RetargetCommonRootMenuItem");

                // Checks that the host's asset tracking does the retarget on the selection.
                Assert.Contains("ATSOps.RetargetSelection()", Sent());
                // The asset tracking's dialogs were silenced for the retarget: they are back after it.
                Assert.Equal("ATSOps.SilentMode = false", Sent().Last(script => script.StartsWith("ATSOps.SilentMode")));
            });
        }

        [Fact]
        public void AssetTabStripPaths_StripsTheSelectedLinksAndUnlocksTheAssetTrackingAfterIt()
        {
            Window((form, dir, room) =>
            {
                // The strip command asks for confirmation in a MessageBoxForm, matched by its type
                // name. Yes lets it go on.
                Answer(box => box.GetType().Name == "MessageBoxForm", box => box.DialogResult = DialogResult.Yes,
                    () => AssetTabCommand(form, dir, room, "StripPathMenuItem"));

                Assert.Contains("ATSOps.StripSelection()", Sent());
                Assert.Equal("ATSOps.SilentMode = false", Sent().Last(script => script.StartsWith("ATSOps.SilentMode")));
            });
        }

        [Fact]
        public void RenderThumbnails_AsksTheHostForTheModelsPictureAndTheListShowsIt()
        {
            Window((form, dir, room) =>
            {
                // The picture lands beside the scene: room.max.jpg.
                var output = room + ".jpg";
                // The host renders the picture the request names.
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    // Handles only bool-typed render scripts. Every other script gets no reply
                    // from this handler.
                    if (!(e is ExecuteMaxScriptEventArgs<bool> render) || !render.Script.Contains("render outputfile:")) return;
                    using (var picture = new Bitmap(64, 64))
                    {
                        // Fills the 64×64 picture with red and saves it as JPEG at the requested
                        // path, so the list has a file to load.
                        using (var g = Graphics.FromImage(picture)) g.Clear(Color.Red);
                        picture.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    // Reports the render as successful.
                    render.Result = true;
                };
                MaxScript.ExecuteMaxScript += host;
                try
                {
                    MainWindowFileTests.Click(form, "renderThumbnailToolStripMenuItem");
                }
                finally
                {
                    MaxScript.ExecuteMaxScript -= host;
                }

                // Single checks that exactly one render script was sent.
                var render = Sent().Single(script => script.Contains("render outputfile:"));
                Assert.Contains($"mergeMAXFile \"{room}\"", render);
                // The request names the output file and a 512×512 size, whatever size the host
                // actually writes.
                Assert.Contains($"render outputfile:\"{output}\" outputSize:[512,512]", render);
                // IndexOf compares whole scripts. The host scene is held before the render and
                // fetched back after it, so merging the model does not change the user's scene.
                Assert.True(Sent().IndexOf("holdMaxFile()") < Sent().IndexOf(render) && Sent().IndexOf(render) < Sent().IndexOf("fetchMaxFile quiet:true"));
                var item = form.ExplorerFilesList.Items.Cast<ListItemBase>().Single(listed => listed.Text == "room.max");
                // The item's thumbnail now points at the rendered file.
                Assert.Equal(output, item.ItemData.ThumbFile);
                // What the list draws for the item: its picture in the list's image list.
                Assert.Equal(item.Name, item.ImageKey);
                var thumbnail = (Bitmap)form.ExplorerFilesList.LargeImageList.Images[item.ImageKey];
                // The centre pixel's red channel must be above 200 rather than exactly 255, since
                // JPEG may shift the red slightly.
                Assert.True(thumbnail.GetPixel(thumbnail.Width / 2, thumbnail.Height / 2).R > 200);
            });
        }

        private static System.Collections.Generic.List<string> Sent()
        {
            // Copies under the same lock that Window takes to clear the list, so callers can query
            // the snapshot without holding the lock.
            lock (MaxscriptSDK.Executed)
                return MaxscriptSDK.Executed.ToList();
        }

        /// <summary>
        /// Matches by file name only. Single throws if no row, or more than one row, has that name.
        /// </summary>
        private static AssetListItem Asset(ListView list, string name) =>
            list.Items.Cast<ListViewItem>().OfType<AssetListItem>().Single(row => Path.GetFileName(row.AssetFile.AssetFileName) == name);

        /// <summary>The asset tab lists the host scene's links (room.max's two maps), all are selected and the list menu's item runs.</summary>
        private static void AssetTabCommand(MainForm form, string dir, string room, string menuItem)
        {
            // Host answers for the current scene and its links, as in the asset tab tests; both
            // are undone in finally.
            MaxscriptSDK.Answers["maxFilePath + maxFileName"] = room;
            EventHandler<EventArgs> host = (sender, e) =>
            {
                if (e is ExecuteMaxScriptEventArgs<object> query && query.Script.Contains("ATSOps.GetFiles"))
                    query.Result = new[] { room, Path.Combine(dir, "maps", "brick.png"), Path.Combine(dir, "old", "wood.jpg") };
            };
            MaxScript.ExecuteMaxScript += host;
            try
            {
                var tabs = (TabControl)form.Controls.Find("PanelSwichTab", true).Single();
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Name == "TabAssetFiles");
                var list = form.AssetFilesList;
                Ui.Pump(10000, () => list.Items.Count == 2);
                // Every row is selected, because the command acts on the selection.
                foreach (ListViewItem row in list.Items)
                    row.Selected = true;
                var menu = list.ContextMenuStrip;
                menu.Show(list, 10, 10);
                var item = menu.Items.Find(menuItem, true).Single();
                // PerformClick does nothing on a disabled item, so Enabled is asserted to make a
                // disabled command fail the test.
                Assert.True(item.Enabled);
                item.PerformClick();
                menu.Close();
            }
            finally
            {
                MaxScript.ExecuteMaxScript -= host;
                MaxscriptSDK.Answers.Remove("maxFilePath + maxFileName");
            }
        }

        /// <summary>The list's "Manage asset files" on room.max; the body works in the dialog, which it closes.</summary>
        private static void InManager(Action<Form, AssetListView> body, MainForm form)
        {
            // The command is looked up by name and polled until enabled, which shows that
            // room.max's selection has reached it.
            var command = Manager.Commands.CommandManager.GetCommand(form.Plugin, Manager.Commands.CommandNames.Manage_Asset_Files);
            Ui.Pump(10000, () => command.Enabled);
            Answer(dialog => dialog is Manager.Controls.ExternalAssetManagerForm, dialog =>
            {
                var manager = (Manager.Controls.ExternalAssetManagerForm)dialog;
                // Waits for room.max's two maps before the body works on the list.
                Ui.Pump(5000, () => manager.assetListView.Items.Count == 2);
                body(manager, manager.assetListView);
            }, () => MainWindowFileTests.Click(form, "manageAssetFilesMenuItem"));
        }

        /// <summary>Runs the action; the dialog it opens (the first open form that matches) gets the answer.</summary>
        private static void Answer(Func<Form, bool> match, Action<Form> answer, Action action)
        {
            var answered = false;
            // A Windows Forms timer ticks through the UI thread's message loop. A modal dialog's
            // own loop keeps it ticking while action is blocked inside ShowDialog.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Only visible forms count, and the first that matches is taken.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Visible && match(open));
                if (dialog == null || answered) return;
                // The flag is set and the timer stopped before answer runs, so a nested loop
                // opened by answer cannot answer a second time.
                answered = true;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is disposed even when action throws.
                timer.Dispose();
            }
            // Fails if no matching dialog was ever seen, for example when action returned without
            // showing one.
            Assert.True(answered);
        }

        /// <summary>The window as the host starts it, on the Models tab, with the test's folder added to the tree and browsed.</summary>
        private static void Window(Action<MainForm, string, string> body)
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("scene");
                TestFiles.Png(Directory.CreateDirectory(Path.Combine(dir, "maps")).FullName, "brick.png", Color.Brown);
                TestFiles.Png(Directory.CreateDirectory(Path.Combine(dir, "lib")).FullName, "wood.jpg", Color.BurlyWood);
                // room.max links one existing map and one in old, a folder that is never created.
                var room = SceneFile(Path.Combine(dir, "room.max"), Path.Combine(dir, "maps", "brick.png"), Path.Combine(dir, "old", "wood.jpg"));
                // The form is disposed when this lambda ends, after body.
                using var form = MainWindow.Open();
                var tabs = (TabControl)form.Controls.Find("CategoryTabs", true).Single();
                // Each category tab carries its AssetCategory in Tag.
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => Equals(page.Tag, AssetCategory.Models));
                Ui.Pump(10000, () => form.CurrentTreeView?.Type == AssetCategory.Models);
                MainWindow.Drop(form.CurrentTreeView, dir);
                // Waits until the browsed folder shows its one listed item, room.max.
                Ui.Pump(10000, () => form.ExplorerFilesList.Items.Count == 1);
                MainWindowFileTests.Select(form, "room.max");
                // Cleared after setup, so scripts sent while opening and browsing do not reach
                // Sent.
                lock (MaxscriptSDK.Executed)
                    MaxscriptSDK.Executed.Clear();
                body(form, dir, room);
            });
        }

        /// <summary>A scene file as 3ds Max 2024 saves it: its summary (the version) and its asset table.</summary>
        internal static string SceneFile(string file, params string[] assets)
        {
            using var root = RootStorage.Create(file);
            using (var stream = root.CreateStream("FileAssetMetaData3"))
            {
                // UTF-16 little-endian text. Integers are written as 4-byte little-endian values.
                var table = new BinaryWriter(stream, Encoding.Unicode);
                foreach (var asset in assets)
                {
                    // Each record is a fresh 16-byte GUID followed by three counted strings: the
                    // type "Bitmap", then the path twice.
                    table.Write(Guid.NewGuid().ToByteArray());
                    foreach (var text in new[] { "Bitmap", asset, asset })
                    {
                        // The count is in characters without the terminator, followed by the bytes
                        // with a NUL added: "Bitmap" writes 6, then 14 bytes.
                        table.Write(text.Length);
                        table.Write(Encoding.Unicode.GetBytes(text + "\0"));
                    }
                }
                // The writer is not disposed, so it is flushed explicitly before the stream
                // closes.
                table.Flush();
            }
            // The document summary's docparts (a blob, PID 13) hold "3ds Max Version: 26".
            var docparts = Encoding.UTF8.GetBytes("\n3ds Max Version: 26\n");
            var summary = new MemoryStream();
            var write = new BinaryWriter(summary);
            // The header takes 2+2+4+16+4 = 28 bytes, ending with a section count of 1.
            write.Write((ushort)0xFFFE); write.Write((ushort)0); write.Write(0x00020006); write.Write(new byte[16]); write.Write(1);
            // The 16-byte format ID is followed by the section offset 48 = 28+16+4, so the section
            // starts right after the header.
            write.Write(new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE").ToByteArray()); write.Write(48);
            // Rounds up to a multiple of 4: the 21-byte docparts give 24.
            int padded = (docparts.Length + 3) / 4 * 4;
            // Section size = size and count (8) + one id/offset pair (8) + type and length (8) +
            // data, so 24 + 24 = 48 here. The value of property 13 starts at offset 16, just after
            // the pair.
            write.Write(24 + padded); write.Write(1); write.Write(13); write.Write(16);
            // Type code, byte length 21, the bytes, then zero bytes up to the padded length (3
            // here).
            write.Write(0x41); write.Write(docparts.Length); write.Write(docparts); write.Write(new byte[padded - docparts.Length]);
            // The stream name starts with character 5, as property set stream names in compound
            // files do.
            using (var stream = root.CreateStream("\u0005DocumentSummaryInformation"))
                stream.Write(summary.ToArray(), 0, (int)summary.Length);
            // Returns the path so that calls can be nested, as hall's is in the xref test.
            return file;
        }
    }
}
