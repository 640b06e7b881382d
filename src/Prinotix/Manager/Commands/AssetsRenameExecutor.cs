/*
 * Applies renames to rows of the scene asset list. Each requested rename is matched to a selected
 * asset row by its resolved file name, and then each row's asset file gets its new name in turn
 * while MaxScript quiet mode is on. Afterwards the panel-changed command is sent and quiet mode is
 * restored. When anything changed, the asset utility is refreshed, and the list is refiltered and
 * reselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    internal sealed class AssetsRenameExecutor : IRenameExecutor
    {
        private readonly IMainForm _mainForm;

        private readonly AssetListView _assetList;

        /// <summary>
        /// The text of these items is kept as the names to reselect after a successful change.
        /// </summary>
        private readonly IReadOnlyList<ListItemBase> _allowedItems;

        public AssetsRenameExecutor(IMainForm mainForm, AssetListView assetList, IReadOnlyList<ListItemBase> allowedItems)
        {
            _mainForm = mainForm;
            _assetList = assetList ?? throw new ArgumentNullException(nameof(assetList));
            _allowedItems = allowedItems ?? throw new ArgumentNullException(nameof(allowedItems));
        }

        /// <summary>
        /// Returns every requested mapping with zero numbered and zero skipped counts, whatever
        /// UpdateSceneAssets did.
        /// </summary>
        public RenameResult Execute(RenameRequest request)
        {
            UpdateSceneAssets(request.Items, _assetList, _allowedItems, request.AllowShellRename);
            return new RenameResult(request.Mappings, 0, 0);
        }

        private void UpdateSceneAssets(IEnumerable<ListItemRename> renameItems, AssetListView assetList, IEnumerable<ListItemBase> allowedItems, bool allowRename)
        {
            // Nothing is done without a live main form.
            if (_mainForm == null || ((Form)_mainForm).IsDisposed)
            {
                return;
            }
            List<ListItemRename> itemsToRename = new List<ListItemRename>();
            foreach (ListItemRename renameItem in renameItems)
            {
                // Rows are found by key against the resolved name. Only selected AssetListItem
                // rows count, and the first one left is used.
                List<ListViewItem> matches = assetList.Items.Find(renameItem.ResolvedFileName, searchAllSubItems: false).ToList();
                matches.RemoveAll((ListViewItem item) => !item.Selected || !(item is AssetListItem));
                // A single unmatched request ends the method before any file is renamed or the
                // list refresh begins.
                if (matches.Count == 0)
                {
                    return;
                }
                AssetListItem assetListItem = (AssetListItem)matches[0];
                itemsToRename.Add(new ListItemRename(assetListItem, renameItem.OldFileName, renameItem.NewFileName, renameItem.ResolvedFileName));
            }
            assetList.BeginUpdateRefresh();
            List<string> selectedFileNames = allowedItems.Select((ListItemBase itm) => itm.Text).ToList();
            // The file is moved on disk only when shell rename is allowed.
            SetPath setPath = (allowRename ? SetPath.Move : SetPath.Default);
            bool forceReset = false;
            bool modifieds = false;
            bool multiple = itemsToRename.Count > 1;
            // The previous quiet-mode state is kept so the finally block can put it back.
            bool quietMode = MaxScript.SetQuietMode(onOff: true);
            try
            {
                foreach (ListItemRename item in itemsToRename)
                {
                    AssetListItem asset = (AssetListItem)item.Item;
                    string fileName = item.NewFileName;
                    // forceReset is passed by reference. multiple tells the callee whether more
                    // than one asset is being renamed.
                    if (asset.AssetFile.SetAssetFileName(fileName, ref forceReset, multiple, retargetAssets: true, setPath))
                    {
                        modifieds = true;
                    }
                    // Once forceReset is set, the remaining assets are left unrenamed.
                    if (forceReset)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // This runs even after an exception, so the panel notification, the quiet-mode
                // restore and EndUpdateRefresh always follow BeginUpdateRefresh.
                MaxScript.OnMaxScriptCommand(assetList, MaxScriptCommands.PanelChanged);
                MaxScript.SetQuietMode(quietMode);
                if (modifieds)
                {
                    MainFormBase mainFormBase = _mainForm as MainFormBase;
                    mainFormBase?.AssetUtility?.Refresh(true, NotificationCode.FilePreOpen);
                }
                assetList.EndUpdateRefresh(true);
                if (modifieds)
                {
                    assetList.FilterItems();
                    // Reselection by text happens only when more than one item was remembered.
                    // EnsureVisible scrolls to the row found for the last name, if that row was
                    // found.
                    if (selectedFileNames.Count > 1)
                    {
                        ListViewItem itemTarget = null;
                        foreach (string selectedFileName in selectedFileNames)
                        {
                            itemTarget = assetList.FindItemWithText(selectedFileName);
                            if (itemTarget != null)
                            {
                                itemTarget.Selected = true;
                            }
                        }
                        if (itemTarget != null)
                        {
                            itemTarget.EnsureVisible();
                        }
                    }
                    assetList.Select();
                }
            }
        }
    }
}
