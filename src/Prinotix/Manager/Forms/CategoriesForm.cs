using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Forms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// The dialog of the selected assets' categories: each category of the tree with a check that says whether
    /// every selected asset (checked), some (indeterminate) or none is filed under it. What the user checks is
    /// added to all of them, what he clears is taken from all of them.
    /// </summary>
    public sealed class CategoriesForm : MetroForm
    {
        private readonly Dictionary<long, CheckState> _initial;
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.None };

        public CategoriesForm(Dictionary<long, CheckState> assigned, TreeviewAsset categoryTree)
        {
            _initial = assigned ?? new Dictionary<long, CheckState>();
            Text = Resources.StatusData_ManageCategories;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 380);
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            foreach (var category in Categories(categoryTree?.Nodes))
            {
                _initial.TryGetValue(category.DbIndex, out var state);
                _list.Items.Add(new Entry(category), state);
            }
            // A click moves a category between checked and clear; the mixed state is only where it started.
            _list.ItemCheck += (sender, e) =>
            {
                if (e.CurrentValue == CheckState.Indeterminate)
                    e.NewValue = CheckState.Checked;
            };

            var ok = new Prinotix.Forms.Button { Text = Resources.Common_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 90 };
            var cancel = new Prinotix.Forms.Button { Text = Resources.Common_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 90 };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The categories to add to every selected asset (after OK).</summary>
        public long[] AddCategories { get; private set; } = Array.Empty<long>();

        /// <summary>The categories to take from every selected asset (after OK).</summary>
        public long[] RemoveCategories { get; private set; } = Array.Empty<long>();

        /// <summary>Shows the dialog over the window; OK fills <see cref="AddCategories"/> and <see cref="RemoveCategories"/>.</summary>
        public DialogResult ShowModal(IWin32Window owner)
        {
            var result = ShowDialog(owner);
            if (result == DialogResult.OK)
            {
                var add = new List<long>();
                var remove = new List<long>();
                for (int i = 0; i < _list.Items.Count; i++)
                {
                    long id = ((Entry)_list.Items[i]).Category.DbIndex;
                    _initial.TryGetValue(id, out var before);
                    var now = _list.GetItemCheckState(i);
                    if (now == CheckState.Checked && before != CheckState.Checked)
                        add.Add(id);
                    else if (now == CheckState.Unchecked && before != CheckState.Unchecked)
                        remove.Add(id);
                }
                AddCategories = add.ToArray();
                RemoveCategories = remove.ToArray();
            }
            return result;
        }

        /// <summary>The categories of the tree that files can be filed under (those the catalogue holds), depth first.</summary>
        private static IEnumerable<Favorites> Categories(TreeNodeCollection nodes)
        {
            if (nodes == null)
                yield break;
            foreach (TreeNode node in nodes)
            {
                if (node is Favorites favorites && !(node is RecentAssets) && !(node is SmartCategory) && favorites.DbIndex > 0)
                    yield return favorites;
                foreach (var child in Categories(node.Nodes))
                    yield return child;
            }
        }

        private sealed class Entry
        {
            public Entry(Favorites category) => Category = category;

            public Favorites Category { get; }

            public override string ToString() => Category.FullPath;
        }
    }
}
