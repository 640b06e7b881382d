/*
 * Offers export of the selected .max model files to a material library, reusing the inherited
 * export command and changing only its caption and its enable rule.
 */
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// Define the Export Models to Materials Library command.
    /// </summary>
    internal class ExportModelsToLibrary : ExportModels
    {
        #region / / / / / / / / / / Constructor / / / / / / / / /
        public ExportModelsToLibrary(Plugin plugin, ShellListView listView) :
            base(plugin, listView)
        {
            this.Caption = Resources.Enum_DependentsType_MatLibFile;
        }
        #endregion Constructor

        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = (this.ListView.TreeView != null) && this.ListView.TreeView.Type == AssetCategory.Model;
            // Enabled only in model trees and only when at least one selected item's name ends
            // with .max, compared without regard to case; a selection of only .fbx files keeps the
            // command disabled.
            this.Enabled = this.Visible && this.ListView.SelectedShellItems.Any(item => item != null && item.Name.EndsIgnoreCase(".max"));
        }
    }
}
