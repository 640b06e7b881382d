/*
 * Defines the payloads passed with shell navigation and list-population events, and a tree node
 * that carries a Material. The event argument classes hold values fixed at construction, apart
 * from the flags Cancel, FilterMode, KeepDrawingSuspended and Handled, which stay writable for
 * handlers. MaterialNode keeps its Material and copies its whole subtree when cloned.
 */
using System;
using System.Collections.Generic;
using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.Assets.Properties;

namespace Prinotix.Manager.ShellControls {

	public class NavigateEventArgs: EventArgs {
		public NavigateEventArgs(ShellTreeNode prevNode, ShellTreeNode nextNode, int[] selectedIndices) {
			PrevNode = prevNode;
			NextNode = nextNode;
			SelectedIndices = selectedIndices;
		}
		public ShellTreeNode PrevNode { get; private set; }
		public ShellTreeNode NextNode { get; private set; }
		public int[] SelectedIndices { get; private set; }
		public bool Cancel { get; set; }
	}

	public class NavigationCompleteEventArgs: EventArgs {
		public NavigationCompleteEventArgs(ShellTreeNode currentNode, bool afterFilter) {
			CurrentNode = currentNode;
			FilterMode = afterFilter;
		}
		public ShellTreeNode CurrentNode { get; private set; }
		public bool FilterMode { get; set; }
		public bool KeepDrawingSuspended { get; set; }
	}

	public class InsertListItemsEventArgs: EventArgs {
		public InsertListItemsEventArgs(List<ListItemBase> items, ShellTreeNode prevParent, ShellTreeNode newParent) {
			PrevNode = prevParent;
			NewNode = newParent;
			ListItems = items;
		}
		public ShellTreeNode PrevNode { get; private set; }
		public ShellTreeNode NewNode { get; private set; }
		public List<ListItemBase> ListItems { get; private set; }
	}

	public class GetItemsEventArgs: EventArgs {
		public GetItemsEventArgs(ShellTreeNode node) {
			Node = node;
			// Starts as an empty list, so handlers can add items without a null check.
			ListItems = new List<ListItemBase>();
		}
		public ShellTreeNode Node { get; private set; }
		public List<ListItemBase> ListItems { get; private set; }
		public bool Handled { get; set; }
	}

	public sealed class MaterialNode: System.Windows.Forms.TreeNode {
		public MaterialNode(string text, string name, Material materialInfo): base(text) {
			Name = name;
			MaterialInfo = materialInfo;
			// materialInfo must not be null, or reading AnimHandle throws NullReferenceException.
			Tag = materialInfo.AnimHandle;
		}

		/// <summary>
		/// Leaves MaterialInfo null and Tag unset.
		/// </summary>
		public MaterialNode() {}

		public override object Clone() {
			MaterialNode newClone = new MaterialNode(Text, Name, MaterialInfo);
			newClone.ImageKey = ImageKey;
			newClone.SelectedImageKey = SelectedImageKey;
			// Copied again after the constructor, so a Tag changed after construction replaces the
			// AnimHandle the constructor put there.
			newClone.Tag = Tag;
            // Children are cloned recursively: MaterialNode children through this override, other
            // nodes through TreeNode.Clone.
            foreach (System.Windows.Forms.TreeNode n in Nodes) {
                if (n is MaterialNode material) {
                    newClone.Nodes.Add(material.Clone() as MaterialNode);
                } else {
                    newClone.Nodes.Add(n.Clone() as System.Windows.Forms.TreeNode);
                }
            }
			return newClone;
		}

		public Material MaterialInfo { get; private set; }
    }
}
