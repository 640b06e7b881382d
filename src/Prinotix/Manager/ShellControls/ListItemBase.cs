using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Thumbnail;
using Plugin = Prinotix.Product.Plugin;
using DataBaseItemData = Prinotix.DataBase.ItemData;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// The base of every item of the browser's lists: a list view item over one file (or material), whose
    /// <see cref="Name"/> is the file's path. It carries the file's shell data (read lazily), its side files
    /// (<see cref="DependentFiles"/>), the catalogue's data of it (<see cref="ItemData"/>), its thumbnail and the
    /// small controls (badges) drawn over it.
    /// </summary>
    public partial class ListItemBase : ListViewItem
    {
        protected ShellData _shell;

        /// <summary>Set once the shell was looked up from <see cref="Name"/>, so a missing file is not read again.</summary>
        protected bool _shellUpdateAttempted;

        protected Prinotix.Manager.AssetData.ItemData _itemData;

        protected Dependents dependentFiles;

        /// <summary>Whether <see cref="ItemStatus"/> must be worked out again.</summary>
        protected bool _statusUnknown = true;

        protected Status _fileStatus;

        private Image _thumbnail;
        private string _name = string.Empty;
        private string _sortKeyText;
        private byte[] _sortKey;
        private bool? _existFile;

        public ListItemBase()
        {
        }

        public ListItemBase(string text) : base(text)
        {
        }

        public ListItemBase(ShellData shell) : this(shell, null)
        {
        }

        public ListItemBase(ShellData shell, string[] subItems) : base(subItems ?? new string[0])
        {
            _shell = shell;
        }

        /// <summary>The file's path; the list's key of the item.</summary>
        public new virtual string Name
        {
            get => _name;
            set
            {
                _name = value ?? string.Empty;
                base.Name = _name;
                _sortKey = null;
            }
        }

        /// <summary>Takes the item out of its list for good: out of the folder's items too, so a filter does not show it again.</summary>
        public override void Remove()
        {
            if (ListView is ListViewBase list)
                list.Items.Remove(new ListViewItem[] { this }, true);
            else
                base.Remove();
        }

        /// <summary>The text shown for the item: its text unless an item says otherwise.</summary>
        public virtual string DisplayText
        {
            get => Text;
            set => Text = value;
        }

        public Plugin Plugin { get; private set; }

        public void SetPlugin(Plugin plugin)
        {
            Plugin = plugin;
        }

        /// <summary>The item's place in the list when it was last filled; the sort keeps equal items in that order.</summary>
        public int SubIndex { get; set; }

        /// <summary>Sets <see cref="Name"/> (the path) and shows its file name.</summary>
        public void SetName(string name)
        {
            Name = name;
            Text = AssetPath.GetFileName(name);
            _existFile = null;
        }

        /// <summary>Takes path and text from the shell data.</summary>
        protected void SetNameFromShell()
        {
            Name = _shell.ParsingName;
            Text = AssetPath.GetFileName(_shell.ParsingName);
        }

        #region Shell

        /// <summary>The file's shell data, read from <see cref="Name"/> on first use.</summary>
        public virtual ShellData Shell
        {
            get
            {
                if (_shell == null && !_shellUpdateAttempted)
                {
                    SetShell();
                }
                return _shell;
            }
        }

        /// <summary>The shell data if it was read already; never reads the disk.</summary>
        public ShellData LoadedShell => _shell;

        public bool HasShell() => _shell != null;

        /// <summary>Reads the shell data from <see cref="Name"/> when it names a file that exists.</summary>
        public virtual void SetShell()
        {
            _shellUpdateAttempted = true;
            if (AssetPath.IsPathRooted(Name) && FileEx.Exists(Name))
            {
                SetShell(Name);
            }
        }

        public virtual void SetShell(string path)
        {
            SetShell(new ShellData(path));
        }

        /// <summary>A found file's data (from a folder listing).</summary>
        public void SetShell(IO.WinApi.FileFindData data)
        {
            SetShell(new ShellData(data));
        }

        /// <summary>Sets the shell data; what was read of the old one (thumbnail, side files, tooltip, file data) goes.</summary>
        public virtual void SetShell(ShellData shell)
        {
            _shellUpdateAttempted = true;
            _shell = shell;
            _existFile = null;
            _statusUnknown = true;
            dependentFiles = null;
            _itemData?.UpdateData();
            Thumbnail = null;
            HasThumbnail = ThumbFlag.Unknown;
            ToolTipText = string.Empty;
        }

        /// <summary>Whether the item's file is there to be worked on.</summary>
        public virtual bool ExistFile
        {
            get => _existFile ??= _shell != null ? !_shell.IsMissing : FileEx.Exists(Name);
            set => _existFile = value;
        }

        public virtual Status ItemStatus
        {
            get
            {
                if (_statusUnknown)
                {
                    _fileStatus = ExistFile ? Status.Ok : Status.Missing;
                    _statusUnknown = false;
                }
                return _fileStatus;
            }
            set
            {
                _statusUnknown = false;
                _fileStatus = value;
            }
        }

        /// <summary>Whether the item stands for a bundled demo asset rather than a file of the user's.</summary>
        public virtual bool isDemo => false;

        #endregion

        #region Data

        /// <summary>The item's side files (thumbnail, cache, maps folder, material library).</summary>
        public Dependents DependentFiles
        {
            get
            {
                if (dependentFiles == null)
                {
                    InitDependentFiles();
                }
                return dependentFiles;
            }
        }

        protected virtual void InitDependentFiles()
        {
            dependentFiles ??= Dependents.GetDependentsClass(null, this);
        }

        /// <summary>The catalogue's data of the item: categories, gallery, comment, colour label.</summary>
        public Prinotix.Manager.AssetData.ItemData ItemData => _itemData ??= new Prinotix.Manager.AssetData.ItemData(this);

        /// <summary>The catalogue's data if it was made already.</summary>
        public Prinotix.Manager.AssetData.ItemData ItemDataIfCreated => _itemData;

        /// <summary>Takes the catalogue's row of the item: categories, colours, label, comment, gallery and file meta.</summary>
        public void SetItemData(DataBaseItemData data, bool update = true)
        {
            var itemData = ItemData;
            itemData.UpdateCategories(data.CategoriesData);
            itemData.SetColorsData(data.ColorsData);
            itemData.ColorLabel = data.ColorLabel;
            itemData.FileVersion = data.FileVersion;
            itemData.FileRenderer = data.FileRenderer;
            itemData.FileModified = data.FileModified;
            itemData.UpdateDescription(data.UserComment, update);
            if (!string.IsNullOrWhiteSpace(data.Thumbnail))
            {
                itemData.ThumbFile = data.Thumbnail;
            }
            itemData.GalleryCount = data.NumGalleryFiles;
            itemData.UpdateFlag(ItemControlType.HasComment, string.IsNullOrWhiteSpace(data.UserComment) ? ItemFlag.No : ItemFlag.Yes, update);
        }

        /// <summary>Drops the catalogue's data, so that it is read again.</summary>
        protected internal virtual void ResetItemData()
        {
            _itemData = null;
            ItemControls.Clear();
        }

        /// <summary>The item's comment and metadata.</summary>
        public Prinotix.IO.ItemMeta GetItemMeta() => Prinotix.Manager.ItemMeta.UserComment.GetItemMeta(this);

        /// <summary>The picture's size, type and flags, read by <see cref="Properties"/>.</summary>
        public BitmapInfo BitmapInfo { get; set; }

        #endregion

        #region Thumbnail

        /// <summary>The picture shown for the item in the thumbnail views.</summary>
        public Image Thumbnail
        {
            get => _thumbnail;
            set => SetThumb(value);
        }

        protected virtual void SetThumb(Image thumb)
        {
            _thumbnail = thumb;
        }

        /// <summary>Where the thumbnail came from, and whether one is still to be made.</summary>
        public ThumbFlag HasThumbnail { get; set; } = ThumbFlag.Unknown;

        /// <summary>Whether a thumbnail of the file itself (not its icon) is shown.</summary>
        public bool HasRealThumbnail => _thumbnail != null && HasThumbnail.HasFlag(ThumbFlag.Yes);

        /// <summary>Whether no more thumbnail is to come for the item.</summary>
        public bool IsThumbnailFinal => HasThumbnail != ThumbFlag.Unknown && HasThumbnail != ThumbFlag.ReAssign && HasThumbnail != ThumbFlag.Processing;

        /// <summary>Shows a picture made elsewhere (e.g. a dialog's preview) as the item's thumbnail.</summary>
        public void SetExternalThumbnail(Image image)
        {
            Thumbnail = image;
            HasThumbnail = ThumbFlag.External;
            Invalidate(false);
        }

        /// <summary>The file's icon at the given size.</summary>
        public virtual Image GetIcon(System.Windows.Size iconSize)
        {
            return Shell?.GetIconBitmap(iconSize);
        }

        #endregion

        #region Controls

        /// <summary>The badges drawn over the item.</summary>
        public List<ListItemControl> ItemControls { get; } = new List<ListItemControl>();

        /// <summary>The first badge of the given type.</summary>
        public ListItemControl GetItem(ItemControlType type)
        {
            return ItemControls.FirstOrDefault(control => control != null && control.Type.HasFlag(type));
        }

        /// <summary>Redraws the item; <paramref name="update"/> paints it at once.</summary>
        public void Invalidate(bool update)
        {
            var listView = ListView;
            if (listView == null || listView.IsDisposed)
            {
                return;
            }
            listView.InvokeIfNeeded(() =>
            {
                if (Index < 0)
                {
                    return;
                }
                listView.Invalidate(Bounds);
                if (update)
                {
                    listView.Update();
                }
            });
        }

        /// <summary>Redraws the item on the list's thread.</summary>
        public void InvalidateListItemMethod()
        {
            Invalidate(false);
        }

        #endregion

        /// <summary>
        /// The locale sort key of the item's text (case ignored, digits as numbers); null where the system has
        /// none, so the list compares the texts.
        /// </summary>
        public byte[] GetNameSortKey(out string text)
        {
            text = Text;
            if (_sortKey == null || _sortKeyText != text)
            {
                _sortKeyText = text;
                try
                {
                    _sortKey = NameSortKey.Create(text);
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    _sortKey = null;
                }
            }
            return _sortKey;
        }
    }
}
