using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Utilities = Prinotix.MaxLayers.Utilities;

namespace Prinotix.Manager;

/// <summary>
/// The main window's answers to the plug-in's material requests: the host's side of the material
/// libraries, the material tree, the maps of materials and the material commands, through the host's
/// API (libraries, the scene's materials and their maps) or through MAXScript sent to the host.
/// </summary>
public sealed partial class MainForm
{
    private MaterialsCache _materialsCache;

    private static IAnimatable GetAnim(long animHandle) => GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)(ulong)animHandle);

    private static long GetHandle(IAnimatable animatable) => (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(animatable);

    private static string Number(float value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>A MAXScript string literal of the text.</summary>
    private static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>The material's node, with a node for each map in its slots (and theirs), goes into the material tree.</summary>
    private void MaxScript_FillMaterialTree(object sender, MaterialEventArgs<bool> e)
    {
        if (sender is not MaterialTreeView tree || GetAnim(e.AnimHandle) is not IMtlBase mtl)
            return;
        var item = e.MaterialItem as MaterialListItem;
        var root = new MaterialNode(item?.DisplayText ?? Utilities.GetMaterialFullName(mtl), mtl.Name, item?.MaterialInfo ?? MaterialsCache.MaterialInfo(mtl, 0, 0));
        AddMapNodes(tree, root, mtl);
        tree.SetupNode(root, false);
        tree.Nodes.Add(root);
        e.Result = true;
    }

    private static void AddMapNodes(MaterialTreeView tree, MaterialNode parent, IMtlBase mtl)
    {
        for (int slot = 0; slot < mtl.NumSubTexmaps; slot++)
        {
            ITexmap map = mtl.GetSubTexmap(slot);
            if (map == null)
                continue;
            var node = new MaterialNode($"{mtl.GetSubTexmapSlotName(slot, true)}: {Utilities.GetMaterialFullName(map)}", map.Name,
                MaterialsCache.MaterialInfo(map, slot + 1, GetHandle(mtl)));
            AddMapNodes(tree, node, map);
            tree.SetupNode(node, false);
            parent.Nodes.Add(node);
        }
    }

    /// <summary>The bitmap files of each material's maps (and of theirs), in the order of the items.</summary>
    private void MaxScript_GetMaterialsUsedMaps(object sender, NavigateToMaterialEventArgs e) =>
        e.AssetItems = e.MatItems.Select(item => UsedMaps(GetAnim((item as MaterialListItem)?.MaterialInfo.AnimHandle ?? 0) as IMtlBase)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(file => File.Exists(file) ? new AssetItem(file, file, (int)Status.Ok) : new AssetItem(file, string.Empty, (int)Status.Missing))
            .ToArray()).ToArray();

    private static IEnumerable<string> UsedMaps(IMtlBase mtl)
    {
        if (mtl == null)
            return Enumerable.Empty<string>();
        var own = mtl is IBitmapTex { MapName: { Length: > 0 } file } ? new[] { file } : Enumerable.Empty<string>();
        return own.Concat(Enumerable.Range(0, mtl.NumSubTexmaps).SelectMany(slot => UsedMaps(mtl.GetSubTexmap(slot))));
    }

    /// <summary>
    /// The bitmap map takes the file the user gives in the asset path dialog; the selected material
    /// gets a new list item, which the command puts in the old one's place.
    /// </summary>
    private void MaxScript_SetTexturePath(object sender, MaterialEventArgs<bool> e)
    {
        if (GetAnim(e.AnimHandle) is not IBitmapTex map || e.MaterialItem is not MaterialListItem item || GetAnim(item.MaterialInfo.AnimHandle) is not IMtlBase mtl)
            return;
        using var form = new RenameAssetFileForm(map.MapName, map.MapName, (File.Exists(map.MapName) ? Status.Ok : Status.Missing).ToString(), false);
        if (form.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(form.FilePath) || form.FilePath == map.MapName)
            return;
        map.SetMapName(form.FilePath, true);
        var newItem = MaterialsCache.CreateItem(mtl, item.MaterialInfo.SlotIndex, item.MaterialInfo.ParentAnimHandle, item.ParentNode);
        newItem.MaterialInfo.CustAttrib = item.MaterialInfo.CustAttrib;
        e.MaterialItem = newItem;
        e.Result = true;
    }

    /// <summary>
    /// The material's catalogue id, kept in a custom attribute of the material in the host (MAXScript):
    /// read, or given (a new one when it has none, or the one asked for); 0 when the host answers none.
    /// </summary>
    private void MaxScript_MaterialAttribute(object sender, AttributeEventArgs e)
    {
        string script = $"(local m = getAnimByHandle {e.AnimHandle}; if m == undefined then 0 else (";
        if (e.Operation == AttributeEventArgs.Action.Read)
            script += "if isProperty m #prinotixId then m.prinotixId else 0))";
        else
            script += "if not isProperty m #prinotixId do custAttributes.add m (attributes prinotixData (parameters main (prinotixId type:#integer))); " +
                      (e.Operation == AttributeEventArgs.Action.SetAttributeByIndex ? $"m.prinotixId = {e.AssignId}" : "if m.prinotixId == 0 do m.prinotixId = random 1 2147483647; m.prinotixId") + "))";
        e.CustAttrib = MaxScript.OnExecuteMaxScript<int>(script, Plugin);
    }

    /// <summary>The library or scene file opens in the host's Material/Map Browser.</summary>
    private void MaxScript_OpeninMaterialMapBrowser(object sender, ScriptEventArgs e)
    {
        string file = (sender as TreeNode)?.Name ?? (sender as ListViewItem)?.Name;
        if (!string.IsNullOrWhiteSpace(file))
            MaxScript.OnExecuteMaxScript($"(loadMaterialLibrary {Quote(file)}; MatEditor.Open())", e.Plugin);
    }

    /// <summary>
    /// Materials pasted or dropped onto a library file go into it, each in place of one of the same name
    /// and kind: a copy, or the material itself when it moves out of its library (its item leaves the
    /// list); both libraries are saved and the pasted items come back in place of the given ones. Pasted
    /// into a slot of the material tree, the first material (a copy or an instance) replaces what the
    /// selected node holds.
    /// </summary>
    private void MaxScript_PasteMaterials(object sender, MaterialsEventArgs e)
    {
        if (sender is MaterialTreeView tree)
        {
            PasteIntoSlot(tree, e);
            return;
        }

        if (e.TargetTreeNode is not MaterialLibrary target || MaterialsCache.GetLibrary(target) is not IMtlBaseLib library)
            return;
        var source = e.SourceTreeNode as MaterialLibrary;
        IMtlBaseLib sourceLibrary = e.Operation == Operation.Move && source != null ? MaterialsCache.GetLibrary(source) : null;
        for (int i = 0; i < e.MappingItems.Count; i++)
        {
            if (e.MappingItems[i].Item is not MaterialListItem item || GetAnim(item.MaterialInfo.AnimHandle) is not IMtlBase mtl)
                continue;
            IMtlBase moved = sourceLibrary == null ? null : Find(sourceLibrary, mtl);
            IMtlBase pasted = moved ?? Duplicate(mtl);
            if (moved != null)
            {
                sourceLibrary.Remove(moved);
                item.Remove();
            }

            if (Find(library, pasted) is IMtlBase replaced)
            {
                library.Remove(replaced);
                (sender as ShellListView)?.GetAllItems(false).OfType<MaterialListItem>()
                    .FirstOrDefault(old => old.MaterialInfo.AnimHandle == GetHandle(replaced))?.Remove();
            }

            library.Add(pasted);
            var newItem = MaterialsCache.CreateItem(pasted, library.Count, target.AnimHandle, target);
            newItem.MaterialInfo.CustAttrib = item.MaterialInfo.CustAttrib;
            e.MappingItems[i] = new MatDictionary(newItem, newItem.Name);
        }

        SaveLibrary(library, target);
        if (sourceLibrary != null)
            SaveLibrary(sourceLibrary, source);
    }

    /// <summary>
    /// The first material, a copy or an instance, goes into the selected node's slot: the material itself
    /// at the tree's root, a map slot of its parent below it. In the scene MAXScript does it, in a library
    /// file the host's library, which is saved; a move takes the material out of its library too.
    /// </summary>
    private void PasteIntoSlot(MaterialTreeView tree, MaterialsEventArgs e)
    {
        if (e.MappingItems.Count < 2 || e.MappingItems[0].Item is not MaterialListItem source || tree.SelectedNode is not MaterialNode slot
            || GetAnim(source.MaterialInfo.AnimHandle) is not IMtlBase mtl || GetAnim(slot.MaterialInfo.AnimHandle) is not IMtlBase old)
            return;
        IMtlBase pasted = e.Operation is Operation.LibraryCopyInstance or Operation.LibraryMoveInstance ? mtl : Duplicate(mtl);
        var parent = slot.Level > 0 ? GetAnim(slot.MaterialInfo.ParentAnimHandle) as IMtlBase : null;
        if (e.TargetTreeNode is SceneMaterialLibrary)
        {
            MaxScript.OnExecuteMaxScript($"(local m = getAnimByHandle {GetHandle(pasted)}; local old = getAnimByHandle {GetHandle(old)}; " +
                                         $"if m != undefined and m.name == {Quote(pasted.Name)} and old != undefined do " +
                                         (parent == null ? "replaceInstances old m)" : $"setSubTexmap (getAnimByHandle {GetHandle(parent)}) {slot.MaterialInfo.SlotIndex} m)"), Plugin);
        }
        else if (e.TargetTreeNode is MaterialLibrary target && MaterialsCache.GetLibrary(target) is IMtlBaseLib library)
        {
            if (parent != null)
            {
                parent.SetSubTexmap(slot.MaterialInfo.SlotIndex - 1, pasted as ITexmap);
            }
            else if (e.MappingItems[1].Item is MaterialListItem replaced)
            {
                library.Remove(old);
                library.Add(pasted);
                replaced.MaterialInfo.UpdateHandle(GetHandle(pasted), target.AnimHandle);
            }

            SaveLibrary(library, target);
        }

        if (e.Operation is Operation.LibraryMove or Operation.LibraryMoveInstance && e.SourceTreeNode is MaterialLibrary from && from != e.TargetTreeNode
            && MaterialsCache.GetLibrary(from) is IMtlBaseLib sourceLibrary && Find(sourceLibrary, mtl) is IMtlBase moved)
        {
            sourceLibrary.Remove(moved);
            SaveLibrary(sourceLibrary, from);
        }
    }

    /// <summary>
    /// Delete: the materials leave the library file, which is saved, and their items the list. Replace: the
    /// first material takes the place of each other one in the host's scene (MAXScript), and those leave the
    /// list of the operation.
    /// </summary>
    private void MaxScript_MaterialsOperation(object sender, MaterialsEventArgs e)
    {
        if (e.Operation == Operation.Delete && e.TargetTreeNode is MaterialLibrary node && MaterialsCache.GetLibrary(node) is IMtlBaseLib library)
        {
            foreach (var item in e.MappingItems.Select(map => map.Item).OfType<MaterialListItem>().ToList())
            {
                if (Find(library, GetAnim(item.MaterialInfo.AnimHandle) as IMtlBase) is IMtlBase mtl)
                    library.Remove(mtl);
                item.Remove();
            }

            SaveLibrary(library, node);
        }
        else if (e.Operation == Operation.Replace && e.MappingItems.Count > 1 && e.MappingItems[0].Item is MaterialListItem source)
        {
            foreach (var target in e.MappingItems.Skip(1).Select(map => map.Item).OfType<MaterialListItem>())
            {
                MaxScript.OnExecuteMaxScript($"(local m = getAnimByHandle {source.MaterialInfo.AnimHandle}; local old = getAnimByHandle {target.MaterialInfo.AnimHandle}; " +
                                             $"if m != undefined and m.name == {Quote(source.Name)} and old != undefined do replaceInstances old m)", Plugin);
            }

            e.MappingItems.RemoveRange(1, e.MappingItems.Count - 1);
        }
    }

    /// <summary>The library's material that is the given one, or else has its name and kind.</summary>
    private static IMtlBase Find(IMtlBaseLib library, IMtlBase mtl)
    {
        if (mtl == null)
            return null;
        var materials = Enumerable.Range(0, library.Count).Select(index => library[index]).ToList();
        return materials.FirstOrDefault(other => other == mtl) ?? materials.FirstOrDefault(other =>
            other.SuperClassID == mtl.SuperClassID && string.Equals(other.Name, mtl.Name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A copy of the material or map, with copies of its maps; the material itself when the host cannot create its class.</summary>
    private static IMtlBase Duplicate(IMtlBase mtl)
    {
        using IInterface13 core = GlobalInterface.Instance.UtilGetCOREInterface13();
        if (core.CreateInstance(mtl.SuperClassID, mtl.ClassID) is not IMtlBase copy)
            return mtl;
        copy.Name = mtl.Name;
        (copy as IBitmapTex)?.SetMapName((mtl as IBitmapTex)?.MapName, false);
        for (int slot = 0; slot < mtl.NumSubTexmaps; slot++)
        {
            if (mtl.GetSubTexmap(slot) != null)
                copy.SetSubTexmap(slot, Duplicate(mtl.GetSubTexmap(slot)) as ITexmap);
        }

        return copy;
    }

    private static void SaveLibrary(IMtlBaseLib library, MaterialLibrary node) =>
        MaxScript.OnSaveMaterialLibrary(GetHandle(library), node.Name, false);

    /// <summary>
    /// The material commands (the others are left to the scene's handler): a library saved to its file
    /// through the host's library; the rest as MAXScript for the host.
    /// </summary>
    private void MaxScript_MaterialCommand(object sender, EventArgs e)
    {
        if (e is MaxScriptCommandEventArgs<bool> { Command: MaxScriptCommands.SaveMaterialLibrary, Argument: object[] { Length: 2 } save } saveCommand)
        {
            saveCommand.Result = GetAnim(Convert.ToInt64(save[0])) is IMtlBaseLib library && SaveLibrary(library, (string)save[1]);
            return;
        }

        if (e is not MaxScriptCommandEventArgs<object> command)
            return;
        if (command.Command == MaxScriptCommands.GetAll && command.Argument is object[] { Length: > 0 } all && all[0] is string path)
        {
            // After a material of the library replaced scene materials, the library is read again from its file.
            MaterialsCache.Forget(path);
            return;
        }

        string slot(int index) => $"meditMaterials[amin 24 (activeMeditSlot + {index})]";
        var files = command.Argument as string[] ?? Array.Empty<string>();
        var material = PluginManager.Material.GetDefaultMaterial(PluginContext.Config.MergeOptions.DefaultMaterial);
        string newMaterial(string file) => $"(local m = {material?.ClassName ?? "Standardmaterial"} name:{Quote(Path.GetFileNameWithoutExtension(file))}; " +
                                           $"setSubTexmap m {(material?.DiffuseSlotIndex ?? 0) + 1} (Bitmaptexture fileName:{Quote(file)}); m)";
        var scripts = command.Command switch
        {
            MaxScriptCommands.FilterMaterialLibraries => (command.Argument as MaterialListItem[] ?? Array.Empty<MaterialListItem>()).Select((item, index) =>
                $"(local m = getAnimByHandle {item.MaterialInfo.AnimHandle}; if m != undefined and m.name == {Quote(item.Name)} do {slot(index)} = m)"),
            MaxScriptCommands.TexturesApplyAsTextures => files.Select((file, index) => $"{slot(index)} = Bitmaptexture fileName:{Quote(file)} name:{Quote(Path.GetFileNameWithoutExtension(file))}"),
            MaxScriptCommands.TexturesApplyAsMaterial => files.Select((file, index) => $"{slot(index)} = {newMaterial(file)}"),
            MaxScriptCommands.TexturesApplyToSelection => files.Take(1).Select(file => $"(local m = {newMaterial(file)}; for o in selection where isProperty o #material do o.material = m)"),
            MaxScriptCommands.TextureEdit when command.Argument is TextureInfo texture => new[]
            {
                $"(local t = getAnimByHandle {texture.BitmapTextureHandle}; if t != undefined and isProperty t #coords do (t.coords.realWorldScale = {texture.RealWorldScale.ToString().ToLowerInvariant()}; " +
                (texture.RealWorldScale ? $"t.coords.realWorldWidth = {Number(texture.Width)}; t.coords.realWorldHeight = {Number(texture.Height)}))"
                    : $"t.coords.U_Tiling = {Number(texture.Width)}; t.coords.V_Tiling = {Number(texture.Height)}))")
            },
            MaxScriptCommands.ViewTexmaps when command.Argument is long[] handles => new[]
            {
                $"for h in #({string.Join(", ", handles)}) do (local map = getAnimByHandle h; if map != undefined do for mat in refs.dependents map where superClassOf mat == material do showTextureMap mat map true)"
            },
            MaxScriptCommands.UpdateMaps => new[] { "(freeSceneBitmaps(); for b in getClassInstances BitmapTexture do b.reload())" },
            MaxScriptCommands.InvalidTextureCacheManager => new[] { "freeSceneBitmaps()" },
            _ => null
        };
        foreach (string script in scripts ?? Enumerable.Empty<string>())
            MaxScript.OnExecuteMaxScript(script, Plugin);

        if (command.Command == MaxScriptCommands.EnumerateMaterialNames)
        {
            // The host's creatable material classes join the materials that textures can be applied as.
            var classes = MaxScript.OnExecuteMaxScript<string[]>("for c in material.classes where c.creatable collect c as string") ?? Array.Empty<string>();
            PluginManager.Material.AddMaterials(classes.Where(name => PluginManager.Instance.Materials.All(known => known.ClassName != name))
                .Select(name => PluginManager.Material.CreateMaterial(name, name, 0)).ToArray());
        }
    }

    /// <summary>
    /// The host's library of the handle is written to the file; the material cache keeps it as the file's
    /// (the file's date before the save is what a save that keeps the date sets back).
    /// </summary>
    private static bool SaveLibrary(IMtlBaseLib library, string path)
    {
        DateTime before = File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.MinValue;
        using IInterface9 core = GlobalInterface.Instance.UtilGetCOREInterface9();
        if (core.SaveMaterialLib(path, library) == 0)
            return false;
        MaterialsCache.Saved(GetHandle(library), path, before);
        return true;
    }
}
