/*
 * Builds the right-click menu for the shell file list and wires each entry to a command object,
 * hides or enables entries each time the menu opens, and adds behaviour the designer layout lacks.
 * The constructor lays out the menu and localizes it, and AddMenuCommands then binds commands for
 * one list; `_currentList` stays null until that call, and most handlers here read it. Other parts
 * add an IES/LDT conversion submenu, an "Export to" dropdown built on first open from renderers
 * and MaxScript exporter classes, and a per-category user script menu. Shift+right-click, or the
 * Windows Explorer Menu item, hands the selection to subscribers of `WindowsExploreMenuOpening` to
 * show the native shell menu.
 */
using Prinotix.Classes.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Manager.ShellControls;
using ExplorerFramework.Windows;
using Prinotix.Drawing;
using Prinotix.Manager.Localization.Properties;
using static Prinotix.Manager.Extensions;
using Shortcut = Prinotix.Configuration.Shortcut;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    using Prinotix.Manager.Localization.Properties;
	public sealed partial class ExplorerMenu : CommandsContextMenu
	{
		/// <summary>
		/// Holds the user script entries and is saved again when one is removed from a category; it
		/// also backs the Customize User Interface dialog.
		/// </summary>
		private readonly UserCustomizeInterface _customizeInterface;
		/// <summary>
		/// The list last passed to AddMenuCommands; it serves as fallback when the menu's
		/// SourceControl is not a ShellListView, and owns the dialogs shown here.
		/// </summary>
		private ShellListView _currentList;
		// Export to IES/LDT photometric submenu (placed after Assign to Selection).
		private ToolStripMenuItem _photometryExportMenu;
		/// <summary>
		/// Enabled only when the selection holds at least one .ldt file, since .ies sources are
		/// dropped when exporting to .ies.
		/// </summary>
		private ToolStripMenuItem _exportToIesMenuItem;
		/// <summary>
		/// Enabled only when the selection holds at least one .ies file.
		/// </summary>
		private ToolStripMenuItem _exportToLdtMenuItem;
		/// <summary>
		/// Set while a native shell menu is scheduled or on screen, so a second request in that
		/// time returns false instead of stacking menus.
		/// </summary>
		private bool _shellMenuShowing;

		/// <summary>
		/// Raised with a hidden one-pixel form as sender; subscribers use that form as the anchor
		/// for the native menu.
		/// </summary>
		public event EventHandler<ExplorerMenuEventArgs> WindowsExploreMenuOpening;

		/// <summary>
		/// `customizeInterface` must not be null: its Plugin is read below to decide whether Custom
		/// Menu is shown.
		/// </summary>
		public ExplorerMenu(UserCustomizeInterface customizeInterface)
		{
			_customizeInterface = customizeInterface;

			// Creates `contextMenu` and every item; the steps after this rely on those fields.
			InitializeComponent();

			// Must run before ApplyLocalization, which writes texts into the photometry items this
			// call creates.
			InitializePhotometryExport();

			ApplyLocalization();

			userAddCustomMenuItem.Click += userAddCustomMenuItem_EditClick;
			customMenuToolStripMenuItem.DropDownOpening += customMenuToolStripMenuItem_DropDownOpening;

			// Custom Menu is hidden when the plugin includes Material Manager or Texture Asset
			// Manager.
			customMenuToolStripMenuItem.Visible = !customizeInterface.Plugin.HasAnyEnum(Prinotix.Product.Plugin.MaterialManager, Prinotix.Product.Plugin.TextureAssetManager);
			// Hands the designer strip to the base class, whose Menu property the open/close
			// handlers below are attached to.
			Menu = contextMenu;

			Menu.Opening += ContextMenuOpening;
			Menu.Opened += ContextMenuOpened;
			Menu.Closing += MenuClosing;

			// The merge and thumbnail submenus refuse to open while their owner item is disabled;
			// see DropDownOpening.
			mergeMenu.Opening += DropDownOpening;
			thumbnailMenu.Opening += DropDownOpening;

			windowsExplorerMenuToolStripMenuItem.Click += windowsExplore_Click;
		}

		/// <summary>
		/// Creates the photometric export submenu in code, hidden until ContextMenuOpening finds a
		/// photometric file in the selection.
		/// </summary>
		private void InitializePhotometryExport()
		{
			// Labels are set in ApplyLocalization() from the "Export to" caption.
			_photometryExportMenu = new ToolStripMenuItem
			{
				Name = "photometryExportMenu",
				Visible = false
			};
			_exportToIesMenuItem = new ToolStripMenuItem { Name = "exportToIesMenuItem" };
			_exportToLdtMenuItem = new ToolStripMenuItem { Name = "exportToLdtMenuItem" };
			_photometryExportMenu.DropDownItems.AddRange(new ToolStripItem[] { _exportToIesMenuItem, _exportToLdtMenuItem });

			// Inserts right after Assign to Selection; IndexOf returns -1 only if that item is
			// absent, which would put the submenu at the top.
			contextMenu.Items.Insert(contextMenu.Items.IndexOf(assignToSelectionToolStripMenuItem) + 1,
				_photometryExportMenu);

			// Each item passes the target extension, with its dot, to ExportPhotometry.
			_exportToIesMenuItem.Click += (sender, args) => ExportPhotometry(".ies");
			_exportToLdtMenuItem.Click += (sender, args) => ExportPhotometry(".ldt");
		}

		/// <summary>
		/// Returns the names of selected items that Extensions.IsPhotometric accepts, with
		/// case-insensitive duplicates removed; returns an empty array when there is no list, so
		/// callers never get null.
		/// </summary>
		private string[] GetPhotometrySelection()
		{
			// SourceControl is the control the menu was opened on; a menu opened by other means
			// falls back to the bound list.
			var list = contextMenu.SourceControl as ShellListView ?? _currentList;
			return list?.SelectedShellItems
			           .Select(item => item.Name)
			           .Where(Extensions.IsPhotometric)
			           .Distinct(StringComparer.OrdinalIgnoreCase)
			           .ToArray() ?? Array.Empty<string>();
		}

		/// <summary>
		/// Converts the selected photometric files to `extension`, skipping files that already have
		/// it; with .ies chosen, only .ldt (and other non-.ies) sources stay.
		/// </summary>
		private void ExportPhotometry(string extension)
		{
			var files = GetPhotometrySelection()
				.Where(file => !file.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				.ToArray();

			if (files.Length == 0)
				return;

			// Closes the context menu before any modal dialog opens.
			contextMenu.Close();

			// One file gets a Save dialog so the name can be changed; for "a\b.ldt" and ".ies" it
			// suggests "b.ies" in folder "a" with filter "IES (*.ies)|*.ies".
			if (files.Length == 1)
			{
				using var saveFileDialog = new SaveFileDialog()
				{
					Title = _photometryExportMenu.Text,
					Filter = extension.Substring(1).ToUpperInvariant() + $" (*{extension})|*{extension}",
					DefaultExt = extension.Substring(1),
					FileName = Path.GetFileNameWithoutExtension(files[0]) + extension,
					InitialDirectory = Path.GetDirectoryName(files[0]),
					OverwritePrompt = true
				};

				// The dialog has already asked about overwriting, so File.Exists only tells the
				// converter whether replacing the file is allowed.
				if (saveFileDialog.ShowDialog(_currentList) == DialogResult.OK)
					ExportPhotometricFile(files[0], saveFileDialog.FileName, File.Exists(saveFileDialog.FileName));

				return;
			}

			// Two or more files ask for a folder, and each output keeps its base name with the new
			// extension.
			string destinationDirectory;
			using (var folderBrowserDialog = new FolderBrowserDialog { Description = _photometryExportMenu.Text, SelectedPath = Path.GetDirectoryName(files[0]) })
			{
				if (folderBrowserDialog.ShowDialog(_currentList) != DialogResult.OK)
					return;

				destinationDirectory = folderBrowserDialog.SelectedPath;
			}

			foreach (var file in files)
			{
				var target = Path.Combine(destinationDirectory, Path.GetFileNameWithoutExtension(file) + extension);
				var overwrite = File.Exists(target);

				if (overwrite)
				{
					// Yes overwrites, No skips this file, Cancel stops the whole batch.
					var result = MessageBox.Show(_currentList,
						string.Format(Resources.EditCommand_FileAlreadyExistsMessageFormat, target),
						Resources.EditCommand_FileAlreadyExistsCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

					if (result == DialogResult.Cancel)
						break;

					if (result != DialogResult.Yes)
						continue;
				}

				// A failed conversion has already shown its error and stops the remaining files.
				if (!ExportPhotometricFile(file, target, overwrite))
					break;
			}
		}

		/// <summary>
		/// Wraps PhotometricConverter.Convert so that any exception is shown with the source path
		/// and returns false rather than propagating.
		/// </summary>
		private bool ExportPhotometricFile(string source, string target, bool overwrite)
		{
			try
			{
				PhotometricConverter.Convert(source, target, overwrite);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(_currentList, $"{source}{Environment.NewLine}{ex.Message}",
					_photometryExportMenu.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Replaces the designer's English texts with resource strings; several items reuse
		/// captions of other commands, so changing one resource changes both.
		/// </summary>
		protected override void ApplyLocalization()
		{
			renameToolStripMenuItem.Text = Resources.Common_Rename;
			Copy.Text = Resources.Common_Copy;
			cutToolStripMenuItem.Text = Resources.MaterialTreeView_Cut;
			ExtractArchive.Text = Resources.EditCommand_ExtractCaption;
			pasteToolStripMenuItem.Text = Resources.TreeViewCommands_PasteCaption;
			updateItemPathToolStripMenuItem.Text = Resources.EditCommand_UpdatePathsCaption;
			saveMaterialsFromSelectionToolStripMenuItem.Text = Resources.ExplorerMenu_SaveMaterialsFromSelection;
			replaceMaterialToolStripMenuItem.Text = Resources.ExplorerMenu_ReplaceMaterial;
			deleteFileToolStripMenuItem.Text = Resources.TreeViewCommands_DeleteFromDriveCaption;
			removeCategoryFileToolStripMenuItem.Text = Resources.ExplorerMenu_RemoveFromCategory;
			manageCategoriesMenuItem.Text = Resources.StatusData_ManageCategories;

			openInDefaultApplicationToolStripMenuItem.Text = Resources.Commands_OpenWithAssociatedApplication;
			openMaxFileInMaterialMapBrowserToolStripMenuItem.Text = Resources.ExplorerMenu_OpenInMaterialMapBrowser;
			viewImageToolStripMenuItem.Text = Resources.ExplorerMenu_ViewImage;
			convertImageToolStripMenuItem.Text = Resources.EditCommand_ConvertImagesCaption;

			selectObjectsToolStripMenuItem.Text = Resources.Commands_SelectObjects;
			showMatToolStripMenuItem.Text = Resources.ExplorerMenu_ShowInViewport;
			replaceSelectionToolStripMenuItem.Text = Resources.ExplorerToolStrip_ReplaceSelectionCaption;
			mergeToolStripMenuItem.Text = Resources.ExplorerToolStrip_MergeCaption;
			exportToolStripMenuItem.Text = Resources.Commands_ExportTo;
			// Trims trailing dots, colons and spaces so a caption such as "Export to:" turns into
			// "Export to", then "Export to IES" and "Export to LDT".
			var exportCaption = Resources.Commands_ExportTo.TrimEnd('.', ':', ' ');
			_photometryExportMenu.Text = exportCaption;
			_exportToIesMenuItem.Text = exportCaption + " IES";
			_exportToLdtMenuItem.Text = exportCaption + " LDT";
			mergeWithDefault3dsMaxDialogToolStripMenuItem.Text = Resources.ExplorerMenu_MergeWithDefault3dsMaxDialog;
			mergeAsXRefSceneToolStripMenuItem.Text = Resources.ExplorerMenu_MergeAsXRefScene;

			assignToSelectionToolStripMenuItem.Text = Resources.Commands_AssignToSelectionCaption;
			
			customMenuToolStripMenuItem.Text = Resources.ExplorerMenu_CustomMenu;
			userAddCustomMenuItem.Text = Resources.CustomizeInterface_Title;
			thumbnailToolStripMenuItem.Text = Resources.ExplorerMenu_Thumbnail;
			galleryToolStripMenuItem.Text = Resources.ExplorerPanel_Gallery;

			manageAssetFilesMenuItem.Text = Resources.ExplorerMenu_ManageAssetFiles;
			findSimilarByColorMenuItem.Text = Resources.ExplorerMenu_ByColor;
			findSimilarObjectsMenuItem.Text = Resources.AssetTabPage_Objects;
			findSimilarByImageMenuItem.Text = Resources.ExplorerMenu_ByImageEllipsis;
			findSimilarMenuItem.Text = Resources.ExplorerMenu_FindSimilar;
			filterByColorMenuItem.Text = Resources.ExplorerMenu_ByColor;
			filterObjectsMenuItem.Text = Resources.AssetTabPage_Objects;
			clearFilterByColorMenuItem.Text = Resources.ExplorerMenu_ClearColorFilter;
			clearFilterObjectsMenuItem.Text = Resources.ExplorerToolStrip_ClearSimilarityFilter;
			filterSimilarMenuItem.Text = Resources.ExplorerMenu_FilterSimilar;
			reclassifyAIMenuItem.Text = Resources.EditCommand_ReclassifyAiCaption;

			renderThumbnailToolStripMenuItem.Text = Resources.Commands_RenderThumbnails;
			rebuildCachedThumbnails.Text = Resources.Commands_RebuildThumbnails;
			addtoBatchRenderRelink.Text = Resources.ExplorerMenu_AddToBatchRenderRelink;

			AutoAssignPreviewItem.Text = Resources.AssignPreviews_Title;
			ReassignPreviewItem.Text = Resources.AssignPreviews_Reassign;
			ClearGalleryItem.Text = Resources.AssignPreviews_ClearGallery;

			settingsToolStripMenuItem.Text = Resources.BatchRelink_RenderSettings;

			
			windowsExplorerMenuToolStripMenuItem.Text = Resources.ExplorerMenu_WindowsExplorerMenu;
			RevealinWindowsExplorerMenuItem.Text = Resources.MaterialTreeView_RevealInExplorer;
			browseInPMExplorerToolStripMenuItem.Text = Resources.ExplorerMenu_RevealFolderLocation;
			
			hideMenuItem.Text = Resources.ExplorerMenu_Hide;
			exitMenuItem.Text = Resources.ExplorerMenu_Exit;
		}

		/// <summary>
		/// Holding Shift with a mouse right-click on a list shows the native Windows menu instead
		/// of this one; opening by keyboard or without Shift falls through to the normal menu.
		/// </summary>
		protected override void ContextMenuOpening(object sender, CancelEventArgs e)
		{
			if (!e.Cancel && ModifierKeys == Keys.Shift
				&& contextMenu.SourceControl is ShellListView shellList
				&& !shellList.IsContextMenuFromKeyboard
				&& IsWindowsExplorerMenuAvailable()
				&& ShowShellMenu(shellList, Cursor.Position, false))
			{
				// Cancels this menu only when ShowShellMenu has actually scheduled the native one;
				// otherwise the normal menu opens.
				e.Cancel = true;
				return;
			}

			// The base handler may cancel the opening; the visibility updates below run only if it
			// did not.
			base.ContextMenuOpening(sender, e);

			if (!e.Cancel)
			{
				var photometry = GetPhotometrySelection();
				_photometryExportMenu.Visible = photometry.Length > 0;
				_exportToIesMenuItem.Enabled = photometry.Any(file => file.EndsWith(".ldt", StringComparison.OrdinalIgnoreCase));
				_exportToLdtMenuItem.Enabled = photometry.Any(file => file.EndsWith(".ies", StringComparison.OrdinalIgnoreCase));

				// The Find Similar and Filter Similar groups and their separator are shown only
				// for Materials or Models lists.
				var isMaterialList = _currentList?.TreeView != null
				                     && (_currentList.TreeView.Type == AssetCategory.Materials || _currentList.TreeView.Type == AssetCategory.Models);
				filterSimilarMenuItem.Visible = toolStripSeparatorFindSimilar.Visible = findSimilarMenuItem.Visible = isMaterialList;

				var assetFilters = PluginContext?.Config?.AssetFilters;
				// Each Clear entry appears only while its filter is on in config, and the
				// separator between them only when both are on.
				var hasColorFilter = assetFilters is { EnableFilterColorsByImage: true };
				var hasObjectsFilter = assetFilters is { FilterSimilarObjects: true };
				clearFilterByColorMenuItem.Visible = hasColorFilter;
				clearFilterObjectsMenuItem.Visible = hasObjectsFilter;
				toolStripSeparatorFilterClear.Visible = hasColorFilter && hasObjectsFilter;
			}
		}

		/// <summary>
		/// Binds commands for one list and sets `_currentList`, so it must run before the menu is
		/// opened. Some commands get `parent` itself, others `parent as ShellListView`, which is
		/// null for any other control type.
		/// </summary>
		public override void AddMenuCommands(Prinotix.Product.Plugin plugin, Control parent)
		{
			PluginContext = PluginContext.Get(plugin);
			_currentList = parent as ShellListView;

			parent.ContextMenuStrip = Menu;
			
			renameToolStripMenuItem.AddCommand(new Rename(plugin, parent, CommandNames.Rename), true);
			removeCategoryFileToolStripMenuItem.AddCommand(new Remove(plugin, _currentList, CommandNames.Remove), true);
			manageCategoriesMenuItem.AddCommand(new ManageCategories(plugin, _currentList), true);
			deleteFileToolStripMenuItem.AddCommand(new Delete(plugin, _currentList, default), true);

			Copy.AddCommand(new Copy(plugin, _currentList, default), true);
			cutToolStripMenuItem.AddCommand(new Cut(plugin, _currentList, default), true);
			ExtractArchive.AddCommand(new ExtractArchive(plugin, _currentList), false);
			pasteToolStripMenuItem.AddCommand(new Paste(plugin, _currentList, default), true);
			updateItemPathToolStripMenuItem.AddCommand(new UpdateItemPath(plugin, parent as ShellListView, CommandNames.UpdateItemPath), true);
			saveMaterialsFromSelectionToolStripMenuItem.AddCommand(new SaveMatFromSelection(plugin, parent as ShellListView), false);
			replaceMaterialToolStripMenuItem.AddCommand(new ReplaceMat(plugin, parent as ShellListView), false);

			openInDefaultApplicationToolStripMenuItem.AddCommand(new OpenInDefaultApplication(plugin, parent as ShellListView), true);
			openMaxFileInMaterialMapBrowserToolStripMenuItem.AddCommand(new OpeninMaterialMapBrowser(plugin, parent), false);
			viewImageToolStripMenuItem.AddCommand(new OpenPreview(plugin, parent as ShellListView), false);
			convertImageToolStripMenuItem.AddCommand(new ConvertImages(_currentList), false);

			selectObjectsToolStripMenuItem.AddCommand(new SelectDependencyObjects(plugin, parent as ShellListView), false);
			showMatToolStripMenuItem.AddCommand(new ShowMatInViewport(plugin, parent as ShellListView), false);
			replaceSelectionToolStripMenuItem.AddCommand(new ReplaceSelection(plugin, parent as ShellListView), true);
			mergeToolStripMenuItem.AddCommand(new MergeMenuItem(plugin, parent as ShellListView), false);
			exportToolStripMenuItem.AddCommand(new ExportModels(plugin, parent as ShellListView), true);
			exportToolStripMenuItem.Tag = plugin;
			exportToolStripMenuItem.DropDownOpening += exportToolStripMenuItem_DropDownOpening;
			mergeWithDefault3dsMaxDialogToolStripMenuItem.AddCommand(new Merge(plugin, parent as ShellListView), false);
			mergeAsXRefSceneToolStripMenuItem.AddCommand(new MergeXref(plugin, parent as ShellListView), false);

			assignToSelectionToolStripMenuItem.AddCommand(new AssignToSelection(plugin, parent as ShellListView), true);

			manageAssetFilesMenuItem.AddCommand(new ManageAssetFiles(plugin, parent as ShellListView), true);

			// Reuses a command already registered for this plugin under that name when
			// CommandManager has one, and creates a new command otherwise.
			var findSimilarColorCommand = CommandManager.GetCommand(plugin, CommandNames.FindSimilarByColor) ?? new FindSimilarByColor(plugin, parent as ShellListView);
			findSimilarByColorMenuItem.AddCommand(findSimilarColorCommand, true);

			var findSimilarObjectsCommand = CommandManager.GetCommand(plugin, CommandNames.FindSimilarObjects) ?? new FindSimilarObjects(plugin, parent as ShellListView);
			findSimilarObjectsMenuItem.AddCommand(findSimilarObjectsCommand, true);

			var findSimilarImageCommand = CommandManager.GetCommand(plugin, CommandNames.FindSimilarByImage) ?? new FindSimilarByImage(plugin, parent as ShellListView);
			findSimilarByImageMenuItem.AddCommand(findSimilarImageCommand, true);

			var filterColorCommand = CommandManager.GetCommand(plugin, CommandNames.FilterBySimilarColor) ?? new FilterBySimilarColor(plugin, parent as ShellListView);
			filterByColorMenuItem.AddCommand(filterColorCommand, true);

			var filterObjectsCommand = CommandManager.GetCommand(plugin, CommandNames.FilterSimilarObjects) ?? new FilterSimilarObjects(plugin, parent as ShellListView);
			filterObjectsMenuItem.AddCommand(filterObjectsCommand, true);

			// Turns off color filtering, clears the color filter, raises the change on the UI
			// thread of the form, then reapplies the filters.
			clearFilterByColorMenuItem.Click += (s, e) =>
			{
				PluginContext.Config.AssetFilters.EnableFilterColors = false;
				PluginContext.Config.AssetFilters.ClearFilters(FilterSettings.AssetFilter.Color);
				Form.InvokeIfNeeded(() => AssetFilters.RaiseFiltersChanged(this, FilterSettings.AssetFilter.Color));
				Form?.ApplyFilters();
			};

			// Clears the image-embedding filter over the form's file list, then raises the change
			// and reapplies filters as for the color filter.
			clearFilterObjectsMenuItem.Click += (s, e) =>
			{
				FindSimilarObjects.ClearImageEmbeddingFilter(PluginContext.Config.AssetFilters, Form.ExplorerFilesList);
				Form.InvokeIfNeeded(() => AssetFilters.RaiseFiltersChanged(this, FilterSettings.AssetFilter.ObjectsFilter));
				Form?.ApplyFilters();
			};

			var reclassifyAiCommand = CommandManager.GetCommand(plugin, CommandNames.ReclassifyAI) ?? new ReclassifyAI(plugin, parent as ShellListView, CommandNames.ReclassifyAI);
			reclassifyAIMenuItem.AddCommand(reclassifyAiCommand, true);

			galleryToolStripMenuItem.AddCommand(new GalleryMenuItem(plugin, parent as ShellListView), false);
			AutoAssignPreviewItem.AddCommand(new AutoAssignPreviews(plugin, parent, CommandNames.AutoAssignPreviews), true);
			ReassignPreviewItem.AddCommand(new ReassignPreviews(plugin, parent), false);
			ClearGalleryItem.AddCommand(new ClearGallery(plugin, parent), false);
			
			renderThumbnailToolStripMenuItem.AddCommand(new RenderThumbnail(plugin, parent as ShellListView), true);
			rebuildCachedThumbnails.AddCommand(new RebuildThumbnail(plugin, parent as ShellListView), true);
			addtoBatchRenderRelink.AddCommand(new AddtoBatchRenderRelink(plugin, parent), false);
			
			// Render Settings is a plain click handler, not a command, so it is always enabled.
			settingsToolStripMenuItem.Click += RenderThumbnailSettings;

			windowsExplorerMenuToolStripMenuItem.AddCommand(new WindowsExplorerMenu(plugin, parent), true);
			RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, parent), false);
			browseInPMExplorerToolStripMenuItem.AddCommand(new BrowseInPmExplorer(plugin, parent as ShellListView), false);

			// Hide and Exit get the form that hosts `parent` and the menu strip.
			hideMenuItem.AddCommand(new HideApplication(plugin, parent.FindForm(), contextMenu), false);
			exitMenuItem.AddCommand(new ExitApplication(plugin, parent.FindForm(), contextMenu), false);

			// Shared neutral tint for the icons below; Delete uses the danger tint.
			var icc = MenuIconCache.NeutralColor;

			// Rename | Remove from Category | Delete from Drive
			renameToolStripMenuItem.Image = MenuIconCache.GetImage(987, icc, 16);
			removeCategoryFileToolStripMenuItem.Image = MenuIconCache.GetImage(975, icc, 16);
			deleteFileToolStripMenuItem.Image = MenuIconCache.GetImage(2171, MenuIconCache.DangerColor, 16);
			
			// Copy / Cut / Paste and Open in Material/Map Browser
			Copy.Image = MenuIconCache.GetImage(2102, icc, 16);
			cutToolStripMenuItem.Image = MenuIconCache.GetImage(2103, icc, 16);
			pasteToolStripMenuItem.Image = MenuIconCache.GetImage(2104, icc, 16);
			openMaxFileInMaterialMapBrowserToolStripMenuItem.Image = MenuIconCache.GetImage(243, icc, 16);
			
			// Merge workflow (Replace Selection | Merge | Export to)
			replaceSelectionToolStripMenuItem.Image = MenuIconCache.GetImage(2084, icc, 16);
			mergeToolStripMenuItem.Image = MenuIconCache.GetImage(40, icc, 16);
			exportToolStripMenuItem.Image = MenuIconCache.GetImage(1450, icc, 16);
			
			// Find Similar
			findSimilarMenuItem.Image = MenuIconCache.GetImage(4862, icc, 16);
		}

		/// <summary>
		/// Builds the Export To dropdown on first open. The designer gives it one placeholder item,
		/// so a count above one means the real menu is already attached, and it is not rebuilt.
		/// </summary>
		private void exportToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// The items are already on the menu — don't rebuild (flickering) & don't add 2x
			if (exportToolStripMenuItem.DropDownItems.Count > 1)
				return;

			// Fetch renderer
			var maxVersion = Prinotix.MaxOps.MaxScript.OnExecuteMaxScript<int>("exporterPlugin.classes.Count", Prinotix.Product.Plugin.None);
			var exporterMenu = new ContextMenuStrip();
			foreach (var renderer in PluginManager.Instance.Renderers)
			{
				// Lists only creatable top-level renderers whose proxy is creatable and can
				// generate; the Tag carries the proxy to the export command.
				if (renderer.IsCreatable && renderer.Proxy != null && !PluginManager.Renderer.HasParent(renderer) && renderer.Proxy.IsCreatable && renderer.Proxy.CanGenerate)
					exporterMenu.Items.Add(renderer.Proxy.DisplayName).Tag = renderer.Proxy;
			}

			// Adds a separator under the renderer entries only when at least one was added.
			if (exporterMenu.Items.Count > 0)
				exporterMenu.Items.Add(new ToolStripSeparator());

			// Insert Material Library Tool
			var miToolsMatLib = new ToolStripMenuItemWithCommand { Text = Resources.Enum_DependentsType_MatLibFile, Tag = AssetCategory.Materials };
			// The inserts at positions 0 to 3 push renderer entries down, so the final order is:
			// material library, separator, 3ds Max version, separator, renderers, separator,
			// .vrscene, exporter classes.
			exporterMenu.Items.Insert(0, miToolsMatLib);
			var mergeMenu = new ExportModelsToLibrary(_currentList.Plugin, _currentList);
			miToolsMatLib.AddCommand(mergeMenu, false);
			// Refreshes the command state right away, since these commands are attached when the
			// dropdown is built.
			mergeMenu.UpdateState(false);

			// Export to an older 3ds Max version
			exporterMenu.Items.Insert(1, new ToolStripSeparator());
			// This item has no Tag, so exportMenu_ItemClicked ignores it and only its own
			// ExportTo3DsMax command runs.
			var miExportToOlder = new ToolStripMenuItemWithCommand { Text = "3Ds Max version..." };
			exporterMenu.Items.Insert(2, miExportToOlder);

			var eportToOlder = new ExportTo3DsMax(_currentList.Plugin, _currentList);
			miExportToOlder.AddCommand(eportToOlder, false);
			eportToOlder.UpdateState(false);

			// Seperator (tools)
			exporterMenu.Items.Insert(3, new ToolStripSeparator());

			// A "vrscene" entry is offered only if some renderer has the RenderBuffer generation
			// flag; its Tag is the extension with the dot.
			if (PluginManager.Instance.Renderers.Any(rend => rend.RenderFlags.HasFlag(RenderFlags.RenderGeneration_RenderBuffer)))
			{
				const string vrayScene = ".vrscene";
				exporterMenu.Items.Add(vrayScene.TrimStart('.')).Tag = vrayScene;
			}

			// Fetch Items
			for (var i = 0; i < maxVersion; i++)
			{
				// MaxScript arrays are 1-based, so loop index 0 asks for class 1; the Tag is that
				// 1-based id.
				var id = i + 1;

				var item = MaxScript.OnExecuteMaxScript<string>($"exporterPlugin.classes[{id}].LocalizedName", Prinotix.Product.Plugin.None);
				exporterMenu.Items.Add(item).Tag = id;
			}

			// Replacing the dropdown removes the placeholder and makes the item count check above
			// skip later openings.
			exportToolStripMenuItem.DropDown = exporterMenu;
			exporterMenu.ItemClicked += exportMenu_ItemClicked;
			exporterMenu.UpdateContextMenuColor();
		}

		/// <summary>
		/// Hands the clicked entry's Tag (renderer proxy, category, extension or exporter id) and
		/// its text to the ExportTo command registered for the plugin stored in the Export item's
		/// Tag.
		/// </summary>
		private void exportMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem?.Tag == null)
				return;

			contextMenu.Close();

			(CommandManager.GetCommand((Prinotix.Product.Plugin) exportToolStripMenuItem.Tag, CommandNames.ExportTo) as ExportModels)?.Execute(e.ClickedItem.Tag, e.ClickedItem.Text);
		}

		private int[] GetSupportVersions()
		{
			var maxVersion = MaxScript.GetMaxVersion();
			var result = new List<int>();
			for (var i = maxVersion; i > maxVersion - 3000 && i >= 13000; i -= 1000)
				result.Add(2008 + (i / 1000 - 10));

			return result.ToArray();
		}

		/// <summary>
		/// Loads the preferences script from the assemblies folder first, so the function called
		/// next is defined.
		/// </summary>
		private void RenderThumbnailSettings(object sender, EventArgs e)
		{
			MaxScript.OnStartScriptFile(AssetPath.Combine(PluginContext.Paths.AssembliesRoot, "BatchToolPreferences.mse"), Prinotix.Product.Plugin.None, true);
			MaxScript.OnExecuteMaxScript("StartBatchToolPreferences fromBatch:false", PluginContext.Plugin, true);
		}

		/// <summary>
		/// Initializes the custom menu when drop down is being open.
		/// </summary>
		private void customMenuToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// More than one item means the menu was built before; clearing also removes the
			// Customize entry, which is added back below.
			if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
				customMenuToolStripMenuItem.DropDown.Items.Clear();

			// Without a tree view there is no category, so the method returns before rebuilding
			// the list.
			if (_currentList.TreeView == null)
				return;

			foreach (var item in _customizeInterface.InterfaceElements)
			{
				// A script is listed only if it is assigned to the current category, is of the
				// CommandLine kind and its file still exists.
				if (!item.Category.Contains(_currentList.TreeView.Type) || !item.CustomizeType.HasFlag(Customize.CommandLine)
				                                                        || !FileEx.Exists(item.Path))
					continue;

				var menuItem = new ToolStripButtonsMenuItem(item.DisplayText, true, true)
				{
					Tag = item
				};

				menuItem.EditClick += item_EditClick;
				menuItem.RemoveClick += item_RemoveClick;

				menuItem.Click += StartUserScript;

				// Inserting at 0 lists scripts in reverse order of InterfaceElements, always above
				// the Customize entry.
				customMenuToolStripMenuItem.DropDown.Items.Insert(0, menuItem);
			}

			if (!customMenuToolStripMenuItem.DropDown.Items.Contains(userAddCustomMenuItem))
				customMenuToolStripMenuItem.DropDown.Items.Add(userAddCustomMenuItem);

			// With two scripts the result is [script2, script1, separator, Customize]; with none,
			// Customize stands alone with no separator.
			if (customMenuToolStripMenuItem.DropDown.Items.Count > 1)
				customMenuToolStripMenuItem.DropDown.Items.Insert(customMenuToolStripMenuItem.DropDown.Items.Count - 1,
					new ToolStripSeparator());

			customMenuToolStripMenuItem.DropDown.UpdateContextMenuColor();
		}

		/// <summary>
		/// Removes the script only from the current category; it stays in its other categories and
		/// the updated list is saved.
		/// </summary>
		private void item_RemoveClick(object sender, EventArgs e)
		{
			var item = sender as ToolStripButtonsMenuItem;
			contextMenu.Close();

			if (item?.Tag == null)
				return;

			// The Tag set when the menu was built is always an InterfaceElement, so the cast holds
			// for these items.
			var interfaceElement = (InterfaceElement) item.Tag;
			var categories = new List<AssetCategory>(interfaceElement.Category);

			if (_currentList.TreeView != null)
			{
				categories.Remove(_currentList.TreeView.Type);

				interfaceElement.Category = categories.ToArray();
				_customizeInterface.SaveUserScripts();
			}
		}

		private void item_EditClick(object sender, EventArgs e)
		{
			var item = sender as ToolStripButtonsMenuItem;
			contextMenu.Close();

			if (item?.Tag == null)
				return;

			var interfaceElement = (InterfaceElement) item.Tag;

			// Opens the script in the MaxScript editor; the path is escaped for a MaxScript
			// string, and the try/catch inside the script swallows editor errors.
			MaxScript.OnExecuteMaxScript($"try (edit (\"{MaxScript.GetSafePath(interfaceElement.Path)}\"))catch()", Prinotix.Product.Plugin.None, true);
		}

		/// <summary>
		/// Runs the script file for the clicked entry.
		/// </summary>
		private void StartUserScript(object sender, EventArgs e)
		{
			var item = sender as ToolStripButtonsMenuItem;

			if (item?.Tag == null)
				return;

			var interfaceElement = (InterfaceElement) item.Tag;

			MaxScript.OnStartScriptFile(interfaceElement.Path, Prinotix.Product.Plugin.None, false);
		}

		/// <summary>
		/// Gives the Customize dialog only the customizable shortcuts, then writes each one back to
		/// CommandManager after it closes.
		/// </summary>
		private void userAddCustomMenuItem_EditClick(object sender, EventArgs e)
		{
			var mainForm = _currentList.FindForm() as MainFormBase;

			if (_currentList.TreeView != null && mainForm != null)
			{
				var list = new List<Shortcut>();

				foreach (var shortcut in CommandManager.Shortcuts)
				{
					if (shortcut.Customizable)
						list.Add(shortcut);
				}

				var form = new CustomizeInterfaceForm(_customizeInterface, _currentList.TreeView.Type, list);

				// Disables the main form while the modal dialog is up.
				mainForm.Enabled = false;

				form.ShowDialog(mainForm);

				foreach (var shortcut in list)
				{
					CommandManager.UpdateShortcut(shortcut);

					// Enabling a Delete shortcut in the dialog also clears the DisableDeleteKey
					// setting.
					if (shortcut.Key == Keys.Delete && shortcut.Enabled)
						mainForm.PluginContext.Config.FormSettings.DisableDeleteKey = false;
				}
			}
		}

		/// <summary>
		/// Determines whether the Windows context-menu command is currently available.
		/// </summary>
		private bool IsWindowsExplorerMenuAvailable()
		{
			// Null until AddMenuCommands has attached the WindowsExplorerMenu command.
			var command = windowsExplorerMenuToolStripMenuItem.Command;

			if (command == null)
				return false;

			// Refreshes state first so Visible and Enabled match the current selection rather than
			// the last opening.
			command.UpdateState(false);
			return command.Visible && command.Enabled;
		}

		/// <summary>
		/// Shows the Windows context-menu next to the clicked menu item.
		/// </summary>
		private void windowsExplore_Click(object sender, EventArgs e)
		{
			// Anchors the native menu at the right top corner of the clicked item, converted to
			// screen coordinates.
			var item = (ToolStripItem) sender;
			var bounds = item.Owner.RectangleToScreen(item.Bounds);
			ShowShellMenu(_currentList, new Point(bounds.Right, bounds.Top), true);
		}

		/// <summary>
		/// Asks the subscribing shell to pop up the list's native Windows context-menu, anchored at the given screen point.
		/// </summary>
		private bool ShowShellMenu(ShellListView list, Point location, bool closeMainMenu)
		{
			// Copies the delegate so that a subscriber leaving between this check and the deferred
			// call cannot cause a null call.
			var handler = WindowsExploreMenuOpening;

			// Needs a subscriber and a live list with a handle, because BeginInvoke below needs
			// that handle.
			if (handler == null || list == null || list.IsDisposed || !list.IsHandleCreated || _shellMenuShowing)
				return false;

			var owner = list.FindForm();
			var items = list.SelectedShellItems.Cast<ListViewItem>().ToArray();

			if (items.Length == 0)
				return false;

			// Set before scheduling, so a second request before the deferred call runs is refused.
			_shellMenuShowing = true;

			if (closeMainMenu)
				contextMenu.Close();

			// The menu is shown later through the list's message loop.
			list.BeginInvoke(new Action(() =>
			{
				Form host = null;

				try
				{
					if (list.IsDisposed)
						return;

					// An invisible one-pixel borderless form at the anchor point, owned by the
					// list's form, serves as the parent the subscriber shows the native menu from.
					host = new Form
					{
						FormBorderStyle = FormBorderStyle.None,
						ShowInTaskbar = false,
						StartPosition = FormStartPosition.Manual,
						Size = new Size(1, 1),
						Location = location,
						Opacity = 0
					};

					host.Show(owner);
					handler(host, new ExplorerMenuEventArgs(list, items));
				}
				catch (Exception ex)
				{
					// Errors are logged and not rethrown, since this runs in a posted callback
					// with no caller to catch them.
					Logging.Instance.Warn(ex);
				}
				finally
				{
					// Always reset, even on error or when the list was disposed, so later requests
					// are not blocked.
					_shellMenuShowing = false;

					if (host != null && !host.IsDisposed)
						host.Dispose();
				}
			}));

			return true;
		}

		/// <summary>
		/// Cancels a submenu opening while its owner item is disabled; a dropdown without an owner
		/// item opens as usual.
		/// </summary>
		private static void DropDownOpening(object sender, CancelEventArgs e)
		{
			var toolStrip = sender as ToolStripDropDown;

			if (toolStrip?.OwnerItem != null)
				e.Cancel = !toolStrip.OwnerItem.Enabled;
		}

		/// <summary>
		/// Payload for WindowsExploreMenuOpening; each constructor fills one source (list items, a
		/// tree node or file paths) and leaves the other properties null.
		/// </summary>
		public class ExplorerMenuEventArgs : EventArgs
		{
			public ExplorerMenuEventArgs(Control parent, ListViewItem[] items)
			{
				Parent = parent;
				Items = items;
			}

			public ExplorerMenuEventArgs(Control parent, TreeNode treeNode)
			{
				Parent = parent;
				TreeNode = treeNode;
			}

			public ExplorerMenuEventArgs(string[] files)
			{
				Files = files;
			}

			public string[] Files { get; private set; }
			public ListViewItem[] Items { get; private set; }
			public TreeNode TreeNode { get; private set; }
			public Control Parent { get; private set; }
		}
	}
}
