/*
 * Carries one asset path change from SetAssetFileName to the owning file's handlers, fixing the
 * old path when it is built and leaving NewPath and Cancel open to handlers.
 */
using System;

namespace Prinotix.Manager.Assets
{
    public class AssetPathChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Uses SetPath.Default and turns asset retargeting on.
        /// </summary>
        public AssetPathChangeEventArgs(AssetListItem item, string newPath, bool multiplyProcessing)
          : this(item, newPath, SetPath.Default, multiplyProcessing)
        {
        }

        public AssetPathChangeEventArgs(
          AssetListItem item,
          string newPath,
          SetPath setPathFlag,
          bool multiplyProcessing,
          bool retargetAssets = true)
        {
            this.ListItem = item;
            // The old path is captured now, so it stays the same even if the asset is renamed
            // later.
            this.OldPath = item.AssetFile.AssetFileName;
            this.NewPath = newPath;
            this.SetPathFlag = setPathFlag;
            this.MultiplyProcessing = multiplyProcessing;
            this.RetargetAssets = retargetAssets;
        }

        public AssetListItem ListItem { get; private set; }

        public string OldPath { get; private set; }

        public string NewPath { get; set; }

        public SetPath SetPathFlag { get; private set; }

        public bool Cancel { get; set; }

        public bool MultiplyProcessing { get; private set; }

        public bool RetargetAssets { get; }
    }
}
