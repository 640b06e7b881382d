/*
 * Carries one node's color record: a path within a database index, its color index, override and
 * subdirectory-file flags, asset category and image key.
 */
namespace Prinotix.Manager.ColorProvider.Models.Dto
{
    public sealed class NodeColorDataDto
    {
        public NodeColorDataDto() { }

        public long DbIndex { get; set; }

        public bool AreFilesInSubDirs { get; set; }

        public long ColorIndex { get; set; }

        public bool IsOverrideColor { get; set; }

        public Prinotix.Configuration.AssetCategory TreeType { get; set; }

        public string Path { get; set; }

        public long ImageKey { get; set; }
    }
}
