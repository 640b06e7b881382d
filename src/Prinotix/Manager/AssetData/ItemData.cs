/*
 * Caches the per-item state a list view draws and filters on: gallery links and count, thumbnail
 * path, preview source, categories, comment, favourite and colour-label flags, colour swatches and
 * file metadata. Most values load lazily: GalleryCount and Categories ask the plugin's
 * TreeDataBase to fill the item when their cache is null, and GetGallery reuses a fetched list for
 * ten seconds. Every change of a flag goes through UpdateItemControls, which shows only the
 * matching overlay control for Yes. If the item has no controls yet, InitItemLabels has the list
 * view create them, and SyncItemControls then replays the cached state onto them. Asset picks one
 * AssetData subclass per item by an ordered set of type and extension rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.MaxBindings;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.AssetData;
using Prinotix.Thumbnail;
using Prinotix.Forms.ShellControls;
using Prinotix.Drawing;
using static Prinotix.Drawing.Thumbnail;
using Prinotix.TimeUtils;
using VelroRen.Core.Types;
using DataBase = Prinotix.DataBase;

namespace Prinotix.Manager.AssetData
{
    public partial class ItemData
    {
        /// <summary>
        /// Item this data describes; every control update and database lookup goes through it.
        /// </summary>
        private readonly ListItemBase _item;
        /// <summary>
        /// Null means unknown and must be read from the database, 0 means known to have no gallery
        /// images, and a positive value is the number of gallery links.
        /// </summary>
        private int? _galleryCount;
        /// <summary>
        /// Links from the last database gallery query, reused by GetGallery for up to 10000 ticks
        /// after _timeCheck while the count is known.
        /// </summary>
        private List<string> _galleryLinks;

        /// <summary>
        /// Environment.TickCount taken right after the last database gallery fetch.
        /// </summary>
        private int _timeCheck;
        /// <summary>
        /// Remembered preview decision: only Unknown and FromDataBase are ever stored here, and it
        /// is reset to Unknown whenever gallery state is invalidated.
        /// </summary>
        private ThumbType _thumbType;

        /// <summary>
        /// Thumbnail image path; when blank, the ThumbFile getter falls back to the item's
        /// DependentFiles.ThumbFile.
        /// </summary>
        private string _thumbFile;

        /// <summary>
        /// Built once by Asset and cleared by UpdateData so the next read re-chooses the subclass.
        /// </summary>
        private AssetData _assetData;

        /// <summary>
        /// Null means not loaded yet and makes Categories query the database; an empty array means
        /// loaded with no categories.
        /// </summary>
        private volatile DataBase.CategoriesData[] _categories;
        public FileColorInfo[] ColorsData { get; private set; } = [];

        /// <summary>
        /// Colour label as a 32-bit ARGB value; 0 means no label and hides the overlay control.
        /// </summary>
        private int _colorLabel;

        /// <summary>
        /// Overlay control kind that shows the colour label.
        /// </summary>
        private const ItemControlType overlayType = ItemControlType.OverLay1;

        /// <summary>
        /// Every value of the enum, walked by UpdateFlag to split a combined itemType into single
        /// control types.
        /// </summary>
        private static readonly ItemControlType[] _itemContolrTypes = (ItemControlType[])Enum.GetValues(typeof(ItemControlType));

        /// <summary>
        /// All caches start empty and the preview type Unknown, so the first reads go to the
        /// database or the file.
        /// </summary>
        public ItemData(ListItemBase item)
        {
            _item = item;
            _thumbType = ThumbType.Unknown;
        }

        internal bool IsAsset => _item is AssetListItem;

        internal ListItemBase Item => _item;

        /// <summary>
        /// For each single control type contained in itemType, updates the cached state behind it
        /// and then the matching control. Example: itemType HasThumbnail|HasComment with flag Yes
        /// turns a gallery count of 0 into null, sets HasUserComment to Yes and shows both
        /// controls. With update false the thumbnail cache of a non-demo item is left untouched,
        /// but the control is still updated.
        /// </summary>
        public void UpdateFlag(ItemControlType itemType, ItemFlag flag, bool update = true)
        {
            foreach (var type in _itemContolrTypes)
            {
                // None has no control or cached state of its own.
                if (type == ItemControlType.None)
                {
                    continue;
                }

                if (!itemType.HasFlag(type))
                {
                    continue;
                }

                switch (type)
                {
                    case ItemControlType.HasThumbnail:

                        // A demo item with a cover or thumbnail counts as one gallery image
                        // whatever the flag and update say.
                        var demoItem = _item as IDemoItem;
                        if (demoItem != null && !string.IsNullOrWhiteSpace(demoItem.AssetData.Cover))
                        {
                            _galleryCount = 1;
                        }
                        else if (demoItem != null && !string.IsNullOrWhiteSpace(demoItem.AssetData.Thumbnail))
                        {
                            _galleryCount = 1;
                        }
                        else if (update)
                        {
                            // Dropping the links and preview type makes the next GetGallery and
                            // GetPreviewType rebuild them.
                            _galleryLinks = null;

                            _thumbType = ThumbType.Unknown;

                            if (flag == ItemFlag.Yes)
                            {
                                // Yes keeps a known positive count but turns 0 or null into null,
                                // so the next GalleryCount read asks the database.
                                if (_galleryCount is null or <= 0)
                                {
                                    _galleryCount = null;
                                }
                            }
                            else if (flag == ItemFlag.No)
                            {
                                // No records a known empty gallery; once IsInit is set, GetGallery
                                // then returns empty without a database call.
                                _galleryCount = 0;
                                _thumbFile = null;
                            }
                            else
                            {
                                // Any other flag makes the gallery unknown again and forgets the
                                // thumbnail.
                                _galleryCount = null;
                                _thumbFile = null;
                            }
                        }

                        break;

                    case ItemControlType.HasCategory:

                        // Forces the Categories getter to reload from the database on its next
                        // read.
                        _categories = null;

                        break;

                    case ItemControlType.HasComment:

                        HasUserComment = flag;

                        break;

                    case ItemControlType.InFavorities:
                        InFavorities = flag;
                        break;
                }

                // Passing the same type twice makes UpdateItemControls match the control whose
                // Type, masked by this type, equals it.
                UpdateItemControls(type, flag, type);
            }


            // Marks that flags were applied; GetGallery trusts a zero count only after this.
            IsInit = true;
            if (_item.ItemControls.Count > 0)
            {
                // The colour label is reapplied only when controls already exist, since it lives
                // on the overlay control.
                SetItemColorLabel(_item.GetItem(overlayType));
            }
        }

        /// <summary>
        /// Finds the first control whose Type masked by type equals itemType and shows it only for
        /// Yes, so No and ReAssign both hide it. Example: a control of type HasThumbnail|OverLay1
        /// masked by HasThumbnail gives HasThumbnail and matches. When the item has no controls
        /// yet, InitItemLabels is asked to create them; if it cannot (no live list view), nothing
        /// is found and nothing changes.
        /// </summary>
        private void UpdateItemControls(ItemControlType itemType, ItemFlag flag, ItemControlType type)
        {
            if (_item.ItemControls.Count == 0)
            {
                InitItemLabels(type);
            }

            // Searches a copy of the control list, with null entries skipped.
            var itemControls = _item.ItemControls.ToArray();
            var itemControl = itemControls.FirstOrDefault(itm => itm != null && (itm.Type & type) == itemType);
            if (itemControl != null)
            {
                itemControl.Visible = flag == ItemFlag.Yes;
            }
        }

        /// <summary>
        /// Stores the categories minus BundlePack entries; null or empty input stores an empty
        /// array, so the item counts as loaded with none and Categories will not query again.
        /// </summary>
        public void UpdateCategories(DataBase.CategoriesData[] categoriesData)
        {
            if (categoriesData != null && categoriesData.Length != 0)
            {
                _categories = categoriesData.Where(c => c.Type != DirectoryType.BundlePack).ToArray();
            }
            else
            {
                _categories = [];
            }

            if (_item.ItemControls.Count > 0)
            {
                // A list holding only separators yields ReAssign, which hides the category control
                // just as No would.
                UpdateItemControls(ItemControlType.HasCategory, HasAnyCategory(_categories) ? ItemFlag.Yes : ItemFlag.ReAssign, ItemControlType.HasCategory);
            }
        }

        /// <summary>
        /// Resets the per-file caches so Asset, Description and the preview type are recomputed;
        /// gallery links and categories are kept. With updateControls the controls are removed, and
        /// InitItemLabels rebuilds them and replays the cached flags.
        /// </summary>
        internal void UpdateData(bool updateControls = false)
        {
            _assetData = null;

            Description = null;

            _thumbType = ThumbType.Unknown;

            if (updateControls)
            {
                _item.ItemControls.Clear();
            }

            InitItemLabels(ItemControlType.None);

        }

        /// <summary>
        /// Returns the gallery image paths, never null. Demo items build the list from cover and
        /// thumbnail without a database. Other items reuse the cached list or fetch it from the
        /// database, and the first link, when it can be imported as a bitmap, becomes the
        /// thumbnail.
        /// </summary>
        public IEnumerable<string> GetGallery()
        {
            if (_item is IDemoItem demoItem)
            {
                // The ThumbFile getter does not call GetGallery for demo items, so reading it here
                // cannot recurse.
                if (string.IsNullOrWhiteSpace(demoItem.AssetData.Cover))
                {
                    _galleryLinks = [ThumbFile];
                }
                else
                {
                    _galleryLinks = [demoItem.AssetData.Cover, ThumbFile];
                }
                return _galleryLinks;
            }

            // A gallery known to be empty after initialisation needs no database call.
            if (IsInit && _galleryCount is 0)
            {
                return [];
            }

            var db = GetDatabase();
            if (db == null)
            {
                return [];
            }

            // Reuse window: links fetched at tick 50000 and asked for again at 55000 give 5000 <
            // 10000, so the cached list is returned and the count resynced to its size.
            if (_galleryLinks != null && Environment.TickCount - _timeCheck < 10000 && _galleryCount.HasValue)
            {
                _galleryCount = _galleryLinks.Count;
                return _galleryLinks;
            }

            _galleryLinks = db.GetGallery(_item as IDataBaseItem);
            _timeCheck = Environment.TickCount;

            if (_galleryLinks is { Count: > 0 })
            {
                _galleryCount = _galleryLinks.Count;
                var fist = _galleryLinks[0];
                if (!string.IsNullOrWhiteSpace(fist))
                {
                    // Only a first link the bitmap importer accepts replaces the thumbnail.
                    var isCanImport = MaxScript.OnCanImportBitmap(fist, false);
                    if (isCanImport)
                    {
                        // Flags and the thumbnail control are touched only when the thumbnail
                        // actually changes.
                        if (fist != _thumbFile)
                        {
                            _thumbFile = fist;
                            if (_item?.DependentFiles != null)
                            {
                                _item.DependentFiles.ThumbFile = _thumbFile;
                            }

                            if (_item?.Thumbnail != null)
                            {
                                // An External flag is kept, so GetPreviewType still returns
                                // FromEmbded, and Gallery is added beside it.
                                if (_item.HasThumbnail.HasThumbFlag(ThumbFlag.External))
                                {
                                    _item.HasThumbnail = ThumbFlag.External | ThumbFlag.Gallery;
                                }
                                else
                                {
                                    _item.HasThumbnail = ThumbFlag.Gallery;
                                }
                            }

                            UpdateItemControls(ItemControlType.HasThumbnail, ItemFlag.Yes, ItemControlType.HasThumbnail);
                        }
                    }
                }

            }
            else
            {
                // Going from unknown or positive to empty hides the thumbnail control once; later
                // calls that already see 0 skip the control update.
                if (_galleryCount is null or > 0)
                {
                    _galleryCount = 0;
                    UpdateItemControls(ItemControlType.HasThumbnail, ItemFlag.No, ItemControlType.HasThumbnail);
                }
            }

            // The stored count always equals the size of the returned list, 0 when the query gave
            // null.
            _galleryCount = _galleryLinks?.Count ?? 0;
            return _galleryLinks ?? [];
        }

        /// <summary>
        /// Does nothing when the text is unchanged. A blank description is stored but leaves
        /// HasUserComment as it was; a non-blank one sets it to Yes, clears the item's tooltip on
        /// the list view's thread and, when asked, schedules a delayed repaint.
        /// </summary>
        public void UpdateDescription(string description, bool invalidate)
        {
            if (Description == description)
            {
                return;
            }

            Description = description;
            if (string.IsNullOrWhiteSpace(Description))
            {
                return;
            }

            HasUserComment = ItemFlag.Yes;

            if (_item.ToolTipText != string.Empty)
            {
                _item.ListView?.InvokeIfNeeded(() => _item.ToolTipText = string.Empty);
            }

            if (invalidate)
            {
                _item.ListView?.InvalidateDelay(false, 100);
            }
        }

        /// <summary>
        /// Built on first read by the first matching rule, in this order: proxy flag, max file
        /// item, asset item pointing at a MaxFile not in error, .vrscan name, material item,
        /// default-type importable bitmap, IES filter, 3D-renderable extension, and otherwise
        /// generic data. Order matters: a proxy that is also a max file gets ProxyDataFile.
        /// </summary>
        public AssetData Asset
        {
            get
            {
                if (_assetData == null)
                {
                    if (_item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Proxy))
                    {
                        _assetData = new ProxyDataFile(_item);
                    }
                    else if (_item is MaxFileListItem)
                    {
                        _assetData = new MaxDataFile(_item);
                    }
                    else if (_item is AssetListItem assetListItem && assetListItem.AssetFile is MaxFile && assetListItem.ItemStatus != Status.Error)
                    {
                        // The asset's resolved file is wrapped in a new MaxFileListItem so
                        // MaxDataFile can read it like a listed max file.
                        var maxItem = new MaxFileListItem(assetListItem.AssetFile.ResolvedFile);
                        _assetData = new MaxDataFile(maxItem);
                    }
                    else if (_item.Name.EndsIgnoreCase("." + ExtensionsManager.MatExtensions.vrscan.ToString()))
                    {
                        _assetData = new VrscanDataFile(_item);
                    }
                    else if (_item is MaterialListItem materialListItem)
                    {
                        _assetData = new MaterialDataFile(materialListItem);
                    }
                    else if (_item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Default) && MaxScript.OnCanImportBitmap(_item.Name, false))
                    {
                        _assetData = new TextureDataFile(_item);
                    }
                    else if (ItemsFilter.FilterItem(AssetCategory.IES, _item))
                    {
                        _assetData = new IesDataFile(_item);
                    }
                    else
                    {
                        var extension = AssetPath.GetExtension(_item.Name);
                        if (Render3D.IsExtensionSupported(extension))
                        {
                            _assetData = new ModelDataFile(_item);
                        }
                        else
                        {
                            _assetData = new AssetDataFile(_item);
                            if (_item.ItemStatus == Status.Error)
                            {
                                // Only generic data for an item in error is initialised eagerly
                                // here.
                                _assetData.Init();
                            }
                        }
                    }

                }

                return _assetData;
            }
        }

        public string Description { get; private set; }

        public int ColorLabel
        {
            get => _colorLabel;
            // Repaints the overlay only when the value really changes.
            set
            {
                if (_colorLabel == value)
                {
                    return;
                }

                _colorLabel = value;

                var itemControl = _item.GetItem(overlayType);
                SetItemColorLabel(itemControl);
            }
        }

        /// <summary>
        /// Each tuple maps in order to L, A, B, Percent and ColorIndex; null or empty input gives
        /// an empty array, so ColorsData is never null.
        /// </summary>
        public void SetColorsData((int, int, int, int, int)[] colorsData)
        {
            if (colorsData == null || colorsData.Length == 0)
            {
                ColorsData = [];
                return;
            }

            var data = new FileColorInfo[colorsData.Length];
            for (var i = 0; i < colorsData.Length; i++)
            {
                var c = colorsData[i];
                data[i] = new FileColorInfo
                {
                    L = c.Item1,
                    A = c.Item2,
                    B = c.Item3,
                    Percent = c.Item4,
                    ColorIndex = c.Item5,
                };
            }

            ColorsData = data;
        }

        /// <summary>
        /// Ignores controls that do not carry the overlay flag. Color.FromArgb(int) reads the label
        /// as ARGB with alpha in the high byte, so unchecked((int)0xFFFF0000) shows opaque red, and
        /// 0 hides the control.
        /// </summary>
        private void SetItemColorLabel(ListItemControl itemControl)
        {
            if (itemControl == null || !itemControl.Type.HasFlag(overlayType))
            {
                return;
            }

            itemControl.Visible = ColorLabel != 0;
            if (ColorLabel != 0)
            {
                itemControl.Overlay = Color.FromArgb(ColorLabel);
            }
        }

        /// <summary>
        /// For non-demo items with no thumbnail or an unknown gallery count, the getter takes the
        /// first gallery link, which may query the database, and falls back to
        /// DependentFiles.ThumbFile when still blank.
        /// </summary>
        public string ThumbFile
        {
            get
            {
                if (_item == null)
                {
                    return _thumbFile;
                }

                // Computed before GetGallery changes the cached state: the thumbnail control is
                // refreshed only if a thumbnail was already set or the count was unknown or zero.
                var updateControls = !string.IsNullOrWhiteSpace(_thumbFile) || GalleryCount is null or 0;

                if (_item is not IDemoItem && (string.IsNullOrWhiteSpace(_thumbFile) || GalleryCount is null))
                {
                    var thumbFile = GetGallery()?.FirstOrDefault();
                    if (thumbFile != null && _thumbFile != thumbFile && MaxScript.OnCanImportBitmap(thumbFile, false))
                    {
                        _thumbFile = thumbFile;
                        if (_item?.DependentFiles != null)
                        {
                            _item.DependentFiles.ThumbFile = _thumbFile;
                        }

                        if (updateControls)
                        {
                            UpdateItemControls(ItemControlType.HasThumbnail, ItemFlag.Yes, ItemControlType.HasThumbnail);
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(_thumbFile))
                {
                    if (_item?.DependentFiles != null)
                    {
                        _thumbFile = _item.DependentFiles.ThumbFile;
                    }
                }

                return _thumbFile;
            }
            // Only blank values are passed on to DependentFiles; a non-blank value stays in this
            // object.
            set
            {
                _thumbFile = value;
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (_item?.DependentFiles != null)
                    {
                        _item.DependentFiles.ThumbFile = value;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses where the preview comes from by checks in a fixed order: embedded flag, demo or
        /// error fallback, database gallery, IES, plain images, material and model files, then .NET
        /// images. A cached thumbnail counts only for a non-empty outSize at most 512 high.
        /// Example: an importable non-.NET image of 256x256 with a cache file gives FromCache; at
        /// 1024 high it gives FromNearImage if it has a thumbnail extension and the thumbnail
        /// exists, else Default.
        /// </summary>
        public ThumbType GetPreviewType(Size outSize)
        {
            bool FileExists(string file)
            {
                // Illegal paths are rejected before any existence check.
                return AssetPath.IsLegalPath(file) && Prinotix.IO.AssetFile.Exists(file);
            }

            if (_item == null)
            {
                return ThumbType.Default;
            }

            // An embedded preview wins over every other source.
            if (_item.HasThumbnail.HasThumbFlag(ThumbFlag.External))
            {
                return ThumbType.FromEmbded;
            }

            // Demo and error items without an existing thumbnail file fall back to Default; with
            // one, the checks go on.
            if (_item.isDemo || _item.ItemStatus == Status.Error)
            {
                if (string.IsNullOrWhiteSpace(_thumbFile) || !File.Exists(_thumbFile))
                {
                    return ThumbType.Default;
                }
            }

            // Reading GalleryCount may fill the item from the database, and reading ThumbFile may
            // fetch the gallery.
            if (GalleryCount is > 0 && FileExists(ThumbFile))
            {
                switch (_thumbType)
                {
                    case ThumbType.Unknown:
                        var f = GetGallery().FirstOrDefault();
                        if (f != null && MaxScript.OnCanImportBitmap(f, false))
                        {
                            _thumbType = ThumbType.FromDataBase;
                            return _thumbType;
                        }
                        // An Unknown type whose first link cannot be imported falls through to the
                        // type-based rules.
                        break;
                    case ThumbType.FromDataBase:
                        return _thumbType;
                }
            }

            if (_item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.IES))
            {
                return ThumbType.InteractiveRender;
            }

            // True when the name has a thumbnail extension or the item is a material.
            var thumbExt = ExtensionsManager
                               .IsThumbExtensions(_item.Name) || _item.DependentFiles.AssetType
                               .HasAssetTypeFlag(
                                   AssetType.Material);
            // A default-type file that .NET cannot decode itself but the bitmap importer accepts.
            var image = _item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Default) &&
                        !Formats.IsDotnetImageFormat(_item.Name) &&
                        MaxScript.OnCanImportBitmap(_item.Name, false);

            if (image)
            {
                if (!outSize.IsEmpty && outSize.Height <= 512 &&
                    FileExists(_item.DependentFiles.CacheFile))
                {
                    return ThumbType.FromCache;
                }

                if (thumbExt && FileExists(ThumbFile))
                {
                    return ThumbType.FromNearImage;
                }

                return ThumbType.Default;
            }

            if (_item.Name.EndsIgnoreCase(".sbsar") || _item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Material) ||
                _item.DependentFiles.AssetType.HasAssetTypeFlag(AssetType.Model))
            {
                if (!Formats.IsDotnetImageFormat(_item.Name))
                {
                    var fileExists = FileExists(ThumbFile);
                    if (thumbExt && fileExists)
                    {
                        return ThumbType.FromNearImage;
                    }

                    // A thumbnail that exists without a thumbnail extension gives Default.
                    if (fileExists)
                    {
                        return ThumbType.Default;
                    }

                    var embed = ExtensionsManager.IsEmbdedPreviewExtension(_item.Name);
                    // True when the cache cannot serve this request: no size, taller than 512, or
                    // no cache file.
                    var cache = outSize.IsEmpty || outSize.Height > 512 ||
                                !FileExists(_item.DependentFiles.CacheFile);
                    if (embed && cache)
                    {
                        return ThumbType.FromEmbded;
                    }

                    // Quarantined files are marked Yes|Database and shown with the default preview
                    // instead of rendering.
                    if (Render3D.IsQuarantined(_item.Name))
                    {
                        _item.HasThumbnail = ThumbFlag.Yes | ThumbFlag.Database;
                        return ThumbType.Default;
                    }

                    // 3D formats render interactively when that is enabled and no usable cache
                    // exists; otherwise the cache is used.
                    if (!Render3D.Disable3dInteractiveRendering &&
                        Extensions.Formats3D.Contains(AssetPath.GetExtension(_item.Name), true) && cache)
                    {
                        return ThumbType.InteractiveRender;
                    }

                    return ThumbType.FromCache;
                }
            }

            // Remaining types need a size to pick a cache.
            if (outSize.IsEmpty)
            {
                return ThumbType.Default;
            }

            if (Formats.IsDotnetImageFormat(_item.Name))
            {
                var cache = Formats.IsDotnetImageFormat(_item.Name) && outSize.Height <= 512 &&
                    FileExists(_item.DependentFiles.CacheFile);
                if (cache)
                {
                    return ThumbType.FromCache;
                }

                return ThumbType.Default;
            }

            return ThumbType.Default;
        }

        /// <summary>
        /// A null count resets the preview type and, for items with a database index of at least 1,
        /// asks the database to fill the item before returning; items without an index mark IsInit
        /// and stay null. A demo cover forces 1 first.
        /// </summary>
        public int? GalleryCount
        {
            get
            {
                if (_item is IDemoItem demoItem)
                {
                    if (!string.IsNullOrWhiteSpace(demoItem.AssetData.Cover))
                    {
                        _galleryCount = 1;
                    }
                }

                if (_galleryCount == null)
                {
                    _thumbType = ThumbType.Unknown;

                    if (_item is not IDataBaseItem dbItem || dbItem.DbIndex < 1)
                    {
                        IsInit = true;
                        return _galleryCount;
                    }

                    var db = GetDatabase();
                    if (db == null)
                    {
                        return _galleryCount;
                    }

                    db.FillItemData(_item);
                }

                return _galleryCount;
            }
            // Maps the value to a flag (>0 Yes, null ReAssign, otherwise No), drops cached links
            // whose count no longer fits and updates the thumbnail control. An equal non-null
            // value is a no-op, but assigning null over null still updates the control.
            set
            {
                if (_galleryCount.HasValue && _galleryCount == value)
                {
                    return;
                }

                _galleryCount = value;
                ItemFlag itemFlag;
                if (_galleryCount is > 0)
                {
                    itemFlag = ItemFlag.Yes;
                    if (_galleryLinks?.Count != _galleryCount)
                    {
                        _galleryLinks = null;
                    }
                }
                else if (_galleryCount == null)
                {
                    itemFlag = ItemFlag.ReAssign;
                    _galleryLinks = null;
                }
                else
                {
                    itemFlag = ItemFlag.No;
                    if (_galleryLinks is {Count: > 0})
                    {
                        _galleryLinks = null;
                    }
                }

                UpdateItemControls(ItemControlType.HasThumbnail, itemFlag, ItemControlType.HasThumbnail);
            }
        }

        public ItemFlag HasUserComment { get; private set; }

        /// <summary>Whether the item is in the favourites (the favourites command's flag).</summary>
        public ItemFlag InFavorities { get; private set; }

        [Browsable(false)]
        public ItemFlag HasCategories
        {
            get
            {
                // In a Favorites node without AutoAssign every shown item counts as categorised.
                if (_item?.ListView is ShellListView v && v.CurrentNode is Favorites)
                {
                    if (!v.CurrentNode.Flags.HasFlag(NodeFlags.AutoAssign))
                    {
                        return ItemFlag.Yes;
                    }
                }

                // Reading Categories may load them from the database; separator-only lists count
                // as No.
                if (Categories != null)
                {
                    if (!HasAnyCategory(Categories))
                    {
                        return ItemFlag.No;
                    }

                    return ItemFlag.Yes;
                }

                return ItemFlag.No;
            }
        }

        /// <summary>
        /// Returns the cached array when loaded. Asset items and database items that are
        /// initialised with index 0 get an empty array that is not cached, so each read
        /// re-evaluates. Others are filled from the database, with empty returned when that left
        /// the cache null.
        /// </summary>
        public DataBase.CategoriesData[] Categories
        {
            get
            {
                if (_categories != null)
                {
                    return _categories;
                }

                if (_item == null || _item is AssetListItem)
                {
                    return [];
                }

                if (_item is not IDataBaseItem ss || ss.IsInit && ss.DbIndex == 0)
                {
                    return [];
                }

                var db = GetDatabase();
                db?.FillItemData(_item);
                IsInit = true;
                return _categories ?? [];
            }
        }

        public bool IsInit { get; private set; }

        public int FileVersion { get; set; }

        public string FileRenderer { get; set; }

        public long FileModified { get; set; }

        /// <summary>
        /// Returns true when it refreshed FileVersion, FileRenderer and FileModified, false for
        /// non-max items or when metadata exists and the stored timestamp matches the file's.
        /// Version is the smaller of Version and a positive SavedAsVersion: Version 26 and SavedAs
        /// 24 give 24. A non-positive version or missing file data stores -1, which still counts as
        /// metadata next time. Without a positive timestamp the match fails, so every call rereads.
        /// </summary>
        internal bool EnsureFileMetaCached()
        {
            if (_item is not MaxFileListItem maxItem)
            {
                return false;
            }

            var shell = maxItem.Shell;
            var modified = shell?.Modified ?? DateTime.MinValue;
            var modifiedTicks = UnixTime.ConvertToUnixTimestamp(modified);
            var hasMeta = FileVersion != 0 || FileRenderer != null;
            var isSameModified = modifiedTicks > 0 && FileModified == modifiedTicks;
            if (hasMeta && isSameModified)
            {
                return false;
            }

            var maxFileData = maxItem.FileInfo?.FileData;
            if (maxFileData == null)
            {
                FileVersion = -1;
                FileRenderer = string.Empty;
                FileModified = modifiedTicks > 0 ? modifiedTicks : 0;
                return true;
            }

            var savedAs = maxFileData.SavedAsVersion;
            var version = savedAs > 0 ? Math.Min(maxFileData.Version, savedAs) : maxFileData.Version;
            FileVersion = version > 0 ? version : -1;
            FileRenderer = maxFileData.Renderer ?? string.Empty;
            FileModified = modifiedTicks > 0 ? modifiedTicks : 0;
            return true;
        }

        /// <summary>
        /// Plugin 0 means the item has no database; otherwise returns the plugin context's
        /// database, which callers still check for null.
        /// </summary>
        private TreeDataBase GetDatabase()
        {
            if (_item == null || _item.Plugin == 0)
            {
                return null;
            }

            var pluginContext = PluginContext.Get(_item.Plugin);
            return pluginContext.DataBase;
        }

        /// <summary>
        /// Creates controls only for an item in a live ListViewBase that has none yet, then replays
        /// the cached state onto the new controls.
        /// </summary>
        private void InitItemLabels(ItemControlType itemType)
        {
            if (_item?.ListView is not ListViewBase shellListView)
            {
                return;
            }

            if (_item?.ItemControls.Count > 0)
            {
                return;
            }

            if (shellListView.IsDisposed || shellListView.Disposing)
            {
                return;
            }

            shellListView.OnInitItemControls(_item, itemType);
            SyncItemControls();
        }

        /// <summary>
        /// Replays only known positive state and the colour label; controls for other flags keep
        /// whatever visibility the list view gave them.
        /// </summary>
        private void SyncItemControls()
        {
            if (_item.ItemControls.Count == 0)
            {
                return;
            }

            var categories = _categories;
            if (categories != null)
            {
                UpdateItemControls(ItemControlType.HasCategory,
                    HasAnyCategory(categories) ? ItemFlag.Yes : ItemFlag.ReAssign, ItemControlType.HasCategory);
            }

            if (HasUserComment == ItemFlag.Yes)
            {
                UpdateItemControls(ItemControlType.HasComment, ItemFlag.Yes, ItemControlType.HasComment);
            }

            if (_galleryCount is > 0)
            {
                UpdateItemControls(ItemControlType.HasThumbnail, ItemFlag.Yes, ItemControlType.HasThumbnail);
            }

            SetItemColorLabel(_item?.GetItem(overlayType));
        }

        /// <summary>
        /// Separators do not count: an array holding only a separator gives false.
        /// </summary>
        private static bool HasAnyCategory(DataBase.CategoriesData[] categories)
        {
            if (categories == null || categories.Length == 0)
            {
                return false;
            }

            return categories.Any(c => c.Type != DirectoryType.CategoriesSeparator);
        }
    }
}
