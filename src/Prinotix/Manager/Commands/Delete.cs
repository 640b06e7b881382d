/*
 * Implements the command that deletes the selected items of a shell list view. Execute refreshes
 * its own state through UpdateState and stops when the command is disabled or nothing is selected.
 * Otherwise it suspends drawing, clears the selection and gives the captured items to a drag-drop
 * handler chosen from the current folder. The handler reports through a ref flag whether it ran a
 * progress dialog. That flag decides whether the surviving items are reselected or the list is
 * scrolled, and whether the main form is refreshed. UpdateState sets the caption and enabled state
 * from the tree type and the configuration.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands;

public class Delete : EditCommand
{
    #region Constructors

    /// <summary>
    /// When no name is passed the command becomes DeleteFromDrive, and the Delete key shortcut is
    /// dropped if the configuration disables it.
    /// </summary>
    public Delete(Product.Plugin plugin, ShellListView control, CommandNames name = CommandNames.None) : base(plugin, control, name)
    {
        if (name == CommandNames.None)
            Name = CommandNames.DeleteFromDrive;
        if (PluginContext.Config.FormSettings.DisableDeleteKey)
            ShortcutKeys = Keys.None;
        else
            ShortcutKeys = Keys.Delete;
    }

    #endregion


    public override void Execute()
    {
        UpdateState();
        // UpdateState runs first so Enabled matches the current selection before anything is
        // deleted.
        if (!Enabled || !HasSelection(out _, out _)) return;

        var control = (ShellListView)Subject;
        var items = control.SelectedShellItems;
        // The index is captured before deletion removes the items. If the first selected item was
        // at index 5, item 4 is later scrolled into view; at index 0 the target is -1, so nothing
        // scrolls.
        var firstIndex = items.First().Index;

        var processedInProgressDialog = false;
        try
        {
            control.SuspendDrawing();
            MainForm.SuspendDrawing();
            control.SelectedIndices.Clear();

            var currentFolder = (FolderBase)control.CurrentNode;
            // A catalog counts as no folder. It is not a MaterialLibrary either, so it ends up
            // with a SystemFolderDragDropHandler built with a null folder.
            if (currentFolder is Catalog)
                currentFolder = null;
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            DragDropHandler handler;
            if (currentFolder is MaterialLibrary)
                handler = DragDropHandler.GetDragDropHandler(control.TreeView, currentFolder);
            else
                handler = new SystemFolderDragDropHandler(control.TreeView, currentFolder);

            handler.DeleteItems(items, ref processedInProgressDialog);

            // After a progress dialog, items that still sit in a list are reselected. Removed
            // items have no ListView or a negative index, and a failing item is swallowed so the
            // others are still handled. Without a dialog the list scrolls to the item before the
            // first deleted one instead.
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
            // Drawing and the cursor are restored in reverse order even when the handler throws,
            // so the form is not left frozen.
            MainForm.ResumeDrawing(false);
            control.ResumeDrawing();
            Cursor.Current = Cursors.Default;
            Cursor.Show();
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
            baseTree = control.TreeView;
            var node = control.CurrentNode;
            // The command needs a selection and is never enabled in a scene material folder.
            Enabled = control.SelectedIndices.Count > 0 && node is not SceneMaterialFolder;
            if (baseTree != null && baseTree.Type == AssetCategory.Materials)
            {
                Caption = Localization.Properties.Resources.EditCommand_DeleteFromMaterialLibrary;
                if (node is MaterialLibrary library && library.Type != Extensions.MatLIbType.Mat)
                    Enabled = false;
                if (node is Catalog)
                    Enabled = false;
            }
            else
            {
                // The configuration can hide the command outside the materials tree; the early
                // return skips the selection check.
                if (PluginContext.Config.FormSettings.DisableDeleteFromMenu)
                {
                    Visible = false;
                    Enabled = false;
                    return;
                }

                Caption = Localization.Properties.Resources.TreeViewCommands_DeleteFromDriveCaption;
            }

            if (Enabled && !HasSelection(out _, out _)) Enabled = false;
        }

        // This throws whenever Subject is not a ShellListView or its TreeView is null.
        if (baseTree == null) throw new NullReferenceException("baseTree");
    }
}
