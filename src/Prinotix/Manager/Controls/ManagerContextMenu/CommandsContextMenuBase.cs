/*
 * Base for a user control that owns a context menu of command-bound items and keeps those commands
 * current around each show. On opening it refreshes every command's state. For tree views it
 * resolves the node under the mouse once and records it with TreeCommandTargetState for edit
 * commands. On closing it re-enables commands and drops that target when no item was clicked.
 * After opening it tidies separators so that none repeat or trail. Subclasses build the items
 * through AddMenuCommands; the handlers are not attached here, so a subclass connects them to
 * Menu.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prinotix.Classes.Extensions;

using Prinotix.Manager.Settings;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    public abstract class CommandsContextMenuBase : UserControl
    {
        protected PluginContext                              PluginContext { get; set; }

        /// <summary>
        /// Content serialization lets the designer write out the menu's items rather than only a
        /// reference to the menu.
        /// </summary>
        [
         System.ComponentModel.EditorBrowsable(
              System.ComponentModel.EditorBrowsableState.Always),
         System.ComponentModel.Browsable(true),
         System.ComponentModel.DesignerSerializationVisibility(
              System.ComponentModel.DesignerSerializationVisibility.Content)
        ]
        public virtual ContextMenuStrip          Menu { get; protected set; }

        public abstract void                     AddMenuCommands(Plugin plugin, Control parent);
        /// <summary>
        /// Form comes from this control's ParentForm, not from parent, and is null when that form
        /// is not a MainFormBase.
        /// </summary>
        public virtual void                      AddMenuCommands(Form parent) { Form = ParentForm as MainFormBase; }
        protected MainFormBase                   Form { get; set; }

        /// <summary>Sets the items' texts in the current language.</summary>
        protected virtual void                   ApplyLocalization() { }

        /// <summary>The control the menu's commands act on: the control the menu was opened on.</summary>
        protected virtual Control                GetCommandSourceControl() => Menu?.SourceControl;

        #region Event Handler
        protected virtual void ContextMenuOpening(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A handler earlier in the chain may already have cancelled the opening; then no
            // command state is touched.
            if (e.Cancel)
                return;

            // The hit test runs at most once per opening, however many edit commands the menu
            // holds; treeNode may end up a TreeNode, the TreeView itself, or null.
            object treeNode = null;
            bool treeNodeSolved = false;
            foreach (ToolStripItem item in Menu.Items)
            {
                if (item is ToolStripDropDownItem)
                {
                    // Only one level of dropdown is walked, and these nested commands get no
                    // exception guard.
                    foreach (var subItem in (item as ToolStripDropDownItem).DropDownItems)
                    {
                        var subCmd = subItem as ToolStripMenuItemWithCommand;
                        if (subCmd != null && subCmd.Command != null)
                            subCmd.Command.UpdateState();
                    }
                }
                var menuItem = item as ToolStripMenuItemWithCommand;
                if (menuItem != null && menuItem.Command != null)
                {
                    if (GetCommandSourceControl() is System.Windows.Forms.TreeView)
                    {
                        if (menuItem.Command is EditCommand)
                        {
                            if (!treeNodeSolved)
                            {
                                // Control.MousePosition is read in screen coordinates while the
                                // menu is opening, so it is the point where the menu was called
                                // up.
                                treeNode = GetTreeNode(Control.MousePosition);
                                treeNodeSolved = true;
                                var node = treeNode as System.Windows.Forms.TreeNode;
                                // The tree is repainted only when a real node was hit, not for
                                // empty space.
                                if (node != null)
                                    node.TreeView.Invalidate();
                            }

                            // The menu's target: the node under the mouse, or the tree's root for
                            // empty space.
                            TreeCommandTargetState.Set(GetCommandSourceControl() as Prinotix.Forms.ShellControls.TreeViewBase,
                                treeNode as Prinotix.Forms.ShellControls.ShellTreeNode, CommandInvocation.MenuMouse);
                        }
                        else
                            menuItem.Command.UpdateState();
                    }

                    // A throwing UpdateState is logged as a warning and the loop goes on, so one
                    // failing command does not leave the rest stale.
                    try
                    {
                        menuItem.Command.UpdateState();
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Warn(ex);
                    }
                }
            }
        }

        protected void MenuClosing(System.Object sender, ToolStripDropDownClosingEventArgs e)
        {
            foreach (ToolStripItem item in Menu.Items)
            {
                var command = item as ToolStripMenuItemWithCommand;
                if (command != null && command.Command != null)
                {
                    // Every top-level command is set enabled again as the menu closes, whatever
                    // state opening gave it; nested dropdown commands are left as they are.
                    command.Command.Enabled = true;

                    // On an item click the tree target stays set for the command being run; on
                    // Escape, focus loss or any other close reason it is cleared.
                    if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
                    {
                        if (command.Command is EditCommand)
                        {
                            TreeCommandTargetState.Reset();
                        }
                    }
                }
            }
        }

        protected void ContextMenuOpened(System.Object sender, EventArgs e)
        {
            // Separators hidden by an earlier opening are shown first, so the pass below starts
            // from the full layout.
            foreach (ToolStripSeparator sep in Menu.Items.OfType<ToolStripSeparator>())
            {
                sep.Visible = true;
            }

            // The list is a snapshot of visible items, so a separator hidden here stays in it; for
            // [A, sep, sep, B, sep] the first separator of the pair and the trailing one are
            // hidden, leaving A, sep, B.
            List<ToolStripItem> items = Menu.Items.Cast<ToolStripItem>().Where(itm => itm.Visible).ToList();
            for (int i = 0; i < items.Count - 1; ++i)
            {
                if ( (items[i] is ToolStripSeparator) && (items[i+1] is ToolStripSeparator) )
                    items[i].Visible = false;
            }
            if (items.Count > 0 && items[items.Count - 1] is ToolStripSeparator)
                items[items.Count - 1].Visible = false;
        }
        #endregion

        protected object GetTreeNode(Point mousePoint)
        {
            if (Menu == null)
                return null;

            TreeView tree = Menu.SourceControl as TreeView;

            if (tree == null)
                return null;

            // The screen point is converted into the tree's client coordinates before hit testing.
            TreeViewHitTestInfo hited = tree.HitTest(tree.PointToClient(mousePoint));

            // A node counts only when its image or label was hit or it is already selected; a
            // click beside the label of an unselected node falls through to the tree itself, as
            // for empty space.
            if (hited.Node != null)
                if (hited.Location.HasAnyFlag(TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label) || hited.Node.IsSelected)
                    return hited.Node;

            return tree;
        }
    }
}
