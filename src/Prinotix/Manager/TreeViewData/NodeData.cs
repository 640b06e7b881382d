using Prinotix.Configuration;
using Prinotix.Manager.ColorProvider.Models.Dto;

namespace Prinotix.Manager.TreeViewData;

/// <summary>
/// One cached folder decoration record of TreeNodesData: the colour record of the colour provider
/// (NodeColorDataDto) under the names the tree reads.
/// </summary>
public class NodeData
{
    public NodeData() { }

    public NodeData(NodeColorDataDto data) => Assign(data);

    public long DbIndex { get; set; }

    public string FullPath { get; set; }

    public AssetCategory TreeType { get; set; }

    public int ColorIndex { get; set; }

    public bool ColorToSubFolders { get; set; }

    public bool FilesInSubDirs { get; set; }

    public long ImageKey { get; set; }

    public void Assign(NodeColorDataDto data)
    {
        DbIndex = data.DbIndex;
        FullPath = data.Path;
        TreeType = data.TreeType;
        ColorIndex = (int)data.ColorIndex;
        ColorToSubFolders = data.IsOverrideColor;
        FilesInSubDirs = data.AreFilesInSubDirs;
        ImageKey = data.ImageKey;
    }
}
