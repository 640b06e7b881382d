/*
 * Holds per-item display state for a list item: whether it has a description, whether it is a
 * favourite, and the description text. The two flags start as Unknown and are worked out lazily on
 * first read, from the item's description file or from the favourites database. Once worked out
 * they stay cached until UpdateFlag overwrites them. Setting the description text refreshes the
 * item's drawing through the list view.
 */
using System.ComponentModel;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.ShellControls
{
    public class ItemData
    {
        private readonly ListItemBase _item;
        /// <summary>
        /// Unknown means the value has not been worked out yet.
        /// </summary>
        private ItemFlag hasDescryption;
        private ItemFlag favoriteFlag;
        private string _fileDescription;


        public ItemData(ListItemBase item)
        {
            _item = item;
        }

        /// <summary>
        /// Only Favorite and Description store the flag. Every type still shows the first matching
        /// control when the flag is Yes and hides it otherwise.
        /// </summary>
        public void UpdateFlag(ItemControlType itemType, ItemFlag flag)
        {
            var ctrl = _item.ItemControls.FirstOrDefault(itm => itm.Type.HasFlag(itemType));

            switch (itemType)
            {
                case ItemControlType.Unknown:
                    break;
                case ItemControlType.Favorite:
                    favoriteFlag = flag;
                    break;
                case ItemControlType.AdditionInfo:
                    break;
                case ItemControlType.Description:
                    hasDescryption = flag;
                    break;
                case ItemControlType.LinkedNote:
                    break;
                case ItemControlType.NetSync:
                    break;
                case ItemControlType.Delete:
                    break;
                default:
                    break;
            }

            if (ctrl != null)
            {
                ctrl.Visible = flag == ItemFlag.Yes;
            }
        }

        public string FileDescription
        {
            get => _fileDescription;
            set
            {
                // Set to Yes on every assignment, even when the value is the same or empty and the
                // method returns early.
                HasFileDescryption = ItemFlag.Yes;

                // Setting null to empty counts as no change, so the redraw below is skipped.
                if (_fileDescription == value || (_fileDescription == null && string.IsNullOrEmpty(value))) { return; }
                _fileDescription = value;

                if (_item.ListView != null)
                {
                    // The tooltip is cleared and the item invalidated inside InvokeIfNeeded, which
                    // runs the work through the list view.
                    _item.ListView.InvokeIfNeeded(() =>
                    {
                        if (_item.ToolTipText != string.Empty) { _item.ToolTipText = string.Empty; }
                        _item.InvalidateListItemMethod();
                    });
                }

            }

        }

        public ItemFlag HasDescryption
        {
            get
            {
                // Checked only while Unknown, so a description file added or removed later is not
                // seen unless UpdateFlag resets the flag.
                if (hasDescryption == ItemFlag.Unknown)
                {
                    // Without a list view it returns Unknown without caching it, so a later read
                    // tries again.
                    if (_item.ListView == null) { return hasDescryption; }
                    if (!string.IsNullOrEmpty(_item.DependentFiles.DescriptFile) && FileEx.Exists(_item.DependentFiles.DescriptFile))
                    {
                        hasDescryption = ItemFlag.Yes;
                    }
                    else { hasDescryption = ItemFlag.No; }
                }

                return hasDescryption;
            }
        }

        internal ItemFlag HasFileDescryption { get; private set; }

        [Browsable(false)]
        public ItemFlag InFavorities
        {
            get
            {
                // Material and asset items are never favourites, and the result for them is not
                // cached.
                if (_item == null || _item is MaterialListItem || _item is AssetListItem) { return ItemFlag.No; }

                if (favoriteFlag == ItemFlag.Unknown)
                {
                    var lview = _item.ListView as ShellListView;
                    // Returns Unknown without caching when the item is not in a ShellListView.
                    if (lview == null) { return favoriteFlag; }

                    // Inside the Favorites node every item counts as a favourite without a
                    // database query, except when the node is flagged as a Find or Labeled view.
                    if (lview.CurrentNode is Favorites && !lview.CurrentNode.AdditionalFlags.HasAnyFlag(NodeFlags.Find | NodeFlags.Labeled))
                    {
                        favoriteFlag = ItemFlag.Yes;
                        return favoriteFlag;
                    }

                    if (_item.Shell != null && lview.TreeView != null)
                    {
                        // Looked up by the item's shell parsing name together with the tree view's
                        // type.
                        var prop = CommonProperties.GetProperty(lview.Plugin);

                        if (prop.DataBase.IsFavoriteFile(_item.Shell.ParsingName, lview.TreeView.Type))
                        {
                            favoriteFlag = ItemFlag.Yes;
                        }
                        else
                        {
                            favoriteFlag = ItemFlag.No;
                        }
                    }
                    else { favoriteFlag = ItemFlag.No; }
                }

                return favoriteFlag;
            }
        }
    }
}
