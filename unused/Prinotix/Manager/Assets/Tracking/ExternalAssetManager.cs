/*
 * Keeps a shell list view's "manage external assets" availability up to date and opens the asset
 * relink dialog, either for one selected 3ds Max file or for the current materials view. The
 * constructor subscribes to the list view's navigation and selection events, and each of these
 * recomputes AllowManageFiles through IsSupportRelink. DispalyDialog picks the path from the tree
 * view type. Both paths show ExternalAssetManagerForm, send the old and new asset paths to a
 * MaxScript relink command, and then refresh the list. The dispose handler removes the navigation
 * and selection subscriptions.
 */
namespace Prinotix.Manager.Assets.Tracking
{
    using Prinotix;
    using Prinotix.Forms;
    using Prinotix.Forms.ShellControls;
    using Prinotix.Forms.Utility;
    using Prinotix.IO;
    using Prinotix.IO.Shell;
    using Prinotix.Manager.Assets;
    using Prinotix.Manager.Controls;
    using Prinotix.Manager.Native.MaxPlus;
    using Prinotix.Manager.Settings;
    using Prinotix.Manager.ShellControls;
    using Prinotix.MaxOps;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    internal class ExternalAssetManager
    {
        private readonly ShellListView explorerListView;

        /// <summary>
        /// Raised on every assignment of AllowManageFiles, even when the value is unchanged.
        /// </summary>
        public event EventHandler UpdateSetting;

        private bool _allowManageFiles;

        public bool AllowManageFiles
        {
            get { return _allowManageFiles; }

            // Private, so only the constructor and the list view event handlers recompute the
            // flag.
            private set
            {
                _allowManageFiles = value;
                OnUpdateSetting();
            }
        }

        private readonly CommonProperties _properties;

        public ExternalAssetManager(ShellListView listView)
        {
            this.explorerListView = listView;

            _properties = CommonProperties.GetProperty(listView.Plugin);
            
            this.explorerListView.NavigationComplete += ExplorerListView_NavigationComplete;
            this.explorerListView.ItemsSelectionCompleted += ExplorerListView_ItemsSelectionCompleted;
            this.explorerListView.Disposed += ExplorerListView_Disposed;

            // Sets the initial state. The UpdateSetting raised here reaches no handler, because
            // none can subscribe before the constructor returns.
            this.AllowManageFiles = this.IsSupportRelink();
        }

        void ExplorerListView_Disposed(object sender, EventArgs e)
        {
            explorerListView.NavigationComplete -= ExplorerListView_NavigationComplete;
            explorerListView.ItemsSelectionCompleted -= ExplorerListView_ItemsSelectionCompleted;
        }

        /// <summary>
        /// Does nothing without a tree view. A Materials tree goes to RelinkMaterials, which
        /// ignores includeXref. Any other tree type goes to RelinkMaxFile.
        /// </summary>
        public void DispalyDialog(bool includeXref)
        {
            if (this.explorerListView.TreeView == null)
            {
                return;
            }

            if (explorerListView.TreeView.Type == TreeViewType.Materials)
            {
                RelinkMaterials();
            }
            else
            {
                RelinkMaxFile(includeXref);
            }
        }

        private void RelinkMaxFile(bool includeXref)
        {
            // Only the first selected item is used. A selection that is not a Max file item ends
            // the call here.
            var maxFileListItem = explorerListView.GetSelectedItem(0) as MaxFileListItem;
            if (maxFileListItem == null) return;

            var fileName = maxFileListItem.Name;

            var dlg = new ExternalAssetManagerForm(explorerListView.Plugin, TreeViewType.MaxFile, fileName, maxFileListItem.DependentFiles.UsedMaps, includeXref);
            var title = "资源管理";
            title += "对于3ds Max文件: " + Path.GetFileName(fileName);

            dlg.Text = title;
            if (dlg.ShowDialog(explorerListView) != DialogResult.OK) return;

            var files = dlg.AssetFiles;
            var oldFileNames = files.Select(file => file.OldPath).ToArray();
            var newFileNames = files.Select(file => file.NewPath).ToArray();
            var @params = new object[] { TreeViewType.MaxFile, fileName, oldFileNames, newFileNames };
            // Only a boolean false result counts as a cancel. A null result or any other value
            // lets the list refresh go ahead.
            var cancel = MaxScript.OnMaxScriptCommand(explorerListView, MaxScriptCommands.ExternalAssetManagerRelink, @params);
            if ((cancel is bool) && (cancel.Equals(false))) return;

            // Deselects the item, reassigns its own shell, then selects it again, so the item is
            // set up anew after the relink.
            maxFileListItem.Selected = false;
            maxFileListItem.SetShell(maxFileListItem.Shell);
            maxFileListItem.Selected = true;
        }

        private void RelinkMaterials()
        {
            string currentFileName;
            var type = TreeViewType.MaxFile;
            if (explorerListView.CurrentNode == null) return;
            var title = "资源管理";
            // A MaterialLibrary node targets that library's file. Any other node targets the open
            // scene file and uses the node text in the title.
            if ((explorerListView.CurrentNode) is MaterialLibrary)
            {
                currentFileName = explorerListView.CurrentNode.NodeShell.ParsingName;
                title += "对于材质库: " + Path.GetFileName(currentFileName);
                type = TreeViewType.Materials;
            }
            else
            {
                currentFileName = Scene.MaxFileName;
                title += " for " + explorerListView.CurrentNode.Text;
                type = TreeViewType.MaxFile;
            }

            var used = new List<AssetItem>();
            // Collects the used maps of every list item, not just the selected ones, and keeps any
            // duplicates.
            foreach (var item in explorerListView.GetAllItems())
            {
                used.AddRange(item.DependentFiles.UsedMaps);
            }

            var dlg = new ExternalAssetManagerForm(explorerListView.Plugin, type, currentFileName, used, false);
            dlg.Text = title;
            if (dlg.ShowDialog(explorerListView) != DialogResult.OK) return;

            var files = dlg.AssetFiles;
            var oldFileNames = files.Select(file => file.OldPath).ToArray();
            var newFileNames = files.Select(file => file.NewPath).ToArray();
            // Unlike the Max file path, the second parameter here is the array of all list items
            // rather than a file name.
            var @params = new object[] { type, explorerListView.GetAllItems().ToArray(), oldFileNames, newFileNames };
            var cancel = MaxScript.OnMaxScriptCommand(explorerListView, MaxScriptCommands.ExternalAssetManagerRelink, @params);
            if ((cancel is bool) && (cancel.Equals(false))) return;

            var materialLibrary = explorerListView.CurrentNode as MaterialLibrary;
            // Only a material library is saved back after the relink. For scene materials, nothing
            // is saved here.
            if (type == TreeViewType.Materials && materialLibrary != null)
            {
                MaxScript.OnSaveMaterialLibrary(materialLibrary, materialLibrary.AnimHandle, explorerListView.Plugin);
            }

            // The indices are captured before re-navigating. They are restored only if navigation
            // left nothing selected, and any index past the new item count is skipped. For
            // example, saved indices 2 and 7 with 5 items after reload reselect only item 2.
            var selectedIndices = ((explorerListView).SelectedIndices).Cast<int>().ToList();
            explorerListView.SelectedIndices.Clear();
            explorerListView.Navigate(explorerListView.CurrentNode, true);
            if (explorerListView.SelectedIndices.Count == 0)
            {
                foreach (var index in selectedIndices)
                {
                    if (explorerListView.Items.Count > index)
                    {
                        explorerListView.Items[index].Selected = true;
                    }
                }
            }
        }

        private void OnUpdateSetting()
        {
            if (UpdateSetting != null)
            {
                UpdateSetting(this, EventArgs.Empty);
            }
        }

        private bool IsSupportRelink()
        {
            // Reports false while the list view or its tree view is disposing, or when there is no
            // tree view.
            if (explorerListView.Disposing || explorerListView.TreeView == null || explorerListView.TreeView.Disposing) return false;

            if (explorerListView.TreeView.Type == TreeViewType.Materials)
            {
                // In the materials view, the current node must be a material library. A concrete
                // MaterialLibrary qualifies directly. Other library nodes qualify only when the
                // scene's Max file exists on disk. In both cases the list must hold at least one
                // item.
                if (!(explorerListView.CurrentNode is IMaterialLibrary))
                    return false;

                bool isSupport = false;
                if ((explorerListView.CurrentNode) is MaterialLibrary)
                {
                    isSupport = true;
                }
                else if (FileEx.Exists(Scene.MaxFileName))
                {
                    isSupport = true;
                }

                return isSupport && (explorerListView.GetAllItems().Count > 0);
            }

            // In other views, relinking needs exactly one selected Max file item whose FileInfo
            // reports metadata support.
            if (explorerListView.SelectedIndices.Count == 1)
            {
                var maxFileListItem = explorerListView.GetSelectedItem(0) as MaxFileListItem;
                if ((maxFileListItem != null) && (maxFileListItem.FileInfo != null) && (maxFileListItem.FileInfo.IsMetadataSupport)) return true;
            }

            return false;
        }

        /// <summary>
        /// Navigation can change the node type and the items, so the flag is recomputed.
        /// </summary>
        private void ExplorerListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            this.AllowManageFiles = IsSupportRelink();
        }

        /// <summary>
        /// A selection change can change the single selected Max file, so the flag is recomputed.
        /// </summary>
        private void ExplorerListView_ItemsSelectionCompleted(object sender, EventArgs e)
        {
            this.AllowManageFiles = IsSupportRelink();
        }
    }
}
