using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
	partial class ExplorerMenu
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();

			contextMenu = new ContextMenuStripEx(components);
			renameToolStripMenuItem = new ToolStripMenuItemWithCommand();
			Copy = new ToolStripMenuItemWithCommand();
			cutToolStripMenuItem = new ToolStripMenuItemWithCommand();
			ExtractArchive = new ToolStripMenuItemWithCommand();
			pasteToolStripMenuItem = new ToolStripMenuItemWithCommand();
			updateItemPathToolStripMenuItem = new ToolStripMenuItemWithCommand();
			saveMaterialsFromSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
			replaceMaterialToolStripMenuItem = new ToolStripMenuItemWithCommand();
			deleteFileToolStripMenuItem = new ToolStripMenuItemWithCommand();
			removeCategoryFileToolStripMenuItem = new ToolStripMenuItemWithCommand();
			manageCategoriesMenuItem = new ToolStripMenuItemWithCommand();
			toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			openInDefaultApplicationToolStripMenuItem = new ToolStripMenuItemWithCommand();
			openMaxFileInMaterialMapBrowserToolStripMenuItem = new ToolStripMenuItemWithCommand();
			toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			viewImageToolStripMenuItem = new ToolStripMenuItemWithCommand();
			convertImageToolStripMenuItem = new ToolStripMenuItemWithCommand();
			toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			selectObjectsToolStripMenuItem = new ToolStripMenuItemWithCommand();
			showMatToolStripMenuItem = new ToolStripMenuItemWithCommand();
			replaceSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
			mergeToolStripMenuItem = new ToolStripMenuItemWithCommand();
			exportToolStripMenuItem = new ToolStripMenuItemWithCommand();
			mergeMenu = new System.Windows.Forms.ContextMenuStrip(components);
			userCustomDropDown = new ContextMenuStripEx();
			mergeWithDefault3dsMaxDialogToolStripMenuItem = new ToolStripMenuItemWithCommand();
			mergeAsXRefSceneToolStripMenuItem = new ToolStripMenuItemWithCommand();
			assignToSelectionToolStripMenuItem = new ToolStripMenuItemWithCommand();
			customMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			userAddCustomMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			toolStripSeparatorFindSimilar = new System.Windows.Forms.ToolStripSeparator();
			thumbnailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			galleryToolStripMenuItem = new ToolStripMenuItemWithCommand();
			manageAssetFilesMenuItem = new ToolStripMenuItemWithCommand();
			findSimilarByColorMenuItem = new ToolStripMenuItemWithCommand();
			findSimilarObjectsMenuItem = new ToolStripMenuItemWithCommand();
			findSimilarByImageMenuItem = new ToolStripMenuItemWithCommand();
			toolStripSeparatorByImage = new System.Windows.Forms.ToolStripSeparator();
			findSimilarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			filterSimilarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			filterByColorMenuItem = new ToolStripMenuItemWithCommand();
			filterObjectsMenuItem = new ToolStripMenuItemWithCommand();
			clearFilterByColorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			clearFilterObjectsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparatorFilterClear = new System.Windows.Forms.ToolStripSeparator();
			reclassifyAIMenuItem = new ToolStripMenuItemWithCommand();
			thumbnailMenu = new System.Windows.Forms.ContextMenuStrip(components);
			renderThumbnailToolStripMenuItem = new ToolStripMenuItemWithCommand();
			addtoBatchRenderRelink = new ToolStripMenuItemWithCommand();
			AutoAssignPreviewItem = new ToolStripMenuItemWithCommand();
			ReassignPreviewItem = new ToolStripMenuItemWithCommand();
			ClearGalleryItem = new ToolStripMenuItemWithCommand();
			rebuildCachedThumbnails = new ToolStripMenuItemWithCommand();
			toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			windowsExplorerMenuToolStripMenuItem = new ToolStripMenuItemWithCommand();
			emptyMenuToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			RevealinWindowsExplorerMenuItem = new ToolStripMenuItemWithCommand();
			browseInPMExplorerToolStripMenuItem = new ToolStripMenuItemWithCommand();
			separatorExitMenuItem = new System.Windows.Forms.ToolStripSeparator();
			hideMenuItem = new ToolStripMenuItemWithCommand();
			exitMenuItem = new ToolStripMenuItemWithCommand();
			contextMenu.SuspendLayout();
			mergeMenu.SuspendLayout();
			thumbnailMenu.SuspendLayout();
			SuspendLayout();
			// 
			// contextMenu
			// 
			contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				renameToolStripMenuItem, Copy, cutToolStripMenuItem, pasteToolStripMenuItem, ExtractArchive, updateItemPathToolStripMenuItem, saveMaterialsFromSelectionToolStripMenuItem, replaceMaterialToolStripMenuItem, deleteFileToolStripMenuItem, toolStripSeparator1, removeCategoryFileToolStripMenuItem, manageCategoriesMenuItem, openInDefaultApplicationToolStripMenuItem, openMaxFileInMaterialMapBrowserToolStripMenuItem, toolStripSeparator2, findSimilarMenuItem, filterSimilarMenuItem, reclassifyAIMenuItem, toolStripSeparatorFindSimilar, viewImageToolStripMenuItem, convertImageToolStripMenuItem, toolStripSeparator3, showMatToolStripMenuItem, selectObjectsToolStripMenuItem, replaceSelectionToolStripMenuItem, mergeToolStripMenuItem, exportToolStripMenuItem, assignToSelectionToolStripMenuItem, customMenuToolStripMenuItem, toolStripSeparator4, manageAssetFilesMenuItem, thumbnailToolStripMenuItem, galleryToolStripMenuItem, toolStripSeparator5, windowsExplorerMenuToolStripMenuItem, RevealinWindowsExplorerMenuItem, browseInPMExplorerToolStripMenuItem, separatorExitMenuItem, hideMenuItem, exitMenuItem
			});
			contextMenu.Name = "ExplorerContextMenu";
			contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			// 
			// renameToolStripMenuItem
			// 
			renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			renameToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
			renameToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			renameToolStripMenuItem.Text = "Rename";
			// 
			// copyToolStripMenuItem
			// 
			Copy.Name = "copyToolStripMenuItem";
			Copy.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C;
			Copy.Size = new System.Drawing.Size(220, 22);
			Copy.Text = "Copy";
			// 
			// cutToolStripMenuItem
			// 
			cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			cutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X;
			cutToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			cutToolStripMenuItem.Text = "Cut";
			// 
			// ExtractArchive
			// 
			ExtractArchive.Name = "ExtractArchive";
			ExtractArchive.Size = new System.Drawing.Size(220, 22);
			ExtractArchive.Text = "Extract";
			// 
			// pasteToolStripMenuItem
			// 
			pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			pasteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V;
			pasteToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			pasteToolStripMenuItem.Text = "Paste";
			// 
			// updateItemPathToolStripMenuItem
			// 
			updateItemPathToolStripMenuItem.Name = "updateItemPathToolStripMenuItem";
			updateItemPathToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			updateItemPathToolStripMenuItem.Text = "Update Path(s)";
			// 
			// saveMaterialsFromSelectionToolStripMenuItem
			// 
			saveMaterialsFromSelectionToolStripMenuItem.Name = "saveMaterialsFromSelectionToolStripMenuItem";
			saveMaterialsFromSelectionToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			saveMaterialsFromSelectionToolStripMenuItem.Text = "Save Material(s) from Selection";
			// 
			// replaceMaterialToolStripMenuItem
			// 
			replaceMaterialToolStripMenuItem.Name = "replaceMaterialToolStripMenuItem";
			replaceMaterialToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			replaceMaterialToolStripMenuItem.Text = "Replace Material";
			// 
			// deleteFileToolStripMenuItem
			// 
			deleteFileToolStripMenuItem.Name = "deleteFromHardDriveToolStripMenuItem";
			deleteFileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			deleteFileToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			deleteFileToolStripMenuItem.Text = "Delete from Drive";
			// 
			// removeCategoryFileToolStripMenuItem
			// 
			removeCategoryFileToolStripMenuItem.Name = "removeCategoryFileToolStripMenuItem";
			removeCategoryFileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			removeCategoryFileToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			removeCategoryFileToolStripMenuItem.Text = "Remove from Category";
			// 
			// manageCategoriesMenuItem
			// 
			manageCategoriesMenuItem.Name = "manageCategoriesMenuItem";
			manageCategoriesMenuItem.Size = new System.Drawing.Size(220, 22);
			manageCategoriesMenuItem.Text = "Manage Categories";
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(217, 6);
			// 
			// openInDefaultApplicationToolStripMenuItem
			// 
			openInDefaultApplicationToolStripMenuItem.Name = "openInDefaultApplicationToolStripMenuItem";
			openInDefaultApplicationToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			openInDefaultApplicationToolStripMenuItem.Text = "Open with Associated Application";
			// 
			// openMaxFileInMaterialMapBrowserToolStripMenuItem
			// 
			openMaxFileInMaterialMapBrowserToolStripMenuItem.Name = "openMaxFileInMaterialMapBrowserToolStripMenuItem";
			openMaxFileInMaterialMapBrowserToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			openMaxFileInMaterialMapBrowserToolStripMenuItem.Text = "Open in Material/Map Browser";
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size(217, 6);
			// 
			// viewImageToolStripMenuItem
			// 
			viewImageToolStripMenuItem.Name = "viewImageToolStripMenuItem";
			viewImageToolStripMenuItem.ShortcutKeyDisplayString = "Space";
			viewImageToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			viewImageToolStripMenuItem.Text = "View Image";
			// 
			// convertImageToolStripMenuItem
			// 
			convertImageToolStripMenuItem.Name = "convertImageToolStripMenuItem";
			convertImageToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			convertImageToolStripMenuItem.Text = "Convert Image(s)";
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new System.Drawing.Size(217, 6);
			// 
			// selectObjectsToolStripMenuItem
			// 
			selectObjectsToolStripMenuItem.Name = "selectObjectsToolStripMenuItem";
			selectObjectsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			selectObjectsToolStripMenuItem.Text = "Select Objects";
			// 
			// showMatToolStripMenuItem
			// 
			showMatToolStripMenuItem.Name = "showMatToolStripMenuItem";
			showMatToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			showMatToolStripMenuItem.Text = "Show in Viewport";
			// 
			// replaceSelectionToolStripMenuItem
			// 
			replaceSelectionToolStripMenuItem.Name = "replaceSelectionToolStripMenuItem";
			replaceSelectionToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			replaceSelectionToolStripMenuItem.Text = "Replace Selection";
			// 
			// mergeToolStripMenuItem
			// 
			mergeToolStripMenuItem.DropDown = mergeMenu;
			mergeToolStripMenuItem.Name = "mergeToolStripMenuItem";
			mergeToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			mergeToolStripMenuItem.Text = "Merge";
			// 
			// exportToolStripMenuItem
			// 
			exportToolStripMenuItem.DropDownItems.Add(emptyMenuToolStripMenuItem2);
			exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			exportToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			exportToolStripMenuItem.Text = "Export to:";
			// 
			// mergeMenu
			// 
			mergeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				mergeWithDefault3dsMaxDialogToolStripMenuItem, mergeAsXRefSceneToolStripMenuItem
			});
			mergeMenu.Name = "mergeMenu";
			mergeMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			mergeMenu.ShowImageMargin = false;
			mergeMenu.Size = new System.Drawing.Size(234, 48);
			// 
			// userCustomDropDown
			// 
			userCustomDropDown.Items.Add(userAddCustomMenuItem);
			userCustomDropDown.Name = "userCustomDropDown";
			userCustomDropDown.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			userCustomDropDown.ShowImageMargin = false;
			userCustomDropDown.Size = new System.Drawing.Size(160, 48);
			// 
			// mergeWithDefault3dsMaxDialogToolStripMenuItem
			// 
			mergeWithDefault3dsMaxDialogToolStripMenuItem.Name = "mergeWithDefault3dsMaxDialogToolStripMenuItem";
			mergeWithDefault3dsMaxDialogToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
			mergeWithDefault3dsMaxDialogToolStripMenuItem.Text = "Merge with Default 3ds Max Dialog";
			mergeWithDefault3dsMaxDialogToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mergeAsXRefSceneToolStripMenuItem
			// 
			mergeAsXRefSceneToolStripMenuItem.Name = "mergeAsXRefSceneToolStripMenuItem";
			mergeAsXRefSceneToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
			mergeAsXRefSceneToolStripMenuItem.Text = "Merge as xRef Scene";
			// 
			// assignToSelectionToolStripMenuItem
			// 
			assignToSelectionToolStripMenuItem.Name = "assignToSelectionToolStripMenuItem";
			assignToSelectionToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			assignToSelectionToolStripMenuItem.Text = "Assign to Selection";
			// 
			// customMenuToolStripMenuItem
			// 
			customMenuToolStripMenuItem.DropDown = userCustomDropDown;
			customMenuToolStripMenuItem.Name = "customMenuToolStripMenuItem";
			customMenuToolStripMenuItem.Text = "Custom Menu";
			// 
			// userAddCustomMenuItem
			// 
			userAddCustomMenuItem.AutoSize = true;
			userAddCustomMenuItem.Name = "userAddCustomMenuItem";
			userAddCustomMenuItem.Size = new System.Drawing.Size(155, 22);
			userAddCustomMenuItem.Text = "Customize User Interface";
			// 
			// toolStripSeparator4
			// 
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new System.Drawing.Size(217, 6);
			// 
			// thumbnailToolStripMenuItem
			// 
			thumbnailToolStripMenuItem.DropDown = thumbnailMenu;
			thumbnailToolStripMenuItem.Enabled = true;
			thumbnailToolStripMenuItem.Name = "thumbnailToolStripMenuItem";
			thumbnailToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			thumbnailToolStripMenuItem.Text = "Thumbnail";
			// 
			// galleryToolStripMenuItem
			// 
			galleryToolStripMenuItem.DropDown.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			((System.Windows.Forms.ToolStripDropDownMenu) galleryToolStripMenuItem.DropDown).ShowImageMargin = false;
			galleryToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				AutoAssignPreviewItem, ReassignPreviewItem, ClearGalleryItem
			});
			galleryToolStripMenuItem.Enabled = true;
			galleryToolStripMenuItem.Name = "galleryToolStripMenuItem";
			galleryToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			galleryToolStripMenuItem.Text = "Gallery";
			// 
			// manageAssetFilesMenuItem
			// 
			manageAssetFilesMenuItem.Enabled = false;
			manageAssetFilesMenuItem.Name = "manageAssetFilesMenuItem";
			manageAssetFilesMenuItem.Size = new System.Drawing.Size(220, 22);
			manageAssetFilesMenuItem.Text = "Manage Asset Files";
			manageAssetFilesMenuItem.Visible = false;
			// 
			// findSimilarByColorMenuItem
			// 
			findSimilarByColorMenuItem.Enabled = false;
			findSimilarByColorMenuItem.Name = "findSimilarByColorMenuItem";
			findSimilarByColorMenuItem.Size = new System.Drawing.Size(220, 22);
			findSimilarByColorMenuItem.Text = "By Color";
			findSimilarByColorMenuItem.Visible = false;
			// 
			// findSimilarObjectsMenuItem
			// 
			findSimilarObjectsMenuItem.Enabled = false;
			findSimilarObjectsMenuItem.Name = "findSimilarObjectsMenuItem";
			findSimilarObjectsMenuItem.Size = new System.Drawing.Size(220, 22);
			findSimilarObjectsMenuItem.Text = "Objects";
			findSimilarObjectsMenuItem.Visible = false;
			// 
			// findSimilarByImageMenuItem
			// 
			findSimilarByImageMenuItem.Enabled = false;
			findSimilarByImageMenuItem.Name = "findSimilarByImageMenuItem";
			findSimilarByImageMenuItem.Size = new System.Drawing.Size(220, 22);
			findSimilarByImageMenuItem.Text = "By Image...";
			findSimilarByImageMenuItem.Visible = false;
			// 
			// findSimilarMenuItem
			// 
			findSimilarMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				findSimilarByColorMenuItem, findSimilarObjectsMenuItem, toolStripSeparatorByImage, findSimilarByImageMenuItem
			});
			findSimilarMenuItem.Name = "findSimilarMenuItem";
			findSimilarMenuItem.Size = new System.Drawing.Size(220, 22);
			findSimilarMenuItem.Text = "Find Similar";
			findSimilarMenuItem.Visible = false;
			// 
			// filterByColorMenuItem
			// 
			filterByColorMenuItem.Enabled = false;
			filterByColorMenuItem.Name = "filterByColorMenuItem";
			filterByColorMenuItem.Size = new System.Drawing.Size(220, 22);
			filterByColorMenuItem.Text = "By Color";
			filterByColorMenuItem.Visible = false;
			// 
			// filterObjectsMenuItem
			// 
			filterObjectsMenuItem.Enabled = false;
			filterObjectsMenuItem.Name = "filterObjectsMenuItem";
			filterObjectsMenuItem.Size = new System.Drawing.Size(220, 22);
			filterObjectsMenuItem.Text = "Objects";
			filterObjectsMenuItem.Visible = false;
			// 
			// clearFilterByColorMenuItem
			// 
			clearFilterByColorMenuItem.Name = "clearFilterByColorMenuItem";
			clearFilterByColorMenuItem.Size = new System.Drawing.Size(220, 22);
			clearFilterByColorMenuItem.Text = "Clear Color Filter";
			clearFilterByColorMenuItem.Visible = false;
			// 
			// clearFilterObjectsMenuItem
			// 
			clearFilterObjectsMenuItem.Name = "clearFilterObjectsMenuItem";
			clearFilterObjectsMenuItem.Size = new System.Drawing.Size(220, 22);
			clearFilterObjectsMenuItem.Text = "Clear Similarity Filter";
			clearFilterObjectsMenuItem.Visible = false;
			// 
			// toolStripSeparatorByImage
			// 
			toolStripSeparatorByImage.Name = "toolStripSeparatorByImage";
			toolStripSeparatorByImage.Size = new System.Drawing.Size(200, 6);
			toolStripSeparatorByImage.Visible = false;
			// 
			// toolStripSeparatorFindSimilar
			// 
			toolStripSeparatorFindSimilar.Name = "toolStripSeparatorFindSimilar";
			toolStripSeparatorFindSimilar.Size = new System.Drawing.Size(217, 6);
			toolStripSeparatorFindSimilar.Visible = false;
			// 
			// filterSimilarMenuItem
			// 
			filterSimilarMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				filterByColorMenuItem, clearFilterByColorMenuItem, toolStripSeparatorFilterClear, filterObjectsMenuItem, clearFilterObjectsMenuItem
			});
			filterSimilarMenuItem.Name = "filterSimilarMenuItem";
			filterSimilarMenuItem.Size = new System.Drawing.Size(220, 22);
			filterSimilarMenuItem.Text = "Filter Similar";
			filterSimilarMenuItem.Visible = false;
			// 
			// toolStripSeparatorFilterClear
			// 
			toolStripSeparatorFilterClear.Name = "toolStripSeparatorFilterClear";
			toolStripSeparatorFilterClear.Visible = false;
			// 
			// reclassifyAIMenuItem
			// 
			reclassifyAIMenuItem.Name = "reclassifyAIMenuItem";
			reclassifyAIMenuItem.Size = new System.Drawing.Size(220, 22);
			reclassifyAIMenuItem.Text = "Reclassify AI";
			// 
			// thumbnailMenu
			// 
			thumbnailMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				renderThumbnailToolStripMenuItem, rebuildCachedThumbnails, addtoBatchRenderRelink, toolStripSeparator7, settingsToolStripMenuItem
			});
			thumbnailMenu.Name = "thumbnailMenu";
			thumbnailMenu.OwnerItem = thumbnailToolStripMenuItem;
			thumbnailMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			thumbnailMenu.ShowImageMargin = false;
			thumbnailMenu.Size = new System.Drawing.Size(207, 98);
			// 
			// renderThumbnailToolStripMenuItem
			// 
			renderThumbnailToolStripMenuItem.Name = "renderThumbnailToolStripMenuItem";
			renderThumbnailToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			renderThumbnailToolStripMenuItem.Text = "Render Thumbnail(s)";
			// 
			// rebuildCachedThumbnails
			// 
			rebuildCachedThumbnails.Name = "rebuildCachedThumbnails";
			rebuildCachedThumbnails.Size = new System.Drawing.Size(206, 22);
			rebuildCachedThumbnails.Text = "Rebuild Thumbnail(s)";
			// 
			// addtoBatchRenderRelink
			// 
			addtoBatchRenderRelink.Name = "addToBatchRenderRelink";
			addtoBatchRenderRelink.Size = new System.Drawing.Size(206, 22);
			addtoBatchRenderRelink.Text = "Add to 'Batch Render&Relink'";
			// 
			// AutoAssignPreviewItem
			// 
			AutoAssignPreviewItem.Name = "AutoAssignPreviewItem";
			AutoAssignPreviewItem.Size = new System.Drawing.Size(206, 22);
			AutoAssignPreviewItem.Text = "Auto-Assign Previews";
			// 
			// ReassignPreviewItem
			// 
			ReassignPreviewItem.Name = "ReassignPreviewItem";
			ReassignPreviewItem.Size = new System.Drawing.Size(206, 22);
			ReassignPreviewItem.Text = "Reassign Previews";
			// 
			// ClearGalleryItem
			// 
			ClearGalleryItem.Name = "ClearGalleryItem";
			ClearGalleryItem.Size = new System.Drawing.Size(206, 22);
			ClearGalleryItem.Text = "Clear Gallery";
			// 
			// toolStripSeparator7
			// 
			toolStripSeparator7.Name = "toolStripSeparator7";
			toolStripSeparator7.Size = new System.Drawing.Size(203, 6);
			// 
			// settingsToolStripMenuItem
			// 
			settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			settingsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			settingsToolStripMenuItem.Text = "Render Settings";
			// 
			// toolStripSeparator5
			// 
			toolStripSeparator5.Name = "toolStripSeparator5";
			toolStripSeparator5.Size = new System.Drawing.Size(217, 6);
			// 
			// windowsExplorerMenuToolStripMenuItem
			// 
			windowsExplorerMenuToolStripMenuItem.Name = "windowsExplorerMenuToolStripMenuItem";
			windowsExplorerMenuToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			windowsExplorerMenuToolStripMenuItem.Text = "Windows Explorer Menu";
			// 
			// emptyMenuToolStripMenuItem2
			// 
			emptyMenuToolStripMenuItem2.Name = "emptyMenuToolStripMenuItem2";
			emptyMenuToolStripMenuItem2.Size = new System.Drawing.Size(1, 0);
			// 
			// RevealinWindowsExplorerMenuItem
			// 
			RevealinWindowsExplorerMenuItem.Name = "revealInWindowsExplorerToolStripMenuItem";
			RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
			RevealinWindowsExplorerMenuItem.Text = "Reveal in Windows Explorer";
			// 
			// browseInPMExplorerToolStripMenuItem
			// 
			browseInPMExplorerToolStripMenuItem.Name = "browseInPMExplorerToolStripMenuItem";
			browseInPMExplorerToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			browseInPMExplorerToolStripMenuItem.Text = "Reveal Folder Location";
			// 
			// separatorExitMenuItem
			// 
			separatorExitMenuItem.Name = "toolStripSeparator6";
			separatorExitMenuItem.Size = new System.Drawing.Size(217, 6);
			// 
			// hideMenuItem
			// 
			hideMenuItem.Name = "hideToolStripMenuItem";
			hideMenuItem.Size = new System.Drawing.Size(220, 22);
			hideMenuItem.Text = "Hide";
			// 
			// exitMenuItem
			// 
			exitMenuItem.Name = "closeToolStripMenuItem";
			exitMenuItem.Size = new System.Drawing.Size(220, 22);
			exitMenuItem.Text = "Exit";
			// 
			// ExplorerMenu
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Name = "ExplorerMenu";
			contextMenu.ResumeLayout(false);
			mergeMenu.ResumeLayout(false);
			thumbnailMenu.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion

		private ContextMenuStripEx contextMenu;
		private ToolStripMenuItemWithCommand renameToolStripMenuItem;
		private ToolStripMenuItemWithCommand Copy;
		private ToolStripMenuItemWithCommand ExtractArchive;
		private ToolStripMenuItemWithCommand cutToolStripMenuItem;
		private ToolStripMenuItemWithCommand pasteToolStripMenuItem;
		private ToolStripMenuItemWithCommand updateItemPathToolStripMenuItem;
		private ToolStripMenuItemWithCommand saveMaterialsFromSelectionToolStripMenuItem;
		private ToolStripMenuItemWithCommand replaceMaterialToolStripMenuItem;
		private ToolStripMenuItemWithCommand removeCategoryFileToolStripMenuItem;
		private ToolStripMenuItemWithCommand manageCategoriesMenuItem;
		private ToolStripMenuItemWithCommand deleteFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItemWithCommand openInDefaultApplicationToolStripMenuItem;
		private ToolStripMenuItemWithCommand openMaxFileInMaterialMapBrowserToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItemWithCommand viewImageToolStripMenuItem;
		private ToolStripMenuItemWithCommand convertImageToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItemWithCommand selectObjectsToolStripMenuItem;
		private ToolStripMenuItemWithCommand showMatToolStripMenuItem;
		private ToolStripMenuItemWithCommand replaceSelectionToolStripMenuItem;
		private ToolStripMenuItemWithCommand mergeToolStripMenuItem;
		private ToolStripMenuItemWithCommand exportToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip mergeMenu;
		private ToolStripMenuItemWithCommand mergeWithDefault3dsMaxDialogToolStripMenuItem;
		private ToolStripMenuItemWithCommand mergeAsXRefSceneToolStripMenuItem;
		private ToolStripMenuItemWithCommand assignToSelectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem customMenuToolStripMenuItem;
		private ContextMenuStripEx userCustomDropDown;
		private System.Windows.Forms.ToolStripMenuItem userAddCustomMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem thumbnailToolStripMenuItem;
		private ToolStripMenuItemWithCommand galleryToolStripMenuItem;
		private ToolStripMenuItemWithCommand manageAssetFilesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem findSimilarMenuItem;
		private System.Windows.Forms.ToolStripMenuItem filterSimilarMenuItem;
		private ToolStripMenuItemWithCommand filterByColorMenuItem;
		private ToolStripMenuItemWithCommand filterObjectsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearFilterByColorMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearFilterObjectsMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorFilterClear;
		private ToolStripMenuItemWithCommand findSimilarByColorMenuItem;
		private ToolStripMenuItemWithCommand findSimilarObjectsMenuItem;
		private ToolStripMenuItemWithCommand findSimilarByImageMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorByImage;
		private ToolStripMenuItemWithCommand reclassifyAIMenuItem;
		private System.Windows.Forms.ContextMenuStrip thumbnailMenu;
		private ToolStripMenuItemWithCommand renderThumbnailToolStripMenuItem;
		private ToolStripMenuItemWithCommand rebuildCachedThumbnails;
		private ToolStripMenuItemWithCommand addtoBatchRenderRelink;
		private ToolStripMenuItemWithCommand AutoAssignPreviewItem;
		private ToolStripMenuItemWithCommand ReassignPreviewItem;
		private ToolStripMenuItemWithCommand ClearGalleryItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItemWithCommand windowsExplorerMenuToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem emptyMenuToolStripMenuItem2;
		private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;
		private ToolStripMenuItemWithCommand browseInPMExplorerToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator separatorExitMenuItem;
		private ToolStripMenuItemWithCommand hideMenuItem;
		private ToolStripMenuItemWithCommand exitMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorFindSimilar;
	}
}
