/*
 * Builds and wires the status panel at run time. The constructor creates the designer controls and
 * applies localized text. Outside design mode it configures four section panels (object
 * categories, materials, color labels and colors), along with their context menus, sort options
 * and tooltips, and subscribes to theme, filter and locale events. Scroll helpers need a window
 * handle, so they are built in a HandleCreated handler and stored by StatusPanel.
 * UpdateFilePropsHeader sets the header text according to the current tree type.
 */
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus.Controls;
using Prinotix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
	using Resources = Prinotix.Manager.Localization.Properties.Resources;

	public partial class StatusData : UserControl
	{
		private readonly Dictionary<Control, Padding> _columnMargins = new Dictionary<Control, Padding>();

		/// <summary>
		/// Starts at -1, which no real item count can equal, so the first comparison against an
		/// actual count finds a difference.
		/// </summary>
		private int _libraryBitmapsItemsCount = -1;
		private long _lastcheckTime = -1L;
		/// <summary>
		/// Starts at long.MinValue, the smallest possible long, rather than at zero.
		/// </summary>
		private long _cachedAggItemsSig = -9223372036854775808L;
		private int _cacheItemsNum = -1;
		/// <summary>
		/// Checkbox size for the color label lists. The colors panel lists use this value plus 4,
		/// so 10 becomes 14.
		/// </summary>
		private int _colorCheckboxSize = 10;
		private int _cachedColorsItemCount = -1;
		private int _cachedColorsTotalCount = -1;
		/// <summary>
		/// The color search form reads this list through a lambda that calls ToList at the moment
		/// it is invoked. The form therefore gets a copy of the current contents, not the list
		/// itself.
		/// </summary>
		private List<FileColorInfo> _activeColors = new List<FileColorInfo>();
		private List<(string Name, Color Color)> _activeSearchColorLabels = new List<(string Name, Color Color)>();
		public StatusData()
		{
			// InitializeComponent must run first, because every step below touches controls it
			// creates. ApplyLocalization runs again later whenever the locale changes.
			this.InitializeComponent();
			this.ApplyLocalization();
			// In the designer, the constructor stops here, so no event subscriptions, resource
			// images or data objects are set up there.
			if (base.DesignMode || CustomControls.IsInDesignMode())
			{
				return;
			}
			// Captures the designer width before ScaleControls runs in the HandleCreated handler
			// below.
			this.panelMinimumWidth = this.panelFileInfo.Width;
			this.StatusLocation.ImageAlign = ContentAlignment.BottomCenter;
			this.StatusLocation.Image = ImageResources.arrow_down;
			this.ShowCache = false;
			this.StatusLocation.ForeColorChanged += this.StatusLocation_ForeColorChanged;
			ColorTheme.ThemeChanged += this.ColorTheme_ThemeChanged;
			this.VisibleChanged += this.StatusData_VisibleChanged;
			this.ParentChanged += this.StatusData_ParentChanged;
			this.locationMenu.ItemClicked += this.LocationMenu_ItemClicked;
			this.locationMenu.Opening += this.LocationMenu_Opening;
			ColorTheme.SetColor(this.locationMenu, false);

		    // One default data object per file kind, each built with a null argument and kept in
		    // its own field.
		    this.defaultAssetData = new AssetDataFile(null);
			this.defaultMaxData = new MaxDataFile(null);
			this.defaultProxyData = new ProxyDataFile(null);
			this.defaultModelData = new ModelDataFile(null);
			this.defaultVrscanData = new VrscanDataFile(null);
			this.defaultMaterialData = new MaterialDataFile(null);
			this.defaultTextureData = new TextureDataFile(null);
			this.defaultIesData = new IesDataFile(null);

			// Runs each time the window handle is created, so _scrollHelpers is replaced with
			// fresh helpers if the handle is recreated. Until the first handle exists, this
			// constructor leaves the dictionary unset.
			base.HandleCreated += delegate(object sender, EventArgs e)
			{
				this.ScaleControls();
				Color scrollHelperColor = ThemeColors.ScrollHelperColor;
				// The scroll margin is the indicator width plus 2, so 3 gives a 5-pixel margin
				// that leaves a 2-pixel gap beside the indicator.
				int indicatorWidth = 3;
				this.categoriesSectionPanel.SetScrollMargin(indicatorWidth + 2);
				// Each helper attaches to its panel's ScrollContentPanel with a vertical
				// orientation. All four share the same theme indicator color.
				ScrollHelper categoriesScrollHelper = new ScrollHelper(this.categoriesSectionPanel.ScrollContentPanel, indicatorWidth, ScrollOrientation.VerticalScroll, true)
				{
					IndicatorColor = scrollHelperColor
				};
				this.materialsSectionPanel.SetScrollMargin(indicatorWidth + 2);
				ScrollHelper materialsScrollHelper = new ScrollHelper(this.materialsSectionPanel.ScrollContentPanel, indicatorWidth, ScrollOrientation.VerticalScroll, true)
				{
					IndicatorColor = scrollHelperColor
				};
				this.colorLabelsSectionPanel.SetScrollMargin(indicatorWidth + 2);
				ScrollHelper colorLabelsScrollHelper = new ScrollHelper(this.colorLabelsSectionPanel.ScrollContentPanel, indicatorWidth, ScrollOrientation.VerticalScroll, true)
				{
					IndicatorColor = scrollHelperColor
				};
				this.colorsSectionPanel.SetScrollMargin(indicatorWidth + 2);
				ScrollHelper colorsScrollHelper = new ScrollHelper(this.colorsSectionPanel.ScrollContentPanel, indicatorWidth, ScrollOrientation.VerticalScroll, true)
				{
					IndicatorColor = scrollHelperColor
				};
				// Keyed by StatusPanel so that code elsewhere can find the helper belonging to a
				// given section.
				this._scrollHelpers = new Dictionary<StatusData.StatusPanel, ScrollHelper>
				{
					{
						StatusData.StatusPanel.Categories,
						categoriesScrollHelper
					},
					{
						StatusData.StatusPanel.Materials,
						materialsScrollHelper
					},
					{
						StatusData.StatusPanel.ColorLabels,
						colorLabelsScrollHelper
					},
					{
						StatusData.StatusPanel.Colors,
						colorsScrollHelper
					}
				};
			};
			// Of the four panels, categories is the only one configured with true as the second
			// argument. It is also the only one whose FilterOptionsLabel gets a context menu and a
			// click handler here.
			this.categoriesSectionPanel.Configure(Resources.StatusData_PanelCategories, true, true, true, this._toolTip);
			this.categoriesSectionPanel.TitleSelection = string.Empty;
			this.categoriesSectionPanel.TitleLabel.ForeHoverColor = ColorTheme.GetLinkColor();
			// A left click on the title goes to ApplyButton_Click, the same handler used for each
			// panel's title. A right click opens the panel's context menu.
			this.categoriesSectionPanel.TitleLabel.MouseClick += this.ApplyButton_Click;
			this.categoriesSectionPanel.TitleLabel.ContextMenuStrip = this.menuObjectCategories;
			this.categoriesSectionPanel.FilterOptionsLabel.ContextMenuStrip = this.menuFilterOptions;
			this.categoriesSectionPanel.FilterOptionsLabel.MouseClick += this.ApplyButton_Click;
			this.categoriesSectionPanel.SelectionRowClicked += this.SelectionCatsLabel_Click;
			this.categoriesSectionPanel.FiltersRowClicked += this.FiltersCatsLabel_Click;
			this.categoriesSectionPanel.GeneralList.ItemContextMenu = this.menuObjectCategories;
			// The local font keeps the original font, while the list receives an italic copy of
			// it. The materials and color labels general lists reuse that same italic Font
			// instance.
			Font font = this.categoriesSectionPanel.GeneralList.Font;
			this.categoriesSectionPanel.GeneralList.Font = new Font(font.FontFamily, font.Size, FontStyle.Italic, font.Unit, font.GdiCharSet);
			this.filterCatsMenuItem.DropDownItemClicked += this.OnFilterCatsMenuItemOnDropDownItemClicked;
			this.filterCatsMenuItem.DropDownOpening += this.OnFilterCatsMenuItemOnDropDownOpening;
			this.filterHasCategories.Click += this.OnFilterHasCategoriesOnClick;
			this.filterNoCategories.Click += this.OnFilterNoCategoriesOnClick;
			// Copies non-blank item tooltips into _toolTip. The same copy is repeated for the
			// color filter options, the object categories menu and the material categories menu.
			foreach (ToolStripItem toolStripItem in this.filterCatsMenuItem.DropDownItems)
			{
				if (!string.IsNullOrWhiteSpace(toolStripItem.ToolTipText))
				{
					this._toolTip.SetToolTip(toolStripItem, toolStripItem.ToolTipText);
				}
			}
			this.materialsSectionPanel.Configure(Resources.StatusData_PanelMaterials, false, true, true, this._toolTip);
			this.materialsSectionPanel.TitleSelection = string.Empty;
			this.materialsSectionPanel.TitleLabel.ForeHoverColor = ColorTheme.GetLinkColor();
			this.materialsSectionPanel.TitleLabel.MouseClick += this.ApplyButton_Click;
			this.materialsSectionPanel.TitleLabel.ContextMenuStrip = this.menuMaterialCategories;
			this.materialsSectionPanel.SelectionRowClicked += this.SelectionMatsLabel_Click;
			this.materialsSectionPanel.FiltersRowClicked += this.FiltersMatsLabel_Click;
			this.materialsSectionPanel.GeneralList.ItemContextMenu = this.menuMaterialCategories;
			this.materialsSectionPanel.GeneralList.Font = this.categoriesSectionPanel.GeneralList.Font;
			this.colorLabelsSectionPanel.Configure(Resources.StatusData_PanelLabels, false, true, true, this._toolTip);
			this.colorLabelsSectionPanel.TitleSelection = string.Empty;
			this.colorLabelsSectionPanel.SelectionRowClicked += this.SelectionColorLabelsLabel_Click;
			this.colorLabelsSectionPanel.FiltersRowClicked += this.FiltersColorLabelsLabel_Click;
			this.colorLabelsSectionPanel.TitleLabel.ForeHoverColor = ColorTheme.GetLinkColor();
			this.colorLabelsSectionPanel.TitleLabel.MouseClick += this.ApplyButton_Click;
			this.colorLabelsSectionPanel.TitleLabel.ContextMenuStrip = this.menuColorLabels;
			this.colorLabelsSectionPanel.CurrentList.HeaderText = Resources.Common_CurrentColon;
			// The top padding uses the original font's height plus 6, which leaves room for the
			// header text. For example, a font height of 13 gives 19.
			this.colorLabelsSectionPanel.CurrentList.Padding = new Padding(0, font.Height + 6, 0, 0);
			this.colorLabelsSectionPanel.CurrentList.BottomSeparator = true;
			this.colorLabelsSectionPanel.CurrentList.FillLine = true;
			this.colorLabelsSectionPanel.CurrentList.FillWidth = true;
			this.colorLabelsSectionPanel.CurrentList.CheckboxSize = this._colorCheckboxSize;
			this.colorLabelsSectionPanel.GeneralList.HeaderText = Resources.Common_GeneralColon;
			this.colorLabelsSectionPanel.GeneralList.ItemContextMenu = this.menuColorLabels;
			this.colorLabelsSectionPanel.GeneralList.Font = this.categoriesSectionPanel.GeneralList.Font;
			// Padding is a struct, so the general list gets its own copy of the current list's
			// padding value.
			this.colorLabelsSectionPanel.GeneralList.Padding = this.colorLabelsSectionPanel.CurrentList.Padding;
			this.colorLabelsSectionPanel.GeneralList.FillLine = true;
			this.colorLabelsSectionPanel.GeneralList.FillWidth = true;
			this.colorLabelsSectionPanel.GeneralList.CheckboxSize = this._colorCheckboxSize;
			this.colorsSectionPanel.Configure(Resources.StatusData_PanelColors, false, true, true, this._toolTip);
			this.colorsSectionPanel.TitleSelection = string.Empty;
			this.colorsSectionPanel.TitleLabel.ForeHoverColor = ColorTheme.GetLinkColor();
			this.colorsSectionPanel.CurrentList.BottomSeparator = true;
			// Chained assignments give all three colors lists the same value. Here that is a
			// checkbox size of 10 + 4 = 14.
			this.colorsSectionPanel.SelectionList.CheckboxSize = (this.colorsSectionPanel.CurrentList.CheckboxSize = (this.colorsSectionPanel.GeneralList.CheckboxSize = this._colorCheckboxSize + 4));
			this.colorsSectionPanel.SelectionList.FillWidth = (this.colorsSectionPanel.CurrentList.FillWidth = (this.colorsSectionPanel.GeneralList.FillWidth = false));
			this.colorsSectionPanel.SelectionList.SimpleCheckbox = (this.colorsSectionPanel.CurrentList.SimpleCheckbox = (this.colorsSectionPanel.GeneralList.SimpleCheckbox = true));
			// All three colors lists use the RGB color 58, 74, 104 as their checked background.
			this.colorsSectionPanel.SelectionList.CheckedBackColor = (this.colorsSectionPanel.CurrentList.CheckedBackColor = (this.colorsSectionPanel.GeneralList.CheckedBackColor = Color.FromArgb(58, 74, 104)));
			this.colorsSectionPanel.TitleLabel.MouseClick += this.ApplyButton_Click;
			this.colorsSectionPanel.TitleLabel.ContextMenuStrip = this.menuColors;
			this.colorsSectionPanel.SelectionRowClicked += this.SelectionColorsRow_Click;
			this.colorsSectionPanel.FiltersRowClicked += this.FiltersColorsRow_Click;
			this.menuObjectCategories.ItemClicked += this.MenuObjectCategories_ItemClicked;
			this.menuObjectCategories.Opening += this.MenuObjectCategories_Opening;
			this.menuMaterialCategories.ItemClicked += this.MenuMaterialCategories_ItemClicked;
			this.menuMaterialCategories.Opening += this.MenuMaterialCategories_Opening;
			this.menuColorLabels.ItemClicked += this.MenuColorLabels_ItemClicked;
			this.menuColorLabels.Opening += this.MenuColorLabelsOnOpening;
			this.menuColors.ItemClicked += this.MenuColors_ItemClicked;
			this.menuColors.Opening += delegate(object sender, CancelEventArgs e)
			{
				// Uncheck is enabled only while at least one color checkbox is checked. The filter
				// item's check mark mirrors the stored config flag.
				this.itemColorsUncheck.Enabled = this.colorsSectionPanel.GetCheckboxes(CheckState.Checked).Any<VirtualCheckItem>();
				this.itemColorsFilter.Checked = this.GetConfig().AssetFilters.EnableFilterColors;
				// Find-by-similar is shown only when the menu was opened from the selection list
				// or the title label. It is enabled only when the current list has items.
				this.itemColorsFindBySimilar.Visible = (this.menuColors.SourceControl == this.colorsSectionPanel.SelectionList || this.menuColors.SourceControl == this.colorsSectionPanel.TitleLabel);
				this.itemColorsFindBySimilar.Enabled = (this.colorsSectionPanel.CurrentList.Items.Count > 0);
			};
			// The tags hold SearchType values. A click is turned back into a SearchType by a cast,
			// and DropDownOpening compares against the tag with Equals.
			this.itemColorsMatchOrItem.Tag = ColorSearcher.SearchType.OR;
			this.itemColorsMatchAndItem.Tag = ColorSearcher.SearchType.AND;
			this.itemColorsFilterOptions.DropDownItemClicked += delegate(object sender, ToolStripItemClickedEventArgs e)
			{
				RadioToolStripMenuItem radioToolStripMenuItem = e.ClickedItem as RadioToolStripMenuItem;
				if (radioToolStripMenuItem != null)
				{
					// Clicking a radio item toggles it. If that leaves the item unchecked, the
					// handler returns without changing the search type.
					radioToolStripMenuItem.Checked = !radioToolStripMenuItem.Checked;
					if (!radioToolStripMenuItem.Checked)
					{
						return;
					}
					ColorSearcher.Parameters colorFilterParameters = this.GetConfig().AssetFilters.ColorFilterParameters;
					colorFilterParameters.Search = (ColorSearcher.SearchType)e.ClickedItem.Tag;
					// When color filtering is already on, the filter item's check state is flipped
					// and passed to MenuColors_ItemClicked as a simulated click, so that handler
					// runs with the new search type already stored.
					if (this.GetConfig().AssetFilters.EnableFilterColors)
					{
						this.itemColorsFilter.Checked = !this.itemColorsFilter.Checked;
						this.MenuColors_ItemClicked(this.menuColors, new ToolStripItemClickedEventArgs(this.itemColorsFilter));
						return;
					}
				}
				else if (object.ReferenceEquals(e.ClickedItem, this.searchSettingsToolMenuItem))
				{
					// One settings form is reused while it lives, and a new one is created after
					// it has been disposed. Show(this) makes this control its owner.
					if (this._colorSearchForm == null || this._colorSearchForm.IsDisposed)
					{
						this._colorSearchForm = new ColorSearchForm(this.GetConfig().AssetFilters, this.FilterColors, () => this._activeColors.ToList<FileColorInfo>());
					}
					if (!this._colorSearchForm.Visible)
					{
						this._colorSearchForm.Show(this);
					}
				}
			};
			this.itemColorsFilterOptions.DropDownOpening += delegate(object sender, EventArgs e)
			{
				// Re-syncs the radio check marks with the stored search type every time the
				// submenu opens, so they follow changes made elsewhere.
				ColorSearcher.Parameters colorFilterParameters = this.GetConfig().AssetFilters.ColorFilterParameters;
				this.itemColorsMatchOrItem.Checked = colorFilterParameters.Search.Equals(this.itemColorsMatchOrItem.Tag);
				this.itemColorsMatchAndItem.Checked = colorFilterParameters.Search.Equals(this.itemColorsMatchAndItem.Tag);
			};
			foreach (ToolStripItem toolStripItem in this.itemColorsFilterOptions.DropDownItems)
			{
				if (!string.IsNullOrWhiteSpace(toolStripItem.ToolTipText))
				{
					this._toolTip.SetToolTip(toolStripItem, toolStripItem.ToolTipText);
				}
			}
			foreach (ToolStripItem toolStripItem in this.menuObjectCategories.Items)
			{
				if (!string.IsNullOrWhiteSpace(toolStripItem.ToolTipText))
				{
					this._toolTip.SetToolTip(toolStripItem, toolStripItem.ToolTipText);
				}
			}
			foreach (ToolStripItem toolStripItem in this.menuMaterialCategories.Items)
			{
				if (!string.IsNullOrWhiteSpace(toolStripItem.ToolTipText))
				{
					this._toolTip.SetToolTip(toolStripItem, toolStripItem.ToolTipText);
				}
			}
			// The tags carry the sort type that each item selects. The materials menu has no
			// Checked option, and only the color labels menu offers None as a default.
			this.alphabeticalCatsMenuItem.Tag = SortCategoriesType.Alphabetical;
			this.mostUsedFirstCatsMenuItem.Tag = SortCategoriesType.MostUsed;
			this.selectionFirstCatsMenuItem.Tag = SortCategoriesType.Selection;
			this.checkedFirstCatsMenuItem.Tag = SortCategoriesType.Checked;
			this.sortCatsMenuItem.DropDownItemClicked += this.SortCatsToolStripMenuItem_DropDownItemClicked;
			// One shared opening handler serves all three sort submenus.
			this.sortCatsMenuItem.DropDownOpening += this.SortDropDownOpening;
			this.sortAlphabetMatsMenuItem.Tag = SortCategoriesType.Alphabetical;
			this.sortMostMatsMenuItem.Tag = SortCategoriesType.MostUsed;
			this.sortSelectionMatsMenuItem.Tag = SortCategoriesType.Selection;
			this.sortMatsMenuItem.DropDownItemClicked += this.SortMatsMenuItem_DropDownItemClicked;
			this.sortMatsMenuItem.DropDownOpening += this.SortDropDownOpening;
			this.itemColorLabelsAlphabetical.Tag = SortCategoriesType.Alphabetical;
			this.itemColorLabelsMostUsed.Tag = SortCategoriesType.MostUsed;
			this.itemColorLabelsSelection.Tag = SortCategoriesType.Selection;
			this.itemColorLabelsChecked.Tag = SortCategoriesType.Checked;
			this.itemColorLabelsDefault.Tag = SortCategoriesType.None;
			this.itemColorLabelsSort.DropDownItemClicked += this.SortColorLabelsMenuItem_DropDownItemClicked;
			this.itemColorLabelsSort.DropDownOpening += this.SortDropDownOpening;
			// Adapts the panel's filter text event to the TextChanged-style handler. The text
			// argument is dropped, so the handler has to read the text itself.
			this.categoriesSectionPanel.FilterTextChanged += delegate(object s, string text)
			{
				this.TextBoxFilterObjCats_TextChanged(s, EventArgs.Empty);
			};
			// Each menu item maps to two resource strings: the ...Checked string comes first and
			// the ...SingleFormat string second. The assign, remove, filter and select texts are
			// shared between the categories and materials menus.
			this._tooltipItems = new Dictionary<ToolStripMenuItem, string[]>
			{
				{
					this.assignCatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipAssignChecked,
						Resources.StatusData_TooltipAssignSingleFormat
					}
				},
				{
					this.removeCatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipRemoveChecked,
						Resources.StatusData_TooltipRemoveSingleFormat
					}
				},
				{
					this.filterCatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipFilterChecked,
						Resources.StatusData_TooltipFilterSingleFormat
					}
				},
				{
					this.selectMatchingCatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipSelectMatchingChecked,
						Resources.StatusData_TooltipSelectMatchingSingleFormat
					}
				},
				{
					this.assignMatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipAssignChecked,
						Resources.StatusData_TooltipAssignSingleFormat
					}
				},
				{
					this.removeMatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipRemoveChecked,
						Resources.StatusData_TooltipRemoveSingleFormat
					}
				},
				{
					this.filterMatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipFilterChecked,
						Resources.StatusData_TooltipFilterSingleFormat
					}
				},
				{
					this.selectMatsMenuItem,
					new string[]
					{
						Resources.StatusData_TooltipSelectMatchingChecked,
						Resources.StatusData_TooltipSelectMatchingSingleFormat
					}
				}
			};
			// AssetFilters.OnFiltersChanged is used through its type name. Removing the handler
			// before adding it means this instance's handler is attached exactly once.
			AssetFilters.OnFiltersChanged -= this.AssetFilters_OnFiltersChanged;
			AssetFilters.OnFiltersChanged += this.AssetFilters_OnFiltersChanged;
			// Keeps the control's text in step with locale changes that happen after construction.
			Resources.LocaleChanged += delegate(object s, EventArgs e)
			{
				this.ApplyLocalization();
			};
		}

		private void UpdateFilePropsHeader()
		{
			// The Property tree type gets the properties header, and every other AssetCategory
			// falls through to the file properties header.
			if (this._treeType == AssetCategory.Property)
			{
				this.labelFileProps.Text = Resources.StatusData_PropertiesHeader;
				return;
			}
			this.labelFileProps.Text = Resources.StatusData_FilePropertiesHeader;
		}
	}
}
