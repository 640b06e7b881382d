/*
 * Exposes static helpers that turn a category name into an AssetCategory, make sure that
 * category's trees are filled through FillCategoryTreeView, and then find, add or assign nodes in
 * its catalog tree. The name is parsed ignoring case. An unknown name gives an empty array, null
 * or false instead of an exception. Nodes are addressed by key or path text in GetTreeNodes and by
 * numeric ID through FindNode elsewhere.
 */
using Prinotix.Configuration;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Settings;
using Prinotix.Manager.SettingsUpdate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;

namespace Prinotix.Manager
{
	public static class API
	{
		public static TreeNode[] GetTreeNodes(MainFormBase form, string name, string categoryName)
		{
			var nodes = new List<TreeNode>();
			AssetCategory category;

			if (Enum.TryParse(categoryName, true, out category))
			{
				var catInfo = form.CategoryInfoDictionary[category];
				form.FillCategoryTreeView(category);

				if (string.IsNullOrWhiteSpace(name))
				{
					return catInfo.CatTreeView.Nodes.Cast<TreeNode>().ToArray();
				}

				// For a path such as "A\B" when the separator is "\", every node anywhere in the
				// tree whose key is "B" is found, and only those whose FullPath contains "A\B" are
				// kept.
				if (name.Contains(catInfo.CatTreeView.PathSeparator))
				{
					string[] arr = name.Split(catInfo.CatTreeView.PathSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					foreach (TreeNode node in catInfo.CatTreeView.Nodes.Find(arr[arr.Length - 1], true))
					{
						if (node.FullPath.Contains(name, true))
						{
							nodes.Add(node);
						}
					}
				}
				else
				{
					// With no separator, this returns every node at any depth whose key equals the
					// name.
					return catInfo.CatTreeView.Nodes.Find(name, true);
				}
			}

			return nodes.ToArray();
		}

		public static TreeNode AddCategory(MainFormBase form, string text, long parentID, string categoryName)
		{
			// Looks only among the direct children of the parent, or the roots when the parent is
			// null, so calling it again with the same text returns the existing node instead of
			// adding a duplicate.
			TreeNode FindOrAddNode(TreeView treeView, FolderBase parentNode)
			{
				NewCatalog newCatalog = (NewCatalog)CommandManager.GetCommand(form.Plugin, CommandNames.NewCatalog);
				TreeNode[] nodes = ((parentNode == null ? treeView.Nodes : parentNode.Nodes).Find(text, false));
				if (nodes.Length == 0)
				{
					return newCatalog.AddNode(treeView, parentNode, text, false);
				}
				else
				{
					return nodes[0];
				}
			}

			TreeNode currentNode = null;
			AssetCategory category;

			if (Enum.TryParse(categoryName, true, out category))
			{
				var categoryInfo = form.CategoryInfoDictionary[category];
				form.FillCategoryTreeView(category);

				var treeView = categoryInfo.CatTreeView;

				FolderBase selectedNode = null;
				// A parentID of 0 adds at the root; otherwise only a non-AI Favorites parent is
				// accepted, and any other or unfound parent leaves currentNode null.
				if (parentID == 0)
				{
					currentNode = FindOrAddNode(treeView, selectedNode);
				}
				else
				{
					selectedNode = treeView.FindNode(parentID);
					if (selectedNode is Favorites)
					{
						if (selectedNode is AiFavorites)
						{
							Console.WriteLine("Cannot add custom node to AI favorites");
							return null;
						}

						currentNode = FindOrAddNode(treeView, selectedNode);
					}
				}
			}
			return currentNode;
		}

		public static bool AssignCategory(MainFormBase form, long parentID, string[] files, string categoryName)
		{
			// ID 0 has no node to attach shortcuts to, so it is rejected before any tree is
			// filled.
			if (parentID == 0)
			{
				return false;
			}

			AssetCategory category;
			if (Enum.TryParse(categoryName, true, out category))
			{
				var categoryInfo = form.CategoryInfoDictionary[category];
				form.FillCategoryTreeView(category);

				var node = categoryInfo.CatTreeView.FindNode(parentID);
				if (node is Favorites)
				{
					return form.PluginContext.DataBase.AddShortCuts(node, files.ToList());
				}
			}

			return false;
		}

		public static void MergeSelectedFiles(MainFormBase form)
		{
			if (form.ExplorerUtilityToolStrip != null)
			{
				// Does nothing when the toolstrip or its merge button is absent.
				form.ExplorerUtilityToolStrip.MergeObjectsToScene?.PerformButtonClick();
			}
		}
	}
}
