/*
 * Implements the command that removes the selected items from a favorites view, bound to
 * Alt+Delete. Execute follows the same steps as Delete, but it always uses the drag-drop handler
 * that GetDragDropHandler returns for the current node and never changes the cursor. UpdateState
 * enables the command only for a selection inside Favorites that is not a SmartCategory. It
 * disables and hides the command when the node is missing or read-only.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands;

public class Remove : EditCommand
{
    #region Constructors

    public Remove(Product.Plugin plugin, ShellListView control, CommandNames name = CommandNames.Remove) : base(plugin, control, name)
    {
        ShortcutKeys = Keys.Delete | Keys.Alt;
    }

    #endregion


    public override void Execute()
    {
        UpdateState();
        if (!Enabled || !HasSelection(out _, out _)) return;

        var control = (ShellListView)Subject;
        var items = control.SelectedShellItems;
        var firstIndex = items.First().Index;

        // Drawing is suspended before the try, so the finally block always pairs with it, even if
        // the deletion throws.
        control.SuspendDrawing();
        MainForm.SuspendDrawing();
        var processedInProgressDialog = false;
        try
        {
            control.SelectedIndices.Clear();

            // Unlike Delete, the current node is cast to FolderBase with no catalog substitution,
            // and the handler reports through processedInProgressDialog.
            DragDropHandler.GetDragDropHandler(control.TreeView, (FolderBase)control.CurrentNode).DeleteItems(items, ref processedInProgressDialog);
            // Same reselect or scroll rule as Delete; drawing is resumed in the finally block.
            if (processedInProgressDialog)
                foreach (var item in items)
                    try
                    {
                        if (item.ListView == null || item.Index < 0) continue;
                        item.Selected = true;
                    }
                    catch
                    {
                    }
            else if (control.Items.Count > firstIndex - 1 && firstIndex - 1 >= 0 && firstIndex - 1 < control.Items.Count) control.Items[firstIndex - 1].EnsureVisible();
        }
        finally
        {
            MainForm.ResumeDrawing(false);
            control.ResumeDrawing();
        }
        if (!processedInProgressDialog)
            MainForm.Refresh();
    }


    public override void UpdateState(bool fastLook = false)
    {
        UpdateParentShortcut();
        TreeviewAsset baseTree = null;
        if (Subject is ShellListView control)
        {
            // Visible is set to true first, so the read-only check below always runs.
            Visible = true;
            baseTree = control.TreeView;
            var node = control.CurrentNode;
            Enabled = control.SelectedIndices.Count > 0 && node is Favorites && node is not SmartCategory;
            // HasSelection overwrites node with the node it reports, and the read-only test
            // applies to that node. A null node hides and disables the command.
            if (Enabled && !HasSelection(out node, out _)) Enabled = false;
            if (Enabled || Visible)
                if (node == null || node.Flags.HasFlag(NodeFlags.Readonly))
                    Enabled = Visible = false;
        }

        // This throws when Subject is not a ShellListView or its TreeView is null.
        if (baseTree == null) throw new NullReferenceException("baseTree");
    }
}
