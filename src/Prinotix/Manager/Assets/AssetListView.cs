/*
 * Shows the dependent asset files of one scene file and keeps that choice in step with a linked
 * MaxTreeListView of scenes. The current scene is the scene row whose File.IsCurrent is set, or
 * else a file given by path. SetCurrentMaxFile moves that flag, rebuilds the rows from the file's
 * DependentFiles, and raises CurrentMaxFileChanged and then AfterMaxFileChanged. FilterItems
 * narrows the rows through the OnFilterItems handlers, but it does nothing while a rebuild has
 * ItemsChanging set. SetItemText fills each column's cell from the row's AssetFile and its shell
 * data.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Assets
{
    public sealed class AssetListView : AssetListViewBase
    {
        private MaxTreeListView _sceneList;
        /// <summary>
        /// Fallback scene that CurrentMaxFile returns when no scene row is flagged current. The
        /// constructor or SetCurrentMaxFile(string) sets it from a path, and a blank path clears
        /// it.
        /// </summary>
        private MaxFile defaultParent;

        public AssetListView()
        {
        }

        public AssetListView(Prinotix.Product.Plugin plugin) : base(plugin)
        {
        }

        public AssetListView(Prinotix.Product.Plugin plugin, string defaultParent) : base(plugin)
        {
            this.defaultParent = new MaxFile(defaultParent);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MaxTreeListView ScenesListView
        {
            get => _sceneList;
            set
            {
                // An unchanged value returns early, so the same list is not linked again.
                if (_sceneList == value)
                {
                    return;
                }

                _sceneList = value;
                if (_sceneList is not null)
                {
                    // Links the scene list back to this view, so each side refers to the other.
                    _sceneList.ListView = this;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MaxFile CurrentMaxFile
        { 
            get
            {
                if (ScenesListView is not null)
                {
                    var items = ScenesListView.Items;
                    // Returns the first scene row whose file is flagged current, so if several
                    // rows are flagged the earliest one wins. With no match, or with no scene
                    // list, the fallback file is returned, which may be null.
                    foreach (var item in items)
                    {
                        if (item.File.IsCurrent)
                        {
                            return item.File;
                        }
                    }
                }

                return defaultParent;
            }
        }

        public void SetCurrentMaxFile(string maxFile)
        {
            // A blank path clears the fallback and unflags whatever file CurrentMaxFile still
            // reports. The asset rows are not rebuilt.
            if (string.IsNullOrWhiteSpace(maxFile))
            {
                defaultParent = null;
                if (CurrentMaxFile is not null)
                {
                    CurrentMaxFile.IsCurrent = false;
                }

                return;
            }

            // A new MaxFile is built for every non-blank path, even one equal to the current
            // file's path, and is then applied through the overload below.
            defaultParent = new MaxFile(maxFile);
            SetCurrentMaxFile(defaultParent);
        }

        public void SetCurrentMaxFile(MaxFile maxFile)
        {
            // Stays true for the whole rebuild, so FilterItems returns at once instead of
            // filtering half-filled rows.
            ItemsChanging = true;
            // Read before any flag changes, so the change event can report whether the scene
            // really changed.
            var oldFile = CurrentMaxFile;
            if (ScenesListView is not null)
            {
                foreach (var item in ScenesListView.Items)
                {
                    // Every other scene row loses its flag, and its full-width strip is repainted.
                    // For example, a row at Y=40 that is 18 pixels high repaints Rectangle(0, 40,
                    // list width, 18).
                    if (item.File != maxFile)
                    {
                        item.File.IsCurrent = false;
                        var p = new Point(0, item.Bounds.Location.Y);
                        ScenesListView.Invalidate(new Rectangle(p, new Size(ScenesListView.Width, item.Bounds.Height)));
                    }
                }
            }

            // A null file only unflags rows and leaves the asset rows as they were.
            if (maxFile is null)
            {
                ItemsChanging = false;
                ScenesListView?.Update();
                return;
            }

            maxFile.IsCurrent = true;

            BeginUpdate();

            // Clearing the lists allows the system to just call the Items.AddRange once
            // rather then each time RedrawItems(true) is called
            Items.Clear();
            currentItems.Clear();
            // Raised after the rows are cleared and before they are refilled. The second argument
            // is true only when the new file differs from the one read before the flags changed.
            CurrentMaxFileChanged?.Invoke(this, new CurrentMaxFileChangeArgs(maxFile, oldFile != maxFile));
            FillAssetFilesList(maxFile.DependentFiles);

            // We need to update index for sorting.
            for (var i = 0; i < Items.Count; i++)
            {
                var lstItem = (ListItemBase)Items[i];
                lstItem.SubIndex = lstItem.Index;
            }
            ItemsChanging = false;

            // Raised while painting is still suspended, after ItemsChanging is reset.
            OnAfterMaxFileChanged();
            EndUpdate();

            ScenesListView?.Update();
        }

        public void FilterItems()
        {
            if (ItemsChanging || Disposing)
            {
                return;
            }

            // Filtering needs at least one OnFilterItems handler; without one this throws instead
            // of returning.
            if (!this.HasEvent("OnFilterItems"))
            {
                throw new NullReferenceException("OnFilterItems");
            }

            // Handlers receive currentItems rather than the rows now shown, and report through
            // IsChanged whether the rows should be replaced.
            var args = new FilterItemsEventArgs(currentItems);
            OnFilter(args);

            if (!args.IsChanged)
            {
                return;
            }

            BeginUpdate();

            // The filtered set replaces all rows in one AddRange. The value returned by
            // BeforeFilter is passed to AfterFilter once the new rows are in.
            var items = args.Items.Cast<ListViewItem>().ToArray(args.Items.Count);
            var lv = BeforeFilter(items);

            ItemUpdater?.Clear();
            Items.Clear();
            Items.AddRange(items);
            AfterFilter(lv);

            EndUpdate();
        }

        public override void SetItemText(ListItemBase item, ListViewColumn column)
        {
            var columIndex = column.Index;
            // A negative column index gives no cell to fill, so the item is left alone.
            if (columIndex < 0)
            {
                return;
            }

            // Rows that are not an AssetListItem, or that have a blank name, get an empty cell in
            // this column.
            if (string.IsNullOrWhiteSpace(item.Name) || item is not AssetListItem assetListItem)
            {
                item.SubItems[column.Index].Text = string.Empty;
                return;
            }

            switch (column.ColumnType)
            {
                case ListColumnType.BaseName:
                    assetListItem.SubItems[column.Index].Text = AssetPath.GetFileNameWithoutExtension(assetListItem.AssetFile.AssetFileName);
                    break;

                case ListColumnType.NameExtension:
                case ListColumnType.Name:
                    item.SubItems[column.Index].Text = AssetPath.GetFileName(assetListItem.AssetFile.AssetFileName);
                    break;

                case ListColumnType.Size:
                    // Without shell data the size shows as FormatSize(0).
                    ulong size = 0;
                    if (item.Shell is not null)
                    {
                        size = item.Shell.Size;
                    }
                    item.SubItems[column.Index].Text = Strings.FormatSize(size);
                    break;

                case ListColumnType.Extension:
                    item.SubItems[column.Index].Text = AssetPath.GetExtension(assetListItem.AssetFile.AssetFileName);
                    break;

                case ListColumnType.FullPath:
                case ListColumnType.AssetPath:
                    item.SubItems[column.Index].Text = assetListItem.AssetFile.AssetFilePath;
                    break;
                case ListColumnType.IsExternal:
                    // Only an empty cell in a visible column is filled, so text that is already
                    // there is kept.
                    if (string.IsNullOrWhiteSpace(item.SubItems[column.Index].Text))
                    {
                        if (!column.Hidden)
                        {
                            item.SubItems[column.Index].Text = assetListItem.AssetFile.AssetFileName;
                        }
                    }
                    break;

                case ListColumnType.DateCreated:
                    // With no Shell the cell text becomes null.
                    item.SubItems[column.Index].Text = item.Shell?.Created.ToString();
                    break;

                case ListColumnType.DateModified:
                    item.SubItems[column.Index].Text = item.Shell?.Modified.ToString();
                    break;

                case ListColumnType.Status:
                case ListColumnType.AssetLocationType:
                    item.SubItems[column.Index].Text = assetListItem.AssetFile.FileStatus.ToString();
                    break;

                default:
                    item.SubItems[column.Index].Text = string.Empty;
                    break;
            }
        }

        public event EventHandler<CurrentMaxFileChangeArgs> CurrentMaxFileChanged;
        public event EventHandler AfterMaxFileChanged;

        /// <summary>
        /// Called by SetCurrentMaxFile after the rows are rebuilt and before painting resumes.
        /// </summary>
        internal void OnAfterMaxFileChanged()
        {
            AfterMaxFileChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
