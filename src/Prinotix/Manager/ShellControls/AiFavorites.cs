/*
 * A favorites node whose name, text and tooltip all come from systemPath and whose shell hooks are
 * left empty. It refuses rename, move and delete; Hide is the way to drop it. The tooltip text
 * comes from the AiFavorites_TooltipFormat resource.
 */
using Prinotix.Manager.Localization;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.ComponentModel;

namespace Prinotix.Manager.ShellControls
{
    [Serializable]
    public class AiFavorites : Favorites
    {
        public AiFavorites() { }

        public AiFavorites(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Name and Text both end up equal to systemPath, because DisplayName returns that same
        /// path.
        /// </summary>
        protected override void SetupNode()
        {
            ImageKey = SelectedImageKey = DefaultImageKey;
            Name = systemPath;
            ToolTipText = string.Format(Prinotix.Manager.Localization.Properties.Resources.AiFavorites_TooltipFormat, systemPath);
            Text = DisplayName;
        }

        public override string DisplayName
        {
            get { return systemPath; }
        }

        public override string CanonicalName
        {
            get { return Name; }
        }

        public override string CanonicalPath
        {
            get { return BuildCanonicalPath(); }
        }

        public override bool CanRename
        {
            get { return false; }
        }

        /// <summary>
        /// Moving follows CanDelete, so it stays false here; a subclass that overrides CanDelete
        /// would also turn moving on.
        /// </summary>
        public override bool CanMove
        {
            get { return CanDelete; }
        }

        public override bool CanDelete
        {
            get { return false; }
        }

        public override bool Delete()
        {
            return false;
        }

        /// <summary>
        /// Delete returns false, so this calls Remove instead and always reports true.
        /// </summary>
        public bool Hide()
        {
            Remove();
            return true;
        }

        public override void SetShell(ShellObject folder)
        {
        }

        protected override bool FilterNode(ShellObject shell)
        {
            return false;
        }
    }

    [Serializable]
    public class AiMaterialFavorites : AiFavorites
    {
        public AiMaterialFavorites() { }
    }
}
