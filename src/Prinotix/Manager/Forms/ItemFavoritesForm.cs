/*
 * Dialog for choosing favorites: it clones only the Favorites nodes of an asset tree into a
 * checkbox tree and gives them starting check states from a dictionary when it loads. The user's
 * check changes are collected as database indexes in add and remove lists, which the caller reads
 * through AddFavorites and RemoveFavorites after the dialog closes. The constructor also retargets
 * each matching command at the new tree, and key presses on the tree trigger context menu items
 * with the same shortcut.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;
using AbstractCommand = Prinotix.Manager.Commands.AbstractCommand;
using ShellTreeNode = Prinotix.Forms.ShellControls.ShellTreeNode;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Forms
{
	public sealed class ItemFavoritesForm : MetroForm
	{
		/// <summary>
		/// Starting check state by database index; a node whose index is not a key keeps its cloned
		/// state.
		/// </summary>
		readonly Dictionary<long, CheckState> itemFavorites;
		readonly TreeviewAsset catTreeView;
		/// <summary>
		/// The two lists stay disjoint: checking moves an index into addFavorites and out of
		/// removeFavorites, and unchecking does the reverse, so a toggle back and forth leaves it
		/// in only the list of its last state.
		/// </summary>
		readonly List<long> removeFavorites = new List<long>();
		readonly List<long> addFavorites = new List<long>();
		System.ComponentModel.IContainer components;
		ImageList imageList1;
		Panel panel1;
		Prinotix.Forms.Button buttonCancel;
		Prinotix.Forms.Button buttonApply;
		Panel panelTreeView;

		public ItemFavoritesForm(Dictionary<long, CheckState> itemFavorites, TreeviewAsset treeview)
		{
			InitializeComponent();
			Text = "Categories";

			this.itemFavorites = itemFavorites;

			catTreeView = new TreeviewCategory(treeview.Plugin, (treeview.Type));
			CopyFavorites(treeview, catTreeView);
			// The Favorites suffix marks this tree as a category subject for
			// UpdateControlCommands.
			catTreeView.Name = treeview.Type.ToString() + "Favorites";
			catTreeView.KeyUp += TreeViewKeyUp;
			panelTreeView.Controls.Add(catTreeView);
			catTreeView.Dock = DockStyle.Fill;
			catTreeView.CheckBoxes = true;
			catTreeView.ContextMenuStrip = treeview.ContextMenuStrip;
			UpdateControlCommands(catTreeView, true);
			ColorTheme.SetColor(this);
			this.UseDarkTheme = ColorTheme.UseDarkTheme;
		}

		private void TreeViewKeyUp(object sender, KeyEventArgs e)
		{
			TreeView tree = sender as TreeView;
			// Does nothing while a label is being edited, so typed keys are not taken as
			// shortcuts.
			if (tree?.ContextMenuStrip == null || tree.SelectedNode?.IsEditing == true)
			{
				return;
			}

			foreach (ToolStripItem item in tree.ContextMenuStrip.Items)
			{
				// Items before the match are re-enabled; the first item whose ShortcutKeys equal
				// the key is clicked, and later items stay unchanged.
				item.Enabled = true;
				if (item is ToolStripMenuItem menuItem && e.KeyData == menuItem.ShortcutKeys)
				{
					menuItem.PerformClick();
					e.Handled = true;
					return;
				}
			}
		}

		#region public members

		public long[] RemoveFavorites => removeFavorites.ToArray();

		public long[] AddFavorites => addFavorites.ToArray();
		#endregion

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			CheckNodes(catTreeView.Nodes);
			// The handler is attached only after the initial states are set, so those programmatic
			// checks are not recorded as user changes.
			catTreeView.AfterCheck += CatTreeView_AfterCheck;
		}

		private void CatTreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (e.Action == TreeViewAction.Unknown)
			{
				return;
			}

			if (e.Node is ShellTreeNode shellNode)
			{
				IEnumerable<ShellTreeNode> nodes;
				// Checking one node of a multi-selection applies the new state to every selected
				// node.
				if (catTreeView.SelectedNodes.Contains(shellNode))
				{
					nodes = catTreeView.SelectedNodes;
				}
				else
				{
					nodes = new[] { shellNode };
				}

				foreach (ShellTreeNode node in nodes)
				{
					if (node is Favorites item)
					{
						if (e.Node.Checked)
						{
							item.CheckState = CheckState.Checked;
						}
						else
						{
							item.CheckState = CheckState.Unchecked;
						}

						if (item.Checked)
						{
							if (!addFavorites.Contains(item.DbIndex))
								addFavorites.Add(item.DbIndex);
							removeFavorites.Remove(item.DbIndex);
						}
						else
						{
							if (!removeFavorites.Contains(item.DbIndex))
								removeFavorites.Add(item.DbIndex);
							addFavorites.Remove(item.DbIndex);
						}
					}
				}
			}
		}

		private void CheckNodes(System.Collections.IEnumerable nodes)
		{
			// Casting every node to Favorites relies on CopyFavorites having removed all other
			// nodes.
			foreach (Favorites node in nodes)
			{
				if (itemFavorites.ContainsKey(node.DbIndex))
				{
					node.CheckState = this.itemFavorites[node.DbIndex];
				}

				if (node.CheckState != CheckState.Unchecked)
				{
					// Expands every ancestor so that checked or indeterminate nodes are visible
					// when the dialog opens.
					FolderBase currentNode = node.Parent;
					while (currentNode != null)
					{
						currentNode.Expand();
						currentNode = currentNode.Parent;
					}
				}

				CheckNodes(node.Nodes);
			}
		}

		static void CopyFavorites(TreeView treeview1, TreeviewAsset treeview2)
		{
			foreach (TreeNode item in treeview1.Nodes)
			{
				if (!(item is Favorites))
				{
					continue;
				}

				TreeNode node = (TreeNode) item.Clone();
				RemoveNotFavorites(node);
				treeview2.Nodes.Add(node);
			}

			void RemoveNotFavorites(TreeNode newNode)
			{
				// The matches are copied into a list first, so that removing them does not change
				// the collection being enumerated.
				foreach (TreeNode subNode in newNode.Nodes.Cast<TreeNode>().Where(subNode => !(subNode is Favorites)).ToList())
				{
					subNode.Remove();
				}

				foreach (TreeNode subNode in newNode.Nodes)
				{
					RemoveNotFavorites(subNode);
				}
			}

			// Selecting several nodes is allowed, which the AfterCheck handler uses to check them
			// together.
			treeview2.AllowDrop = false;
			treeview2.MultiplySelection = true;
		}

		public void UpdateControlCommands(Control subject, bool isCategory)
		{
			Type newType = subject.GetType();
			foreach (CommandNames commandName in Enum.GetValues(typeof(CommandNames)))
			{
				AbstractCommand command = CommandManager.GetCommand(catTreeView.Plugin, commandName);

				// Only commands whose current subject has the same control type are candidates.
				if (command?.Subject == null || (command.Subject.GetType() != newType))
				{
					continue;
				}

				bool isCategoryCommand = command.Subject.Name.EndsWith("Favorites");
				// Commands are retargeted only when their kind matches: with isCategory true, only
				// subjects whose names end in Favorites.
				if (isCategory == false && isCategoryCommand
				|| isCategory == true && isCategoryCommand == false)
				{
					continue;
				}

				command.Subject = subject;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			imageList1 = new ImageList(components);
			panel1 = new Panel();
			buttonApply = new Prinotix.Forms.Button();
			buttonCancel = new Prinotix.Forms.Button();
			panelTreeView = new Panel();
			panel1.SuspendLayout();
			SuspendLayout();
			// 
			// imageList1
			// 
			imageList1.ColorDepth = ColorDepth.Depth8Bit;
			imageList1.ImageSize = new Size(2, 16);
			imageList1.TransparentColor = Color.Transparent;
			// 
			// panel1
			// 
			panel1.Controls.Add(buttonApply);
			panel1.Controls.Add(buttonCancel);
			panel1.Dock = DockStyle.Bottom;
			panel1.Location = new Point(4, 412);
			panel1.Name = "panel1";
			panel1.Size = new Size(320, 32);
			panel1.TabIndex = 2;
			// 
			// buttonApply
			// 
			buttonApply.DialogResult = DialogResult.OK;
			buttonApply.Dock = DockStyle.Right;
			buttonApply.Location = new Point(148, 0);
			buttonApply.Name = "buttonApply";
			buttonApply.Size = new Size(86, 32);
			buttonApply.TabIndex = 1;
			buttonApply.Text = "Apply";
			buttonApply.Click += buttonClose_Click;
			// 
			// buttonCancel
			// 
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Dock = DockStyle.Right;
			buttonCancel.Location = new Point(234, 0);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(86, 32);
			buttonCancel.TabIndex = 0;
			buttonCancel.Text = "Cancel";
			buttonCancel.Click += buttonClose_Click;
			// 
			// panelTreeView
			// 
			panelTreeView.Dock = DockStyle.Fill;
			panelTreeView.Location = new Point(4, 4);
			panelTreeView.Name = "panelTreeView";
			panelTreeView.Size = new Size(320, 408);
			panelTreeView.TabIndex = 4;
			// 
			// ItemFavoritesForm
			// 
			AcceptButton = buttonApply;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new Size(328, 448);
			Controls.Add(panelTreeView);
			Controls.Add(panel1);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ItemFavoritesForm";
			Padding = new Padding(0, 0, 0, 0);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			panel1.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
