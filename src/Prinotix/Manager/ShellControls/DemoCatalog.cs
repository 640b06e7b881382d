/*
 * A catalogue node with no shell folder behind it: its path text is its key, tooltip and label,
 * and it has no child nodes. It cannot be copied, renamed or moved, and it can be deleted only
 * while it sits in a tree view. Deleting it updates the database and then takes it out of the
 * tree.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// A brand's catalogue of bundled demo assets: a node whose Name is the brand's assets.xml and whose items the
    /// main window lists from that file (not from a folder).
    /// </summary>
    [Serializable]
    public class DemoCatalog : FolderBase
    {
        public DemoCatalog() { }

        public DemoCatalog(string text) : base(text) { }

        /// <summary>
        /// Name, ToolTipText and Text all come from systemPath, so the stored path is also the
        /// node's key in the tree.
        /// </summary>
        protected override void SetupNode()
        {
            ImageKey = SelectedImageKey = DefaultImageKey;
            Name = systemPath;
            ToolTipText = systemPath;
            Text = DisplayName;
        }

        public override string DisplayName => systemPath;

        public override string DefaultImageKey => "Catalog";

        public override ShellObject NodeShell => null;

        public override bool CanCopy => false;

        public override bool CanRename => false;

        public override bool CanMove => false;

        /// <summary>
        /// A node not attached to a tree has no tree to leave, so Delete refuses it.
        /// </summary>
        public override bool CanDelete => TreeView != null;

        public override bool Rename(string newName, bool silent = false) => false;

        public override bool Delete()
        {
            if (!CanDelete)
            {
                return false;
            }
            // The database update runs before Remove detaches the node.
            UpdateDatabase(Prinotix.Forms.ShellControls.Operation.Delete);
            Remove();
            return true;
        }

        public override object Clone()
        {
            // The base clone gets DbIndex and Flags on top, so the copy points at the same
            // catalogue entry.
            var clone = (DemoCatalog)base.Clone();
            clone.DbIndex = DbIndex;
            clone.Flags = Flags;
            return clone;
        }

        /// <summary>
        /// With no folder behind it, refreshing and SetShell do nothing, and FilterNode turns down
        /// every shell object.
        /// </summary>
        public override void UpdateNodes(bool refresh, bool invalidate = true) { }

        public override void SetShell(ShellObject folder) { }

        protected override bool FilterNode(ShellObject shell) => false;

        /// <summary>
        /// Deserialization starts from the parameterless base and then restores the fields with
        /// Deserialize.
        /// </summary>
        protected DemoCatalog(SerializationInfo serializationInfo, StreamingContext streamingContext) : base()
        {
            Deserialize(serializationInfo, streamingContext);
        }
    }
}
