/*
 * Implements renaming for tree and list controls. Execute checks its state, then either starts an
 * inline label edit or switches to a bulk rename. In a tree with several processed folders that
 * all pass CanMassRename, MassRenameFolders shows the advanced renamer. Only the names the user
 * changed are passed to FoldersRenameExecutor. In a list with several selected items, the
 * registered MassRename command runs inside a scoped command target. UpdateState decides
 * eligibility from the selected node and list item, with special rules for material items, missing
 * folders, favorites and libraries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.IO.Shell;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Manager.ColorProvider;

namespace Prinotix.Manager.Commands;

public class Rename : EditCommand
{
    #region Constructors

    /// <summary>
    /// The constructor accepts any control, so the same command serves trees and lists; with no
    /// name it becomes Rename.
    /// </summary>
    public Rename(Product.Plugin plugin, Control control, CommandNames name = CommandNames.None) : base(plugin, control, name)
    {
        if (name == CommandNames.None)
            Name = CommandNames.Rename;
    }

    #endregion


    public override void Execute()
    {
        UpdateState();
        ShellTreeNode node;
        ListViewItem item;
        if (!Enabled || !HasSelection(out node, out item)) return;
        if (Subject is TreeviewAsset)
        {
            var tree = TargetTree;
            if (tree == null) return;
            // Bulk rename needs one of the three rename names and several processed tree nodes.
            // Every node must qualify, or the code falls back to editing the single node inline.
            if ((Name == CommandNames.Rename || Name == CommandNames.RenameInNode || Name == CommandNames.LongFolderRename) && IsSeveralTreeNodesProcessed())
            {
                var folders = GetProcessedTreeNodes();
                if (folders.Count > 1 && folders.All(CanMassRename))
                {
                    MassRenameFolders(tree, folders);
                    return;
                }
            }

            // Label editing is switched on before BeginEdit because WinForms only edits labels
            // while LabelEdit is true.
            tree.ClearSelectedNodes();
            tree.LabelEdit = true;
            node.BeginEdit();
        }
        else
        {
            var control = Subject as ListView;
            if (control != null)
            {
                // Only plain Rename with more than one selected row delegates. If no MassRename
                // command is registered, the first item is edited inline instead.
                if (Name == CommandNames.Rename && control.SelectedIndices.Count > 1)
                {
                    var massRename = CommandManager.GetCommand(MainForm.Plugin, CommandNames.MassRename);
                    if (massRename != null)
                    {
                        // The scope makes this list, invoked from the keyboard, the command target
                        // while massRename runs, and it is disposed afterward.
                        using (TreeCommandTargetState.Scope(TreeCommandTarget.ForControl(control, CommandInvocation.Keyboard)))
                        {
                            massRename.Execute();
                        }
                        return;
                    }
                }

                item.Selected = true;
                control.LabelEdit = true;
                item.BeginEdit();
            }
        }
    }

    /// <summary>
    ///     A folder whose shell entry has vanished but which is still known to the database.
    ///     It still participates in mass rename.
    /// </summary>
    private static bool IsMissingFolder(ShellTreeNode node) { return node is SystemFolder { NodeShell: null, DbIndex: > 0 }; }

    /// <summary>
    ///     Filesystem folders that allow renaming or are missing, material folders that exist
    ///     on disk and are renameable, and renameable catalogs other than AI favorites.
    /// </summary>
    private static bool CanMassRename(ShellTreeNode node)
    {
        if (node is SystemFolder)
            return node.CanRename || IsMissingFolder(node);
        if (node is MaterialFolder or MaterialLibrary)
            return node.NodeShell != null && node.CanRename;
        return node is Catalog && node is not AiFavorites && node.CanRename;
    }

    /// <summary>
    ///     Shows the advanced renamer for the selected folders and applies the changed names.
    /// </summary>
    private void MassRenameFolders(TreeviewAsset tree, IReadOnlyList<ShellTreeNode> nodes)
    {
        // Each folder becomes a RenameItem built from its node path; material libraries are passed
        // with enumerate set to false.
        using (var frmAdvancedRenamer = new AdvancedFileRenamerForm(
                   nodes.Select(folder => new RenameItem(FoldersRenameExecutor.NodePath(folder), enumerate: folder is not MaterialLibrary)).ToArray(),
                   MainForm.Plugin))
        {
            frmAdvancedRenamer.TranslationProvider = new NameTranslationProvider();
            frmAdvancedRenamer.FolderNameProvider = new FolderAiNameProvider(MainForm.Plugin);
            frmAdvancedRenamer.FolderAssetCategory = tree.Type;

            // A cancelled dialog leaves every folder untouched.
            if (BlurHelper.ShowDialogWithBlur(MainForm, frmAdvancedRenamer) != DialogResult.OK)
                return;
            // Only items whose name changed are kept. If three folders are shown and one name is
            // changed, the mapping holds one entry.
            var mapping = frmAdvancedRenamer.Items
                .Where(i => i.OldFileName != i.NewFileName)
                .Select(i => new NameMapping(i.OldFileName, i.NewFileName))
                .ToList();
            // An empty mapping skips the executor entirely.
            if (mapping.Count == 0)
                return;

            // The request carries every dialog item, the shell-rename choice and the changed
            // mapping together.
            var request = new RenameRequest(frmAdvancedRenamer.Items, frmAdvancedRenamer.AllowShellRename, mapping);
            new FoldersRenameExecutor(tree, nodes).Execute(request);
        }
    }

    public override void UpdateState(bool fastLook = false)
    {
        ShellTreeNode node;
        ListViewItem item;
        if (!HasSelection(out node, out item))
        {
            Enabled = false;
            return;
        }

        // A material list item cannot be renamed in a catalog, or in a node flagged read-only or
        // as a material root.
        if (item is MaterialListItem && node != null)
        {
            if (node is Catalog || node.Flags.HasAnyEnum(NodeFlags.Readonly, NodeFlags.IsMaterialRoot))
            {
                Enabled = false;
                return;
            }
        }

        // The missing-folder exception applies only to a tree rename, where there is no list item.
        var isMissingFolder = item == null && IsMissingFolder(node);
        // Because | binds tighter than ||, this reads as (CanRename or missing) or (list item in a
        // scene material folder or favorites). For example, a favorites row whose node cannot be
        // renamed is still enabled.
        Enabled = node != null && (node.CanRename | isMissingFolder || item != null && (node is SceneMaterialFolder || node is Favorites));
        if (Enabled && item != null && Subject is ListView)
        {
            var library = node as MaterialLibrary;
            // In a list, libraries other than the Mat type stay disabled.
            if (library != null && library.Type != Extensions.MatLIbType.Mat)
                Enabled = false;
        }
    }
}
