/*
 * Fills the asset and file information labels of a status panel for the asset focused in the
 * current list view. UpdateStatusAssetData picks a builder by the asset's runtime type, and
 * UpdateDefaultAssetData runs the same builders with the shared default instances when only a type
 * is known. Each builder collects caption/value rows in a dictionary, passes them through
 * FillEmptyData, then writes captions into labelAssetInfoNames and values into labelAssetInfo as
 * newline-joined text, so row i of one label lines up with row i of the other. The Max builder
 * also starts background filter-meta collection and can make its links row clickable through the
 * ManageAssetsClick event. Bitmap totals for a material library are cached per tree node and item
 * count until ResetMaterialLibraryBitmaps clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus.Controls;
using Prinotix.MaxOps;
using VelroRen.Core.Types;
using Label = Prinotix.Forms.Label;
using ShellTreeNode = Prinotix.Forms.ShellControls.ShellTreeNode;
using Timer = System.Windows.Forms.Timer;

namespace Prinotix.Manager.ToolStripStatus
{
	using AssetData = Prinotix.Manager.AssetData.AssetData;

	public partial class StatusData : UserControl
	{
		/// <summary>
		/// Tree node for which _libraryBitmaps was last computed; together with the stored item
		/// count it is the cache key checked by GetMaterialLibraryBitmaps.
		/// </summary>
		private TreeNode _libraryBitmapsNode;
		/// <summary>
		/// Cached bitmap totals for _libraryBitmapsNode, summed over every item's used maps.
		/// </summary>
		private (int Total, int Missing) _libraryBitmaps;
		private DelayedContextMenuStrip _lastMenu;
		private List<CategoriesData> _cachedUniqueCats;
		private Dictionary<(DirectoryType, long), int> _cachedCatCounts;
		private List<int> _cachedColorLabels;
		private Dictionary<(DirectoryType, long), int> _currentAggCounts;
		private string _totalSize;
		private ListViewBase _currentListView;
		private AssetCategory _treeType;
		private bool _showCache;
		private (List<CategoriesData>, AssetCategory, long) _cachedLeafCategories;
		private (List<CategoriesData> data, AssetCategory categoryType, long maxTimestamp) _cachedLeafMaterialCategories;
		private VirtualCheckItem _cachedBrandItem;
		private long[] _cachedBrandItemIds;
		private Dictionary<long, (VirtualCheckItem VItem, ToolStripMenuItem TsItem)> _brandItemMap;
		/// <summary>
		/// Shared default instances used to blank the labels for a type; several builders compare
		/// the incoming asset with these to show empty values instead of zeros or enum defaults.
		/// </summary>
		private readonly AssetDataFile defaultAssetData;
		private readonly MaxDataFile defaultMaxData;
		private readonly ProxyDataFile defaultProxyData;
		private readonly ModelDataFile defaultModelData;
		private readonly VrscanDataFile defaultVrscanData;
		private readonly MaterialDataFile defaultMaterialData;
		private readonly TextureDataFile defaultTextureData;
		private readonly IesDataFile defaultIesData;
		private int panelMinimumWidth;
		private Dictionary<StatusPanel, ScrollHelper> _scrollHelpers;
		private bool _checkboxUpdating;
		private bool _suppressHighlight;
		private ColorSearchForm _colorSearchForm;
		private long _lastUpdateStamp;
		private List<int> _cachedGeneralColorLabels;
		private List<(string, int)> _cachedColorLabelData;
		private bool _isSearchColors;
		private bool _isSearchColorLabels;
		/// <summary>
		/// Volatile, so a write from one thread is seen by reads on another without caching the old
		/// value.
		/// </summary>
		private volatile bool _updatePending;
		private CancellationTokenSource _selectionSizeCts;
		private CancellationTokenSource _updateDataCts;
		private CancellationTokenSource _itemsUpdatedCts;
		private readonly Dictionary<ToolStripMenuItem, string[]> _tooltipItems;
		private Timer _linkHintTimer;
		private EventHandler _linkHintClick;
		private int _storeItemsNum;
		private Timer _fakeProgressTimer;
		private int _fakeProgressValue;
		private string _fakeProgressText;
		private object _fakeProgressOwner;
		private bool _suppressFilterChanged;
		private CancellationTokenSource _statusUpdateCts;
		private const int ITEMS_CHANGED_DEBOUNCE_MS = 300;
		private long _debounceFirstRequestTicks;
		private const int UPDATE_THROTTLE_MS = 2500;
		private const int LOAD_DEBOUNCE_MS = 5000;
		private bool _forceImmediateUpdate;
		private Timer _filterTextDebounce;
		private const int FILTER_TEXT_DEBOUNCE_MS = 250;
		private bool _decorationsHooked;

		private System.ComponentModel.IContainer components;
		private ToolStripStatusLabelEx StatusSelectedItems;
		private ToolStripStatusLabelEx StatusName;
		private ToolStripStatusLabelEx StatusSize;
		private ToolStripStatusLabelEx StatusLocation;
		private ToolStripStatusLabel StatusCommonInfo;
		public StatusStrip StatusStripExplorer;
		private ContextMenuStrip locationMenu;
		private ToolStripMenuItem itemCopyPath;
		private ToolStripMenuItem itemShowInExplorer;
		private ToolStripMenuItem itemShowInManager;
		private ToolTipAdvanced _toolTip;
		private TableLayoutPanelEx LayoutPanelParent;
		private Label labelFileInfoNames;
		private CategorySectionPanel categoriesSectionPanel;
		private CategorySectionPanel materialsSectionPanel;
		private Label FilterLine;
		public Panel panelDescriptionTextBox;
		private ToolStripEx toolStripSaveButtons;
		public ToolStripSplitButtonEx SaveDescriptionButton;
		public ToolStripMenuItem TemplateDescriptionButton;
		public ToolStripMenuItem UseTemplateCheckbox;
		public ToolStripButton CancelCommentButton;
		public WrapperRichTextBox DescriptionTextBox;
		public Panel PanelSaveButtons;
		private Panel panelFileInfo;
		private Label labelFileInfo;
		private Panel panelAssetInfo;
		private Label labelAssetInfo;
		private Label labelAssetInfoNames;
		private Panel panelTop;
		private Label labelFileProps;
		private Label labelAssetProp;
		private Label FilterLine2;
		private CategorySectionPanel colorLabelsSectionPanel;
		private Label LabelProgress;
		private ContextMenuStrip menuObjectCategories;
		private ToolStripMenuItem assignCatsMenuItem;
		private ToolStripMenuItem removeCatsMenuItem;
		private ToolStripMenuItem filterCatsMenuItem;
		private ToolStripMenuItem selectMatchingCatsMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem findInLibraryCatsMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem userCategoriesCatsMenuItem;
		private ToolStripMenuItem aICategoriesCatsMenuItem;
		private ToolStripSeparator toolStripSeparatorAIvisible;
		private ToolStripMenuItem manageCategoriesCatsMenuItem;
		private ToolStripMenuItem sortCatsMenuItem;
		private ToolStripMenuItem alphabeticalCatsMenuItem;
		private ToolStripMenuItem mostUsedFirstCatsMenuItem;
		private ToolStripMenuItem selectionFirstCatsMenuItem;
		private ToolStripMenuItem checkedFirstCatsMenuItem;
		private ContextMenuStrip menuMaterialCategories;
		private ToolStripMenuItem assignMatsMenuItem;
		private ToolStripMenuItem removeMatsMenuItem;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem filterMatsMenuItem;
		private ToolStripMenuItem selectMatsMenuItem;
		private ToolStripMenuItem findInLibraryMatsMenuItem;
		private ToolStripSeparator toolStripSeparatorMats;
		private ToolStripMenuItem sortMatsMenuItem;
		private ToolStripMenuItem sortAlphabetMatsMenuItem;
		private ToolStripMenuItem sortMostMatsMenuItem;
		private ToolStripMenuItem sortSelectionMatsMenuItem;
		private ToolStripMenuItem navigateToCatsMenuItem;
		private ToolStripMenuItem uncheckAllCatsMenuItem;
		private ToolStripMenuItem uncheckAllMatsMenuItem;
		private ContextMenuStrip menuColorLabels;
		private ToolStripMenuItem itemColorLabelsAssign;
		private ToolStripMenuItem itemColorLabelsRemove;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem itemColorLabelsFilter;
		private ToolStripMenuItem itemColorLabelsSelect;
		private ToolStripMenuItem itemColorLabelsSearch;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem itemColorLabelsUncheck;
		private ToolStripMenuItem itemColorLabelsSort;
		private ToolStripMenuItem itemColorLabelsAlphabetical;
		private ToolStripMenuItem itemColorLabelsMostUsed;
		private ToolStripMenuItem itemColorLabelsSelection;
		private ToolStripMenuItem itemColorLabelsEdit;
		private CategorySectionPanel colorsSectionPanel;
		private ContextMenuStrip menuColors;
		private ToolStripMenuItem itemColorsFilter;
		private ToolStripMenuItem itemColorsSelect;
		private ToolStripMenuItem itemColorsSearch;
		private ToolStripSeparator toolStripSeparator9;
		private ToolStripMenuItem itemColorsUncheck;
		private ToolStripMenuItem itemColorsFilterOptions;
		private RadioToolStripMenuItem itemColorsMatchOrItem;
		private RadioToolStripMenuItem itemColorsMatchAndItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem searchSettingsToolMenuItem;
		private ContextMenuStrip menuFilterOptions;
		private ToolStripMenuItem menuItemFilterFullPath;
		private RadioToolStripMenuItem catsFilterItemOr;
		private RadioToolStripMenuItem catsFilterItemAnd;
		private RadioToolStripMenuItem filterNoCategories;
		private RadioToolStripMenuItem filterHasCategories;
		private ToolStripSeparator separatorFilterCats;
		private ToolStripMenuItem itemColorLabelsChecked;
		private ToolStripMenuItem itemColorLabelsDefault;
		private ToolStripMenuItem itemColorsFindBySimilar;

		/// <summary>
		/// A null type returns before the asset panel is shown. Material types skip the file-data
		/// rows. A type matching no branch still shows the panel and refreshes the file data but
		/// leaves the asset rows unchanged. allowMatRelink reaches only the material builder.
		/// </summary>
		private void UpdateDefaultAssetData(Type type = null, bool allowMatRelink = false)
		{
			if (type == null)
			{
				return;
			}
			panelAssetInfo.Show();
			if (type != typeof(MaterialDataFile))
			{
				UpdateDefaultFileData();
			}
			if (type == typeof(MaxDataFile))
			{
				UpdateMaxData(defaultMaxData);
				return;
			}
			if (type == typeof(ProxyDataFile))
			{
				UpdateProxyData(defaultProxyData);
				return;
			}
			if (type == typeof(ModelDataFile))
			{
				UpdateModelData(defaultModelData);
				return;
			}
			if (type == typeof(VrscanDataFile))
			{
				UpdateVrscanData(defaultVrscanData);
				return;
			}
			if (type == typeof(MaterialDataFile))
			{
				UpdateMaterialData(defaultMaterialData, allowMatRelink);
				return;
			}
			if (type == typeof(TextureDataFile))
			{
				UpdateTextureData(defaultTextureData);
				return;
			}
			if (type == typeof(IesDataFile))
			{
				UpdateIesData(defaultIesData);
			}
		}

		/// <summary>
		/// Drawing of both labels is suspended for the whole update and resumed without an
		/// immediate repaint, so the several text changes are shown together through one delayed
		/// invalidate. With a null focused item the labels keep their text and are only
		/// invalidated.
		/// </summary>
		private void UpdateStatusAssetData(ListItemBase focusedItem)
		{
			// On the asset tab both category sections are hidden first; the Max branch below may
			// show the materials section again.
			if (IsAssetTab)
			{
				materialsSectionPanel.Hide();
				categoriesSectionPanel.Hide();
			}
			labelAssetInfo.SuspendDrawing();
			labelFileInfo.SuspendDrawing();
			if (focusedItem != null)
			{
				ListItemBase item = focusedItem;
				var itemData = item.ItemData;
				Type assetType = itemData.Asset.GetType();
				// Resets the file rows for this asset type before the type-specific builder writes
				// its rows.
				ResetFileInfoData(assetType);
				// Materials skip the file panel and file rows here, matching
				// UpdateDefaultAssetData.
				if (assetType != typeof(MaterialDataFile))
				{
					panelAssetInfo.Show();
					UpdateFileData(itemData.Asset as AssetDataFile, item);
				}
				AssetData asset = itemData.Asset;
				if (asset is MaxDataFile)
				{
					materialsSectionPanel.Visible = IsSupportManageAssetsForMaxFile;
					UpdateMaxData(asset, item);
				}
				else if (asset is ProxyDataFile)
				{
					UpdateProxyData(asset);
				}
				else if (asset is ModelDataFile)
				{
					UpdateModelData(asset);
				}
				else if (asset is VrscanDataFile)
				{
					UpdateVrscanData(asset);
				}
				else if (asset is MaterialDataFile)
				{
					UpdateMaterialData(asset, false);
				}
				else if (asset is TextureDataFile)
				{
					UpdateTextureData(asset);
				}
				else if (asset is IesDataFile)
				{
					UpdateIesData(asset);
				}
				else
				{
					// Unknown asset types are logged and leave the asset rows as reset above.
					Prinotix.Proxy.Logging.Instance.Error(string.Format("Unknown AssetData {0}", asset));
				}
			}
			labelAssetInfo.ResumeDrawing(false);
			labelAssetInfo.InvalidateDelay(true, 250);
			labelFileInfo.ResumeDrawing(false);
			labelFileInfo.InvalidateDelay(true, 250);
		}

		/// <summary>
		/// Rows are, in order: version, renderer, geometry, objects and links. The Dictionary.Add
		/// calls throw if two captions from GetCustomAttribute are equal, so the captions must
		/// differ.
		/// </summary>
		private void UpdateMaxData(AssetData assetData, ListItemBase item = null, bool isDefault = false)
		{
			var data = new Dictionary<string, string>();
			var maxData = (MaxDataFile)assetData;
			Type type = assetData.GetType();
			string name, value;
			// Filter metadata is collected only when both a list item and a list view exist, since
			// the plugin context comes from the list view.
			if (item != null && _currentListView != null)
			{
				PluginContext context = PluginContext.Get(_currentListView.Plugin);
				var collector = FilterMetaCacheCollector.Default(context);
				if (collector != null)
				{
					ListItemBase capturedItem = item;
					AssetData capturedAsset = assetData;
					// CollectFilterMeta runs on the thread pool. The continuation gets no
					// scheduler argument, so it runs on the default task scheduler rather than the
					// UI thread, and it receives the captured item and asset.
					Task.Run(() => CollectFilterMeta(collector, capturedItem, capturedAsset))
						.ContinueWith(task => OnFilterMetaCollected(task, collector, capturedItem, capturedAsset, maxData));
				}
			}
			name = GetCustomAttribute(type, "MaxVersion");
			// A version of 0 is shown as an empty value, not as "0".
			value = maxData.MaxVersion == 0 ? string.Empty : maxData.MaxVersion.ToString();
			data.Add(name, value);
			name = GetCustomAttribute(type, "Renderer");
			value = maxData.RendererShort;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Geometry");
			value = maxData.Geometry;
			data.Add(name, FormatMaxValue(maxData, value));
			name = GetCustomAttribute(type, "Objects");
			value = maxData.Objects.ToString();
			data.Add(name, FormatMaxValue(maxData, value));
			name = Localization.Properties.Resources.StatusData_LinksColon;
			value = UpdateExternalLinks(maxData.Bitmaps);
			data.Add(name, value);
			// The links row is underlined and clickable only when managing assets is supported and
			// the bitmap total is positive. Removing the handler before adding it keeps one
			// subscription however often this method runs.
			if (IsSupportManageAssetsForMaxFile && maxData.Bitmaps.Item1 > 0)
			{
				labelAssetInfo.Underline = true;
				// The underline covers only the links value from this method. Its start is set
				// once the label text is built below.
				labelAssetInfo.UnderlineLength = value.Length;
				labelAssetInfo.Click -= LabelAssetInfo_Click;
				labelAssetInfo.Click += LabelAssetInfo_Click;
			}
			else
			{
				labelAssetInfo.Underline = false;
				labelAssetInfo.Click -= LabelAssetInfo_Click;
			}
			FillEmptyData(data);
			labelAssetInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
			labelAssetInfo.Text = string.Join(Environment.NewLine, data.Values);
			// The underline starts where the links value starts in the joined text. Example with a
			// two-character newline: values "2020", "VR", "10" and "3" before the links row give a
			// joined length of 15, plus 2 for the following newline, so the start is 17. A links
			// row at index 0 starts at 0.
			if (labelAssetInfo.Underline)
			{
				// name still holds the links caption, the last caption assigned before this point.
				int linksRow = data.Keys.ToList().IndexOf(name);
				labelAssetInfo.UnderlineStartIndex = linksRow > 0
					? string.Join(Environment.NewLine, data.Values.Take(linksRow)).Length + Environment.NewLine.Length
					: 0;
			}
		}

		/// <summary>
		/// The cursor acts as the enabled flag: the event fires only when the label's cursor is not
		/// the default one.
		/// </summary>
		private void LabelAssetInfo_Click(object sender, EventArgs e)
		{
			if (labelAssetInfo.Cursor != Cursors.Default)
			{
				ManageAssetsClick?.Invoke(sender, _currentListView);
			}
		}

		/// <summary>
		/// Fires only while the file label is underlined.
		/// </summary>
		private void LabelFileInfo_Click(object sender, EventArgs e)
		{
			if (labelFileInfo.Underline)
			{
				ManageAssetsClick?.Invoke(sender, _currentListView);
			}
		}

		private void ResetMaterialLibraryBitmaps()
		{
			_libraryBitmapsNode = null;
			// -1 never equals a counted item total, because GetMaterialLibraryBitmaps returns
			// early when the total is 0. The next call therefore always recomputes.
			_libraryBitmapsItemsCount = -1;
			_libraryBitmaps = (0, 0);
		}

		/// <summary>
		/// Returns (total maps, missing maps) for all items of a material library shown in the
		/// list. As a side effect it stores each item's used maps on its DependentFiles. Any
		/// non-library view, disposed list or empty list yields (0, 0).
		/// </summary>
		private (int Total, int Missing) GetMaterialLibraryBitmaps()
		{
			var listView = _currentListView as ShellListView;
			if (listView == null || listView.IsDisposed || !(listView.CurrentNode is IMaterialLibrary))
			{
				return (0, 0);
			}
			ShellTreeNode node = listView.CurrentNode;
			// currentItems is preferred when it has entries; otherwise the raw Items count is
			// used.
			int itemsCount = listView.currentItems.Count > 0 ? listView.currentItems.Count : listView.Items.Count;
			if (itemsCount == 0)
			{
				return (0, 0);
			}
			// The cache is reused whenever the node and the item count both match, without
			// comparing the items themselves.
			if (_libraryBitmapsNode == node && _libraryBitmapsItemsCount == itemsCount)
			{
				return _libraryBitmaps;
			}
			List<ListViewItem> items = listView.GetAllItems(false).Cast<ListViewItem>().ToList();
			AssetItem[][] usedMaps = MaxScript.OnGetMaterialsUsedMaps(node, items);
			// If MaxScript returns a different number of results than items, or the tree was
			// disposed meanwhile, (0, 0) is returned and nothing is cached, so the next call tries
			// again.
			if (usedMaps.Length != items.Count || node.TreeView == null || node.TreeView.IsDisposed)
			{
				return (0, 0);
			}
			int total = 0;
			int missing = 0;
			for (int i = 0; i < items.Count; i++)
			{
				AssetItem[] maps = usedMaps[i];
				((ListItemBase)items[i]).DependentFiles.SetUsedMaps(maps);
				total += maps.Length;
				// A map counts as missing only when its FileStatus is Status.Missing.
				missing += maps.Count(map => map.FileStatus == Status.Missing);
			}
			_libraryBitmapsNode = node;
			_libraryBitmapsItemsCount = itemsCount;
			_libraryBitmaps = (total, missing);
			return _libraryBitmaps;
		}

		/// <summary>
		/// Formats the links value. For example, (5, 2) gives "5 (2 missing)", (5, 0) gives "5
		/// bitmaps", and a total of 0 or less gives "0" whatever the missing count.
		/// </summary>
		private string UpdateExternalLinks((int Total, int Missing) bitmapsData)
		{
			string text;
			if (bitmapsData.Total > 0)
			{
				text = string.Format("{0}", bitmapsData.Total);
				if (bitmapsData.Missing > 0)
				{
					text += string.Format(" ({0} missing)", bitmapsData.Missing);
				}
				else
				{
					text = string.Format("{0} bitmaps", bitmapsData.Total);
				}
			}
			else
			{
				text = "0";
			}
			return text;
		}

		private void UpdateProxyData(AssetData assetData)
		{
			var data = new Dictionary<string, string>();
			var proxyData = (ProxyDataFile)assetData;
			string name = GetCustomAttribute(typeof(ProxyDataFile), "HasMaterial");
			string value;
			// HasMaterial is blank for the default instance or when unknown (null); otherwise it
			// shows "Yes" or "No".
			if (proxyData == defaultProxyData || !proxyData.HasMaterial.HasValue)
			{
				value = string.Empty;
			}
			else
			{
				value = proxyData.HasMaterial.Value ? "Yes" : "No";
			}
			data.Add(name, value);
			name = GetCustomAttribute(typeof(ProxyDataFile), "Geometry");
			// Zero faces blanks the geometry text. Frames use "n0" grouping, so 1200 becomes
			// "1,200" under an English culture.
			value = proxyData.Faces == 0L ? string.Empty : proxyData.Geometry;
			data.Add(name, value);
			name = GetCustomAttribute(typeof(ProxyDataFile), "Frames");
			value = proxyData.Frames == 0 ? string.Empty : string.Format("{0:n0}", proxyData.Frames);
			data.Add(name, value);
			name = GetCustomAttribute(typeof(ProxyDataFile), "BoundingBox");
			value = proxyData.BoundingBox;
			data.Add(name, value);
			FillEmptyData(data);
			labelAssetInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
			labelAssetInfo.Text = string.Join(Environment.NewLine, data.Values);
		}

		private void UpdateModelData(AssetData assetData)
		{
			var data = new Dictionary<string, string>();
			var modelData = (ModelDataFile)assetData;
			Type type = assetData.GetType();
			string name = GetCustomAttribute(type, "HasMaterial");
			string value;
			// Same blanking rules as the proxy builder: the default instance or a null HasMaterial
			// gives an empty value.
			if (modelData == defaultModelData || !modelData.HasMaterial.HasValue)
			{
				value = string.Empty;
			}
			else
			{
				value = modelData.HasMaterial.Value ? "Yes" : "No";
			}
			data.Add(name, value);
			name = GetCustomAttribute(type, "Geometry");
			value = modelData.Faces == 0L ? string.Empty : modelData.Geometry;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Duration");
			// Duration is blank for the default instance or 0; otherwise 90 becomes "90 sec".
			if (modelData == defaultModelData || modelData.Duration == 0)
			{
				value = string.Empty;
			}
			else
			{
				value = string.Format("{0:n0} sec", modelData.Duration);
			}
			data.Add(name, value);
			name = GetCustomAttribute(type, "Objects");
			// Zero objects or lights are shown as empty values, not "0".
			value = modelData.Objects == 0 ? string.Empty : modelData.Objects.ToString();
			data.Add(name, value);
			name = GetCustomAttribute(type, "Lights");
			value = modelData.Lights == 0 ? string.Empty : modelData.Lights.ToString();
			data.Add(name, value);
			FillEmptyData(data);
			labelAssetInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
			labelAssetInfo.Text = string.Join(Environment.NewLine, data.Values);
		}

		private void UpdateVrscanData(AssetData assetData)
		{
			var data = new Dictionary<string, string>();
			var vrscanData = (VrscanDataFile)assetData;
			Type type = assetData.GetType();
			string name, value;
			// The size row shows the first non-blank of physical, sample and enlarged size, and
			// its caption follows the field chosen. If all three are blank, the physical-size
			// caption is kept with an empty value, so the row count stays the same.
			if (!string.IsNullOrWhiteSpace(vrscanData.PhysicalSize))
			{
				name = GetCustomAttribute(type, "PhysicalSize");
				value = vrscanData.PhysicalSize;
			}
			else if (!string.IsNullOrWhiteSpace(vrscanData.SampleSize))
			{
				name = GetCustomAttribute(type, "SampleSize");
				value = vrscanData.SampleSize;
			}
			else if (!string.IsNullOrWhiteSpace(vrscanData.EnlargedSize))
			{
				name = GetCustomAttribute(type, "EnlargedSize");
				value = vrscanData.EnlargedSize;
			}
			else
			{
				name = GetCustomAttribute(type, "PhysicalSize");
				value = string.Empty;
			}
			data.Add(name, value);
			name = GetCustomAttribute(type, "HeightMap");
			value = vrscanData.HeightMap;
			data.Add(name, value);
			// The same fallback applies to the map row: paint map, then diffuse map, then an empty
			// value under the paint-map caption.
			if (!string.IsNullOrWhiteSpace(vrscanData.PaintMap))
			{
				name = GetCustomAttribute(type, "PaintMap");
				value = vrscanData.PaintMap;
			}
			else if (!string.IsNullOrWhiteSpace(vrscanData.DiffuseMap))
			{
				name = GetCustomAttribute(type, "DiffuseMap");
				value = vrscanData.DiffuseMap;
			}
			else
			{
				name = GetCustomAttribute(type, "PaintMap");
				value = string.Empty;
			}
			data.Add(name, value);
			name = GetCustomAttribute(type, "Flakes");
			value = vrscanData.Flakes;
			data.Add(name, value);
			FillEmptyData(data);
			labelAssetInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
			labelAssetInfo.Text = string.Join(Environment.NewLine, data.Values);
		}

		private void UpdateIesData(AssetData assetData)
		{
			var data = new Dictionary<string, string>();
			string name, value;
			var iesData = (IesDataFile)assetData;
			Type type = assetData.GetType();
			name = GetCustomAttribute(type, "Manufacturer");
			value = iesData.Manufacturer;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Type");
			// Only Type is blanked for the default instance; the other fields are passed on as
			// they are, with FillEmptyData applied to the whole set afterwards.
			value = iesData == defaultIesData ? string.Empty : iesData.Type.ToString();
			data.Add(name, value);
			name = GetCustomAttribute(type, "Luminous");
			value = iesData.Luminous;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Power");
			value = iesData.Power;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Lamps");
			value = iesData.Lamps;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Description");
			value = iesData.Description;
			data.Add(name, value);
			name = GetCustomAttribute(type, "Shape");
			value = iesData.Shape;
			data.Add(name, value);
			FillEmptyData(data);
			labelAssetInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
			labelAssetInfo.Text = string.Join(Environment.NewLine, data.Values);
		}
	}
}
