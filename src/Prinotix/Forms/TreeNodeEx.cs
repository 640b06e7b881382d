using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A tree node with a third check state: Indeterminate when only some of its children are
    /// checked (the merge panel's tree of object classes to leave out).
    /// </summary>
    public class TreeNodeEx : TreeNode
    {
        private bool _indeterminate;

        public TreeNodeEx()
        {
        }

        public TreeNodeEx(string text) : base(text)
        {
        }

        public CheckState CheckState
        {
            get => _indeterminate ? CheckState.Indeterminate : Checked ? CheckState.Checked : CheckState.Unchecked;
            set
            {
                _indeterminate = value == CheckState.Indeterminate;
                Checked = value == CheckState.Checked;
                TreeView?.Invalidate(Bounds);
            }
        }
    }
}
