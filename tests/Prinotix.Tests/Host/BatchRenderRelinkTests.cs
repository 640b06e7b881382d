/*
 * Tests the batch render and relink window through its non-public fields, read by name with Field.
 * Open installs the plug-in's settings folder and asset XML files, shows the window and waits for
 * its table of batch lists; Prepare then leaves one scene in the models list with asset tracking
 * on and every collect step off, so each test turns on just the step it checks. Scene writes a
 * compound file holding one asset record, and after Start the tests read the asset path back from
 * that file to see what the run changed. The tests that hook MaxOps.MaxScript.ExecuteMaxScript to
 * answer or record host script calls unhook in a finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using OpenMcdf;
using Prinotix.AssetData;
using Prinotix.Configuration;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Tests.Browser;
using Xunit;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The batch render and relink window as the host example opens it for the main window's plug-in (from the
    /// Tools menu's macro), on files the test makes: its batch lists, the steps of a run (relink, collect,
    /// archive) and its post-open script.
    /// </summary>
    public class BatchRenderRelinkTests
    {
        private const Product.Plugin Plugin = Product.Plugin.ProjectManager_3;

        [Fact]
        public void ToolsMenu_SendsTheMacroThatOpensTheBatchWindow()
        {
            Ui.Run(() =>
            {
                Install();
                using var main = new MainForm((int)Plugin);
                var tools = Field<Prinotix.Manager.Controls.ManagerContextMenu.ToolsContextMenu>(main, "toolsContextMenu");
                var item = Field<ToolStripMenuItem>(tools, "batchRenderRelink");
                // The menu is opened before the item's availability is checked, as a user would
                // see it.
                tools.Menu.Show(main, 0, 0);
                Assert.True(item.Available);
                // What a click on the item raises (Mono's PerformClick raises the item's Click only).
                typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tools.Menu, new object[] { new ToolStripItemClickedEventArgs(item) });
                tools.Menu.Close();

                // The command reaches the host as a macros.run script naming the batch plug-in.
                Assert.Contains($"macros.run \"Prinotix\" \"{Product.Plugin.BatchRenderRelink}\"", ManagedServices.MaxscriptSDK.Executed);
            });
        }

        [Fact]
        public void AddToBatchRenderRelink_ListsTheChosenFolderInTheOpenWindow()
        {
            Ui.Run(() =>
            {
                var folder = TestFiles.NewFolder("batch-materials");
                using var window = Open();
                var tree = new TreeviewAsset(Plugin, AssetCategory.Materials);
                // The tree sits on a shown form before a node is added and selected in it.
                using var host = new Form();
                host.Controls.Add(tree);
                host.Show();
                var node = new SystemFolder(ShellObject.FromParsingName(folder));
                tree.Nodes.Add(node);
                tree.SelectNodes(new[] { node }, false, TreeViewAction.Unknown);

                // The command type is resolved by its assembly-qualified name, constructed with
                // the plug-in and the tree, and run.
                var command = Type.GetType("Prinotix.Manager.Commands.AddtoBatchRenderRelink, Prinotix");
                ((Prinotix.Manager.Commands.AbstractCommand)Activator.CreateInstance(command, Plugin, tree)).Execute();

                // Single fails unless the folder is listed exactly once.
                var listed = Field<ListView>(window, "MaterialFolders").Items.Cast<ListViewItem>().Single(item => item.Text == folder);
                Assert.True(listed.Checked);
            });
        }

        [Fact]
        public void BatchList_KeepsItsEntriesAndTheirCheckStateForTheNextWindow()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("batch-list");
                // Three scenes, each naming its own asset path.
                var scenes = new[] { Scene(dir, "a.max", "/maps/a.png"), Scene(dir, "b.max", "/maps/b.png"), Scene(dir, "c.max", "/maps/c.png") };
                using (var window = Open())
                {
                    Field<CheckBox>(window, "chkIncludeModels").Checked = true;
                    var models = Field<ListView>(window, "ModelFolders");
                    // Entries from earlier runs are cleared, so the list holds only these three.
                    models.Items.Clear();
                    // AddItems on the model category's list object is called by reflection with
                    // the scene paths and true.
                    Lists(window)[AssetCategory.Model].GetType().GetMethod("AddItems").Invoke(Lists(window)[AssetCategory.Model], new object[] { scenes, true });
                    // The second entry is unchecked and the third selected and removed, which
                    // leaves a checked and b unchecked.
                    models.Items[1].Checked = false;
                    models.Items[2].Selected = true;
                    Field<Prinotix.Forms.Button>(window, "RemoveModelFolders").PerformClick();
                    // The window is closed before the next one is opened, and the next must show
                    // the same entries.
                    window.Close();
                }

                using var next = Open();
                // Only entries under this test's folder are compared, since the stored list can
                // hold scenes from other tests.
                var reloaded = Field<ListView>(next, "ModelFolders").Items.Cast<ListViewItem>().Where(item => item.Text.StartsWith(dir)).ToList();
                Assert.Equal(scenes.Take(2), reloaded.Select(item => item.Text));
                Assert.Equal(new[] { true, false }, reloaded.Select(item => item.Checked));
            });
        }

        [Fact]
        public void Start_RelinksTheScenesAssetPathsByFindAndReplace()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("batch-relink");
                var oldPath = Path.Combine(dir, "old", "wood.png");
                var newPath = Path.Combine(dir, "new", "wood.png");
                Directory.CreateDirectory(Path.GetDirectoryName(newPath));
                // Only the new map exists; the scene still names the old path, which is never
                // created.
                TestFiles.Png(Path.GetDirectoryName(newPath), "wood.png", System.Drawing.Color.Brown);
                var scene = Scene(dir, "scene.max", oldPath);

                using var window = Open();
                Prepare(window, scene);
                Field<CheckBox>(window, "checkBoxFastMode").Checked = true;
                var collect = Field<UserControl>(window, "collectPanel");
                Field<CheckBox>(collect, "CheckBoxFindReplace").Checked = true;
                // Find is the old folder and replace the new one, so dir/old/wood.png becomes
                // dir/new/wood.png.
                Field<TextBox>(window, "edtFindText").Text = Path.Combine(dir, "old");
                Field<TextBox>(window, "edtReplace").Text = Path.Combine(dir, "new");
                // The scene is read straight after the click, without waiting.
                Field<Button>(window, "ButtonStart").PerformClick();

                Assert.Equal(newPath, MaxStreamData.GetAssetMetadata(scene).Single().FileName);
            });
        }

        [Fact]
        public void Start_RelinksEachMissingAssetToTheFileFoundInTheSearchFolders()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("batch-search");
                var found = TestFiles.Png(Directory.CreateDirectory(Path.Combine(dir, "textures")).FullName, "stone.png", System.Drawing.Color.Gray);
                var moss = TestFiles.Png(Path.Combine(dir, "textures"), "moss.png", System.Drawing.Color.Green);
                // Both maps exist only under textures; the scene names them under a lost folder
                // that is never created.
                var scene = MainWindowSceneTests.SceneFile(Path.Combine(TestFiles.NewFolder("batch-search-scene"), "yard.max"), Path.Combine(dir, "lost", "stone.png"), Path.Combine(dir, "lost", "moss.png"));
                // Any host script call that returns a string array gets an empty one, so the host
                // reports no folders of its own.
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    if (e is MaxOps.ExecuteMaxScriptEventArgs<string[]> folders)
                        folders.Result = new string[0];
                };
                MaxOps.MaxScript.ExecuteMaxScript += host;
                try
                {
                    using var window = Open();
                    Prepare(window, scene);
                    Field<CheckBox>(window, "checkBoxFastMode").Checked = true;
                    var collect = Field<UserControl>(window, "collectPanel");
                    Field<CheckBox>(collect, "CheckBoxSearchRelink").Checked = true;
                    // FillSearchGrid is private; it is given the textures folder, marked true.
                    collect.GetType().GetMethod("FillSearchGrid", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(collect, new object[] { new System.Collections.Generic.Dictionary<string, bool> { [Path.Combine(dir, "textures")] = true } });
                    Field<Button>(window, "ButtonStart").PerformClick();
                }
                finally
                {
                    MaxOps.MaxScript.ExecuteMaxScript -= host;
                }

                // Both missing assets are relinked, in the scene's order, to the files found.
                Assert.Equal(new[] { found, moss }, MaxStreamData.GetAssetMetadata(scene).Select(asset => asset.FileName));
            });
        }

        [Fact]
        public void Start_CollectsTheScenesAssetsIntoTheCollectFolder()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("batch-collect");
                var map = TestFiles.Png(dir, "stone.png", System.Drawing.Color.Gray);
                var scene = Scene(dir, "house.max", map);
                var target = Path.Combine(dir, "collected");

                using var window = Open();
                Prepare(window, scene);
                Field<CheckBox>(window, "checkBoxFastMode").Checked = true;
                var collect = Field<UserControl>(window, "collectPanel");
                Field<CheckBox>(collect, "CheckBoxCollectFiles").Checked = true;
                Field<TextBox>(collect, "TextBoxCollectPath").Text = target;
                // <FileName> names the subfolder after the scene, so the copy lands under
                // collected/house.
                Field<TextBox>(collect, "CollectSubFolder").Text = "<FileName>";
                Field<Button>(window, "ButtonStart").PerformClick();

                // The scene now points at the copy while the original map still exists, so
                // collecting copies rather than moves.
                var copy = MaxStreamData.GetAssetMetadata(scene).Single().FileName;
                Assert.StartsWith(Path.Combine(target, "house"), copy);
                Assert.True(File.Exists(copy));
                Assert.True(File.Exists(map));
            });
        }

        [Fact]
        public void Start_ArchivesTheSceneWithItsAssets()
        {
            Ui.Run(() =>
            {
                var dir = TestFiles.NewFolder("batch-archive");
                var map = TestFiles.Png(dir, "brick.png", System.Drawing.Color.Red);
                var scene = Scene(dir, "hall.max", map);
                // The host's map folders: none.
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    if (e is MaxOps.ExecuteMaxScriptEventArgs<string[]> folders)
                        folders.Result = new string[0];
                };
                MaxOps.MaxScript.ExecuteMaxScript += host;
                try
                {
                    using var window = Open();
                    Prepare(window, scene);
                    Field<CheckBox>(window, "checkBoxFastMode").Checked = true;
                    var collect = Field<UserControl>(window, "collectPanel");
                    Field<CheckBox>(collect, "CheckBoxArchiveFiles").Checked = true;
                    Field<Button>(window, "ButtonStart").PerformClick();
                }
                finally
                {
                    MaxOps.MaxScript.ExecuteMaxScript -= host;
                }

                // The archive folder is the scene's own ("<FilePath>").
                using var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "hall.max.zip"));
                // Folders inside the zip are dropped, so only file names are compared.
                var names = zip.Entries.Select(entry => Path.GetFileName(entry.FullName)).ToList();
                Assert.Contains("hall.max", names);
                Assert.Contains("brick.png", names);
            });
        }

        [Fact]
        public void ExecuteScript_RunsThePostOpenScriptInTheHost()
        {
            Ui.Run(() =>
            {
                var script = Path.Combine(TestFiles.NewFolder("batch-script"), "post.ms");
                File.WriteAllText(script, "print \"opened\"");
                var sent = new System.Collections.Generic.List<string>();
                EventHandler<EventArgs> host = (sender, e) =>
                {
                    // Only calls typed with an object result are recorded.
                    if (e is MaxOps.ExecuteMaxScriptEventArgs<object> command)
                        sent.Add(command.Script);
                };
                MaxOps.MaxScript.ExecuteMaxScript += host;
                try
                {
                    using var window = Open();
                    Field<CheckBox>(window, "UseScriptCheckBox").Checked = true;
                    Field<TextBox>(window, "ScriptTextBox").Text = script;
                    Field<Button>(window, "ExecuteScriptButton").PerformClick();
                }
                finally
                {
                    MaxOps.MaxScript.ExecuteMaxScript -= host;
                }

                // The host receives a PostScriptTest call with the script's path as GetSafePath
                // writes it.
                Assert.Contains($"PostScriptTest \"{MaxOps.MaxScript.GetSafePath(script)}\";", sent);
            });
        }

        /// <summary>What the installer does before the plug-in's first start (the host example's Install).</summary>
        internal static void Install()
        {
            // The settings folder is created only while no context exists for the plug-in.
            if (PluginContext.GetExisting(Plugin) == null)
                Directory.CreateDirectory(new Shared.PluginPaths(Plugin, MaxOps.MaxScript.MaxVersion).Settings);
            // The asset XML files are copied from the test output's data/assets folder into local
            // application data only when absent, so files already there are kept.
            var assets = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets")).FullName;
            foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                if (!File.Exists(Path.Combine(assets, file)))
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", file), Path.Combine(assets, file));
        }

        /// <summary>The window as the host's macro opens it, shown and loaded.</summary>
        private static BatchRenderRelink Open()
        {
            Install();
            var window = new BatchRenderRelink((int)Plugin);
            window.Show();
            // Waits up to 5 seconds for the batch list table to be set, which every later step
            // reaches through Lists.
            Ui.Pump(5000, () => Lists(window) != null);
            return window;
        }

        /// <summary>Only the scene in the models list, asset tracking on (the licence check turned it off), no other step of an earlier run.</summary>
        private static void Prepare(BatchRenderRelink window, string scene)
        {
            var models = Field<ListView>(window, "ModelFolders");
            // Earlier entries are cleared, so the run handles this one scene.
            models.Items.Clear();
            Lists(window)[AssetCategory.Model].GetType().GetMethod("AddItems").Invoke(Lists(window)[AssetCategory.Model], new object[] { new[] { scene }, true });
            Field<CheckBox>(window, "chkIncludeModels").Checked = true;
            Field<CheckBox>(window, "chkIncludeMaterials").Checked = false;
            Field<CheckBox>(window, "checkBoxEnableBatchRender").Checked = false;
            Field<CheckBox>(window, "CheckBoxEnableBatchAssetTracking").Checked = true;
            // All four collect steps are switched off; each test then turns on its own.
            foreach (var step in new[] { "CheckBoxSearchRelink", "CheckBoxFindReplace", "CheckBoxCollectFiles", "CheckBoxArchiveFiles" })
                Field<CheckBox>(Field<UserControl>(window, "collectPanel"), step).Checked = false;
        }

        /// <summary>
        /// The window's table from asset category to its batch list object; the values are used
        /// only through reflection.
        /// </summary>
        private static IDictionary Lists(BatchRenderRelink window) => Field<IDictionary>(window, "_batchListTypes");

        /// <summary>
        /// Looks up an instance field on the object's runtime type; a wrong name makes GetField
        /// return null and the call throw, and private fields declared on a base class are not
        /// found.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>A scene file with one bitmap in its asset table, as 3ds Max writes it.</summary>
        private static string Scene(string dir, string name, string asset)
        {
            var file = Path.Combine(dir, name);
            // A compound file with one stream, FileAssetMetaData3, holding one asset record.
            using var root = RootStorage.Create(file);
            using var stream = root.CreateStream("FileAssetMetaData3");
            var record = new MemoryStream();
            record.Write(Guid.NewGuid().ToByteArray(), 0, 16);
            // The record is a 16-byte GUID, then the type and the asset path twice, each as a
            // 4-byte length in characters followed by UTF-16 text with a null terminator: "Bitmap"
            // writes length 6, then 14 bytes.
            foreach (var text in new[] { "Bitmap", asset, asset })
            {
                record.Write(BitConverter.GetBytes(text.Length), 0, 4);
                var bytes = Encoding.Unicode.GetBytes(text + "\0");
                record.Write(bytes, 0, bytes.Length);
            }
            // The record is written to the stream in one piece once it is complete.
            stream.Write(record.ToArray(), 0, (int)record.Length);
            return file;
        }
    }
}
