using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.InteractiveRender;
using AssetMetaData = Prinotix.AssetData.AssetMetaData;
using AssetMetaData3 = Prinotix.AssetData.AssetMetaData3;
using MaxStreamData = Prinotix.AssetData.MaxStreamData;
using NameMapping = Prinotix.IO.Shell.NameMapping;
using RendererProxy = Prinotix.MaxBindings.Plugin.Proxy;
using SceneAsset = Prinotix.AssetData.AssetData;
using Utility = Prinotix.Manager.Assets.Tracking.Utility;

namespace Prinotix.Manager;

/// <summary>
/// The main window's answers to the host's scene requests: export and save to an older version, xref scenes,
/// asset tracking (the host's scene through its asset tracking, scene files through their asset table), render
/// requests and the other scene commands. What the host does is sent to it as MAXScript.
/// </summary>
public sealed partial class MainForm
{
    /// <summary>The files the host's asset tracking lists for its open scene (the scene file first).</summary>
    private const string SceneFilesQuery = "(local files = #(); ATSOps.Refresh(); ATSOps.GetFiles &files; files)";

    /// <summary>Points the scene's links to a file at another file: its bitmaps, then its other assets' folder.</summary>
    private const string RetargetFunction = "fn prinotixRetarget old new = (for t in getClassInstances BitmapTexture where t.filename == old do t.filename = new; " +
                                            "ATSOps.ClearSelection(); ATSOps.SelectFiles #(old); ATSOps.SetPathOnSelection (getFilenamePath new))";

    private static string ScriptArray(IEnumerable<string> files) => "#(" + string.Join(", ", files.Select(Quote)) + ")";

    private void Send(string script) => MaxScript.OnExecuteMaxScript(script, Plugin);

    private static bool IsHostScene(string file) => !string.IsNullOrWhiteSpace(file) && AssetPath.IsPathEquals(file, MaxOps.Scene.MaxFileName);

    #region Commands

    /// <summary>
    /// The scene commands of MaxScriptCommand (the material ones are answered beside the material tree's handlers):
    /// each answer is set only for a command handled here.
    /// </summary>
    private void MaxScript_MaxScriptCommand(object sender, EventArgs e)
    {
        switch (e)
        {
            case SaveSelectionToFileEventArgs save:
                SaveSelection(sender as ShellListView, save);
                break;
            case MaxScriptCommandEventArgs<object> command when SceneCommand(command.Command, command.Argument, sender as Control, out var result):
                command.Result = result;
                break;
            case MaxScriptCommandEventArgs<bool> command when SceneCommand(command.Command, command.Argument, sender as Control, out var result):
                command.Result = result is bool done && done;
                break;
            case MaxScriptCommandEventArgs<string[]> command when SceneCommand(command.Command, command.Argument, sender as Control, out var result):
                command.Result = result as string[];
                break;
        }
    }

    private bool SceneCommand(MaxScriptCommands command, object argument, Control sender, out object result)
    {
        result = true;
        var files = argument as string[] ?? Array.Empty<string>();
        switch (command)
        {
            case MaxScriptCommands.Export3DsMax:
                result = SaveToMaxVersion(files, sender);
                return true;
            case MaxScriptCommands.AssetRelink:
                result = AssetRelink(argument as object[]);
                return true;
            case MaxScriptCommands.RelinkAssetsAfterShellRename:
                RetargetHostAssets(argument as IEnumerable<NameMapping>);
                return true;
            case MaxScriptCommands.CommandMergeXRef:
                result = XrefScene(argument as MaxFile, "merge x");
                return true;
            case MaxScriptCommands.CommandXrefToggle:
                result = XrefScene(argument as MaxFile, "x.disabled = not x.disabled");
                return true;
            case MaxScriptCommands.CommandXrefRemove:
                result = XrefScene(argument as MaxFile, "delete x");
                return true;
            case MaxScriptCommands.FormBrowseCollectPath:
                result = MaxScript.OnExecuteMaxScript<string>("if collectPath == undefined then \"\" else collectPath", Plugin);
                return true;
            case MaxScriptCommands.GetAtsFilesDir:
            case MaxScriptCommands.GetSelectedAssetFolder:
                result = MaxScript.OnExecuteMaxScript<string>("maxFilePath", Plugin);
                return true;
            case MaxScriptCommands.GetMaxOutputPaths:
                result = MaxScript.OnExecuteMaxScript<string[]>("#(rendOutputFilename)", Plugin);
                return true;
            case MaxScriptCommands.SetMaxOutputPaths:
                foreach (var output in argument as IEnumerable<NameMapping> ?? Array.Empty<NameMapping>())
                    Send($"if rendOutputFilename == {Quote(output.OldPath)} do rendOutputFilename = {Quote(output.NewPath)}");
                return true;
            case MaxScriptCommands.ClearCacheForCollect:
            case MaxScriptCommands.ReleaseMeScene:
                Send("(freeSceneBitmaps(); ATSOps.Refresh())");
                return true;
            case MaxScriptCommands.EnableHSDSPaths:
            case MaxScriptCommands.PanelChanged:
            case MaxScriptCommands.RestoreAssetsPath:
                Send("ATSOps.Refresh()");
                return true;
            case MaxScriptCommands.RemoveFile:
                Send($"(local files = {ScriptArray(files)}; for t in getClassInstances BitmapTexture where findItem files t.filename > 0 do t.filename = \"\"; ATSOps.Refresh())");
                return true;
            case MaxScriptCommands.ViewportOn:
            case MaxScriptCommands.ViewportOff:
                Send($"(local files = {ScriptArray(files)}; for t in getClassInstances BitmapTexture where findItem files t.filename > 0 do " +
                     $"for m in refs.dependents t where isKindOf m Material do showTextureMap m t {(command == MaxScriptCommands.ViewportOn ? "on" : "off")})");
                return true;
            case MaxScriptCommands.ShowInViewport:
                var handles = (argument as IEnumerable<long> ?? Array.Empty<long>()).ToArray();
                Send($"for h in #({string.Join(", ", handles)}) do (local m = getAnimByHandle h; if m != undefined do showTextureMap m on)");
                return true;
            case MaxScriptCommands.ViewImage:
                Send($"display (openBitmap {Quote(argument as string)})");
                return true;
            case MaxScriptCommands.SetLightColorTemperature when argument is object[] { Length: 2 } light && light[0] is Color color:
                Send($"for l in selection do (if isProperty l #kelvin then (l.useKelvin = true; l.kelvin = {light[1]}) else if isProperty l #rgb do l.rgb = color {color.R} {color.G} {color.B})");
                return true;
            default:
                result = null;
                return false;
        }
    }

    /// <summary>
    /// The chosen scene files are saved for an older 3ds Max, beside each file as name_version.max: the host opens
    /// each (its own scene is held and fetched back) and saves it as that version.
    /// </summary>
    private bool SaveToMaxVersion(string[] files, Control owner)
    {
        if (files.Length == 0)
            return false;
        int current = MaxScript.MaxVersion;
        using var dialog = new Form { Text = Localization.Properties.Resources.Commands_3DsMaxVersionEllipsis.TrimEnd('.', '…'), FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(260, 64), MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
        var versions = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 244, Name = "versions" };
        versions.Items.AddRange(new object[] { current - 1, current - 2, current - 3 });
        versions.SelectedIndex = 0;
        var ok = new Prinotix.Forms.Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(96, 34) };
        var cancel = new Prinotix.Forms.Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(177, 34) };
        dialog.Controls.AddRange(new Control[] { versions, ok, cancel });
        dialog.AcceptButton = ok;
        dialog.CancelButton = cancel;
        if (dialog.ShowDialog(owner ?? this) != DialogResult.OK)
            return false;
        int version = (int)versions.SelectedItem;
        foreach (string file in files)
        {
            string target = AssetPath.Combine(AssetPath.GetDirectoryName(file), $"{Path.GetFileNameWithoutExtension(file)}_{version}.max");
            Send($"(holdMaxFile(); if loadMaxFile {Quote(file)} quiet:true useFileUnits:true do saveMaxFile {Quote(target)} saveAsVersion:{version} quiet:true; fetchMaxFile quiet:true)");
        }
        return true;
    }

    /// <summary>
    /// Export to: each model is brought into an empty scene (the host's own is held and fetched back) and exported
    /// into the chosen folder by the picked exporter (its index in the host's exporter list), as the renderer's proxy,
    /// as a V-Ray scene, or, for materials, as the material library of the file's materials.
    /// </summary>
    private void MaxScript_ExportModels(object sender, ExportEventArgs e)
    {
        foreach (string file in e.Files)
        {
            string target = AssetPath.Combine(e.TargetPath, Path.GetFileNameWithoutExtension(file));
            string export = e.ExportIdentity switch
            {
                int exporter => $"exportFile {Quote(target)} #noPrompt using:exporterPlugin.classes[{exporter}]",
                RendererProxy proxy => $"exportFile {Quote(target + proxy.Extensions?.FirstOrDefault())} #noPrompt",
                AssetCategory.Materials => $"(local lib = materialLibrary(); for m in sceneMaterials do append lib m; saveTempMaterialLibrary lib {Quote(target + ".mat")})",
                string extension => $"vrayExportVRScene {Quote(target + extension)}",
                _ => null
            };
            if (export != null)
                Send($"(holdMaxFile(); resetMaxFile #noPrompt; {MergeStatement(file, false)}; {export}; fetchMaxFile quiet:true)");
        }
    }

    /// <summary>
    /// Save selection to file: the user names the file; the host saves the selected objects into it (with a
    /// picture of the viewport beside it when asked).
    /// </summary>
    private void SaveSelection(ShellListView listView, SaveSelectionToFileEventArgs e)
    {
        using var dialog = new SaveFileDialog { Filter = "3ds Max (*.max)|*.max", FileName = Path.GetFileName(e.DefaultFilename ?? string.Empty),
            InitialDirectory = listView?.CurrentFolder?.ParsingName ?? string.Empty };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        string file = dialog.FileName;
        Send($"saveNodes selection {Quote(file)} quiet:true");
        if (e.MakeScreenshot)
            Send($"(local shot = gw.getViewportDib(); shot.filename = {Quote(file + ".jpg")}; save shot)");
        e.DefaultFilename = Path.GetFileName(file);
        e.OutFileNames = new[] { file };
        e.DialogResult = true;
    }

    /// <summary>Runs the statement with x set to the host's xref scene of the file; false when the host has none.</summary>
    private bool XrefScene(MaxFile file, string statement)
    {
        if (file == null)
            return false;
        Send($"(local x; for i = 1 to xrefs.getXRefFileCount() do (local f = xrefs.getXRefFile i; if f.filename == {Quote(file.ResolvedFile)} do x = f); if x != undefined do {statement})");
        return true;
    }

    /// <summary>Merge as xref scene: each scene file is added to the host's scene as an xref scene.</summary>
    private void MergeXrefScenes(IEnumerable<string> files)
    {
        foreach (string file in files.Where(file => !string.IsNullOrWhiteSpace(file)))
            Send($"xrefs.addNewXRefFile {Quote(file)}");
    }

    /// <summary>The utility commands of the menus and the preferences, carried out in the host.</summary>
    private void MaxScript_UtilityCommand(object sender, UtilityCommandEventArgs e)
    {
        switch (e.Command)
        {
            case UtilityCommands.CheckNetworkPaths:
            case UtilityCommands.MtlCheckNetworkPath:
                var local = HostSceneAssets().Select(asset => asset.ResolvedFileName).Where(file => Shares.IsLocalPath(file)).ToArray();
                MessageBox.Show(this, local.Length == 0 ? "Every asset of the scene is on a network path." : "On local paths:" + Environment.NewLine + string.Join(Environment.NewLine, local),
                    Localization.Properties.Resources.Preferences_CheckNetworkPaths, MessageBoxButtons.OK, local.Length == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                e.Result = local.Length == 0;
                break;
            case UtilityCommands.ClearMaterials:
                Send("for i = 1 to meditMaterials.count where (refs.dependentNodes meditMaterials[i]).count == 0 do meditMaterials[i] = Standardmaterial name:((i as string) + \" - Default\")");
                e.Result = true;
                break;
            case UtilityCommands.ConfigurePaths:
            case UtilityCommands.SetApplicationPaths:
                // 3ds Max's Configure Project Paths dialog.
                Send("actionMan.executeAction 0 \"40013\"");
                e.Result = true;
                break;
        }
    }

    /// <summary>A photometric web file is given to the selected lights that take one.</summary>
    private void MaxScript_AssignWebFile(object sender, ListPathEventArgs e) =>
        Send($"for l in selection where isProperty l #webFile do (l.distribution = 3; l.webFile = {Quote(e.File)})");

    /// <summary>The scene objects that use the materials or the files are selected in the host.</summary>
    private void MaxScript_SelectDependencyObjects(object sender, SelectObjectsEventArgs e)
    {
        var handles = e.ListItems?.OfType<MaterialListItem>().Select(item => item.MaterialInfo?.AnimHandle ?? 0).Where(handle => handle != 0).ToArray() ?? Array.Empty<long>();
        string users = handles.Length > 0
            ? $"for h in #({string.Join(", ", handles)}) do (local m = getAnimByHandle h; if m != undefined do join nodes (refs.dependentNodes m))"
            : $"(local files = {ScriptArray(e.Files ?? Array.Empty<string>())}; for t in getClassInstances BitmapTexture where findItem files t.filename > 0 do join nodes (refs.dependentNodes t))";
        Send($"(local nodes = #(); {users}; clearSelection(); select nodes)");
    }

    #endregion

    #region Asset tracking

    /// <summary>
    /// The asset tracking of the host's open scene, for the list that shows it (the asset tab); the requests of other
    /// lists (a scene file's) have no host side.
    /// </summary>
    private void MaxScript_AtsOpsCommand(object sender, EventArgs e)
    {
        if (!(e is MaxScriptCommandEventArgs<bool> ats) || sender != AssetFilesList)
            return;
        string script = ats.AtsOpsCommand switch
        {
            AtsOpsCommands.Refresh => "ATSOps.Refresh()",
            AtsOpsCommands.LockAtsUI => $"ATSOps.SilentMode = {(ats.Argument is false ? "false" : "true")}",
            AtsOpsCommands.ReloadPaths => $"(ATSOps.Refresh(); ATSOps.ClearSelection(); ATSOps.SelectFiles {ScriptArray(ats.Argument as string[] ?? Array.Empty<string>())})",
            AtsOpsCommands.StripPaths => "ATSOps.StripSelection()",
            AtsOpsCommands.StorePaths => "ATSOps.ResolveSelectionToAbsolute()",
            AtsOpsCommands.UpdatePaths => $"ATSOps.SetPathOnSelection {Quote(ats.Argument as string)}",
            AtsOpsCommands.UpdatePathsRoot => "ATSOps.RetargetSelection()",
            _ => null
        };
        if (script == null)
            return;
        Send(script);
        ats.Result = true;
    }

    /// <summary>The asset tab is shown: its list takes the host's scene (at once the first time, then when it changed).</summary>
    private void MainForm_AssetTabPageChanged(object sender, TabChangeEventArgs e) =>
        AssetUtility?.Refresh(false, MaxBindings.NotificationCode.Unknown);

    /// <summary>The asset tab's list keeps every asset of the scene.</summary>
    private static void AssetFilesList_OnFilterItems(object sender, FilterItemsEventArgs e)
    {
    }

    /// <summary>A full refresh of the asset tab: the scene file takes the assets (and xref scenes) of the host's scene.</summary>
    private void AssetUtility_SceneRefresh(object sender, Utility.SceneRefreshEventArgs e)
    {
        var scene = e.MaxFile;
        var scenes = AssetFilesList.ScenesListView;
        if (scene == null || scenes == null)
            return;
        var root = new TreeListViewNode(scene);
        foreach (var asset in HostSceneAssets())
        {
            var status = (int)asset.MetaData.FileStatus;
            if (Prinotix.AssetData.MaxAssetData.IsXrefExtension(asset.FileName))
            {
                // An xref scene lists the assets its file holds.
                var xref = scene.AddxRef(asset.FileName, asset.ResolvedFileName, status, (int)SceneType.XRefScene, false);
                foreach (var xrefAsset in StoredAssets(asset.ResolvedFileName))
                    xref.AddAsset(xrefAsset.FileName, xrefAsset.ResolvedFileName, (int)xrefAsset.MetaData.FileStatus);
                root.Nodes.Add(new TreeListViewNode(xref));
            }
            else
                scene.AddAsset(asset.FileName, asset.ResolvedFileName, status);
        }
        scene.AssetPathChanged -= HostScene_AssetPathChanged;
        scene.AssetPathChanged += HostScene_AssetPathChanged;
        scenes.Nodes.Clear();
        scenes.Nodes.Add(root);
        root.Expand();
        AssetFilesList.SetCurrentMaxFile(scene);
        AssetFilesList.FilterItems();
    }

    /// <summary>
    /// An asset of the host's scene takes a new path: its row shows it, and, unless the host's asset tracking already
    /// changed it, the host's links are pointed at it.
    /// </summary>
    private void HostScene_AssetPathChanged(object sender, AssetPathChangeEventArgs e)
    {
        if (e.Cancel || e.ListItem?.AssetFile == null)
            return;
        if (e.RetargetAssets)
            RetargetHostAssets(new[] { new NameMapping(e.OldPath, e.NewPath) });
        var asset = SceneAssetOf(e.NewPath, AssetPath.GetDirectoryName((sender as MaxFile)?.AssetFileName));
        e.ListItem.AssetFile.Update(e.NewPath, asset.ResolvedFileName, asset.MetaData.FileStatus);
    }

    /// <summary>The assets of a scene file: the host's open scene asks the host, any other file its asset table.</summary>
    private void MaxScript_GetAssetItems(object sender, EventArgs e)
    {
        if (!(e is UsedMapsEventArgs<SceneAsset> assets))
            return;
        if (IsHostScene(assets.File))
        {
            assets.Result = HostSceneAssets().ToArray();
            return;
        }
        assets.Result = StoredAssets(assets.File).ToArray();
    }

    /// <summary>The assets in a scene file's asset table, with where they are found.</summary>
    private static IEnumerable<SceneAsset> StoredAssets(string file) =>
        (MaxStreamData.GetAssetMetadata(file) ?? new List<AssetMetaData>()).Where(asset => !string.IsNullOrWhiteSpace(asset.FileName))
        .Select(asset => SceneAssetOf(asset.FileName, AssetPath.GetDirectoryName(file), asset));

    /// <summary>Relinked assets (old name, new name) go into the scene file, or to the host for its open scene.</summary>
    private void MaxScript_RelinkAssetItems(object sender, EventArgs e)
    {
        if (!(e is UsedMapsEventArgs<SceneAsset> assets) || assets.Result == null)
            return;
        var relinked = assets.Result.Select(asset => new NameMapping(asset.FileName, asset.ResolvedFileName)).ToList();
        if (IsHostScene(assets.File))
            RetargetHostAssets(relinked);
        else
            RelinkStoredAssets(assets.File, relinked);
        // The scene's assets as they are now.
        assets.Result = assets.Result.Select(asset => new SceneAsset(new AssetMetaData(asset.MetaData.Guid, asset.MetaData.Type, asset.ResolvedFileName, asset.ResolvedFileName))).ToArray();
    }

    /// <summary>
    /// The asset manager's changes (category, the scene file or the material items, old names, new names): a scene
    /// file takes them into its asset table; the host's scene and material items get them in the host.
    /// </summary>
    private bool AssetRelink(object[] args)
    {
        if (args == null || args.Length < 4 || !(args[2] is string[] oldFiles) || !(args[3] is string[] newFiles))
            return false;
        var relinked = oldFiles.Zip(newFiles, (oldFile, newFile) => new NameMapping(oldFile, newFile))
            .Where(mapping => !string.Equals(mapping.OldPath, mapping.NewPath)).ToList();
        if (args[1] is string file && !IsHostScene(file))
            return RelinkStoredAssets(file, relinked);
        if (Equals(args[0], AssetCategory.Materials) && args[1] is ListItemBase[] items)
        {
            var handles = items.OfType<MaterialListItem>().Select(item => item.MaterialInfo?.AnimHandle ?? 0).Where(handle => handle != 0);
            foreach (var mapping in relinked)
                Send($"for h in #({string.Join(", ", handles)}) do (local m = getAnimByHandle h; if m != undefined do for t in getClassInstances BitmapTexture target:m " +
                     $"where t.filename == {Quote(mapping.OldPath)} do t.filename = {Quote(mapping.NewPath)})");
            return true;
        }
        RetargetHostAssets(relinked);
        return true;
    }

    /// <summary>The scene file's stored assets named by the old names take the new names.</summary>
    private static bool RelinkStoredAssets(string file, IList<NameMapping> relinked)
    {
        var stored = MaxStreamData.GetAssetMetadata(file);
        if (stored == null)
            return false;
        var changed = new List<AssetMetaData>();
        foreach (var asset in stored)
        {
            var mapping = relinked.FirstOrDefault(pair => AssetPath.IsPathEquals(pair.OldPath, asset.FileName));
            if (mapping != null)
                changed.Add(asset is AssetMetaData3 ? new AssetMetaData3(asset.Guid, asset.Type, mapping.NewPath, mapping.NewPath) : new AssetMetaData(asset.Guid, asset.Type, mapping.NewPath, mapping.NewPath));
        }
        if (changed.Count > 0)
            MaxStreamData.UpdateAssetsInFile(file, changed);
        return true;
    }

    /// <summary>The host's scene links to the old files are pointed at the new ones.</summary>
    private void RetargetHostAssets(IEnumerable<NameMapping> relinked)
    {
        var calls = (relinked ?? Array.Empty<NameMapping>()).Select(mapping => $"prinotixRetarget {Quote(mapping.OldPath)} {Quote(mapping.NewPath)}").ToList();
        if (calls.Count > 0)
            Send($"({RetargetFunction}; {string.Join("; ", calls)}; ATSOps.Refresh())");
    }

    /// <summary>The assets of the host's open scene, as its asset tracking lists them (without the scene file).</summary>
    private List<SceneAsset> HostSceneAssets()
    {
        string scene = MaxOps.Scene.MaxFileName;
        string folder = AssetPath.GetDirectoryName(scene);
        var files = MaxScript.OnExecuteMaxScript<object>(SceneFilesQuery, Plugin) as IEnumerable;
        return (files?.OfType<string>() ?? Enumerable.Empty<string>())
            .Where(file => !string.IsNullOrWhiteSpace(file) && !AssetPath.IsPathEquals(file, scene))
            .Select(file => SceneAssetOf(file, folder)).ToList();
    }

    /// <summary>An asset and where it is found: at its path (Ok), beside the scene (Found), or nowhere (Missing).</summary>
    private static SceneAsset SceneAssetOf(string file, string sceneFolder, AssetMetaData stored = null)
    {
        string resolved = file;
        var status = Status.Ok;
        if (!FileEx.Exists(file))
        {
            string local = string.IsNullOrWhiteSpace(sceneFolder) ? file : AssetPath.ConvertRelativeToAbsolute(sceneFolder, file);
            bool found = !string.Equals(local, file, StringComparison.OrdinalIgnoreCase) && FileEx.Exists(local);
            resolved = found ? local : file;
            status = found ? Status.Found : Status.Missing;
        }
        var asset = new SceneAsset(stored is AssetMetaData3 ? new AssetMetaData3(stored.Guid, stored.Type, file, resolved) : new AssetMetaData(stored?.Guid ?? Guid.Empty, stored?.Type ?? AssetPath.GetExtension(file), file, resolved));
        asset.SetStatus(status);
        return asset;
    }

    #endregion

    #region Render

    /// <summary>Before a render: the host keeps its scene, to have it back afterwards.</summary>
    private void MaxScript_BeforeRender(object sender, System.ComponentModel.CancelEventArgs e) => Send("holdMaxFile()");

    /// <summary>After a render: the host's scene is back as it was.</summary>
    private void MaxScript_AfterRender(object sender, EventArgs e) => Send("fetchMaxFile quiet:true");

    /// <summary>
    /// Renders thumbnails: each model or IES file is rendered by the host, at the thumbnail size of the render
    /// settings, into the picture the list shows beside the file (an existing one is kept when images are not
    /// overwritten); what the host rendered becomes the item's thumbnail. Materials are rendered by the material
    /// renderer.
    /// </summary>
    private void MaxScript_StartRender(object sender, BatchRenderRelinkEventArgs e)
    {
        var list = e.ListView as ListViewBase;
        int size = ThumbnailSize(e.AssetType == AssetCategory.Materials ? AssetCategory.Materials : e.AssetType == AssetCategory.IES ? AssetCategory.IES : AssetCategory.Models);
        foreach (var item in (e.Items ?? Array.Empty<ListViewItem>()).OfType<MaterialListItem>())
        {
            var image = ExplorerPanel.RenderMaterial?.Render(item.MaterialInfo, size);
            if (image != null)
            {
                item.Thumbnail = image;
                item.HasThumbnail = ThumbFlag.Rendered;
                item.Invalidate(false);
            }
            e.Log.AppendLine($"{(image != null ? "Rendered" : "Not rendered")}: {item.Name}");
        }
        foreach (string file in e.Files)
        {
            string output = Prinotix.ImageStorage.ThumbHelper.GetThumbFilePath(file);
            if (string.IsNullOrEmpty(output) || !e.OverwriteExistingImages && File.Exists(output))
                continue;
            string scene = e.AssetType == AssetCategory.IES
                ? $"(local l = Free_Light distribution:3 webFile:{Quote(file)} pos:[0,0,100]; Plane width:400 length:400)"
                : MergeStatement(file, false);
            bool rendered = MaxScript.OnExecuteMaxScript<bool>($"(resetMaxFile #noPrompt; {scene}; max zoomext sel all; " +
                                                              $"render outputfile:{Quote(output)} outputSize:[{size},{size}] vfb:false quiet:true; doesFileExist {Quote(output)})", Plugin)
                            && File.Exists(output);
            e.Log.AppendLine($"{(rendered ? "Rendered" : "Not rendered")}: {Path.GetFileName(file)}");
            var item = list?.Items.Cast<ListViewItem>().OfType<ListItemBase>().FirstOrDefault(listed => AssetPath.IsPathEquals(listed.Name, file));
            if (!rendered || item == null)
                continue;
            // The file's picture is now the rendered one, and the list shows it.
            Prinotix.ImageStorage.ThumbHelper.UpdateCache(new[] { AssetPath.GetDirectoryName(file) });
            item.ItemData.ThumbFile = null;
            using (var stream = File.OpenRead(output))
            using (var picture = Image.FromStream(stream))
                item.Thumbnail = new Bitmap(picture);
            list.CacheThread.ImageCache.Set(item.Name, item.Thumbnail);
            list.CacheThread.ShowThumbnail(item, item.Thumbnail);
            item.HasThumbnail = ThumbFlag.Rendered;
        }
    }

    /// <summary>The thumbnail size of the category in the plug-in's render settings (512 without them).</summary>
    private int ThumbnailSize(AssetCategory category)
    {
        string file = Path.Combine(PluginContext.Paths.Settings, "RenderSettings.xml");
        return File.Exists(file) && RenderSettings.Load(file).ThumbnailSize.TryGetValue(category, out int size) ? size : 512;
    }

    #endregion
}
