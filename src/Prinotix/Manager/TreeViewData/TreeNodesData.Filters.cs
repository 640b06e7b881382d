using System.Collections.Generic;
using System.Linq;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.TreeViewData;

/// <summary>The filters that narrow the tree's leaves (the tags a list is filtered by).</summary>
public partial class TreeNodesData
{
    public List<object> NodeLeafFilters { get; } = new List<object>();

    /// <summary>Whether the leaves are filtered by tags.</summary>
    public bool IsTagsFilter => NodeLeafFilters.OfType<NodeTagsFilter>().Any();
}

/// <summary>Filters the tree's leaves by tags; the items show which of the tags they carry.</summary>
public sealed class NodeTagsFilter
{
    public NodeTagsFilter(IEnumerable<string> tags) => Tags = tags.ToList();

    public List<string> Tags { get; }

    /// <summary>Each shown item's details line names the filter's tags it carries.</summary>
    public void UpdateTagDetailsInfo(CategoryInfo info)
    {
        var list = info?.TreeView?.ListView;
        if (list == null)
            return;
        foreach (var item in list.GetAllItems(true))
        {
            var carried = item.ItemDataIfCreated?.Categories?.Select(category => category.GetName())
                .Where(name => Tags.Contains(name, System.StringComparer.OrdinalIgnoreCase)).ToList();
            if (carried != null && carried.Count > 0)
                item.DetailsInfo = string.Join(", ", carried);
        }
    }
}
