// What happened to a tree node, an item or a material: the action of NodeCollectionChangedEventArgs
// and of the catalogue updates.

namespace Prinotix.Forms.ShellControls
{
    public enum Operation
    {
        New,
        Delete,
        Part,
        Rename,
        Renamed,
        Release,
        Copy,
        Cut,
        Move,
        Replace,
        Refresh,
        Changed,
        Deleted,
        CopyMaterial,
        MoveMaterial,
        LibraryCopy,
        LibraryMove,
        LibraryCopyInstance,
        LibraryMoveInstance,
    }
}
