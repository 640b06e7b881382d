/*
 * Lists the asset files of one MaxFile and lets callers find entries by file name, compared
 * without case, or turn a set of assets into an array of names, optionally only those with a given
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Manager.Assets
{
    public class AssetFileCollection : List<AssetFileBase>
    {
        private MaxFile _owner;

        public AssetFileCollection(MaxFile owner) => _owner = owner;

        /// <summary>
        /// Returns the first entry whose name matches without case, or null if none does.
        /// </summary>
        public AssetFileBase this[string assetFileName] => this.FirstOrDefault(asset => asset.AssetFileName.Equals(assetFileName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns every matching entry, in list order, because the same path can be listed more
        /// than once.
        /// </summary>
        public List<AssetFileBase> AssetFileNames(string assetFileName)
        {
            List<AssetFileBase> assetFileBaseList = new List<AssetFileBase>(this.Count);
            foreach (AssetFileBase assetFileBase in this)
            {
                if (assetFileBase.AssetFileName.Equals(assetFileName, StringComparison.OrdinalIgnoreCase))
                    assetFileBaseList.Add(assetFileBase);
            }
            return assetFileBaseList;
        }

        public static string[] AssetToString(IEnumerable<AssetFileBase> assets, bool toLower = false, int status = -1)
        {
            // A status of -1 means every status; for example, passing (int)Status.Missing returns
            // only the missing files' names.
            if (status == -1)
                return assets.Select(file => toLower ? file.AssetFileName.ToLowerInvariant() : file.AssetFileName).ToArray<string>();
            Status status1 = (Status)status;
            List<string> stringList = new List<string>();
            foreach (AssetFileBase asset in assets)
            {
                if (asset.FileStatus == status1)
                    stringList.Add(toLower ? asset.AssetFileName.ToLowerInvariant() : asset.AssetFileName);
            }
            return stringList.ToArray();
        }
    }
}
