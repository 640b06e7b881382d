/*
 * Builds and wires the explorer panel. The constructor creates the shell, gallery and asset list
 * views, the material tree, the object-placement panel and the preview renderers, then subscribes
 * the panel's handlers. SetParentForm has to follow construction: it hooks the main form's
 * category changes, applies the current category once, and loads the pivot settings. The tab
 * buttons switch between gallery panel types and save the choice for each tree view type in the
 * config. When the handle is destroyed, the panel unhooks the list view, worker and theme events
 * and disposes whichever renderers were created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Placeholders;
using Prinotix.Manager.ShellControls;
using Prinotix.Thumbnail.InteractiveRender;

namespace Prinotix.Manager.Controls;

public sealed partial class ExplorerPanel : UserControl
{
	private readonly PreviewPlaceholder _placeholderTop = new PreviewPlaceholder();

	private readonly GalleryPlaceholder _galleryPlaceholder = new GalleryPlaceholder();

	/// <summary>
	/// Keys are compared ordinally, so two keys that differ only in letter case are stored as
	/// separate cached bitmaps.
	/// </summary>
	private readonly Dictionary<string, Bitmap> _largePreviewCache = new Dictionary<string, Bitmap>(StringComparer.Ordinal);

	private readonly LinkedList<string> _largePreviewOrder = new LinkedList<string>();

	private readonly object _lockObject = new object();

	public ExplorerPanel(Prinotix.Manager.PluginContext properties)
	{
		// The placement panel is created before InitializeComponent, so it already exists when the
		// designer-generated code runs.
		PanelPlaceObjects = new PlaceObjectsPanel();
		InitializeComponent();
		// At design time the constructor stops here. The list views, material tree, worker and
		// renderers are never created, and no handlers are attached.
		if (base.DesignMode || global::Prinotix.Forms.CustomControls.IsInDesignMode())
		{
			return;
		}
		foreach (ToolStripButtonEx button in new ToolStripButtonEx[4] { buttonGalleryTab, buttonMaterialTreeTab, buttonAssetsTab, button_3d_view })
		{
			Image image = button.Image;
			// The checked state shows a copy of the normal icon recoloured with the theme's accent
			// colour, so a selected tab stands out without needing a separate asset.
			button.CheckedImage = ImageUtils.ChangeColor(image, ThemeColors.AccentColor, true);
			button.Image = image;
		}
		PanelPlaceParent.Controls.Add(PanelPlaceObjects);
		PanelPlaceParent.BackColor = PanelPlaceObjects.BackColor;
		// Layout is suspended while the panel is docked at the bottom with a fixed 110-pixel
		// height, so it is laid out once at resume rather than after each property change.
		PanelPlaceObjects.SuspendLayout();
		PanelPlaceObjects.Dock = DockStyle.Bottom;
		PanelPlaceObjects.ForeColor = SystemColors.ControlText;
		PanelPlaceObjects.Location = new Point(0, 16);
		PanelPlaceObjects.AutoSize = false;
		PanelPlaceObjects.Name = "PanelPlaceObjects";
		PanelPlaceObjects.Size = new Size(585, 110);
		PanelPlaceObjects.TabIndex = 0;
		PanelPlaceObjects.ResumeLayout(performLayout: false);
		_properties = properties;
		explorerListView = new ShellListView(_properties.Plugin);
		galleryListView = new GalleryListView(_properties.Plugin);
		assetListView = new AssetListView(_properties.Plugin);
		// The material tree is built on top of the shell list view, so explorerListView must
		// already exist at this point.
		MaterialTree = new MaterialTreeView(explorerListView);
		MaterialTree.Name = "MaterialTree";
		Panel panel = new Panel();
		panel.Dock = DockStyle.Fill;
		panel.Name = "listViewPanel";
		panel.Controls.Add(explorerListView);
		GalleryParent.Panel1.SuspendLayout();
		GalleryParent.Panel2.SuspendLayout();
		GalleryParent.SuspendLayout();
		GalleryPanelSplit.Panel1.Controls.Add(panel);
		GalleryPanelSplit.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Gallery;
		GalleryParent.Panel2.Controls.Add(galleryListView);
		galleryListView.BringToFront();
		GalleryParent.Panel2.Controls.Add(assetListView);
		// Both list views share Panel2. The asset list is brought to front last, so it starts on
		// top of the gallery list.
		assetListView.BringToFront();
		GalleryParent.Panel1.ResumeLayout(performLayout: false);
		GalleryParent.Panel2.ResumeLayout(performLayout: false);
		GalleryParent.ResumeLayout(performLayout: false);
		// Each tab button's Tag carries its panel type, which the shared click handler reads back
		// to decide which panel to open.
		buttonGalleryTab.Tag = GalleryPanelType.Gallery;
		buttonMaterialTreeTab.Tag = GalleryPanelType.MaterialTree;
		buttonAssetsTab.Tag = GalleryPanelType.Assets;
		buttonGalleryTab.Click += ButtonGalleryView_CheckedChanged;
		buttonMaterialTreeTab.Click += ButtonGalleryView_CheckedChanged;
		buttonAssetsTab.Click += ButtonGalleryView_CheckedChanged;
		toolTip1.SetToolTip(buttonGalleryTab, global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Gallery);
		toolTip1.SetToolTip(buttonMaterialTreeTab, global::Prinotix.Manager.Localization.Properties.Resources.CustomizeInterface_CategoryMaterials);
		toolTip1.SetToolTip(buttonAssetsTab, global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Assets);
		toolTip1.SetToolTip(button_3d_view, global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Show3DViewportTooltip);
		buttonAssetsTab.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Assets;
		ObjectPlaceSplitterButton.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_ObjectPaint;
		OptionSplitterButton.Text = global::Prinotix.Manager.Localization.Properties.Resources.Common_Settings;
		GalleryViewType.ToolTipText = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_MaximumColumnsTooltip;
		itemRows1.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_SingleColumn;
		itemRows2.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_TwoColumns;
		itemRows3.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_ThreeColumns;
		itemRows4.Text = global::Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_FourColumns;
		toolTip1.SetToolTip(GalleryViewType);
		MaterialTreeViewPanel.Visible = false;
		MaterialTreeViewPanel.Controls.Add(MaterialTree);
		MaterialTree.BringToFront();
		MaterialTree.BeforeExpand += MaterialTree_BeforeExpand;
		MaterialTree.AfterSelect += MaterialTree_AfterSelect;
		MaterialTree.BeforeLabelEdit += MaterialTree_BeforeLabelEdit;
		MaterialTree.PreviewImageChanged += MaterialTree_PreviewImageChanged;
		explorerListView.Text = "Prinotix";
		galleryListView.Text = "Prinotix";
		assetListView.Text = "Prinotix";
		InitializeExplorerFilesList();
		InitOptionPanels();
		InitializeGalleryFilesList();
		InitializeAssetsList();
		// Removing the handler before adding it keeps exactly one subscription on this static
		// theme event.
		ColorTheme.ThemeChanged -= ColorThemeChanged;
		ColorTheme.ThemeChanged += ColorThemeChanged;
		panel.BringToFront();
		fillMatNodeWorker = new SingleThreadPool();
		fillMatNodeWorker.ProgressChanged += FillMatNodeWorker_ProgressChanged;
		fillMatNodeWorker.RunWorkerCompleted += FillMatNodeWorker_RunWorkerCompleted;
		// RenderMaterial is only created for plugins with material support, so elsewhere it stays
		// null. The teardown repeats the same check before disposing it.
		if (Product.IsMaterialSupport(_properties.Plugin))
		{
			RenderMaterial = new RenderMaterial();
			RenderMaterial.AfterRenderItem += Materials_AfterRenderItem;
			RenderMaterial.RenderCompleted += Materials_RenderCompleted;
		}
		RenderSubstance = new RenderSubstance();
		RenderMaxBitmap = new RenderMaxBitmap();
		// ForestPack and ThinkingParticles get both the 3D-file and IES renderers, HairExtensions
		// gets only the 3D-file renderer, and Ies gets only the IES renderer.
		if (EnumExtensions.HasAnyEnum(_properties.Plugin, Prinotix.Product.Plugin.ForestPack, Prinotix.Product.Plugin.ThinkingParticles, Prinotix.Product.Plugin.HairExtensions))
		{
			Render3dFiles = new Render3dFiles();
		}
		if (EnumExtensions.HasAnyEnum(_properties.Plugin, Prinotix.Product.Plugin.ForestPack, Prinotix.Product.Plugin.ThinkingParticles, Prinotix.Product.Plugin.Ies))
		{
			RenderIES = new RenderIES(_properties.Config.IesSettings);
		}
		// Teardown is tied to handle destruction, not to Dispose; ExplorerPanel_HandleDestroyed
		// undoes the subscriptions made here and in InitializeExplorerFilesList.
		base.HandleDestroyed += ExplorerPanel_HandleDestroyed;
		OptionSplitterButton.CheckedChanged += optionSplitterButton_CheckedChanged;
		ObjectPlaceSplitterButton.CheckedChanged += ObjectPlaceSplitterButton_CheckedChanged;
		GalleryPanelSplit.SplitterMoved += GalleryPanelSplit_SplitterMoved;
		GalleryViewType.DropDownItemClicked += GalleryViewType_DropDownItemClicked;
		button_3d_view.CheckedChanged += Button_3d_view_CheckedChanged;
		// Adds to the screenshot-save handlers rather than replacing them, so
		// handlers already attached stay in place.
		assetViewer.OnScreenshotSave += AssetViewer_OnScreenshotSave;
		assetViewer.ShowOpenViewerIcon = true;
		assetViewer.OnOpenViewerWindow += AssetViewer_OnOpenViewerWindow;
	}

	/// <summary>
	/// Label editing is cancelled unless the main form's current category is Materials. This
	/// depends on _parentForm having been set through SetParentForm.
	/// </summary>
	private void MaterialTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
	{
		if (this._parentForm.CurrentCategory != AssetCategory.Materials)
		{
			e.CancelEdit = true;
		}
	}

	/// <summary>
	/// Although named for CheckedChanged, this is attached to Click on the three tab buttons. It
	/// makes them act as a radio group: clicking a button that is already checked returns at once,
	/// so a tab cannot be unchecked by clicking it.
	/// </summary>
	private void ButtonGalleryView_CheckedChanged(object sender, EventArgs e)
	{
		ToolStripButton toolStripButton = (ToolStripButton)sender;
		if (toolStripButton.Checked)
		{
			return;
		}
		GalleryPanelType galleryPanelType = (GalleryPanelType)toolStripButton.Tag;
		toolStripButton.Checked = true;
		// For example, clicking Assets while Gallery is active checks Assets and unchecks Gallery
		// and MaterialTree. List leaves the other buttons as they are, and any value outside the
		// four types throws.
		switch (galleryPanelType)
		{
		case GalleryPanelType.MaterialTree:
			buttonAssetsTab.Checked = buttonGalleryTab.Checked = false;
			break;
		case GalleryPanelType.Gallery:
			buttonAssetsTab.Checked = buttonMaterialTreeTab.Checked = false;
			break;
		case GalleryPanelType.Assets:
			buttonGalleryTab.Checked = buttonMaterialTreeTab.Checked = false;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		case GalleryPanelType.List:
			break;
		}
		// The remembered picture item is reset so the newly opened panel does not reuse a
		// selection from the previous one.
		this._currentPictureItem = default(ValueTuple<ListItemBase, int, string>);
		// The choice is stored per tree view type. Switching to another category can therefore
		// restore a different panel type.
		this._properties.Config.Explorer.GalleryPanel[this._parentForm.CurrentCategoryInfo.TreeView.Type] = galleryPanelType;
		OpenGalleryPanel(galleryPanelType);
	}

	private void ExplorerPanel_HandleDestroyed(object sender, EventArgs e)
	{
		// The static theme event is unhooked first, because a static event keeps the subscribed
		// panel reachable after it is gone.
		ColorTheme.ThemeChanged -= ColorThemeChanged;
		if (explorerListView != null && !explorerListView.IsDisposed)
		{
			explorerListView.BeforeNavigate -= explorerListView_BeforeNavigate;
			explorerListView.ItemsSelectionCompleted -= ExplorerListView_SelectionComplete;
			explorerListView.NavigationComplete -= ExplorerListView_NavigationComplete;
			explorerListView.OnClearItems -= ExplorerListView_OnClearItems;
		}
		if (assetListView != null && !assetListView.IsDisposed)
		{
			assetListView.ItemMouseHover -= AssetListView_ItemMouseHover;
		}
		if (fillMatNodeWorker != null)
		{
			fillMatNodeWorker.ProgressChanged -= FillMatNodeWorker_ProgressChanged;
			fillMatNodeWorker.RunWorkerCompleted -= FillMatNodeWorker_RunWorkerCompleted;
			// The worker is stopped only while it is busy. Its progress and completion handlers
			// were already removed, so late results are not delivered to this panel.
			if (fillMatNodeWorker.IsBusy)
			{
				fillMatNodeWorker.Stop();
			}
		}
		// Each renderer is disposed only if it was created and is not already disposed. The plugin
		// checks mirror the conditions the constructor used when creating them.
		if (Product.IsMaterialSupport(_properties.Plugin) && RenderMaterial != null && !RenderMaterial.IsDisposed)
		{
			RenderMaterial?.Dispose();
		}
		if (RenderSubstance != null && !RenderSubstance.IsDisposed)
		{
			RenderSubstance?.Dispose();
		}
		if (RenderIES != null && !RenderIES.IsDisposed)
		{
			RenderIES?.Dispose();
		}
		if (RenderMaxBitmap != null && !RenderMaxBitmap.IsDisposed)
		{
			RenderMaxBitmap?.Dispose();
		}
		if (EnumExtensions.HasAnyEnum(_properties.Plugin, Prinotix.Product.Plugin.ForestPack, Prinotix.Product.Plugin.ThinkingParticles, Prinotix.Product.Plugin.HairExtensions) && Render3dFiles != null && !Render3dFiles.IsDisposed)
		{
			Render3dFiles?.Dispose();
		}
		// The material tree is disposed here unconditionally, after the renderers.
		MaterialTree.Dispose();
	}

	internal void SetParentForm(MainFormBase parent)
	{
		if (MaterialRenderProgressBar.ProgressBar != null)
		{
			// Setting empty theme names detaches the native progress bar from the visual-style
			// theme, so it draws with the classic look.
			User32.SetWindowTheme(MaterialRenderProgressBar.ProgressBar.Handle, string.Empty, string.Empty);
		}
		_parentForm = parent;
		// A null parent is stored but nothing else is set up, so no category, placement or pivot
		// initialisation happens.
		if (_parentForm == null)
		{
			return;
		}
		// Removing before adding keeps a single CategoryChanged subscription if this method is
		// called again with the same form.
		_parentForm.CategoryChanged -= MainForm_CategoryChanged;
		_parentForm.CategoryChanged += MainForm_CategoryChanged;
		_parentForm.Shown += MainForm_Shown;
		// Runs the category handler once with a change from None to Scripts, so the panel matches
		// the current tree view before any real tab change. Because the new category is Scripts,
		// the material tree starts with label editing off.
		TabChangeEventArgs e = new TabChangeEventArgs(AssetCategory.None, AssetCategory.Scripts);
		MainForm_CategoryChanged(explorerListView.TreeView, e);
		// The object-placement settings live in ObjectsPlace.ini in the same directory as the main
		// config file.
		string path = AssetPath.Combine(AssetPath.GetDirectoryName(_properties.Paths.ConfigFile), "ObjectsPlace.ini");
		PanelPlaceObjects.Init(path, true, true);
		PanelPlaceObjects.ButtonPivotAlign.Click += buttonPivotAlign_Click;
		_pivotActiveImage = Path.Combine(_properties.Paths.Settings, "ActivePivot.jpg");
		if (File.Exists(_pivotActiveImage))
		{
			using (FileStream stream = File.OpenRead(_pivotActiveImage))
			using (Image image = Image.FromStream(stream, useEmbeddedColorManagement: true))
			{
				// The image is copied into a new Bitmap because a GDI+ image read from a stream
				// needs that stream kept open; the copy lets both be disposed here.
				PanelPlaceObjects.ButtonPivotAlign.BackgroundImage = new Bitmap(image);
			}
		}
		// The tooltip shows the saved active-pivot title, or "Bottom-Center" when the ini file has
		// no value.
		string iniSetting = PanelPlaceObjects.GetIniSetting(PlaceObjectsPanel.Settings.ActivePivotTitle, "Bottom-Center");
		toolTip1.SetToolTip(PanelPlaceObjects.OverwritePivot, iniSetting);
		int height = PanelPlaceObjects.ButtonPivotAlign.Height;
		// Capping both dimensions at the current height keeps the pivot button square.
		PanelPlaceObjects.ButtonPivotAlign.MaximumSize = new Size(height, height);
		void InitMenu(AssignPathExplorerMenu menu)
		{
			menu.AddMenuCommands(assetListView.Plugin, assetListView);
			menu.Menu.Renderer = ColorTheme.GetToolStripRenderer();
			menu.Menu.BackColor = BackColor;
			menu.Menu.ForeColor = ForeColor;
			menu.excludeToolStripMenuItem.Visible = false;
			menu.Menu.ShowCheckMargin = menu.Menu.ShowImageMargin = false;
		}
		AssignPathExplorerMenu assignPathExplorerMenu = new AssignPathExplorerMenu();
		InitMenu(assignPathExplorerMenu);
	}

	private void MainForm_CategoryChanged(object sender, TabChangeEventArgs e)
	{
		// Without a tree view there is no category type to read settings for, so nothing is
		// updated.
		if (explorerListView.TreeView == null)
		{
			return;
		}
		UpdateGalleryPanel(ignoreIfSameType: true, GalleryPanelType.List);
		MaterialTree.LabelEdit = e.NewCategory == AssetCategory.Materials;
		bool panelVisible = _properties.Config.Properties.Interface.GetPanelVisible(explorerListView.TreeView.Type);
		OptionSplitterButton.Checked = panelVisible;
		SetOptionPanelVisibility(panelVisible);
		// The object placement toggle appears only for Models. Its saved visibility is restored
		// there, and in every other category the placement panel is hidden.
		ObjectPlaceSplitterButton.Visible = explorerListView.TreeView.Type == AssetCategory.Models;
		if (ObjectPlaceSplitterButton.Visible)
		{
			panelVisible = _properties.Config.Interface.ObjectPlacePanelVisible;
			ObjectPlaceSplitterButton.Checked = panelVisible;
			PanelPlaceParent.Visible = panelVisible;
		}
		else
		{
			PanelPlaceParent.Visible = false;
		}
		// The gallery list is given the new tree view before layout runs, and placeholder
		// visibility is updated last, once the panels have their final sizes.
		galleryListView.SetTreeView(explorerListView.TreeView);
		GalleryPanelSplit.Panel1.ResumeLayout(performLayout: false);
		GalleryPanelSplit.Panel2.ResumeLayout(performLayout: false);
		GalleryPanelSplit.Panel1.PerformLayout();
		GalleryPanelSplit.Panel2.PerformLayout();
		GalleryPanelSplit.PerformLayout();
		UpdatePlaceHoldersVisibility();
	}

	private void InitializeExplorerFilesList()
	{
		// In design mode the list view and tree are left unconfigured and no events are hooked.
		if (global::Prinotix.Forms.CustomControls.IsInDesignMode())
		{
			return;
		}
		MaterialTree.Dock = DockStyle.Fill;
		MaterialTree.Location = new Point(0, 0);
		MaterialTree.HideSelection = true;
		MaterialTree.Name = "MaterialTree";
		explorerListView.AllowDrop = true;
		explorerListView.ForeColor = Color.Black;
		explorerListView.Dock = DockStyle.Fill;
		explorerListView.BorderStyle = BorderStyle.None;
		explorerListView.AssetCategory = AssetCategory.Models;
		explorerListView.FullRowSelect = true;
		explorerListView.GridLines = true;
		explorerListView.HideSelection = false;
		explorerListView.ImageSize = 246;
		explorerListView.Location = new Point(0, 0);
		explorerListView.Name = "explorerListView";
		explorerListView.Text = "Prinotix";
		explorerListView.ShowItemToolTips = true;
		explorerListView.Size = new Size(581, 196);
		explorerListView.TabIndex = 0;
		explorerListView.TileSize = new Size(260, 267);
		explorerListView.UseCompatibleStateImageBehavior = false;
		ListViewColumn listViewColumn = new ListViewColumn(explorerListView);
		ListViewColumn listViewColumn2 = new ListViewColumn(explorerListView, ListColumnType.Type);
		ListViewColumn listViewColumn3 = new ListViewColumn(explorerListView, ListColumnType.Path);
		ListViewColumn listViewColumn4 = new ListViewColumn(explorerListView, ListColumnType.SizeOnDisk);
		ListViewColumn listViewColumn5 = new ListViewColumn(explorerListView, ListColumnType.ModifiedDate);
		listViewColumn.Width = 150;
		// The list has five columns: name, type, path, size on disk and modified date. The type
		// column is created but hidden, and items start sorted by name in ascending order.
		listViewColumn2.Visible = false;
		listViewColumn3.Width = 400;
		listViewColumn4.Name = "Size";
		listViewColumn4.Width = 50;
		listViewColumn5.Width = 50;
		explorerListView.Columns.AddRange(new ColumnHeader[5] { listViewColumn, listViewColumn2, listViewColumn3, listViewColumn4, listViewColumn5 });
		explorerListView.SortByColumn(listViewColumn, SortOrder.Ascending);
		explorerListView.BeforeNavigate += explorerListView_BeforeNavigate;
		explorerListView.OnClearItems += ExplorerListView_OnClearItems;
		explorerListView.ItemsSelectionCompleted += ExplorerListView_SelectionComplete;
		explorerListView.NavigationComplete += ExplorerListView_NavigationComplete;
		// Details is the fallback view. Only for MaxVersion 2013 or later is the saved view type
		// used and the selector shown; older versions hide the selector and force Details.
		MaterialViewType materialViewType = MaterialViewType.Details;
		if (Prinotix.MaxOps.MaxScript.MaxVersion >= 2013)
		{
			materialViewType = _properties.Config.Explorer.MaterialTreeViewType;
			this.materialViewType.Visible = true;
		}
		else
		{
			this.materialViewType.Visible = false;
		}
		foreach (ToolStripMenuItem item in this.materialViewType.DropDown.Items)
		{
			// Equals on the boxed enum matches only a Tag of the same enum type and value, so
			// items with other tags are never checked. Non-matching items are not unchecked here.
			// The matching item's image also becomes the drop-down button's icon.
			if (materialViewType.Equals(item.Tag))
			{
				item.Checked = true;
				this.materialViewType.Image = item.Image;
			}
		}
		MaterialTree.View = materialViewType;
	}
}
