using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// Define select dependency objects command.
    /// </summary>
    internal class SelectDependencyObjects : ShellListItemCommand
    {
        #region / / / / / / / / / / Constructors / / / / / / / / /
        /// <summary>
        /// Initializes a new instance of the SelectDependencyObjects class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public SelectDependencyObjects(Plugin plugin, ShellListView listView) :
            base(plugin, listView)
        {
            this.Name = CommandNames.SelectDependencyObjects;
            this.Caption = Resources.Commands_SelectObjects;
        }
        #endregion Constructors

        #region / / / / / / / / / / Interface Implementations / / / / / / / / /

        /// <summary>
        /// Items are filtered again at run time so only files that exist, or scene-folder items, go
        /// to the script layer.
        /// </summary>
        public override void Execute()
        {
            UpdateState();
            if (Enabled == false)
            {
                return;
            }

            var items = this.GetAllowedItems();
            MaxScript.OnSelectDependencyObjects(ListView, items.ToArray());
        }

        /// <summary>
        /// Visible hides the command for model trees; Enabled ignores visibility and is true inside
        /// a scene material folder even without existing files.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            //  Use visiable to control selection to add submenu item in the context menu
            this.Visible = this.ListView.TreeView != null && !(this.ListView.TreeView.Type == AssetCategory.Model);
            //  Valid if there is any file existed
            this.Enabled = this.ListView.CurrentNode?.Parent is SceneMaterialFolder
                           || this.ListView.SelectedShellItems.Any(itm => itm.ExistFile);
        }
        #endregion Interface Implementations

        #region / / / / / / / / / / Methods / / / / / / / / /
        /// <summary>
        /// Get the items which allow to select in the scene.
        /// </summary>
        /// <returns>A List contains allowed items.</returns>
        protected List<ListViewItem> GetAllowedItems()
        {
            // Capacity is the selection size, the upper bound of items kept.
            var result = new List<ListViewItem>(this.ListView.SelectedIndices.Count);
            var isSceneFolders = this.ListView.CurrentNode != null &&
                                 this.ListView.CurrentNode.Parent is SceneMaterialFolder;
            foreach (var index in this.ListView.SelectedIndices)
            {
                var item = this.ListView.Items[(int)index] as ListItemBase;
                // Items under a scene material folder are kept without a file check, since they
                // refer to scene materials rather than files.
                if (item != null && (isSceneFolders || item.ExistFile))
                {
                    result.Add(item);
                }
            }

            return result;
        }
        #endregion Methods
    }
}
