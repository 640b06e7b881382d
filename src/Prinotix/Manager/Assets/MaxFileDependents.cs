/*
 * Reuses the asset dependent logic for 3ds Max files and adds UsedMaps, which lists the files a
 * scene references only when they have already been read and cached.
 */
using System.Collections.Generic;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Assets
{
    public class MaxFileDependents : AssetDependents
    {
        public MaxFileDependents(FolderBase treeNode, ListItemBase item) : base(treeNode, item)
        {
        }

        public MaxFileDependents(ListItem item) : base(item)
        {
        }

        public override List<AssetItem> UsedMaps
        {
            get
            {
                if (!(this.Item.SourceItem is MaxFileListItem sourceItem))
                    return new List<AssetItem>();
                MaxFileInfo fileInfoIfLoaded = sourceItem.FileInfoIfLoaded;
                // The file is never loaded here; if its info isn't loaded or its asset list isn't
                // cached, an empty list is returned.
                return fileInfoIfLoaded != null && fileInfoIfLoaded.IsAssetFilesCached ? fileInfoIfLoaded.GetAssetFiles(true, false) : new List<AssetItem>();
            }
        }
    }
}
