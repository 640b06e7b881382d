
/*
 * Kinds of entry a tree view data item can stand for.
 */
namespace Prinotix.Manager.TreeViewData
{
    public enum DbItemType
    {
        File,
        Directory,
        Catalog,
        Favorities
    }
}
