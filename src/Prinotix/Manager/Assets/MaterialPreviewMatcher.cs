/*
 * Registers material list entries as candidates for preview matching: each ListView item is
 * wrapped in a ParentItem, with name parts and a normalized name built by the base class's
 * helpers, and appended to the inherited asset collection.
 */
using Prinotix.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    public class MaterialPreviewMatcher : BasePreviewMatcher
    {
        /// <summary>
        /// Set as the extension on every added entry, whatever the item's own name holds.
        /// </summary>
        private const string MAT_EXTENSION = ".mat";

        // ════════════════════════════════════════════════════
        //                          constructor
        // ════════════════════════════════════════════════════

        public MaterialPreviewMatcher(string dirsFilter, AssignPreviews.DirectoryFilter filterType,
            List<string> sortingHigh, List<string> sortingLow, List<string> exclusions)
            : base(dirsFilter, filterType, sortingHigh, sortingLow, exclusions)
        {
        }
        // ════════════════════════════════════════════════════
        //                          public
        // ════════════════════════════════════════════════════

        public void AddMaterials(TreeNode matFolder, IEnumerable<ListViewItem> matItems)
        {
            foreach (var item in matItems)
            {
                // The parts feed the ordered Parts list, the normalized name and a set in which
                // duplicate parts collapse.
                var parts = SplitIntoParts(item.Name);
                // Taken from the folder node's name rather than the item, so all items in one call
                // share this directory.
                var matDir = AssetPath.GetDirectoryName(matFolder.Name);
                // The item's Name serves as both full path and file name.
                _assets.Add(new ParentItem
                {
                    Item = item,
                    ParentNode = matFolder,
                    FullPath = item.Name,
                    FileName = item.Name,
                    Directory = matDir,
                    Extension = MAT_EXTENSION,
                    Parts = parts,
                    NormalizedName = CreateNormalizedName(parts),
                    PartsSet = new HashSet<string>(parts)
                });
            }
        }
    }
}
