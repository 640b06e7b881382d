using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// A category of the catalogue: a node that no folder stands behind, whose name is the category's name and
    /// whose files (shortcuts) the catalogue keeps under its <see cref="FolderBase.DbIndex"/>. Smart and AI
    /// categories derive from it.
    /// </summary>
    [Serializable]
    public class Favorites : Catalog
    {
        [NonSerialized]
        private CheckState _checkState;

        public Favorites() { }

        public Favorites(string text) : base(text) { }

        protected override void SetupNode()
        {
            ImageKey = SelectedImageKey = DefaultImageKey;
            Name = systemPath;
            ToolTipText = systemPath;
            Text = DisplayName;
        }

        public override string DisplayName => systemPath;

        public override string DefaultImageKey => "Favorites";

        public override ShellObject NodeShell => null;

        public override bool CanRename => true;

        public override bool CanMove => CanDelete;

        public override bool CanDelete => TreeView != null;

        /// <summary>The check of the category in a dialog that assigns items: a category that holds only some of them is indeterminate.</summary>
        public CheckState CheckState
        {
            get => _checkState;
            set
            {
                _checkState = value;
                Checked = value == CheckState.Checked;
            }
        }

        public override bool Rename(string newName, bool silent = false)
        {
            if (!CanRename || string.IsNullOrWhiteSpace(newName))
            {
                return false;
            }
            systemPath = newName;
            SetupNode();
            if (TreeView is TreeviewAsset tv)
            {
                PluginContext.Get(tv.Plugin).DataBase.UpdateNodeRename(this, newName);
            }
            return true;
        }

        /// <summary>Takes the category out of the tree and the catalogue; its files stay on disk.</summary>
        public override bool Delete()
        {
            if (!CanDelete)
            {
                return false;
            }
            UpdateDatabase(Prinotix.Forms.ShellControls.Operation.Delete);
            Remove();
            return true;
        }

        public override object Clone()
        {
            var clone = (Favorites)base.Clone();
            clone.DbIndex = DbIndex;
            clone.Flags = Flags;
            clone.ColorIndex = ColorIndex;
            return clone;
        }

        public override void UpdateNodes(bool refresh, bool invalidate = true) { }

        public override void SetShell(ShellObject folder) { }

        protected override bool FilterNode(ShellObject shell) => false;

        protected Favorites(SerializationInfo serializationInfo, StreamingContext streamingContext) : base()
        {
            Deserialize(serializationInfo, streamingContext);
        }
    }
}
