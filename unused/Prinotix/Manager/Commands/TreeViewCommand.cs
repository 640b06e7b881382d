/*
 * Base for commands acting on a TreeviewAsset. UpdateState sets Enabled from IsEnable, which
 * subclasses override. The base rule disables the command during a label edit or when no node has
 * focus.
 */
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Commands
{
	internal abstract class TreeViewCommand : EditCommand
	{
		protected TreeviewAsset TreeView;

		public override Control Subject
		{
			get { return TreeView; }
			// Assigning a non-null control that is not a TreeviewAsset throws
			// InvalidCastException.
			set { TreeView = (TreeviewAsset)value; }
		}

		protected TreeViewCommand(Product.Plugin plugin, TreeviewAsset treeView)
			: base(plugin, treeView, CommandNames.Unknown)
		{
			TreeView = treeView;
		}

		public override void UpdateState()
		{
			Enabled = IsEnable();
		}

		protected virtual bool IsEnable()
		{
			// don't execute when Label Edit is active
			bool valid = !TreeView.LabelEdit;
			return valid && (GetFocusedNode() != null);
		}
	}
}
