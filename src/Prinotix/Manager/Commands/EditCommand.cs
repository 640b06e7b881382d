using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Provides an module for Edit commands
    /// </summary>
    public abstract class EditCommand : AbstractCommand
    {
        private MainFormBase _form;

        /// <summary>
        /// Gets the ambient command target.
        /// </summary>
        protected static TreeCommandTarget MenuTarget => TreeCommandTargetState.Current;

        /// <summary>
        /// Gets command target from the active invocation, or resolves it when the command is called directly.
        /// </summary>
        protected TreeCommandTarget Target => MenuTarget ?? TreeCommandTarget.Resolve( DefaultTree );

        /// <summary>
        /// Gets the tree used when a command is called without an ambient invocation.
        /// </summary>
        protected virtual TreeViewBase DefaultTree
        {
            get
            {
                if ( Subject is ShellControls.TreeviewAsset tree )
                {
                    // Off the UI thread the form's current trees cannot be read, so the tree
                    // captured at construction is used instead and a warning is logged.
                    if ( tree.InvokeRequired )
                    {
                        Proxy.Logging.Instance.Warn(
                            $"{GetType().Name}.{nameof( DefaultTree )} called off the UI thread - resolved to the construction-time tree. Capture the tree before going async." );
                        return tree;
                    }

                    MainFormBase form = MainForm;
                    // A category tree resolves to the form's current category tree; any other
                    // asset tree resolves to the form's current tree view.
                    ShellControls.TreeviewAsset current = Subject is ShellControls.TreeviewCategory
                        ? form?.CurrentCategoryInfo?.CatTreeView
                        : form?.CurrentTreeView;

                    // A disposed or missing current tree falls back to the tree the command was
                    // built with.
                    if ( current != null && !current.IsDisposed )
                    {
                        return current;
                    }

                    return tree;
                }

                if ( Subject is TreeViewBase baseTree )
                {
                    return baseTree;
                }

                // A list view has no tree of its own, so the tree linked to it is used.
                if ( Subject is ShellControls.ShellListView listView )
                {
                    return listView.TreeView;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets control that owns target node.
        /// </summary>
        protected Control TargetControl => MenuTarget != null ? MenuTarget.SourceControl : Subject;

        /// <summary>
        /// Gets tree from the active command target.
        /// </summary>
        protected ShellControls.TreeviewAsset TargetTree => Target?.Tree as ShellControls.TreeviewAsset;

        /// <summary>
        /// True if edit operation allowed
        /// </summary>
        protected bool LabelEdit
        {
            get
            {
                if ( Subject is ShellControls.TreeviewAsset )
                {
                    ShellControls.TreeviewAsset tree = TargetTree;
                    if ( tree != null )
                    {
                        return tree.LabelEdit;
                    }
                }

                if ( Subject is TreeView )
                {
                    return ( (TreeView)Subject ).LabelEdit;
                }

                if ( Subject is ListView )
                {
                    return ( (ListView)Subject ).LabelEdit;
                }

                return false;
            }
        }

        protected MainFormBase MainForm
        {
            get
            {
                // Looked up once and cached; a null Subject leaves the cache empty so a later call
                // can try again.
                if ( _form == null && Subject != null )
                {
                    _form = Subject.FindForm() as MainFormBase;
                    // A dialog or tool window hosting the control is not the main form itself, so
                    // its owner is checked next.
                    if ( _form == null )
                    {
                        Form parent = Subject.FindForm();
                        _form = parent?.Owner as MainFormBase;
                    }
                }

                return _form;
            }
        }

        /// <summary>
        /// Gets the focused node for the active command target.
        /// </summary>
        /// <returns>Focused node.</returns>
        protected ShellControls.FolderBase GetFocusedNode()
        {
            TreeCommandTarget target = Target;
            if ( target != null && target.HasNode )
            {
                return target.FocusedNode as ShellControls.FolderBase;
            }

            // With an ambient target that holds no node, the list view's current node is not used
            // as a fallback.
            if ( MenuTarget != null )
            {
                return null;
            }

            if ( Subject is ShellControls.ShellListView shellListView )
            {
                return shellListView.CurrentNode as ShellControls.FolderBase;
            }

            return null;
        }

        /// <summary>
        /// Gets the nodes for the active command target.
        /// </summary>
        protected List<ShellTreeNode> GetProcessedTreeNodes()
        {
            TreeCommandTarget target = Target;
            if ( target == null )
            {
                // A null target means neither an ambient invocation nor a default tree exists.
                throw new Exception( "Applicable only for TreeView Subject!" );
            }

            if ( target.Tree == null )
            {
                return new List<ShellTreeNode>();
            }

            List<ShellTreeNode> nodes = target.Nodes.ToList();
            // Null entries are dropped so callers can iterate without null checks.
            nodes.RemoveAll( node => node == null );

            return nodes;
        }

        /// <summary>
        /// Returns true if there are several nodes selected.
        /// </summary>
        protected bool IsSeveralTreeNodesProcessed()
        {
            TreeCommandTarget target = Target;
            if ( target == null )
            {
                throw new Exception( "Applicable only for TreeView Subject!" );
            }

            // Several nodes count only when a tree exists and it has a focused node.
            return target.Tree != null && target.HasNode && target.IsMultiple;
        }

        /// <param name="name">Command name</param>
        protected EditCommand( Product.Plugin plugin, Control control, CommandNames name = CommandNames.NONE ) : base( plugin )
        {
            Subject = control;
            Name = name;
        }


        /// <summary>
        /// Checks list view item selection state.
        /// </summary>
        /// <param name="node">The selected node.</param>
        /// <param name="item">The selected item.</param>
        /// <returns>True if at least one item is selected.</returns>
        protected virtual bool HasSelection( out ShellTreeNode node, out ListViewItem item )
        {
            node = null;
            item = null;

            // No selection is reported while a label is being edited, so commands do not act on a
            // half-renamed item.
            if ( LabelEdit )
            {
                return false;
            }

            if ( Subject is ShellControls.TreeviewAsset )
            {
                ShellControls.TreeviewAsset tree = TargetTree;
                if ( tree == null || tree.LabelEdit )
                {
                    return false;
                }

                node = GetFocusedNode();
            }
            else if ( Subject is ShellControls.ListViewBase listView && listView.SelectedIndices.Count > 0 )
            {
                item = listView.GetSelectedItem();
                if ( Subject is ShellControls.ShellListView shellListView )
                {
                    node = shellListView.CurrentNode;
                }
            }

            // True when either a tree node or a list item was found; both may be set for a shell
            // list view.
            return node != null || item != null;
        }
    }
}
