/*
 * Provides the explorer toolbar's filter and color-label controls. UpdateModelsFilterDropDown
 * fills the model-extension dropdown from the configured extensions and puts proxy extensions in a
 * tri-state submenu, and UpdateModelsFilterAdditionalDropDown adds the other filter buttons and a
 * similarity slider, setting their checked state from the AssetFilters config. Clicks on extension
 * items write the choice back to the config, then either reload the folder or remove matching
 * items from the list. Color labels are read from and written to the customColors table as type-1
 * rows. AssignColor stores the chosen color on the selected items in filedata or materialdata.
 */
using Autodesk.Max;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using static Prinotix.Product.Plugin;
using Prinotix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Linq.Expressions;
using static VelroRen.Core.Helpers.DataRowExtensions;
using static Autodesk.Max.MaxsdkMaterialExtension;
using Autodesk.Max.Wrappers;
using static Prinotix.Manager.Forms.ColorGridControl;
using Prinotix.Drawing;
using ManagedServices;
using VelroRen.Core.Helpers;
using System.IO;
using System.Runtime.Versioning;
using static Prinotix.MaxOps.Scene;
using Prinotix.ImageStorage;
using Prinotix.MaxBindings.Plugin;
using Prinotix;
using System.Drawing.Drawing2D;
using static Prinotix.Helpers;
using Microsoft.Win32.SafeHandles;
using Prinotix.Thumbnail.Assimp;
using Prinotix.Manager.Assets;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using TextBoxFilter = Prinotix.Forms.TextBoxFilter;
    using Prinotix.Manager.Localization.Properties;
	public partial class ExplorerToolStrip : UserControl
	{
		private const string CHECK_ALL = "Check/Uncheck All";
		private const string DEFAULT_COLOR_NAME = "Default";
		private bool _checkChanging;
		private System.Windows.Forms.Timer _textUpdateTimer;
		private ToolStripButtonEx categoryMenuItem;
		private ToolStripButtonEx colorLabelMenuItem;
		private ToolStripButtonEx colorsMenuItem;
		private ToolStripSplitButtonEx similarObjectsMenuItem;
		private CancellationTokenSource _applyFiltersCts;
		/// <summary>
		/// Gives access to the config and the database, and every method below goes through it. It
		/// must be set before any of them runs.
		/// </summary>
		private PluginContext _properties;
		/// <summary>
		/// Created by UpdateModelsFilterDropDown and used by both click and opening handlers, so
		/// that method must run before either handler fires.
		/// </summary>
		private ToolStripMenuItem proxyMenuItem;
		private ToolStripTrackBar _aiFilterSimilaritySlider;
		private ToolStripLabel _aiFilterSimilarityHeader;
		private readonly Prinotix.Product.Plugin _plugin;
		private readonly UserCustomizeInterface _customizeInterface;
		private const int STANDART_MATERIAL_EDITOR_SLOTS = 24;
		private ToolStripSeparator _fileConditionSeparator;
		private ToolStripMenuItem _dateModifiedMenuItem;
		private ToolStripMenuItem _sizeMenuItem;
		private IContainer components;
		internal ToolStripEx ExplorerMenuStrip;
		internal ToolStripEx FilterModelsMenuStrip;
		private ToolStripSplitButtonEx modelsByExtensionsFilter;
		private ToolStripSplitButtonEx explorerTexturesFilter;
		private ToolStripMenuItem toolStripMenuItemEdit;
		private ContextMenuStripEx openFileDropDownSubMenu;
		internal ToolStripSplitButtonEx MergeObjectsToScene;
		private ToolStripMenuItemWithCommand merge_objects_with_dialog;
		private ToolStripSplitButtonEx replace_object_button;
		private ToolStripMenuItem replace_object_menuitem;
		private ToolStripMenuItem explorer_material_button;
		private ToolStripMenuItem explorer_place_mat_to_medit;
		private ToolStripMenuItem textures_to_selection;
		private ToolStripMenuItem textures_as_material_to_medit;
		private ToolStripMenuItem textures_as_textures_to_medit;
		private ToolStripMenuItem textures_settings;
		private ToolStripMenuItemWithCommand save_obj_mat_to_library;
		private ToolStripSeparator toolStripSeparator8;
		private ToolStripSeparator SeparatorTools;
		private ToolStripMenuItem saveMaterialsFromMaterialEditorToolStripMenuItem;
		private ContextMenuStripEx saveMaterialsFromMatEditorDropDown;
		private ToolStripMenuItem fromStandartMatEditorToolStripMenuItem;
		private ContextMenuStripEx saveMaterialsFromStandartMatEditorDropDown;
		private ToolStripMenuItem fromSlateMatEditorToolStripMenuItem;
		private ContextMenuStripEx saveMaterialsFromSlateMatEditorDropDown;
		private ToolStripSplitButtonEx explorer_IES_button;
		private ToolStripMenuItem replace_object_with_IES;
		private ToolStripSplitButtonEx SaveExportSelectedItem;
		private ToolStripMenuItem update_selected_file_menuitem;
		internal TextBoxFilter TextBoxFilter;
		private ToolTipAdvanced toolTip1;
		private ToolStripButton MassRenameItem;
		private ToolStripButton MassConvertImagesItem;
		private ToolStripButton explorer_refresh;
		internal Prinotix.Forms.Label FilterOptionsButton;
		internal ContextMenuStripEx FilterMenu;
		internal ToolStripMenuItem MenuItemFilter_AiFilter;
		internal ToolStripMenuItem MenuItemFilter_AiLanguage;
		internal ToolStripSeparator toolStripSeparatorAiFilter;
		private ToolStripMenuItem MenuItemFilter_And;
		private ToolStripMenuItem MenuItemFilter_Or;
		private ToolStripMenuItem MenuItemFilter_SimpleRegex;
		private ToolStripMenuItem MenuItemFilter_Regex;
		internal ToolStripSeparator toolStripSeparatorFilterSimilar;
		private ToolStripMenuItemWithCommand filterSimilarByColorMenuItem;
		private ToolStripMenuItem clearFilterByColor;
		private ToolStripSeparator toolStripSeparatorFilters;
		private ToolStripMenuItemWithCommand filterSimilarObjectsMenuItem;
		private ToolStripMenuItem clearFilterByObjects;
		private ToolStripSeparator toolStripSeparatorSearchOptions;
		internal ToolStripSeparator toolStripSeparatorSearchOptionsRecent;
		internal ToolStripMenuItem MenuItemFilterRecent;
		private ToolStripMenuItem MenuItemFilter_FileName;
		private ToolStripMenuItem MenuItemFilter_Directory;
		private ToolStripMenuItem MenuItemFilter_Comments;
		private ToolStripMenuItem MenuItemFilter_Category;

		/// <summary>
		/// Color.Empty, the color of the "Default" entry, gives 0 from ToArgb, so choosing Default
		/// stores a label of 0 on the selected items.
		/// </summary>
		public void AssignColor(Color color)
		{
			this.UpdateColorLabels(color.ToArgb());
		}

		/// <summary>
		/// Menu item Text is the lowercased extension, while Name keeps the config's casing. The
		/// click handler writes back using Text.
		/// </summary>
		private void UpdateModelsFilterDropDown()
		{
			Dictionary<string, bool> extensions = this._properties.Config.Extensions.GetExtensions(AssetCategory.Models);
			Dictionary<string, bool>.KeyCollection keys = extensions.Keys;
			this.proxyMenuItem = new ToolStripMenuItem("Proxy")
			{
				CheckOnClick = false,
				Name = "Proxy"
			};
			foreach (string extension in keys)
			{
				ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(extension.ToLowerInvariant())
				{
					Checked = (extensions.ContainsKey(extension) && extensions[extension]),
					CheckOnClick = false,
					ShortcutKeyDisplayString = ItemDescription.GetFileDescription(extension),
					Name = extension
				};
				// Proxy extensions go into the proxy submenu, and all other extensions go straight
				// into the main dropdown.
				if (ListExtensions.Contains(PluginManager.ProxyExtensions, extension, true))
				{
					this.proxyMenuItem.DropDownItems.Add(toolStripMenuItem);
				}
				else
				{
					this.modelsByExtensionsFilter.DropDownItems.Add(toolStripMenuItem);
				}
			}
			// The proxy block is added only when at least one proxy extension exists. Inserting at
			// positions 2 to 4 needs at least two items already in the dropdown, otherwise Insert
			// throws.
			if (this.proxyMenuItem.DropDownItems.Count > 0)
			{
				// Keeps the submenu open so several proxy formats can be toggled in one visit.
				this.proxyMenuItem.DropDown.AutoClose = false;
				this.modelsByExtensionsFilter.DropDownItems.Insert(2, new ToolStripSeparator());
				this.modelsByExtensionsFilter.DropDownItems.Insert(3, this.proxyMenuItem);
				this.modelsByExtensionsFilter.DropDownItems.Insert(4, new ToolStripSeparator());
				// Submenu clicks go through the same handler, which tells parent and child clicks
				// apart by comparing against proxyMenuItem.
				this.proxyMenuItem.DropDownItemClicked += this.modelsFilter_DropDownItemClicked;
			}
			// The Edit entry always sits last, after a separator. The click handler returns early
			// for it, so it only runs its own Click handler.
			this.modelsByExtensionsFilter.DropDownItems.AddRange(new ToolStripItem[]
			{
				new ToolStripSeparator(),
				this.toolStripMenuItemEdit
			});
			this.toolStripMenuItemEdit.Click += this.toolStripMenuItemEdit_Click;
			this.modelsByExtensionsFilter.CloseByItemClick = false;
			this.modelsByExtensionsFilter.AdditionalArrowMode = true;
			this.modelsByExtensionsFilter.DropDownItemClicked += this.modelsFilter_DropDownItemClicked;
			// Before each opening, the proxy parent's tri-state is recomputed from its children.
			this.modelsByExtensionsFilter.DropDownOpening += this.ModelsFilterDropDown_DropDownOpening;
		}

		private void UpdateModelsFilterAdditionalDropDown()
		{

			Color accentColor = ThemeColors.AccentColor;
			// Version's checked image gets the accent tint and then a brightness lift (saturation
			// 1.05, brightness 1.25). The other buttons only get the tint.
			ToolStripSplitButtonEx versionMenuItem = this.CreateFilterMenuItem(AssetFilter.Version, ImageResources.filter_version, 8);
			Image image = Prinotix.Drawing.ImageUtils.ChangeColorPreserveTone(versionMenuItem.Image, accentColor, true);
			Prinotix.Drawing.ImageUtils.ChangeSaturationBrightness(image, 1.05f, 1.25f);
			versionMenuItem.CheckedImage = image;
			ToolStripSplitButtonEx rendererMenuItem = this.CreateFilterMenuItem(AssetFilter.Renderer, ImageResources.filter_renderer, 6);
			rendererMenuItem.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(rendererMenuItem.Image, accentColor, true);
			ToolStripSplitButtonEx textureDimsFilter = this.CreateFilterMenuItem(AssetFilter.Preview, ImageResources.filter_preview, 6);
			textureDimsFilter.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(textureDimsFilter.Image, accentColor, true);
			ToolStripSplitButtonEx textureMapTypeFilter = this.CreateFilterMenuItem(AssetFilter.Description, ImageResources.filter_description, 6);
			textureMapTypeFilter.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(textureMapTypeFilter.Image, accentColor, true);
			ToolStripButtonEx filterMenuItemIsolate = this.CreateFilterMenuItemEx(AssetFilter.IsolateSelection, ImageResources.filter_isolate, 6);
			filterMenuItemIsolate.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(filterMenuItemIsolate.Image, accentColor, true);
			filterMenuItemIsolate.CheckedChanged += this.ButtonIsolate_CheckedChanged;
			this.FilterModelsMenuStrip.Items.Add(new ToolStripSeparator());

			this.categoryMenuItem = this.CreateFilterMenuItemEx(AssetFilter.Categories, ImageResources.filter_category, 6);
			this.categoryMenuItem.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(this.categoryMenuItem.Image, accentColor, true);
			this.categoryMenuItem.CheckOnClick = false;
			this.categoryMenuItem.ToolTipText = "Filter By " + AssetFilter.Categories.GetDescription();

			// Color-label and colors buttons share AssetFilter.Color. They differ by click handler
			// and by config flag, EnableFilterColorLabels versus EnableFilterColors.
			this.colorLabelMenuItem = this.CreateFilterMenuItemEx(AssetFilter.Color, ImageResources.filter_color_label_gray, 6);
			this.colorLabelMenuItem.HoverImage = (this.colorLabelMenuItem.CheckedImage = ImageResources.filter_color_label);
			this.colorLabelMenuItem.CheckOnClick = false;
			this.colorLabelMenuItem.ToolTipText = "Filter By " + AssetFilter.Color.GetDescription();

			this.colorsMenuItem = this.CreateFilterMenuItemEx(AssetFilter.Color, Prinotix.Resources.ImageResources.gallery_view2, 6);
			this.colorsMenuItem.HoverImage = (this.colorsMenuItem.CheckedImage = Prinotix.Resources.ImageResources.filter_colors);
			this.colorsMenuItem.CheckOnClick = false;
			this.colorsMenuItem.ToolTipText = "Filter By " + AssetFilter.Color.GetDescription();

			this.similarObjectsMenuItem = this.CreateFilterMenuItem(AssetFilter.Embedding, ImageResources.similar_objects, 6);
			// Detaches the generic dropdown-click and checked-change handlers, if they are
			// attached. Detaching a handler that is not subscribed does nothing. The
			// similar-objects button then uses the ButtonClick and FilterDropDown_ItemClicked
			// wiring further down.
			this.similarObjectsMenuItem.DropDownItemClicked -= this.FilterAdditional_DropDownItemClicked;
			this.similarObjectsMenuItem.CheckedChanged -= this.ButtonFilter_CheckedChanged;
			ToolStripItem clearSimilarityItem = this.similarObjectsMenuItem.DropDown.Items.Add(Prinotix.Manager.Localization.Properties.Resources.ExplorerToolStrip_ClearSimilarityFilter);
			// The slider works in whole percent from 20 to 100. A FilterMinSimilarity of 0.75
			// gives 75, and the cast truncates fractions, so 0.759 becomes 75. The initializer
			// assigns in the written order, so Minimum and Maximum are set before Value.
			ToolStripTrackBar simThreshold = new ToolStripTrackBar
			{
				AutoSize = false,
				Name = "SimilarityThreshold",
				Size = new Size(140, 18),
				Minimum = 20,
				Maximum = 100,
				SmallChange = 1,
				LargeChange = 5,
				TickStyle = TickStyle.None,
				Value = (int)(FilterSimilarObjects.FilterMinSimilarity * 100f)
			};
			// Changes take effect through ValueCommitted and MouseUp, not on every tick while
			// dragging.
			simThreshold.ValueCommitted += this.SimilarityThreshold_ValueCommitted;
			simThreshold.MouseUp += this.SimilarityThreshold_MouseUp;
			this.similarObjectsMenuItem.DropDown.Items.Add(simThreshold);
			this.similarObjectsMenuItem.CheckedImage = Prinotix.Drawing.ImageUtils.ChangeColor(this.similarObjectsMenuItem.Image, accentColor, true);
			this.similarObjectsMenuItem.CheckOnClick = false;
			this.similarObjectsMenuItem.AdditionalArrowMode = false;
			this.toolTip1.SetToolTip(this.similarObjectsMenuItem, "Filter " + AssetFilter.Embedding.GetDescription());
			this.toolTip1.SetToolTip(simThreshold, Prinotix.Manager.Localization.Properties.Resources.ExplorerToolStrip_SimilarityThresholdTooltip);
			this.colorLabelMenuItem.Click += this.filterColorLabelButton_Click;
			// Each button's checked state comes from the persisted AssetFilters config, so the
			// toolbar matches the saved filter state at startup.
			this.colorLabelMenuItem.Checked = this._properties.Config.AssetFilters.EnableFilterColorLabels;
			this.categoryMenuItem.Click += this.filterCategoryButton_Click;
			this.categoryMenuItem.Checked = this._properties.Config.AssetFilters.IsFilterEnabled(AssetFilter.Categories);

			this.colorsMenuItem.Click += this.colorButton_Click;
			this.colorsMenuItem.Checked = this._properties.Config.AssetFilters.EnableFilterColors;
			this.similarObjectsMenuItem.ButtonClick += this.filterSimilarObjectsMenuItem_Click;
			this.similarObjectsMenuItem.DropDownItemClicked += this.FilterDropDown_ItemClicked;
			this.similarObjectsMenuItem.DropDown.Close();
			this.similarObjectsMenuItem.Checked = this._properties.Config.AssetFilters.FilterSimilarObjects;
			this.UpdateDimensionsFilterButton();
			this.UpdateSizeFilterTooltip();
			// Starts at Ignore, so if no radio item comes back checked, the button shows the
			// Ignore state.
			FilterHas filterHas = FilterHas.Ignore;
			// All FilterHas values in reverse declaration order, without Any. The same list is
			// reused for the Preview and Description radio groups.
			List<FilterHas> sizes = Enum.GetValues(typeof(FilterHas)).Cast<FilterHas>().Reverse<FilterHas>().ToList<FilterHas>();
			sizes.Remove(FilterHas.Any);
			foreach (FilterHas dimensions in sizes)
			{
				RadioToolStripMenuItem item = this.CreateFilterMenuItem(AssetFilter.Preview, dimensions, "Preview");
				if (item != null)
				{
					textureDimsFilter.DropDownItems.Add(item);
					if (item.Checked)
					{
						// If more than one item were checked, the last one in the reversed order
						// would decide the button state.
						filterHas = dimensions;
					}
				}
			}
			this.UpdateFilterButton(textureDimsFilter, filterHas);
			// Reset before the Description pass so the Preview result does not carry over.
			filterHas = FilterHas.Ignore;
			foreach (FilterHas dimensions in sizes)
			{
				RadioToolStripMenuItem item = this.CreateFilterMenuItem(AssetFilter.Description, dimensions, "Description");
				if (item != null)
				{
					textureMapTypeFilter.DropDownItems.Add(item);
					if (item.Checked)
					{
						filterHas = dimensions;
					}
				}
			}
			this.UpdateFilterButton(textureMapTypeFilter, filterHas);

			// Removing before adding keeps this control on the static event at most once, even if
			// this method runs again. The static event also keeps a reference to the control.
			AssetFilters.OnFiltersChanged -= this.AssetFilters_OnFiltersChanged;
			AssetFilters.OnFiltersChanged += this.AssetFilters_OnFiltersChanged;
		}
		/// <summary>
		/// The query keeps, for each distinct Color value among type-1 rows, only the row with the
		/// lowest ID, so one color never appears twice. Rows are then also de-duplicated by name,
		/// ignoring case. For example, rows "Red" and "red" with different colors keep only the
		/// first one read.
		/// </summary>
		public List<ColorGridControl.ColorData> GetColorLabels(bool defaultColors = false)
		{
			string commandText = string.Format("SELECT * FROM {0} WHERE {1}={2} AND {3} IN (SELECT MIN({4}) FROM {5} WHERE {6}={7} GROUP BY {8})", new object[]
			{
				Tables.customColors,
				Column.Type,
				1,
				Column.ID,
				Column.ID,
				Tables.customColors,
				Column.Type,
				1,
				Column.Color
			});
			DataTable colors = this._properties.DataBase.GetDbService().DbConnector.GetTable(commandText);
			List<ColorGridControl.ColorData> colorsDatas = null;
			// When defaultColors is true, or there are no stored rows, the built-in
			// ColorLabelDefaults list is returned instead. The query still runs in that case.
			if (!defaultColors && colors != null && colors.Rows.Count > 0)
			{
				colorsDatas = new List<ColorGridControl.ColorData>();
				using (colors)
				{
					foreach (DataRow row in colors.Rows)
					{
						string name = row.Field<string>(Column.Name);
						// The stored value is a long holding the ARGB int written by UpdateColors.
						// The cast back to int restores the original signed ARGB, for example
						// -65536 for opaque red.
						Color color = Color.FromArgb((int)row.FieldConvert<long>(Column.Color).Value);
						// Skips blank names and the "Default" name, because a Default entry with
						// Color.Empty is appended last in either case.
						if (!string.IsNullOrWhiteSpace(name) && name != "Default" && !color.IsEmpty && !colorsDatas.Any((ColorGridControl.ColorData col) => col.Name.EqualsIgnoreCase(name)))
						{
							colorsDatas.Add(new ColorGridControl.ColorData(name, color));
						}
					}
				}
				if (colorsDatas.Count > 0)
				{
					colorsDatas.Add(new ColorGridControl.ColorData("Default", Color.Empty));
				}
			}
			List<ColorGridControl.ColorData> result;
			// Also covers the case where rows exist but all are filtered out, which falls back to
			// the defaults.
			if (colorsDatas == null || colorsDatas.Count == 0)
			{
				result = ColorLabelDefaults.Labels.Select(((string, Color) l) => new ColorGridControl.ColorData(l.Item1, l.Item2)).Append(new ColorGridControl.ColorData("Default", Color.Empty)).ToList();
			}
			else
			{
				result = colorsDatas;
			}
			return result;
		}

		/// <summary>
		/// Replaces every type-1 color row in one command: a DELETE, then a single multi-row
		/// INSERT. A null or empty list only deletes, so the next GetColorLabels falls back to the
		/// defaults.
		/// </summary>
		internal void UpdateColors(List<ColorGridControl.ColorData> colors)
		{
			StringBuilder cmd = new StringBuilder(string.Format("DELETE FROM {0} WHERE {1}={2};", Tables.customColors, Column.Type, 1));
			List<DbParameter> parameters = new List<DbParameter>();
			if (colors != null && colors.Count > 0)
			{
				cmd.Append(string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES ", new object[]
				{
					Tables.customColors,
					Column.Color,
					Column.Name,
					Column.Type
				}));
				bool firstTime = true;
				int i = 0;
				foreach (ColorGridControl.ColorData col in colors)
				{
					// Comma goes before each tuple except the first, giving "(c0, @Name0, 1),(c1,
					// @Name1, 1)".
					if (!firstTime)
					{
						cmd.Append(',');
					}
					firstTime = false;
					// Colors are written into the SQL as integers, while names are bound as
					// numbered parameters, one per entry, built as "@" plus Column.Name plus the
					// index.
					string colorName = string.Format("@{0}{1}", Column.Name, i);
					int color = col.Color.ToArgb();
					parameters.Add(this._properties.DataBase.GetDbService().DbConnector.GetDbParameter(string.Format("@{0}{1}", Column.Name, i), col.Name));
					// A Default entry (Color.Empty) is saved with color 0. GetColorLabels drops it
					// by name when reading and appends it again.
					cmd.Append(string.Format("({0}, {1}, {2})", color, colorName, 1));
					i++;
				}
				cmd.AppendLine(";");
			}
			this._properties.DataBase.GetDbService().DbConnector.UpdateTable(cmd.ToString(), parameters, true, -1);
		}

		/// <summary>
		/// True only for a boxed Color equal to Color.Empty, the Default label. Any other tag,
		/// including null, gives false.
		/// </summary>
		private static bool IsDefaultColor(object tag)
		{
			bool result;
			if (tag is Color)
			{
				Color color = (Color)tag;
				result = color.IsEmpty;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Iterates over a snapshot of the selection so the selection can change during the loop.
		/// Items that already have this color are skipped and write nothing.
		/// </summary>
		private void UpdateColorLabels(int color)
		{
			bool needRefresh = false;
			foreach (ListItemBase listItem in this.MainForm.ExplorerFilesList.SelectedShellItems.ToArray())
			{
				if (listItem.ItemData.ColorLabel != color)
				{
					listItem.ItemData.ColorLabel = color;
					IDataBaseItem dataBaseItem = listItem as IDataBaseItem;
					if (dataBaseItem != null)
					{
						long? dataIndex = dataBaseItem.DbIndex;
						Tables table;
						MaterialListItem materialItem;
						// For materials, the row is looked up by the material's custom attribute.
						// If no row exists, the material is added under the current folder and
						// looked up again. CurrentNode may not be a FolderBase, and then null is
						// passed.
						if ((materialItem = (dataBaseItem as MaterialListItem)) != null)
						{
							table = Tables.materialdata;
							dataIndex = this._properties.DataBase.GetDbService().GetMaterialDataItemID(materialItem.MaterialInfo.CustAttrib);
							if (dataIndex == null)
							{
								FolderBase folder = (this.MainForm.ExplorerFilesList.CurrentNode as FolderBase);
								this._properties.DataBase.AddMaterials(new MaterialListItem[]
								{
									materialItem
								}, folder, Renderers.MeditRend);
								dataIndex = this._properties.DataBase.GetDbService().GetMaterialDataItemID(materialItem.MaterialInfo.CustAttrib);
							}
						}
						else
						{
							table = Tables.filedata;
							// Lifted comparison: a null DbIndex gives false here. So only a stored
							// index of zero or less creates a new filedata row, and a null index
							// leaves dataIndex null and skips the write.
							if (dataBaseItem.DbIndex <= 0L)
							{
								dataIndex = this._properties.DataBase.AddFile(listItem.Name, null, 0);
							}
						}
						if (dataIndex != null)
						{
							this._properties.DataBase.AddItemData<int>(dataIndex, table, Column.ColorLabel, color);
						}
					}
					// Set even for items with no database row, because their in-memory label still
					// changed.
					needRefresh = true;
				}
			}
			if (needRefresh)
			{
				this.MainForm.StatusDataPanel.UpdateData();
			}
			// The list is repainted on every call, but the status panel is updated only when at
			// least one label changed.
			this.MainForm.ExplorerFilesList.Refresh();
		}

		private void modelsFilter_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			bool removeDefault = e.ClickedItem == this.toolStripMenuItemEdit;
			ToolStripMenuItem filterItem;
			// Ignores the Edit entry and anything that is not a menu item, such as separators.
			if (removeDefault || (filterItem = (e.ClickedItem as ToolStripMenuItem)) == null)
			{
				return;
			}
			List<string> extensions = new List<string>();
			if (this.proxyMenuItem == e.ClickedItem)
			{
				// Clicking the proxy parent when it is unchecked or indeterminate checks all proxy
				// formats. Clicking it when fully checked unchecks them all.
				if (this.proxyMenuItem.CheckState != CheckState.Checked)
				{
					filterItem.Checked = true;
				}
				else
				{
					filterItem.Checked = false;
				}
				// Every child follows the parent, and all their extensions are collected so they
				// are saved and filtered together.
				foreach (ToolStripMenuItem item in this.proxyMenuItem.DropDownItems)
				{
					item.Checked = this.proxyMenuItem.Checked;
					extensions.Add(item.Text);
				}
				this.ModelsFilterDropDown_DropDownOpening(sender, e);
			}
			else
			{
				// A single format toggles on its own. If it lives in the proxy submenu, the
				// parent's tri-state is recomputed right away.
				filterItem.Checked = !filterItem.Checked;
				extensions.Add(filterItem.Text);
				if (filterItem.OwnerItem == this.proxyMenuItem)
				{
					this.ModelsFilterDropDown_DropDownOpening(sender, e);
				}
			}
			foreach (string extension in extensions)
			{
				// Each collected extension is saved with the new state of the clicked item. For a
				// parent click, that is the state just given to all children.
				this._properties.Config.Extensions.AddExtension(extension, filterItem.Checked, AssetCategory.Models);
			}
			this.SaveModelsExtensions();
			// Enabling a format reloads the folder so the newly included files appear. Disabling
			// removes matching items from the current list without rescanning.
			if (filterItem.Checked)
			{
				this.MainForm.RefreshFolder(false, true);
			}
			else
			{
				if (this.MainForm.ExplorerFilesList != null)
				{
					List<ListViewItem> removeItems = new List<ListViewItem>();
					foreach (ListItemBase listItem in this.MainForm.ExplorerFilesList.GetAllItems(false).ToList<ListItemBase>())
					{
						if (listItem != null)
						{
							// A case-insensitive suffix match on the item name against every
							// collected extension. Unchecking the proxy parent therefore removes
							// items for every proxy format at once.
							if (extensions.Any((string ext) => listItem.Name.EndsIgnoreCase(ext)))
							{
								removeItems.Add(listItem);
							}
						}
					}
					// Removals are grouped between BeginUpdate and EndUpdate so the list is
					// redrawn once.
					this.MainForm.ExplorerFilesList.BeginUpdate();
					this.MainForm.ExplorerFilesList.Items.Remove(removeItems.ToArray(), true, false);
					this.MainForm.ExplorerFilesList.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Tri-state rule: all children checked gives Checked, some gives Indeterminate, none gives
		/// Unchecked. With no children the loop never clears allChecked, so the result is Checked.
		/// </summary>
		private void ModelsFilterDropDown_DropDownOpening(object sender, EventArgs e)
		{
			bool allChecked = true;
			bool hasChecked = false;
			foreach (ToolStripMenuItem item in this.proxyMenuItem.DropDownItems)
			{
				if (!item.Checked)
				{
					allChecked = false;
				}
				else
				{
					hasChecked = true;
				}
			}
			if (allChecked)
			{
				this.proxyMenuItem.CheckState = CheckState.Checked;
			}
			else
			{
				if (hasChecked)
				{
					this.proxyMenuItem.CheckState = CheckState.Indeterminate;
				}
				else
				{
					this.proxyMenuItem.CheckState = CheckState.Unchecked;
				}
			}
			// Forces a repaint so the new state shows while the dropdown stays open.
			this.proxyMenuItem.Invalidate();
		}
	}
}
