/*
 * Handles drag-and-drop of material libraries onto a material folder node in the asset tree.
 * IsValidDropTarget accepts tree drag data only when every dragged node is a MaterialLibrary.
 * GetDragDropEffect turns acceptance into Copy with Ctrl or Move otherwise, and uses Scroll to
 * mean rejected. HandleDrop gathers each source path plus its maps folder, runs one FileOperation
 * into the target folder, then re-homes the tree node of each resulting .mat file and rebinds it
 * to its new shell path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO;

using Prinotix.IO;
using Prinotix.IO.Shell;


namespace Prinotix.Forms.ShellControls
{
	using Prinotix.Classes.Extensions;
	using Prinotix.Drawing;
	using Prinotix.Manager;
	using Prinotix.Manager.Assets;
	using Prinotix.Manager.ShellControls;

	public class MaterialFolderDragDropHandler : DragDropHandler
	{
		public MaterialFolderDragDropHandler(TreeviewAsset tree, FolderBase treeNode)
			: base(tree, treeNode) { }

		public override bool AllowDrag { get { return TreeNode != null && TreeNode.NodeShell != null; } }

		public override bool IsValidDropTarget(IDataObject dragData)
		{
			if(TreeNode == null || TreeNode.NodeShell == null) { return false; }

			// 目标是"媒体和库"下的材质
			if(dragData.GetDataPresent(typeof(DragData)))
			{
				DragData treeDragData = (DragData)dragData.GetData(typeof(DragData));

				// Object list items dragged from the list view are never dropped here.
				if(treeDragData.IsCopyListItems) { return false; }

				ShellTreeNode[] sourceNodes = treeDragData.Nodes;
				if(!sourceNodes.Any()) { return false; }

				// 拖动没有材质图,那么需要把Maps文件夹一起拖动
				if(sourceNodes.All(node => node is MaterialLibrary))
				{
					return true;
				}

				if(DragDropHandler.IsDragToSameNode(sourceNodes, TreeNode))
				{
					return false;
				}

				DragDropHandler.IsAllowDragToTargetNode(sourceNodes, TreeNode);
			}

			return false;
		}

		public override DragDropEffects GetDragDropEffect(IDataObject dragData)
		{
			if(!IsValidDropTarget(dragData))
			{
				// Scroll serves as the rejection marker; HandleDrop turns it into None.
				return DragDropEffects.Scroll;
			}

			// Ctrl为拷贝，其它为移动，本程序不会同时拖动文件和物体列表项，所以这样处理不会有问题
			return Control.ModifierKeys == Keys.Control ? DragDropEffects.Copy : DragDropEffects.Move;
		}

		public override DragDropEffects HandleDrop(IDataObject dragData)
		{
			DragDropEffects dropEffect = GetDragDropEffect(dragData);

			if(dropEffect == DragDropEffects.Scroll) { return DragDropEffects.None; }

			// 有时候annotation中的键盘ctrl状态要不和dropEffect一致，就按它的来拷贝一次
			DragDropData.GetPreferredEffect(dragData, ref dropEffect);

			// 拖动源
			DragData treeDragData = (DragData)dragData.GetData(typeof(DragData));
			ShellTreeNode[] sourceNodes = treeDragData.Nodes;

			// The drop event is raised before any file is touched.
			OnHandleDrop(this);

			// 拖动核心
			List<string> sourcePaths = new List<string>();

			// 给材质库拖动时 顺带将贴图拖动过来
			foreach(var sourceNode in sourceNodes)
			{
				// The cast relies on every source node being a FolderBase.
				var path = ((FolderBase)sourceNode).NodeShell.ParsingName;
				var maps = Dependents.GetMapsFolder(path);
				if(AssetDirectory.Exists(maps))
				{
					// A library that has a maps folder adds two paths, so both travel in the same
					// operation.
					sourcePaths.AddRange(new[] { path, maps });
				}
				else
				{
					sourcePaths.Add(path);
				}
			}

			var fo = new FileOperation(sourcePaths.ToArray(), TreeNode.NodeShell.ParsingName);
			var opType = dropEffect == DragDropEffects.Move ? FileOperationType.Move : FileOperationType.Copy;

			bool ok = fo.DoOperation(opType, false);
			// A failed operation leaves the tree unchanged.
			if(!ok) { return DragDropEffects.None; }

			// 刷新视图
			var opResult = fo.OperationResult;
			foreach(var matFile in opResult)
			{
				// Only .mat results update the tree; maps folder results are skipped here.
				if(matFile.NewPath.EndsIgnoreCase(".mat"))
				{
					// 找到所在treenode
					var dragNode = sourceNodes.FirstOrDefault(node => node.Name.Equals(matFile.OldPath));
					// Results are matched to dragged nodes by exact equality of node Name and old
					// path.
					if(dragNode == null)
					{
						continue;
					}

					var newPath = matFile.NewPath;
					if(!File.Exists(newPath))
					{
						continue;
					}

					FolderBase dropNode;
					if(dropEffect == DragDropEffects.Copy)
					{
						// Copy clones the node and leaves the original in place.
						dropNode = (FolderBase)dragNode.Clone();
					}
					else // 移动
					{
						dropNode = (FolderBase)dragNode;
						// Move detaches the node from its old parent before it is added under the
						// target.
						dropNode.Remove();
					}

					TreeNode.Nodes.Add(dropNode);
					// Rebinding the shell makes the node point at the file's new location.
					dropNode.SetShell(Microsoft.WindowsAPICodePack.Shell.ShellObject.FromParsingName(newPath));

					// 移动, 那么更新容器
					if(dropEffect == DragDropEffects.Move)
					{
						// 是否选中目标结点
						if(Tree.ListView?.CurrentNode != null && Tree.ListView.CurrentNode.Name.StartsWith(matFile.OldPath, StringComparison.OrdinalIgnoreCase))
						{
							// If the list view shows the moved node or anything beneath it, it
							// navigates to the node's new place.
							Tree.ListView.Navigate(dropNode, true, true);
						}
					}
				}
			}

			return dropEffect;
		}

		public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false) { }
	}
}
