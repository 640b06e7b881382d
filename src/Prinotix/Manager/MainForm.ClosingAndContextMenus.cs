/*
 * Tears down the manager window and wires up its context menus. When the handle is destroyed, the
 * form detaches its script, notification, database and list handlers and leaves the clipboard
 * viewer chain. OnFormClosing either only hides the form or performs a real close: it suspends
 * drawing, stops animation, render and search work, and then calls FormReallyClosing, which drains
 * pending file operations before disposing the database service. Visibility changes pause or
 * resume notifications and the database listener, and hiding also saves per-category state. Shell
 * context menus open for the share paths of the clicked tree node or the selected list items, and
 * rename results from them are cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Collections.Concurrent;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Drawing;
using Prinotix.Forms.ShellControls;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Thumbnail.Render;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Controls;
using Prinotix.Manager.ShellControls;
using Prinotix.Forms.Extensions;
using Prinotix.ImageStorage;
using Prinotix.Extensions;
using Prinotix.Forms.VisualStyles;
using AssetCategory = Prinotix.Configuration.AssetCategory;
using Prinotix.Manager.Shell;

namespace Prinotix.Manager
{
    using AssetAI = Prinotix.Shared.AssetAI;
	public sealed partial class MainForm : MainFormBase
	{
		/// <summary>
		/// Created lazily from the settings path and plugin on first read, then cached in
		/// _userCustomizeInterface so every later read returns the same instance.
		/// </summary>
		internal override UserCustomizeInterface UserCustomizeInterface
		{
			get
			{
				if (_userCustomizeInterface == null) {
					_userCustomizeInterface = new UserCustomizeInterface(PluginContext.Paths.Settings, PluginContext.Plugin);
				}

				return _userCustomizeInterface;
			}
		}

		/// <summary>
		/// Each subscription made for this window is removed here so the static MaxScript,
		/// notification and preference events stop calling into a window whose handle is gone.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			_categoryInfo = null;
			MaxScript.FilterDragDropItems -= MaxScript_FilterDragDropItems;
			MaxScript.BeforeMergeItems -= MaxScript_BeforeMergeFromArchive;
			MaxScript.DragDropItems -= MaxScript_DragDropItems;
			MaxScript.MergeModels -= MaxScript_MergeModels;
			MaxScript.ReplaceSelection -= MaxScript_ReplaceSelection;
			MaxScript.DragDropMaterialsItems -= MaxScript_DragDropMaterialsItems;
			MaxScript.CreateTexture -= MaxScript_CreateTexture;
			ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
			MaxScript.RenderPreview -= MaxScript_RenderPreview;
			MaxScript.SearchDataBaseAssets -= MaxScript_SearchDataBaseAssets;
			// The material render control is disposed only for products that support materials,
			// and the IsDisposed check keeps it from being disposed twice.
			if (Product.IsMaterialSupport(PluginContext.Plugin))
			{
				if (!ExplorerPanel.RenderMaterial.IsDisposed)
				{
					ExplorerPanel.RenderMaterial.Dispose();
				}
			}
			MaxScript.RenderMaterialPreview -= MaxScript_RenderMaterialPreview;
			// The upscale hook is detached first and then switched off, so it neither fires into
			// this form nor keeps upscaling previews.
			MaterialPreviewUpscaleHook.PreviewNeedsUpscale -= MaterialPreviewUpscaleHook_PreviewNeedsUpscale;
			MaterialPreviewUpscaleHook.Enabled = false;
			MaterialPreviewUpscaleHook.ShowUpscaled = false;
			MaxScript.AddToGalleryDatabase -= MaxScript_AddToDatabase;
			MaxScript.AddItemsToGalleryDatabase -= MaxScript_AddMaterialsToDatabase;
			MaxScript.SortGalleryDatabase -= MaxScript_SortGalleryDatabase;
			MaxScript.FillMaterialTree -= MaxScript_FillMaterialTree;
			MaxScript.GetMaterialsUsedMaps -= MaxScript_GetMaterialsUsedMaps;
			MaxScript.SetTexturePath -= MaxScript_SetTexturePath;
			MaxScript.MaterialAttribute -= MaxScript_MaterialAttribute;
			MaxScript.OpeninMaterialMapBrowser -= MaxScript_OpeninMaterialMapBrowser;
			MaxScript.PasteMaterials -= MaxScript_PasteMaterials;
			MaxScript.MaterialsOperation -= MaxScript_MaterialsOperation;
			MaxScript.MaxScriptCommand -= MaxScript_MaterialCommand;
			MaxScript.ReclassifyFiles -= MaxScript_ReclassifyFiles;
			MaxScript.MaxScriptCommand -= MaxScript_MaxScriptCommand;
			MaxScript.AtsOpsCommand -= MaxScript_AtsOpsCommand;
			MaxScript.UtilityCommand -= MaxScript_UtilityCommand;
			MaxScript.ExportModels -= MaxScript_ExportModels;
			MaxScript.GetAssetItems -= MaxScript_GetAssetItems;
			MaxScript.RelinkAssetItems -= MaxScript_RelinkAssetItems;
			MaxScript.SelectDependencyObjects -= MaxScript_SelectDependencyObjects;
			MaxScript.AssignWebFile -= MaxScript_AssignWebFile;
			MaxScript.BeforeRender -= MaxScript_BeforeRender;
			MaxScript.StartRender -= MaxScript_StartRender;
			MaxScript.AfterRender -= MaxScript_AfterRender;
			// The relink and batch render events share handlers with the plain render events, so
			// the same methods are detached from both.
			MaxScript.BeforeRenderRelink -= MaxScript_BeforeRender;
			MaxScript.StartBatchRender -= MaxScript_StartRender;
			MaxScript.AfterRenderRelink -= MaxScript_AfterRender;
			PreferencesForm.BeforePreferencesOpen -= PreferencesForm_BeforePreferencesOpen;
			PreferencesForm.AfterPreferencesClose -= PreferencesForm_AfterPreferencesClose;
			MaxNotifications.Instance.ShutDownCallback -= MaxNotifications_ShutDownCallback;
			MaxNotifications.Instance.SceneMaterialsChanged -= MaxNotifications_SceneMaterialsChanged;
			MaxNotifications.Instance.SelectionChanged -= MaxNotifications_SelectionChanged;
			MaxNotifications.Instance.FilePreOpen -= Instance_FilePreOpen;
			MaxNotifications.Instance.FilePostOpen -= Instance_FilePostOpen;
			MaxNotifications.Instance.XrefPostMerge -= Instance_XrefPostMerge;
			MaxNotifications.Instance.FilePostSave -= Instance_FilePostSave;
			MaxNotifications.Instance.SceneNodeChanged -= Instance_SceneNodeChanged;
			Configuration.PropertyChanged -= IniSetting_PropertyChanged;
			CommandManager.Dispose(Plugin);
			ExplorerFilesList.StatusMessageChanged -= ExplorerFilesList_StatusMessageChanged;
			// The notification singleton is disposed only after all of its handlers have been
			// removed above.
			MaxNotifications.Instance.Dispose();
			DragDropHandler.HandleDropEvent -= DragDropHandler_HandleDropEvent;
			// The two category objects may never have been created, so they are disposed through
			// null-conditional calls.
			categories_include_active?.Dispose();
			categories_intersection_active?.Dispose();
			if (PluginContext.DataBase != null) {
				PluginContext.DataBase.DataBaseChanged -= DataBase_DataBaseChanged;
			}
			// The window leaves the clipboard viewer chain that OnHandleCreated joined.
			ChangeClipboardChain(Handle, _nextClipboardViewer);
			// Cleared so the window no longer holds a neighbour from a chain it has left.
			_nextClipboardViewer = IntPtr.Zero;

			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Shows a wait status only for drops that come from the DragDropHandler into the Materials
		/// tree and onto a node that is not Favorites, where a material library search follows.
		/// </summary>
		private void DragDropHandler_HandleDropEvent(object sender, TreeViewEventArgs e)
		{
			if (CurrentTreeView != null && CurrentTreeView.Type == AssetCategory.Materials
			                            && sender is DragDropHandler && e.Node is not Favorites) {
				string message = string.Concat("Search for material libraries", Environment.NewLine, "Please Wait...");
				PushStatusMessage("Please Wait...", ADD_FILES_PORTION, message);
			}
		}

		/// <summary>
		/// Hiding first raises VisibleChanged, which saves settings and pauses listeners. A real
		/// close happens when FormHide is false or Shift is held; when FormHide is true and Shift
		/// is up, the close is cancelled and the form only stays hidden.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			Visible = false;
			if (!FormHide || ModifierKeys == Keys.Shift || ModifierKeys == Keys.ShiftKey)
			{
				FormHide = false;
				// Only the first real close runs the full teardown. Once IsClosed is set, a later
				// close only asks the current list to close again if it is still alive.
				if (IsClosed == false)
				{
					_closing = true;

					// The Project Manager writes only the shortcuts marked Customizable back to
					// the system shortcut settings before closing.
					if (Product.IsProjectManager(Plugin))
					{
						var systemshortcuts = new SystemShortcuts(PluginContext.Paths.Settings);
						var customizableshortcuts = CommandManager.Shortcuts.Where(sh => (sh.Customizable)).ToList();
						systemshortcuts.UpdateShortcuts(customizableshortcuts);
					}
					// The suspend drawing has to be done before the List.Close to suspend the drawing of navigate to
					CurrentList?.SuspendDrawing();
					CurrentTreeView?.SuspendDrawing();
					ActiveTreeView?.SuspendDrawing();
					
					// Flush any pending deferred actions
					DeferredNodeMove.Flush();

					// Stop the database listener
					PluginContext.DataBase?.DbListener?.Dispose();

					// The frame handler is removed before disposal so no late frame reaches a
					// disposed animator; the render control below follows the same order.
					if (animator != null)
					{
						animator.UpdateFrame -= Animator_UpdateFrame;
						animator.Dispose();
						animator = null;
					}
					if (render3D != null)
					{
						render3D.RenderFrame -= Render3D_RenderFrame;
						render3D?.Dispose();
						render3D = null;
					}
					_mediaPlayer?.Dispose();
					MenuIconCache.Dispose();
					IconEmbeddingScanner.Stop();

					if (AssetFilesList != null)
					{
						AssetFilesList.CacheComplete -= ListView_CacheComplete;
					}

					if (ExplorerFilesList != null)
					{
						ExplorerFilesList.CacheComplete -= ListView_CacheComplete;
						// Removing the close handler first keeps it from being attached twice if
						// closing is attempted again.
						ExplorerFilesList.NavigationComplete -= ExplorerFilesList_Close;
						ExplorerFilesList.InitItemControls -= ListView_InitItemControls;
						ExplorerFilesList.ItemsSelectionCompleted -= ListView_SelectionComplete;
						ExplorerFilesList.OwnerDraw = false;
						// When an explorer search is still running on a node, the close is
						// cancelled and the list navigates to null; the NavigationComplete handler
						// then calls Close again once navigation ends, and that call repeats this
						// path.
						if (_explorerSearchClass != null && _explorerSearchClass.IsBusy && ExplorerFilesList.CurrentNode != null) {
							ExplorerFilesList.NavigationComplete += ExplorerFilesList_Close;
							e.Cancel = true;
							ExplorerFilesList.Navigate(null, true, true);
							return;
						}
					}

					_explorerSearchClass?.Dispose();

					// The cancel flag follows whether the current list agreed to close, yet the
					// remaining cleanup and FormReallyClosing still run in either case.
					e.Cancel = CurrentList != null && !CurrentList.Close();
					// Each wait handle is set before it is disposed so any thread blocked on it is
					// released rather than left waiting on a dead handle.
					_waitHandle?.Set();
					_waitHandle?.Dispose();
					_waitHandle = null;
					_waitHandleImage?.Set();
					_waitHandleImage?.Dispose();
					_waitHandleImage = null;
					Logging.Instance.Info("Close " + Plugin + Environment.NewLine);
					FormReallyClosing();
				}
				else if (CurrentList != null && !CurrentList.IsDisposed)
				{
					e.Cancel = CurrentList != null && !CurrentList.Close();
				}
			}
			else
			{
				// A hide-only close: the form stays alive and hidden, ready to be shown again.
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Attached only when a close was deferred behind a running search, so finishing navigation
		/// restarts the close.
		/// </summary>
		private void ExplorerFilesList_Close(object sender, NavigationCompleteEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Guarded by IsClosed, and _closed is set at once, so only the first call runs; later
		/// calls from OnFormClosing return immediately.
		/// </summary>
		private void FormReallyClosing()
		{
			if (IsClosed)
			{
				return;
			}
			_closed = true;
			SessionState.End();
			SQLiteImageStore.InstanceIfCreated?.RunCloseMaintenance();
			// Detaches the static AI failure event so it no longer points at this form.
			AssetAI.SendArgumentsFailed -= AssetAI_SendArgumentsFailed;

			// Dispose debounce timer
			_refreshDebounceTimer?.Dispose();

			// Cleanup PluginSetting DataBase Listener Event handler
			if (PluginContext.DataBase?.DbListener is not null)
			{
				PluginContext.DataBase.DbListener.DataBaseChanged -= DbListener_DataBaseChanged;
				PluginContext.DataBase.DbListener.AiCategoriesChanged -= DbListener_AiCategoriesChanged;
			}
			// The list handlers are detached only while the list still exists, because a disposed
			// control no longer raises them.
			if (ExplorerFilesList is not null && !ExplorerFilesList.IsDisposed)
			{
				ExplorerFilesList.InitItemControls -= ListView_InitItemControls;
				ExplorerFilesList.ItemsSelectionCompleted -= ListView_SelectionComplete;
				ExplorerFilesList.OwnerDraw = false;
				ExplorerFilesList.AfterLabelEdit -= ExplorerFilesList_AfterLabelEdit;
				ExplorerFilesList.KeyUp -= ControlKeyUp;
				ExplorerFilesList.ColumnClick -= ListViewColumnClick;
				ExplorerFilesList.MouseWheel -= ListView_MouseWheel;
				ExplorerFilesList.BeforeNavigate -= ExplorerFilesListBeforeNavigate;
				ExplorerFilesList.NavigationComplete -= OnNavigationComplete;
				ExplorerFilesList.MouseDoubleClick -= ExplorerFilesList_MouseDoubleClick;
				ExplorerFilesList.LockedItemAccessed -= ExplorerFilesList_LockedItemAccessed;
				ExplorerFilesList.ItemMouseHover -= ListView_ItemMouseHover;
				ExplorerFilesList.ItemSubcontrolClick -= ListView_ItemSubcontrolClick;
				ExplorerFilesList.BeforeSortItems -= ExplorerFilesList_BeforeSortItems;
				ExplorerFilesList.ItemsChanged -= ListView_ItemsChanged;
				ExplorerFilesList.ItemChanged -= ListView_ItemChanged;
				ExplorerFilesList.CacheStart -= ListView_CacheStart;
				ExplorerFilesList.CacheComplete -= ListView_CacheComplete;
				ExplorerFilesList.DragOver -= ExplorerFilesList_DragOver;
				ExplorerFilesList.DragDrop -= ExplorerFilesList_DragDrop;
				ExplorerFilesList.DragLeave -= ExplorerFilesList_DragLeave;
				ExplorerFilesList.DragToTargetItem -= ExplorerFilesList_DragToTargetItem;
				ExplorerFilesList.ItemControlDraw -= ExplorerFilesList_ItemControlDraw;
			}
			if (AssetFilesList is not null && !AssetFilesList.IsDisposed)
			{
				AssetFilesList.OwnerDraw = false;
				AssetFilesList.ItemsSelectionCompleted -= ListView_SelectionComplete;
				AssetFilesList.ItemsChanged -= AssetFilesList_ItemsChanged;
				AssetFilesList.AfterLabelEdit -= AssetFilesList_AfterLabelEdit;
				AssetFilesList.KeyUp -= ControlKeyUp;
				AssetFilesList.ColumnClick -= ListViewColumnClick;
				AssetFilesList.ItemsChanged -= AssetListView_ItemsChanged;
				AssetFilesList.ItemChanged -= ListView_ItemChanged;
				AssetFilesList.InitItemControls -= ListView_InitItemControls;
			}

			CommandManager.Dispose(Plugin);
			_formStatusMessageTimer?.Stop();
			// The slider and view style buttons go through the base class Dispose helper rather
			// than being disposed directly.
			base.Dispose(_imageSizeSlider);
			base.Dispose(_viewStyleButton);
			if (_viewStyleButtons != null)
			{
				foreach (var button in _viewStyleButtons)
				{
					base.Dispose(button);
				}
			}
			_explorerSearchClass?.Dispose();

			// Drain the file-operation queue before closing the DB service. Without
			// this, in-flight operations can be terminated mid-transaction on Max
			// exit, producing database disk image is malformed.
			if (PluginContext?.DataBase != null && !PluginContext.DataBase.WaitFileOperations(timeoutMs: 30_000)) {
				Logging.Instance.Warn("Dispose: file operations queue did not finish in time - some database updates may be incomplete.");
			}

			// The database service is disposed last, after the file-operation queue has been
			// drained or the 30-second wait has expired.
			PluginContext?.DataBase?.GetDbService()?.Dispose();
		}

		/// <summary>
		/// On hide, notifications pause, per-category state is saved, deferred node moves are
		/// flushed and the database listener stops. On show, they resume, and once loading has
		/// finished, any deferred paints are replayed and a full repaint is queued.
		/// </summary>
		private void MainForm_VisibleChanged(object sender, EventArgs e)
		{
			if (!Visible)
			{
				MaxNotifications.Instance.Pause();
				SaveSettings();
				DeferredNodeMove.Flush();
				PluginContext.DataBase?.DbListener?.Stop();
			}
			else
			{
				MaxNotifications.Instance.Resume();
				PluginContext.DataBase?.DbListener?.Start();
				if (!BeforeLoad) {
					int drainedPaints =
					 ControlExtensions.ResumePendingDrawing();
					Logging.Instance.TraceDebug($"[MainForm] shown: ResumePendingDrawing={drainedPaints}");
					RepaintAfterShow();
				}
			}
		}

		/// <summary>
		/// Forces a full dock + paint refresh after the form is shown.
		/// </summary>
		private void RepaintAfterShow()
		{
			if (!IsHandleCreated || IsDisposed) {
				return;
			}

			// BeginInvoke queues the repaint after the current messages, so the layout runs once
			// the show has finished, not in the middle of it.
			BeginInvoke(new Action(OnPaintChange));
		}

		private void OnPaintChange()
		{
			// Checked again because the form may have been disposed or hidden between queueing and
			// running.
			if (IsDisposed || !Visible) {
				return;
			}
			PerformLayout();
			Invalidate(invalidateChildren: true);
			// Pushes the WM_PAINT to the compositor synchronously so it appears
			// before any subsequent native redraw (e.g. the ListView itself).
			Update();
		}

		/// <summary>
		/// For the active tree, the live node is the folder shown in the explorer list; other
		/// categories save their stored NodeCurrent. Categories with no tree are skipped, and the
		/// INI settings are saved afterwards.
		/// </summary>
		private void SaveSettings()
		{
			foreach (var info in CategoryInfoDictionary)
			{
				if (info.Value?.TreeView != null)
				{
					ShellTreeNode currentNode;
					if (info.Value.TreeView == CurrentTreeView)
					{
						currentNode = ExplorerFilesList.CurrentNode;
					}
					else
					{
						currentNode = info.Value.NodeCurrent;
					}
					info.Value.Save(PluginContext.Paths.Settings, currentNode);
				}
			}
			SaveIni();
		}

		/// <summary>
		/// The explorer menu also forwards its Windows shell menu request, and the 3ds Max scene
		/// menu is added for every plugin except the Project Manager.
		/// </summary>
		private void InitContextMenus()
		{
			var explorerMenu = new ExplorerMenu(UserCustomizeInterface);
			InitMenu(explorerMenu, ExplorerFilesList);
			explorerMenu.WindowsExploreMenuOpening += WinExplorerMenuOpening;
			
			var assetListMenu = new AssetListViewMenu();
			InitMenu(assetListMenu, AssetFilesList);
			
			if (Plugin != Product.Plugin.ProjectManager && AssetFilesList != null) {
				var asset3DsMaxMenu = new Asset3DsMaxMenu();
				InitMenu(asset3DsMaxMenu, AssetFilesList.ScenesListView);
			}
			// Expects CurrentList to be set, since the file header's drop-down reuses that list's
			// context menu strip.
			fileHeaderItem.DropDown = CurrentList.ContextMenuStrip;
		}

		/// <summary>
		/// A null parent means that list was never created, so no menu is built for it; under the
		/// dark theme the menu takes the theme renderer and the form's colours.
		/// </summary>
		private void InitMenu(CommandsContextMenuBase menu, Control parent)
		{
			if (parent == null) {
				return;
			}
			menu.AddMenuCommands(Plugin, parent);
			if (UseDarkTheme)
			{
				menu.Menu.Renderer = ColorTheme.GetToolStripRenderer();
				menu.Menu.BackColor = BackColor;
				menu.Menu.ForeColor = ForeColor;
			}
		}

		/// <summary>
		/// Opens the shell menu from the address box only when the node there matches the tree's
		/// selected node, compared with AssetPath.IsPathEquals.
		/// </summary>
		private void addressComboBox_ExplorerMenuShow(object sender, Prinotix.Forms.NavigateEventArgs e)
		{
			if (e.Node == null)
				return;

			if (CurrentTreeView?.SelectedNode != null
			    && AssetPath.IsPathEquals(CurrentTreeView.SelectedNode.Name, e.Node.NodeShell?.ParsingName))
			{
				var args = new ExplorerMenu.ExplorerMenuEventArgs(CurrentTreeView, e.Node);
				WinExplorerMenuOpening(sender, args);
			}
		}

		private void WinExplorerMenuOpening(object sender, ExplorerMenu.ExplorerMenuEventArgs e)
		{
			// Check if parent is null or disposed
			if (e.Parent == null || e.Parent.IsDisposed)
			{
				return;
			}

			// Stays Additional2 when no shell menu is shown, and this value is still passed to
			// ExecuteShellCommand.
			var result = ContextMenuResult.Additional2;
			var menu = e.Parent.ContextMenuStrip;
			Cursor.Current = Cursors.WaitCursor;
			Cursor.Show();
			ShellTreeNode node = null;
			_shelltMenu.MenuResult -= ShelltMenu_MenuResult;
			// Removing before adding leaves exactly one subscription however often the menu opens,
			// and the handler is removed again after the menu is used.
			_shelltMenu.MenuResult += ShelltMenu_MenuResult;
			Control control = (Control)sender;
			if (e.Parent.Equals(CurrentTreeView) && CurrentTreeView != null)
			{
				// The check of the null value has to be done here for the node.
				if (ExplorerFilesList != null && e.TreeNode != null)
				{
					node = e.TreeNode as ShellTreeNode;
					if(node == null)
						return;
					// Rename is offered only when the node is the folder the explorer list is
					// currently showing.
					_shelltMenu.AllowRename = ExplorerFilesList.CurrentFolder?.Equals(node.NodeShell) == true;
					// Only paths that ShareToPath maps to a non-blank share get a shell menu; an
					// unmapped node shows nothing and keeps the default result.
					string share = Shares.Instance.ShareToPath(node.NodeShell?.ParsingName);
					if (!string.IsNullOrWhiteSpace(share)) {
						result = _shelltMenu.Show(control, new string[] { share });
					}
				}
			}
			else
			{
				var shareFromList = new List<string>(CurrentList.SelectedIndices.Count);
				IEnumerable<ListItemBase> itemsFromListOrTreeView;
				// Items passed in the event take priority; otherwise the list's selected shell
				// items are used, and items with blank names are skipped.
				if (e.Items == null) {
					itemsFromListOrTreeView = CurrentList.SelectedShellItems;
				} else {
					itemsFromListOrTreeView = e.Items.OfType<ListItemBase>();
				}
				foreach (var item in itemsFromListOrTreeView) {
					if (string.IsNullOrWhiteSpace(item.Name)) {
						continue;
					}
					var share = Shares.Instance.ShareToPath(item.Name);
					if (!string.IsNullOrWhiteSpace(share)) {
						shareFromList.Add(share);
					}
				}

				if (shareFromList.Count > 0) {
					result = _shelltMenu.Show(control, Point.Empty, shareFromList.ToArray());
				}
			}

			if (menu != null)
			{
				// The application's own context menu is closed unless the mouse is still over its
				// bounds, so it does not stay open behind the shell menu's result.
				Rectangle rectToScreen = RectangleToScreen(RectangleToClient(menu.Bounds));
				if (!rectToScreen.Contains(MousePosition))
				{
					menu.Close();
				}
			}

			Cursor.Current = Cursors.Arrow;

			_shelltMenu.MenuResult -= ShelltMenu_MenuResult;

			// In the list branch, node is still null, so the command runs only on the result and
			// event data.
			ExecuteShellCommand(e, node, result);
		}

		/// <summary>
		/// Rename commands from the shell menu are cancelled there, so the shell does not rename
		/// anything; every other result passes through unchanged.
		/// </summary>
		private void ShelltMenu_MenuResult(object sender, ShellContextMenu.MenuResultEventArgs e)
		{
			switch (e.Result)
			{
				case ContextMenuResult.CommandFileRename:
				case ContextMenuResult.CommandFolderRename:
					e.Cancel = true;
					break;
			}
		}
	}
}
