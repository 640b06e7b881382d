/*
 * Pastes the data object stored by Copy or Cut by handing it to the drag-and-drop handler of the
 * active tree, as if it were dropped on the focused node. UpdateState and Execute both ask that
 * handler whether the target is valid. A paste that results in a move clears the stored object and
 * any clipboard file drop list.
 */
using System.Windows.Forms;

using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using JetBrains.Annotations;

namespace Prinotix.Manager.Commands
{
  public sealed class Paste : EditCommand
  {
    public Paste([NotNull] Product.Plugin plugin, ShellListView control, CommandNames name = 0)
      : base(plugin, control, name)
    {
      Caption = Localization.Properties.Resources.TreeViewCommands_PasteCaption;
      if (name == 0)
      {
        Name = CommandNames.EditCommands_PasteCommand;
      }

      ShortcutKeys = Keys.V | Keys.Control;
    }

    public override void Execute()
    {
      UpdateState();
      if (!Enabled)
        return;

      var dataObject = PluginContext.DataObject;
      var handler = GetDragDropHandler();
      // Validity is checked again at execution, because the stored object or the focused node may
      // have changed since UpdateState.
      if (handler == null || !handler.IsValidDropTarget(dataObject))
        return;

      // After a move the source is gone, so the stored data is dropped to stop a second paste; a
      // copy can be pasted repeatedly.
      if (handler.HandleDrop(dataObject) == DragDropEffects.Move)
      {
        PluginContext.DataObject = null;
        if (Clipboard.ContainsFileDropList())
          Clipboard.Clear();
      }
    }

    public override void UpdateState(bool fastLook = false)
    {
      var dataObject = PluginContext.DataObject;
      if (dataObject == null)
      {
        Enabled = false;
        return;
      }

      // From the list view, the paste target is ambiguous unless exactly one tree node is
      // selected.
      if (Subject is ShellListView && MainForm.ActiveTreeView.SelectedNodes.Length != 1)
      {
        Enabled = false;
        return;
      }

      var dragDropHandler = GetDragDropHandler();
      Enabled = dragDropHandler != null && dragDropHandler.IsValidDropTarget(dataObject);
    }

    private DragDropHandler GetDragDropHandler()
    {
      ShellTreeNode focusedNode = null;
      TreeviewAsset treeView = null;

      if (Subject is TreeviewAsset)
      {
        treeView = TargetTree;
        // While a label is being edited, Ctrl+V belongs to the text box, so no handler is
        // returned.
        if (treeView == null || treeView.LabelEdit)
          return null;

        focusedNode = GetFocusedNode();
      }
      else if (Subject is ShellListView list)
      {
        if (list.LabelEdit)
          return null;

        treeView = list.TreeView;
        focusedNode = list.CurrentNode;
      }

      if (treeView == null)
        return null;

      // The focused node is cast to FolderBase, so it is expected to be a folder node or null.
      return DragDropHandler.GetDragDropHandler(treeView, (FolderBase)focusedNode);
    }
  }
}
