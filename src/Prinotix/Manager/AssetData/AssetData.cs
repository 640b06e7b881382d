/*
 * Base for per-asset detail objects shown as labelled properties: each wraps one list item,
 * exposes lazy loading through Init and IsInit, and gives subclasses an existence check to run
 * before reading the file.
 */
using System.ComponentModel;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.IO;

namespace Prinotix.Manager.AssetData
{
    public abstract class AssetData
    {
        protected readonly ListItemBase item;

        public abstract void Init();

        public virtual bool CanAssignCategory => true;

        public bool IsInit { get; protected set; }

        protected AssetData(ListItemBase item)
        {
            this.item = item;
        }

        /// <summary>
        /// Cheap checks come first: a null item, an asset already marked Missing, or one with no
        /// shell fails before the path in Name is checked on disk.
        /// </summary>
        protected bool IsExist()
        {
            if (item == null) return false;
            if (item is AssetListItem assetListItem && assetListItem.AssetFile.FileStatus == Assets.Status.Missing)
                return false;
            if (item.Shell == null) return false;
            return IO.AssetFile.Exists(item.Name);
        }

        [Description("Status: ")]
        public string Status
        {
            get
            {
                if (item == null)
                    return "Missing";
                return item.ItemStatus.ToString();
            }
        }
    }
}
