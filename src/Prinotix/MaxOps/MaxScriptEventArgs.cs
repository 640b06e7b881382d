/*
 * Argument classes for the events through which the asset browser hands commands, scripts, dialog
 * options, material work and drag-and-drop data to the host. The code that raises an event builds
 * one of these, and each handler reads the inputs from its get-only properties. The handler writes
 * its answer into the settable members (Result, Cancel, DialogResult, OutFileNames, CustAttrib,
 * MatItems and the like), and the raiser reads them after the event returns. Several constructors
 * turn null collections into empty ones, so handlers can enumerate them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.Assets;
using Prinotix.MaxBindings;

namespace Prinotix.MaxOps
{
    /// <summary>A command for the host, its argument and the handler's typed answer.</summary>
    public class MaxScriptCommandEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Only one of the two command properties is filled. This constructor leaves AtsOpsCommand
        /// at its enum default, and the next one leaves Command at its default, so a handler has to
        /// know which kind of command it was raised for.
        /// </summary>
        public MaxScriptCommandEventArgs(MaxScriptCommands command, object argument)
        {
            Command = command;
            Argument = argument;
        }

        public MaxScriptCommandEventArgs(AtsOpsCommands command, object argument)
        {
            AtsOpsCommand = command;
            Argument = argument;
        }

        public MaxScriptCommands Command { get; }
        public AtsOpsCommands AtsOpsCommand { get; }
        public object Argument { get; }
        /// <summary>
        /// Result starts at default(T), for example null for a reference type or 0 for int, until a
        /// handler sets it.
        /// </summary>
        public T Result { get; set; }
    }

    public class UtilityCommandEventArgs : EventArgs
    {
        public UtilityCommandEventArgs(UtilityCommands command, object argument)
        {
            Command = command;
            Argument = argument;
        }

        public UtilityCommands Command { get; }
        public object Argument { get; }
        public bool Result { get; set; }
    }

    /// <summary>A script for the host; Result carries its answer back when one is expected.</summary>
    public class ExecuteMaxScriptEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The ref parameter is read only once, to seed Result. A handler's later writes go to the
        /// Result property and never reach the caller's variable, so the caller must read Result
        /// after raising the event.
        /// </summary>
        public ExecuteMaxScriptEventArgs(string script, ref T result, bool silentMode, bool hasResult)
        {
            Script = script;
            Result = result;
            SilentMode = silentMode;
            // HasResult tells the handler whether the caller will read an answer from Result.
            // SilentMode is passed through as given.
            HasResult = hasResult;
        }

        public string Script { get; }
        public bool SilentMode { get; }
        public bool HasResult { get; }
        public T Result { get; set; }
    }

    /// <summary>The options of the save-selection dialog; the handler writes back what was chosen.</summary>
    public class SaveSelectionToFileEventArgs : EventArgs
    {
        public SaveSelectionToFileEventArgs(MaxScriptCommands command, string defaultFilename, bool makeScreenshot, bool saveAssets,
            bool transformReset, bool moveToDefaultLayer, bool removeUnusedLayers, bool clearUnusedAssets, string assetDirectory,
            List<string> assetDirectories, int overwriteFiles)
        {
            Command = command;
            DefaultFilename = defaultFilename;
            MakeScreenshot = makeScreenshot;
            SaveAssets = saveAssets;
            TransformReset = transformReset;
            MoveToDefaultLayer = moveToDefaultLayer;
            RemoveUnusedLayers = removeUnusedLayers;
            ClearUnusedAssets = clearUnusedAssets;
            // A null asset directory becomes an empty string, and a null directory list becomes a
            // new empty list.
            AssetDirectory = assetDirectory ?? string.Empty;
            AssetDirectories = assetDirectories ?? new List<string>();
            OverwriteFiles = overwriteFiles;
        }

        public MaxScriptCommands Command { get; }
        public string DefaultFilename { get; set; }
        public bool MakeScreenshot { get; set; }
        public bool SaveAssets { get; set; }
        /// <summary>
        /// The constructor does not set TransformResetEnabled, so it stays false unless the caller
        /// or a handler sets it.
        /// </summary>
        public bool TransformResetEnabled { get; set; }
        public bool TransformReset { get; set; }
        public bool MoveToDefaultLayer { get; set; }
        public bool RemoveUnusedLayers { get; set; }
        public bool ClearUnusedAssets { get; set; }
        public string AssetDirectory { get; set; }
        /// <summary>
        /// The property is get-only, but the list it returns is the one passed in (or a new one). A
        /// handler can change its contents, and the caller sees those changes.
        /// </summary>
        public List<string> AssetDirectories { get; }
        public int OverwriteFiles { get; set; }
        /// <summary>
        /// DialogResult stays false until a handler sets it, so a handler that does nothing reads
        /// as a cancelled dialog.
        /// </summary>
        public bool DialogResult { get; set; }
        /// <summary>The files the handler saved.</summary>
        public string[] OutFileNames { get; set; }
    }

    public class ListItemEventArgs : EventArgs
    {
        public ListItemEventArgs(ListViewItem item)
        {
            Item = item;
        }

        public ListViewItem Item { get; }
        public bool Result { get; set; }
    }

    /// <summary>The assets of a scene file, filled in by the handler.</summary>
    public class UsedMapsEventArgs<T> : EventArgs
    {
        public UsedMapsEventArgs(string file)
        {
            File = file;
        }

        public string File { get; }
        public T[] Result { get; set; }
    }

    public class MaterialEventArgs<T> : EventArgs
    {
        public MaterialEventArgs(ListViewItem item, long animHandle)
        {
            MaterialItem = item;
            AnimHandle = animHandle;
        }

        public ListViewItem MaterialItem { get; set; }
        public long AnimHandle { get; }
        public T Result { get; set; }
    }

    /// <summary>A material and the library it belongs to, as pasted or moved.</summary>
    public class MatDictionary
    {
        public MatDictionary(ListViewItem item, string name)
        {
            Item = item;
            Name = name;
        }

        public ListViewItem Item { get; }
        public string Name { get; }
    }

    public class MaterialsEventArgs : EventArgs
    {
        /// <summary>
        /// The list is stored by reference. Changes a handler makes to its entries show in the
        /// caller's list, while the ref on the parameter has no further effect once the constructor
        /// has run.
        /// </summary>
        public MaterialsEventArgs(ref List<MatDictionary> mappingItems, TreeNode sourceTreeNode, TreeNode targetTreeNode, Operation operation)
        {
            MappingItems = mappingItems;
            SourceTreeNode = sourceTreeNode;
            TargetTreeNode = targetTreeNode;
            Operation = operation;
        }

        public List<MatDictionary> MappingItems { get; }
        public TreeNode SourceTreeNode { get; }
        public TreeNode TargetTreeNode { get; }
        public Operation Operation { get; }
    }

    /// <summary>A material library; the handler gives its materials or their used maps.</summary>
    public class NavigateToMaterialEventArgs : EventArgs
    {
        public NavigateToMaterialEventArgs(TreeNode matLibrary)
        {
            MatLibrary = matLibrary;
        }

        public TreeNode MatLibrary { get; }
        /// <summary>
        /// Both arrays start empty rather than null, so reading them when no handler filled them
        /// yields no items.
        /// </summary>
        public ListViewItem[] MatItems { get; set; } = Array.Empty<ListViewItem>();
        public AssetItem[][] AssetItems { get; set; } = Array.Empty<AssetItem[]>();
    }

    /// <summary>A custom attribute of a material, read or written by the handler.</summary>
    public class AttributeEventArgs : EventArgs
    {
        /// <summary>
        /// Inside this class the name Action means this enum and not System.Action.
        /// </summary>
        public enum Action
        {
            Read,
            Set,
            Add,
            GetDbIndex,
            SetAttributeByIndex,
        }

        public AttributeEventArgs(long animHandle, string matlibFile, Action operation, int assignId)
        {
            AnimHandle = animHandle;
            MatlibFile = matlibFile;
            Operation = operation;
            AssignId = assignId;
        }

        public long AnimHandle { get; }
        public string MatlibFile { get; }
        public Action Operation { get; }
        public int AssignId { get; }
        /// <summary>
        /// CustAttrib starts at 0 and carries the handler's answer for the chosen operation.
        /// </summary>
        public int CustAttrib { get; set; }
    }

    public class ScriptEventArgs : EventArgs
    {
        public ScriptEventArgs(Product.Plugin plugin)
        {
            Plugin = plugin;
        }

        public Product.Plugin Plugin { get; }
    }

    /// <summary>List items or files about to be merged; a handler may cancel.</summary>
    public class ItemsMergeEventArgs : EventArgs
    {
        /// <summary>
        /// Only one of Items and Files is set, depending on the constructor used, and the other
        /// stays null. A handler tells the two cases apart by which one is non-null.
        /// </summary>
        public ItemsMergeEventArgs(List<ListViewItem> items)
        {
            Items = items;
        }

        public ItemsMergeEventArgs(List<string> files)
        {
            Files = files;
        }

        public List<ListViewItem> Items { get; }
        public List<string> Files { get; }
        /// <summary>
        /// Cancel starts false, so the merge goes ahead unless some handler sets it to true.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class BeforeDragDropItemsEventArgs : EventArgs
    {
        public BeforeDragDropItemsEventArgs(Target dropTarget)
        {
            DropTarget = dropTarget;
        }

        public Target DropTarget { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Items dropped on the host: the files are the items' names, in an array that the caller may
    /// rewrite in place before the handler runs.
    /// </summary>
    public class DragDropItemsEventArgs : EventArgs
    {
        public DragDropItemsEventArgs(DragData dragData, AssetCategory assetType, Target dropTarget, ulong targetNodeHandle,
            bool placeInViewport, bool mergeIntoScene, Keys keyPressed, Point mousePoint, ModelDropAction dropAction)
        {
            DragData = dragData;
            AssetType = assetType;
            DropTarget = dropTarget;
            TargetNodeHandle = targetNodeHandle;
            PlaceInViewport = placeInViewport;
            MergeIntoScene = mergeIntoScene;
            KeyPressed = keyPressed;
            MousePoint = mousePoint;
            DropAction = dropAction;
            // Files holds the drag data's item names in their list order, so items named "a.max"
            // and "b.max" give ["a.max", "b.max"]. Null drag data gives an empty array. The
            // array's length is fixed, but its entries can be replaced.
            Files = dragData?.ListItems.Select(item => item.Name).ToArray() ?? Array.Empty<string>();
        }

        public DragData DragData { get; }
        public AssetCategory AssetType { get; }
        public Target DropTarget { get; }
        public ulong TargetNodeHandle { get; }
        public bool PlaceInViewport { get; }
        public bool MergeIntoScene { get; }
        public Keys KeyPressed { get; }
        public Point MousePoint { get; }
        public ModelDropAction DropAction { get; }
        public string[] Files { get; }
        /// <summary>
        /// TextureInfo and SessionCount are not set here and start as null and 0.
        /// </summary>
        public TextureInfo TextureInfo { get; set; }
        public int SessionCount { get; set; }
    }

    public class DragDropMaterialsItemsEventArgs : EventArgs
    {
        public DragDropMaterialsItemsEventArgs(DragData dragData, AssetCategory assetType, Target dropTarget, ulong[] targetNodeHandles,
            Keys keyPressed, Point mousePoint)
        {
            DragData = dragData;
            AssetType = assetType;
            DropTarget = dropTarget;
            // Null target handles become an empty array, so a drop with no target nodes still
            // enumerates cleanly.
            TargetNodeHandles = targetNodeHandles ?? Array.Empty<ulong>();
            KeyPressed = keyPressed;
            MousePoint = mousePoint;
        }

        public DragData DragData { get; }
        public AssetCategory AssetType { get; }
        public Target DropTarget { get; }
        public ulong[] TargetNodeHandles { get; }
        public Keys KeyPressed { get; }
        public Point MousePoint { get; }
        /// <summary>
        /// Cancel starts false, so a handler has to set it to stop the material drop.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
