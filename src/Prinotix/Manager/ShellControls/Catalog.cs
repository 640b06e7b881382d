/*
 * Tree node for a catalog root whose identity is a stored path string rather than a shell item. It
 * has no shell object and never enumerates children. Renaming changes only the node's text and the
 * plugin database, and deleting only removes the node from the tree.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System.Runtime.Serialization;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Represents a root catalog node for a library/asset root.
    /// </summary>
    [System.Serializable]
    public class Catalog : FolderBase
    {
        public Catalog() { }
        public Catalog(string text) : base(text) { }

        protected override void SetupNode()
        {
            // Name and Text both come from systemPath, so Nodes.Find lookups by key match the
            // catalog's path; run again whenever systemPath changes.
            ImageKey = SelectedImageKey = DefaultImageKey;
            this.Name = systemPath;
            this.ToolTipText = string.Format(global::Prinotix.Manager.Localization.Properties.Resources.Catalog_TooltipFormat, systemPath);
            this.Text = DisplayName;
        }

        public override string DisplayName => systemPath;

        public override bool CanRename => true;
        public override bool CanMove => CanDelete;
        /// <summary>
        /// Deletable only while attached to a tree view whose root collection is non-empty; CanMove
        /// and Rename share this rule.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                if (TreeView == null) return false;
                if (TreeView.Nodes.Count == 0) return false;
                return true;
            }
        }

        /// <summary>Catalogs are virtual roots in the tree; rename only updates display text and DB, not the filesystem.</summary>
        public override bool Rename(string newName, bool silent = false)
        {
            if (!CanMove) return false;
            // systemPath must be set before SetupNode, which rebuilds Name, Text and tooltip from
            // it.
            systemPath = newName;
            SetupNode();
            // Outside a TreeviewAsset the display still changes and true is returned, but the
            // database is not updated.
            if (TreeView is TreeviewAsset tv)
            {
                var context = Prinotix.Manager.PluginContext.Get(tv.Plugin);
                context.DataBase.UpdateNodeRename(this, newName);
                base.NodeFont = TreeView.Font;
            }
            return true;
        }

        public override bool Delete()
        {
            if (!CanDelete) return false;
            Remove();
            return true;
        }

        public override ShellObject NodeShell => null;
        public override string DefaultImageKey => "Catalog";

        public override object Clone()
        {
            // Copies the database index, flags and colour onto the base clone.
            var clone = (Catalog)base.Clone();
            clone.DbIndex = DbIndex;
            clone.Flags = Flags;
            clone.ColorIndex = ColorIndex;
            return clone;
        }

        /// <summary>
        /// No-ops: a catalog has no shell object to enumerate or replace, and FilterNode accepts
        /// nothing.
        /// </summary>
        public override void UpdateNodes(bool refresh, bool invalidate = true) { }
        public override void SetShell(ShellObject folder) { }
        protected override bool FilterNode(ShellObject shell) => false;

        protected Catalog(SerializationInfo serializationInfo, StreamingContext streamingContext) : base()
        {
            Deserialize(serializationInfo, streamingContext);
        }
    }
}
