using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Parts is computed once when the item is added. NormalizedName and PartsSet are both derived
    /// from it.
    /// </summary>
    public class ParentItem
    {
        public ListViewItem Item { get; set; }
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public string Directory { get; set; }
        public string Extension { get; set; }
        public List<string> Parts { get; set; }
        public string NormalizedName { get; set; }
        public HashSet<string> PartsSet { get; set; }
        public TreeNode ParentNode { get; set; }

        public override string ToString()
        {
            // The base ToString supplies the type name, e.g. "Prinotix.Manager.Assets.PreviewFile:
            // rock.jpg".
            return base.ToString() + ": " + FileName;
        }
    }

    // Preview images (jpg, png etc)
    public class PreviewFile : ParentItem
    {
        // File name matches a texture image (such as 'rock_diff.jpg')
        public bool IsTextureName { get; set; }
    }

    public class AssetPreviewMatch
    {
        public ParentItem Asset { get; set; }
        public PreviewFile Preview { get; set; }
        public int Score { get; set; }
        /// <summary>
        /// Starts out empty, so the Join in ToString always has a list.
        /// </summary>
        public List<string> MatchDetails { get; set; } = new();

        /// <summary>
        /// Asset and Preview must both be set before this is called.
        /// </summary>
        public override string ToString()
        {
            // This override method is very useful for debugging!
            string output = $"[Score: {Score}] {Asset.FileName} <-> {Preview.FileName}\n  " + string.Join("\n  ", MatchDetails);
            return output;
        }
    }
}
