/*
 * Internal form of a node color record, with the DTO's fields but an int color index, a
 * TreeViewType category and no image key.
 */
using Prinotix.Manager.ColorProvider.Models.Dto;

namespace Prinotix.Manager.ColorProvider.Models
{
    internal sealed class NodeColorData
    {
        public NodeColorData() { }

        public long DbIndex { get; set; }

        public bool AreFilesInSubDirs { get; set; }

        public int ColorIndex { get; set; }

        public bool IsOverrideColor { get; set; }

        public TreeViewType TreeType { get; set; }

        public string Path { get; set; }
    }
}
