/*
 * Holds one asset's original and found paths with its status. Null paths are stored as empty
 * strings so that callers can compare and hash them without null checks.
 */
using Prinotix.Manager.Assets;

namespace Prinotix.Manager.Assets
{
    public class AssetItem
    {
        protected AssetItem(string fileName, string resolvedFile, Status fileStatus)
        {
            // AssetItemEqualityComparer.GetHashCode relies on these empty strings when it
            // upper-cases both paths.
            this.AssetFileName = fileName != null ? fileName : string.Empty;
            this.ResolvedFile = resolvedFile != null ? resolvedFile : string.Empty;
            this.FileStatus = fileStatus;
        }

        /// <summary>
        /// The number is cast to Status as it is, and C# allows values that match no named member.
        /// </summary>
        public AssetItem(string fileName, string resolvedFile, int fileStatus) : this(fileName, resolvedFile, (Status)fileStatus)
        {
        }

        /// <summary>
        /// 元のファイル
        /// </summary>
        public string AssetFileName { get; protected set; }

        /// <summary>
        /// 見つかったファイル
        /// </summary>
        public string ResolvedFile { get; protected set; }


        /// <summary>
        /// ファイルのステータス
        /// </summary>
        public Status FileStatus { get; set; }
    }
}
