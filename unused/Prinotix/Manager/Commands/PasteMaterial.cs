/*
 * Pastes a material from the drag data held in CommonProperties.DataObject onto the material
 * selected in a MaterialTreeView. The data's preferred drop effect decides between a copy and a
 * move. UpdateState allows the paste by comparing the pasted material with the target and the
 * target's ancestors. Execute calls it first, then builds a two-entry list of pasted and target
 * materials and hands it to MaxScript.OnPasteMaterials. PasteMaterialInstance reuses both methods
 * and only changes the operations that GetDragOperation returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Main;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
	internal class PasteMaterial : MaterialTreeViewCommand
	{
		public PasteMaterial(Product.Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
		{
			Caption = "粘贴(复制)";
		}

		public override void Execute()
		{
			UpdateState();
			if (!Enabled) return;
			IDataObject dragData = CommonProperties.DataObject;
			var data = (DragData) dragData.GetData(typeof(DragData));
			// Non-material items are removed from the DragData's own list; after that only the
			// first remaining item is pasted.
			data.ListItems.RemoveAll(item => !(item is MaterialListItem));
			
			if (data.ListItems.Count < 1) return;
			
			// Entry 0 is the pasted material and entry 1 is the target taken from the tree's
			// selection. The list is passed by ref and cleared afterwards.
			var dictionaries = new List<MatDictionary>(2)
			{
				new MatDictionary(data.ListItems[0], data.ListItems[0].Name)
			};

			var sourceNode = TreeView.SelectedNode as MaterialNode;
			var sourceItem = TreeView.GetMaterialItem(sourceNode);
			dictionaries.Add(new MatDictionary(sourceItem, sourceItem.Name));

			var dragOperation = GetDragOperation(dragData);
			MaxScript.OnPasteMaterials(TreeView, ref dictionaries, data.Node, 
				TreeView.ListView.CurrentNode, dragOperation);
			dictionaries.Clear();
		}

		public override void UpdateState()
		{
			var sourceNode = TreeView.SelectedNode as MaterialNode;
			// The target must be a material node, and a node whose localized name equals
			// VRAY_VRMAT_MTL is never a target.
			if (sourceNode == null || sourceNode.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
			{
				Enabled = false;
				return;
			}

			System.Windows.Forms.IDataObject data = CommonProperties.DataObject;
			if (data == null || !data.GetDataPresent(typeof(DragData)))
			{
				Enabled = false;
				return;
			}
			var dragData = (DragData) data.GetData(typeof(DragData));
			if (dragData.ListItems == null || dragData.ListItems.Count == 0)
			{
				Enabled = false;
				return;
			}
			var listItem = dragData.ListItems[0] as MaterialListItem;
			// The paste is refused when the pasted item is the target itself (same AnimHandle) or
			// has a different superclass. It is also refused when the item is a texture map, a
			// utility or a shared-parameters class.
			if (listItem == null || listItem.MaterialInfo.AnimHandle == sourceNode.MaterialInfo.AnimHandle ||
				listItem.MaterialInfo.SuperClass != sourceNode.MaterialInfo.SuperClass ||
				listItem.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.TextureMap, 
				MaterialSuperClass.Utility, MaterialSuperClass.SharedMtlParameters))
			{
				Enabled = false;
				return;
			}

			// Walks up the ancestors and refuses the paste if the pasted material already appears above
			// the target, which blocks pasting a material into its own sub-tree.
			for (var parentNode = sourceNode.Parent as MaterialNode; 
				parentNode != null; 
				parentNode = parentNode.Parent as MaterialNode)
			{
				if (parentNode.MaterialInfo.AnimHandle == listItem.MaterialInfo.AnimHandle)
				{
					Enabled = false;
					return;
				}
			}

			Enabled = true;
		}

		protected static void GetPreferredEffect(System.Windows.Forms.IDataObject dragData, 
			ref DragDropEffects action)
		{
			// Only the first byte of the Preferred DropEffect stream is read. The action is left
			// unchanged when the format or the stream is missing.
			if (!dragData.GetDataPresent("Preferred DropEffect")) return;
			var stream = (Stream) dragData.GetData("Preferred DropEffect");
			if (stream == null) return;
			stream.Position = 0;
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, 1);

			if ((buffer[0] & 2) == 2)
			{
				// this is a MOVE operation
				action = DragDropEffects.Move;
			}
			else
			{
				// this is a COPY operation (graceful fallthrough if the DROPEFFECT is something else)
				action = DragDropEffects.Copy;
			}
		}

		protected virtual Operation GetDragOperation(System.Windows.Forms.IDataObject dragData)
		{
			var action = DragDropEffects.Copy;
			GetPreferredEffect(dragData, ref action);
			// Copy is the default, so data without a preferred effect gives Duplicate, while a
			// move effect gives Paste.
			return action == DragDropEffects.Move ? Operation.Paste : Operation.Duplicate;
		}
	}
}
