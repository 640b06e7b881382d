using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using LanguageResources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        #region Internal Methods

        private void InitTreeView(
            int index,
            AssetCategory treeViewType,
            TreeViewMenu treeMenu,
            CategoryTreeViewMenu catTreeMenu)
        {
            // Do not initialize the tabs if they have already been initialized
            if (CategoryInfoDictionary.ContainsKey((AssetCategory)_CategoryTabs.TabPages[index].Tag))
            {
                return;
            }

            var treeSplitContainer = new SplitContainerAdvanced();

            treeSplitContainer.SuspendLayout();

            treeSplitContainer.TextClickTogglesPanel = false;
            treeSplitContainer.ButtonsStyle = SplitContainerAdvanced.SplitStyle.Button;
            treeSplitContainer.Orientation = Orientation.Horizontal;
            treeSplitContainer.DefaultDistance = 150;
            treeSplitContainer.Dock = DockStyle.Fill;
            treeSplitContainer.FixedPanel = FixedPanel.Panel2;
            treeSplitContainer.FlatStyle = FlatStyle.Flat;
            treeSplitContainer.Location = new Point(0, 0);
            treeSplitContainer.Name = treeViewType.ToString() + "PanelSplit";
            treeSplitContainer.Text = LanguageResources.TreeViewMethods_CategoriesSplitterTitle;
            treeSplitContainer.Panel2.BackColor = SystemColors.Control;
            treeSplitContainer.Panel2Collapsed = false;
            treeSplitContainer.Panel1MinSize = 250;
            treeSplitContainer.Panel2MinSize = 0;

            // Calculate the height for the categories splitter based on the size for button splitter
            treeSplitContainer.Size = new Size(585, 150);
            // SplitterDistance must lie between Panel1MinSize and Size minus Panel2MinSize, so the
            // size is set first; 200 fits within 585 wide with Panel1MinSize 250 only because the
            // orientation is horizontal and the height governs.
            treeSplitContainer.SplitterDistance = 200;
            // The splitter doubles as a titled button bar, so its width follows the caption's text
            // height plus 2 pixels of padding, never less than 18; a 15-pixel font gives 17, which
            // becomes 18.
            int textHeight = TextRenderer.MeasureText(treeSplitContainer.Text, this.Font).Height + 2;
            treeSplitContainer.SplitterWidth = Math.Max(textHeight, 18);

            treeSplitContainer.TabIndex = 0;
            treeSplitContainer.TabStop = false;

            var treeViewMain = new TreeviewAsset(Plugin, treeViewType)
            {
                // The search reads a tab's kind of asset from its tree's Tag.
                Tag = treeViewType,
                UseSystemIcons = PluginContext.Config.Explorer.UseSystemIcons,
                AutoCollapse = PluginContext.Config.Explorer.AutoCollapse,
                ExpandSingleClick = PluginContext.Config.Explorer.FolderSingleClickOpen,
                AllowDrop = true,
                ListView = ExplorerFilesList,
                MultiplySelection = true
            };

            var folderFilterPanel = new FolderFilterPanel(treeViewType);
            // The filter consults the hidden-path predicate lazily, so a fresh predicate is built
            // for each filter pass and reflects the hidden paths at that moment.
            folderFilterPanel.TextBoxFilter.SetTreeView(treeViewMain);
            folderFilterPanel.TextBoxFilter.CreatePathExcludedPredicate =
                () => TreeNodesData.CreateHiddenPathPredicate(treeViewType);

            treeSplitContainer.Panel1.Controls.Add(treeSettingsPanel);
            treeSplitContainer.Panel1.Controls.Add(treeViewMain);
            treeSplitContainer.Panel1.Controls.Add(folderFilterPanel);

            treeSplitContainer.ResumeLayout();

            treeViewMain.KeyUp += TreeViewKeyUp;
            treeViewMain.NodesFilter += TreeView_NodesFilter;
            treeViewMain.NodesChanged += treeView_NodesChanged;
            treeViewMain.NodeMove += treeView_NodeMove;
            treeViewMain.AfterLabelEdit += TreeView_AfterLabelEdit;
            treeViewMain.OnBeforeDisplayNodeMenu += TreeView_OnDisplayMenu;
            treeViewMain.AfterSelect += TreeViewMain_AfterSelect;
            treeViewMain.AfterExpand += TreeView_AfterExpand;
            treeViewMain.DragOver += TreeView_DragOver;
            treeViewMain.BeforeDragDrop += TreeView_BeforeDragDrop;
            SetupDemoCatalogs(treeViewMain);

            // These are static events shared by every tab; removing before adding keeps one
            // subscription even though this method runs once per asset type.
            MaxScript.BeforeMergeItems -= MaxScript_BeforeMergeFromArchive;
            MaxScript.BeforeMergeItems += MaxScript_BeforeMergeFromArchive;
            MaxScript.FilterDragDropItems -= MaxScript_FilterDragDropItems;
            MaxScript.FilterDragDropItems += MaxScript_FilterDragDropItems;

            var treeViewCategories = new TreeviewCategory(Plugin, treeViewType)
            {
                UseSystemIcons = false,
                AutoCollapse = PluginContext.Config.Explorer.AutoCollapse,
                ExpandSingleClick = PluginContext.Config.Explorer.FolderSingleClickOpen,
                AllowDrop = true,
                ListView = ExplorerFilesList,
                ShowNodeToolTips = false,
                ShowToolTips = true,
                Name = treeViewType.ToString() + "Favorites",
                MultiplySelection = true
            };

            treeViewCategories.KeyUp += TreeViewKeyUp;

            treeViewCategories.AfterSelect += TreeViewCategories_AfterSelect;
            treeViewCategories.SelectedNodesChanged += Categories_SelectedNodesChanged;
            treeViewCategories.NodesChanged += treeView_NodesChanged;
            treeViewCategories.NodeMove += treeView_NodeMove;
            treeViewCategories.AfterExpand += TreeView_AfterExpand;
            treeViewCategories.AfterLabelEdit += TreeViewCategories_AfterLabelEdit;
            treeViewCategories.NodesFilter += TreeView_NodesFilter;
            treeViewCategories.DragOver += TreeView_DragOver;
            treeViewCategories.BeforeDragDrop += TreeView_BeforeDragDrop;

            var categoryPanel = new CategoryPanel(treeViewType);
            categoryPanel.TextBoxFilter.SetTreeView(treeViewCategories);
            categoryPanel.TextBoxFilter.FilterCleared += (a, b) => ReloadDecoration(treeViewCategories);
            folderFilterPanel.TextBoxFilter.FilterCleared += (a, b) => ReloadDecoration(treeViewMain);
            categoryPanel.TextBoxFilter.Filtered += (a, b) =>
            {
                // Filtered also fires when the filter ends; only an active filter needs the
                // decoration recomputed, while clearing is handled by FilterCleared.
                if (!categoryPanel.TextBoxFilter.IsFiltered)
                {
                    return;
                }
                TreeNodesData.UpdateChildNodesOf(treeViewCategories.Nodes.OfType<FolderBase>());
                treeViewCategories.Invalidate();
            };

            folderFilterPanel.TextBoxFilter.NodesAdded += (object sender, FolderNodesAddedEventArgs e) =>
            {
                TreeNodesData.UpdateChildNodesOf(e.Nodes);
                treeViewMain.Invalidate();
            };

            treeSplitContainer.Panel2.Controls.Add(treeViewCategories);
            treeSplitContainer.Panel2.Controls.Add(categoryPanel);

            _CategoryTabs.TabPages[index].Controls.Add(treeSplitContainer);
            _CategoryTabs.TabPages[index].Name = treeViewMain.Name;

            var info = new CategoryInfo(treeViewMain, folderFilterPanel, treeViewCategories, categoryPanel, ExplorerPanel.GalleryPanelSplit);

            var listViewType = this.PluginContext.Config.Properties.Explorer.GetListViewType(treeViewMain.Type);
            treeViewMain.ContextMenuStrip = treeMenu.Menu;
            treeViewCategories.ContextMenuStrip = catTreeMenu.Menu;

            info.ListViewType = listViewType;

            // Registering here is what the guard at the top checks, so this must stay the last
            // step that makes the tab count as initialized.
            _categoryInfo[treeViewMain.Type] = info;

            // Both relation checkboxes are single controls moved into whichever category panel was
            // built most recently, since adding a control to a new parent removes it from the old
            // one.
            categoryPanel.Controls.Add(checkBoxRelationOR);
            categoryPanel.Controls.Add(checkBoxRelationAnd);
        }

        private void ReloadDecoration(TreeviewAsset treeView)
        {
            // Decorations are reset, the cached data dropped and rebuilt from the roots, in that
            // order, so no stale state from the filtered view survives.
            TreeNodesData.ResetDecoration(treeView.Nodes);
            TreeNodesData.Clear();
            TreeNodesData.UpdateChildNodesOf(treeView.Nodes.Cast<ShellTreeNode>());
            treeView.Invalidate();
        }

        /// <summary>
        /// In DropOnlyThis mode a drop that the option covers is refused outright, so the cursor
        /// shows prohibition during the drag rather than only at drop time.
        /// </summary>
        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            if (this.PluginContext.Config.Explorer.DragDropDirectory != DragDropDir.DropOnlyThis)
            {
                return;
            }

            // Early, rejected operations (e.g. over a category node while categories are not targeted)
            // keep their normal cursor instead of prohibition.
            if (IsDragDropOptionApplicable(sender, e, out _))
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void TreeView_BeforeDragDrop(object sender, DragEventArgs e)
        {
            if (!IsDragDropDirectoryAllowed(sender, e))
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A drop is covered by the option only when it copies or moves onto an asset tree view,
        /// and, for category targets, only if categories are enabled in settings.
        /// </summary>
        private bool IsDragDropOptionApplicable(object sender, DragEventArgs e, out bool isCategory)
        {
            isCategory = false;

            if ((e.Effect & (DragDropEffects.Copy | DragDropEffects.Move)) == 0)
            {
                return false;
            }

            if (!(sender is TreeviewAsset treeView))
            {
                return false;
            }

            Point clientPoint = treeView.PointToClient(new Point(e.X, e.Y));
            TreeViewHitTestInfo hitTest = treeView.HitTest(clientPoint);
            // When no node is under the cursor, the category tree itself counts as a category
            // target and the folder tree does not.
            isCategory = treeView.IsNodeHit(hitTest) && hitTest.Node != null
                ? hitTest.Node is Favorites
                : treeView is TreeviewCategory;

            return !isCategory || this.PluginContext.Config.Explorer.DragDropApplyToCategories;
        }

        private static int GetDroppedItemsCount(DragEventArgs e)
        {
            // Items dragged from the file list are counted from DragData; otherwise the shell file
            // list is used, and an unknown format counts as zero.
            if (e.Data.GetData(typeof(DragData)) is DragData dragData && dragData.ListItems != null)
            {
                return dragData.ListItems.Count;
            }

            return (e.Data.GetData(DataFormats.FileDrop) as string[])?.Length ?? 0;
        }

        private bool IsDragDropDirectoryAllowed(object sender, DragEventArgs e)
        {
            DragDropDir mode = this.PluginContext.Config.Explorer.DragDropDirectory;

            // Allow mode and inapplicable drops pass without asking, so the mode checks below only
            // see copies or moves onto a covered target.
            if (mode == DragDropDir.Allow ||
                !IsDragDropOptionApplicable(sender, e, out bool isCategory))
            {
                return true;
            }

            if (mode == DragDropDir.DropOnlyThis)
            {
                return false;
            }

            if (mode == DragDropDir.ConfirmDrop)
            {
                bool isDragNode = IsDragNodes(e);
                bool isMove = e.Effect.HasFlag(DragDropEffects.Move);
                string question;
                string dialogCaption;
                string actionText = isMove ? LanguageResources.Common_Move : LanguageResources.Common_Copy;

                if (isCategory)
                {
                    dialogCaption = LanguageResources.TreeViewMethods_ConfirmCategoryCaption;

                    if (isDragNode)
                    {
                        question = isMove
                            ? LanguageResources.TreeViewMethods_ConfirmMoveCategoryQuestion
                            : LanguageResources.TreeViewMethods_ConfirmCopyCategoryQuestion;
                    }
                    else
                    {
                        // Files dropped on a category are added to it rather than copied or moved,
                        // so the button reads Add.
                        int count = GetDroppedItemsCount(e);
                        question = string.Format(
                            LanguageResources.TreeViewMethods_ConfirmAddToCategoryQuestionFormat,
                            count);
                        actionText = LanguageResources.Common_Add;
                    }
                }
                else if (isDragNode)
                {
                    var dragNodes = GetDraggedTreeNodes(e);
                    int nodeCount = dragNodes.Count;

                    // One folder gets the unnumbered question and several get a count; a count of
                    // zero also takes the singular text.
                    if (nodeCount > 1)
                    {
                        question = string.Format(
                            isMove
                                ? LanguageResources.TreeViewMethods_ConfirmMoveFoldersQuestionFormat
                                : LanguageResources.TreeViewMethods_ConfirmCopyFoldersQuestionFormat,
                            nodeCount);
                    }
                    else
                    {
                        question = isMove
                            ? LanguageResources.TreeViewMethods_ConfirmMoveFolderQuestion
                            : LanguageResources.TreeViewMethods_ConfirmCopyFolderQuestion;
                    }

                    dialogCaption = isMove
                        ? LanguageResources.TreeViewMethods_ConfirmMoveDirectoryCaption
                        : LanguageResources.TreeViewMethods_ConfirmCopyDirectoryCaption;
                }
                else
                {
                    int count = GetDroppedItemsCount(e);
                    // Zero items fall into the plural branch and show a count of 0.
                    if (count == 1)
                    {
                        question = isMove
                            ? LanguageResources.TreeViewMethods_ConfirmMoveFileQuestion
                            : LanguageResources.TreeViewMethods_ConfirmCopyFileQuestion;
                    }
                    else
                    {
                        question = string.Format(
                            isMove
                                ? LanguageResources.TreeViewMethods_ConfirmMoveFilesQuestionFormat
                                : LanguageResources.TreeViewMethods_ConfirmCopyFilesQuestionFormat,
                            count);
                    }

                    dialogCaption = isMove
                        ? LanguageResources.TreeViewMethods_ConfirmMoveFilesCaption
                        : LanguageResources.TreeViewMethods_ConfirmCopyFilesCaption;
                }

                var dropConfirm = new CustomMessageForm();
                dropConfirm.Caption = dialogCaption;
                dropConfirm.Message = AppendDropConfirmDetails(
                    question,
                    sender,
                    e,
                    isDragNode,
                    dropConfirm);

                dropConfirm.AddButton(actionText, DialogResult.Yes);
                dropConfirm.AddButton(LanguageResources.Common_Cancel, DialogResult.Cancel);

                // Highlight the hover drop target while the confirm dialog is displayed
                var dropTargetTreeView = sender as TreeViewBase;
                TreeNode dropTargetNode = GetDropTargetNode(sender, e);
                if (dropTargetTreeView != null && dropTargetNode != null)
                {
                    dropTargetTreeView.HighlightNode(dropTargetNode, ColorTheme.HighlightBack);
                }

                try
                {
                    // The dialog result is read right after Show, which relies on the form showing
                    // modally.
                    dropConfirm.Show(this);
                    return dropConfirm.DialogResult is DialogResult.Yes;
                }
                finally
                {
                    if (dropTargetTreeView != null && dropTargetNode != null)
                    {
                        // Restore the node's own row color
                        dropTargetTreeView.HighlightNode(dropTargetNode, System.Drawing.Color.Empty);
                    }
                }
            }

            return true;
        }

        private static string AppendDropConfirmDetails(
            string message,
            object sender,
            DragEventArgs e,
            bool isDragNode,
            CustomMessageForm form)
        {
            var sb = new StringBuilder(message);
            bool hasDetails = false;

            // The first detail line is preceded by a blank line that separates it from the
            // question; later ones start on the next line only.
            void BeginLine(string label)
            {
                sb.AppendLine();
                if (!hasDetails)
                {
                    sb.AppendLine();
                }

                hasDetails = true;
                sb.Append(string.Format(
                    LanguageResources.TreeViewMethods_ConfirmLabelFormat,
                    label, string.Empty));
            }

            // A system folder path is clickable and opens that folder in Explorer.
            void AppendValue(string text, string folderPath)
            {
                if (folderPath != null)
                {
                    string path = folderPath;
                    // The link offset is taken before appending, so it points at where the text
                    // starts; the path is copied into a local for the closure.
                    form.AddLink(sb.Length, text.Length, () => OpenFolderInExplorer(path));
                }

                sb.Append(text);
            }

            if (isDragNode)
            {
                var dragNodes = GetDraggedTreeNodes(e);
                if (dragNodes.Count > 0)
                {
                    // The label uses the type of the first dragged node only, falling back to
                    // Folder for plain folders.
                    BeginLine(GetNodeTypeName(dragNodes[0]) ?? LanguageResources.Common_Folder);

                    // List the selected nodes; too long a list is truncated with an ellipsis.
                    const int maxListedNodes = 5;
                    // With 8 dragged nodes, 5 names are listed and an ellipsis follows.
                    int listedCount = Math.Min(dragNodes.Count, maxListedNodes);

                    for (int i = 0; i < listedCount; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(", ");
                        }

                        AppendValue(GetNodeDisplayName(dragNodes[i]), GetSystemFolderPath(dragNodes[i]));
                    }

                    if (dragNodes.Count > maxListedNodes)
                    {
                        sb.Append(", …");
                    }
                }
            }

            TreeNode dropTargetNode = GetDropTargetNode(sender, e);
            if (dropTargetNode != null)
            {
                BeginLine(LanguageResources.TreeViewMethods_ConfirmDestinationLabel);

                string destinationPath = GetSystemFolderPath(dropTargetNode);
                // A real folder path is shown and made clickable; virtual or missing folders show
                // their display name with no link.
                AppendValue(destinationPath ?? GetNodeDisplayName(dropTargetNode), destinationPath);

                string destinationType = GetNodeTypeName(dropTargetNode);
                if (destinationType != null)
                {
                    sb.Append(" (").Append(destinationType).Append(")");
                }
            }

            return sb.ToString();
        }

        private static string GetSystemFolderPath(TreeNode node)
        {
            if (!(node is SystemFolder) || string.IsNullOrEmpty(node.Name))
            {
                return null;
            }

            // Names beginning with "::" are shell namespace identifiers, not file system paths, so
            // they get no link.
            if (node.Name.StartsWith("::", StringComparison.Ordinal) ||
                !System.IO.Directory.Exists(node.Name))
            {
                return null;
            }

            return node.Name;
        }

        /// <summary>
        /// Failures opening Explorer are swallowed so that a click in the confirmation dialog
        /// cannot break the drag operation.
        /// </summary>
        private static void OpenFolderInExplorer(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
            }
        }

        private static string GetNodeTypeName(TreeNode node)
        {
            if (node is Favorites)
            {
                return LanguageResources.DragDrop_CategoryFallback;
            }
            if (node is Catalog || node is DemoCatalog)
            {
                return LanguageResources.Common_Catalog;
            }
            if (node is MaterialLibrary)
            {
                return LanguageResources.Enum_DependentsType_MatLibFile;
            }

            return null;
        }

        private static string GetNodeDisplayName(TreeNode node)
        {
            string displayName = (node as ShellTreeNode)?.DisplayName;
            // A display name in "::" form is a shell identifier, so the node text is shown
            // instead.
            if (string.IsNullOrEmpty(displayName) || displayName.StartsWith("::", StringComparison.Ordinal))
            {
                return node.Text;
            }

            return displayName;
        }

        private static TreeNode GetDropTargetNode(object sender, DragEventArgs e)
        {
            if (!(sender is TreeviewAsset treeView))
            {
                return null;
            }

            Point clientPoint = treeView.PointToClient(new Point(e.X, e.Y));
            TreeViewHitTestInfo hitTestInfo = treeView.HitTest(clientPoint);
            if (!treeView.IsNodeHit(hitTestInfo))
            {
                return null;
            }

            return hitTestInfo.Node;
        }

        private static List<TreeNode> GetDraggedTreeNodes(DragEventArgs e)
        {
            var dragNodes = new List<TreeNode>();

            // A single TreeNode payload takes priority; DragData yields nodes only when it does
            // not carry copied list items, and null entries are skipped.
            if (e.Data.GetData(typeof(TreeNode)) is TreeNode dragNode)
            {
                dragNodes.Add(dragNode);
            }
            else if (e.Data.GetData(typeof(DragData)) is DragData dragData)
            {
                if (!dragData.IsCopyListItems)
                {
                    if (dragData.Nodes != null && dragData.Nodes.Length > 0)
                    {
                        dragNodes.AddRange(
                            dragData.Nodes.Where(n => n != null));
                    }
                    else if (dragData.Node != null)
                    {
                        dragNodes.Add(dragData.Node);
                    }
                }
            }

            return dragNodes;
        }

        /// <summary>
        /// This has to agree with GetDraggedTreeNodes; when both Node and Nodes are set, it returns
        /// true for either.
        /// </summary>
        private bool IsDragNodes(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                return true;
            }

            if (!e.Data.GetDataPresent(typeof(DragData)))
            {
                return false;
            }

            var dragData = (DragData)e.Data.GetData(typeof(DragData));
            if (dragData.IsCopyListItems)
            {
                return false;
            }

            if (dragData.Node != null)
            {
                return true;
            }

            if (dragData.Nodes != null && dragData.Nodes.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merging straight from an archive extracted to a temporary path is blocked, except for
        /// material files from the Materials tab that include no proxy class.
        /// </summary>
        private void MaxScript_BeforeMergeFromArchive(object sender, ItemsMergeEventArgs e)
        {
            if (Paths.IsTempPath(PluginContext.Config.MergeOptions.ExtractArchivePath))
            {
                if (ExplorerFilesList == CurrentList && (ExplorerFilesList.CurrentNode?.IsArchive() ?? false))
                {
                    // Explicit file names win over item names; with neither, the list is empty,
                    // and All returns true on an empty list, so an empty Materials merge proceeds.
                    List<string> files = e.Files ?? e.Items?.Select(item => item.Name).ToList() ?? new List<string>();
                    if (CurrentCategory == AssetCategory.Materials && files.All(file => Prinotix.Manager.ShellControls.ItemsFilter.FilterItem(AssetCategory.Materials, file)))
                    {
                        if (!files.Any(file => PluginManager.Proxy.IsProxyClass(file)))
                        {
                            return;
                        }
                    }

                    e.Cancel = true;
                    return;
                }
            }
        }

        #endregion Internal Methods
    }
}
