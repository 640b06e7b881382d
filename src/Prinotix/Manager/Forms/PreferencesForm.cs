/*
 * Applies translated captions and tooltips to the preferences dialog, rebuilds the material
 * preview combo while keeping its selection, and maps a preview size to a combo index. It also
 * derives the active database type with an identifying name and appends the server version to the
 * MySQL option. Text box focus handlers unmask characters while a field is being edited. Helpers
 * hide groups of controls, and the drop menu combo is filled from the merge options. Several
 * members read `_properties`, so they depend on it being assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.ImageStorage;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Thumbnail;
using ManagedServices;
using FreeImageAPI;
using Prinotix.Proxy;
using Prinotix.Resources;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    public sealed partial class PreferencesForm
    {
        /// <summary>
        /// Overwrites the Text of every listed control with the string for the current UI culture.
        /// If this runs after UpdateDbVersionLabel, the MySQL radio button goes back to the plain
        /// caption and loses its version suffix.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Resources.Preferences_Title;

            // --- Tabs ---
            tabExplorer.Text = Resources.Preferences_TabExplorer;

            // --- Merge From Archive group ---
            groupBoxExtractArchive.Text = Resources.Preferences_MergeFromArchive;
            label5.Text = Resources.Preferences_OnExists;
            label9.Text = Resources.Preferences_PathToExtract;

            // --- Pause Interactive Rendering group ---
            groupBoxPauseInteractiveRendering.Text = Resources.Preferences_PauseInteractiveRendering;
            checkBoxPauseInteractiveForIes.Text = Resources.Preferences_OnAssignIes;
            checkBoxPauseInteractiveForModel.Text = Resources.Preferences_OnMergeModels;
            checkBoxPauseInteractiveForMaterial.Text = Resources.Preferences_OnAssignCreateMaterial;

            // --- Opening Scene group ---
            groupBoxOpenScene.Text = Resources.Preferences_OpeningScene;
            rbOpenInNew.Text = Resources.Preferences_OpenInNewInstance;
            rbOpenInCurrent.Text = Resources.Preferences_OpenInCurrentInstance;
            rbDisplayDialog.Text = Resources.Preferences_DisplayDialog;

            // --- Interface group ---
            groupBoxMiscellaneous.Text = Resources.Preferences_Interface;
            checkBoxShowListViewToolTips.Text = Resources.Preferences_ShowTooltipsOnItems;
            checkBoxRestoreExpandedDirectories.Text = Resources.Preferences_RestoreExpandedFolders;
            checkBoxRestoreLastFolder.Text = Resources.Preferences_RestoreLastOpenedFolder;

            // --- Interactive Rendering group ---
            groupBoxInteractiveRendering.Text = Resources.Preferences_InteractiveRendering;
            labelMaterialPreview.Text = Resources.Preferences_MaterialPreviews;
            // Called in the middle of the captions, not set directly, because the combo's items
            // are strings that must be replaced without losing the user's current choice.
            LocalizeMaterialPreviewItems();
            checkBoxDisable3dInteractiveRendering.Text = Resources.Preferences_DisableInteractiveRendering3d;
            labelDragDropDirectory.Text = Resources.Preferences_PromptOnDragDrop;
            checkBoxDragDropApplyToCategories.Text = Resources.Preferences_DragDropApplyToCategories;
            labelDropMenu.Text = Resources.Preferences_DropMenu;
            chkUsePlacePaintDialog.Text = Resources.Preferences_UsePlacePaintDialog;

            // --- Merge group ---
            groupBoxMerge.Text = Resources.Preferences_DropIntoViewport;
            checkBoxDisableDeleteFromMenu.Text = Resources.Preferences_DisableDeleteMenuItem;

            // --- Proxy group ---
            groupBoxProxyMerge.Text = Resources.Preferences_ProxyMerge;
            labelProxyPreview.Text = Resources.Preferences_Preview;
            labelProxyPath.Text = Resources.Preferences_PathToProxy;
            labelProxyDetails.Text = Resources.Preferences_Renderer;

            // --- Asset Tracking tab ---
            tabAssetFiles.Text = Resources.Preferences_TabAssetTracking;

            // --- Relink / Collect group ---
            groupRelinkCollect.Text = Resources.Preferences_RelinkCollect;

            // --- Relink Miscellaneous group ---
            groupBoxRelinkMiscellaneous.Text = Resources.Preferences_RelinkMiscellaneous;
            chkBitmapProxyMgr.Text = Resources.Preferences_DisableBitmapProxies;
            chkMakeLog.Text = Resources.Preferences_MakeLog;
            chkRefreshStart.Text = Resources.Preferences_RefreshAtStart;

            // --- Backup group ---
            groupBox4.Text = Resources.Preferences_BackupBeforeRelink;
            // The backup controls (BackupDelete, BackupExplore) and the numbered labels are only
            // identified here by the resource each one receives, so the resource name is the clue
            // to which control is which.
            BackupDelete.Text = Resources.Preferences_Clear;
            label8.Text = Resources.Preferences_PathToBackup;
            label1.Text = Resources.Preferences_Backups;
            label7.Text = Resources.Preferences_Store;
            BackupExplore.Text = Resources.CacheDirectories_Explore;
            chkIncrementalBackup.Text = Resources.Preferences_Incremental;
            chkUseBackUp.Text = Resources.Preferences_UseBackup;

            // --- Material Editor group ---
            groupBox3.Text = Resources.Preferences_MaterialEditor;
            MaterialClear.Text = Resources.Preferences_ClearUnusedMaterialsNow;
            chkRemoveMaterials_inxRef.Text = Resources.Preferences_XrefOnly;
            chkRemoveMaterials.Text = Resources.Preferences_ClearUnusedMaterials;

            // --- Collect Target Dir. Exists group ---
            groupBoxDuplicate.Text = Resources.Preferences_CollectTargetExists;
            rbtnKeepOldPath.Text = Resources.Preferences_KeepOldPath;
            rbtnSetNewPath.Text = Resources.Preferences_SetNewPath;
            rbtnCopyRename.Text = Resources.Preferences_CopyAndRename;
            rbtnDialog.Text = Resources.Preferences_DisplayDialogAskEachTime;

            // --- General tab ---
            tabMisc.Text = Resources.Preferences_TabGeneral;

            // --- Merge Models & Materials group ---
            groupBoxMergeRelink.Text = Resources.Preferences_MergeModelsMaterials;
            checkBoxRelinkMissingMaterials.Text = Resources.Preferences_AutoRelinkMaterials;
            checkBoxRelinkMissingModels.Text = Resources.Preferences_AutoRelinkModels;

            // --- General miscellaneous group ---
            chkAutoCheckUpdates.Text = Resources.Preferences_AutoCheckUpdates;
            resetSettingsButton.Text = Resources.Preferences_ResetSettings;

            // --- Configure Paths group ---
            ConfigurePaths.Text = Resources.Preferences_ConfigurePaths;
            CheckNetworkPaths.Text = Resources.Preferences_CheckNetworkPaths;

            // --- Merge 3D Models group ---
            groupBoxMergeAdvanced.Text = Resources.Preferences_Merge3dModelsGroup;
            checkBoxMergeInstance.Text = Resources.Preferences_ReuseMergedModels;
            checkBoxMergeActiveLayer.Text = Resources.Preferences_MergeToActiveLayer;
            checkBoxMergeFixTransformation.Text = Resources.Preferences_FixObjectTransformation;
            checkBoxMergeExcludEmptyGeometry.Text = Resources.Preferences_SkipEmptyGeometry;

            // --- Textures group ---
            groupBoxTexture.Text = Resources.Preferences_Textures;
            labelHdri.Text = Resources.Preferences_HdriMapClass;

            // --- Image Preview Cache group ---
            groupBoxCache.Text = Resources.Preferences_ImagePreviewCache;
            label10.Text = Resources.Preferences_CacheStorageMode;
            labelSubstanceRender.Text = Resources.Preferences_SubstanceRender;
            buttonClearCache.Text = Resources.Preferences_ClearImageMaterialsCache;
            buttonSetTeamWorkPath.Text = Resources.Preferences_StorePathToDatabase;
            checkBoxTeamWorkCachePath.Text = Resources.Preferences_UseTeamWorkPathForCache;
            labelCache.Text = Resources.Preferences_PathToCache;

            // --- DataBase tab ---
            buttonClearDatabase.Text = Resources.Preferences_ManageDatabaseCache;
            tabPageDataBase.Text = Resources.Preferences_TabDataBase;
            groupBoxDataBase.Text = Resources.Preferences_DatabaseGroup;
            groupBoxSQLite.Text = Resources.Preferences_SQLiteGroup;
            buttonDataBasePathReset.Text = Resources.Preferences_ResetPath;
            groupBoxMySQL.Text = Resources.Preferences_MySQLGroup;
            buttonSqlConnectionTest.Text = Resources.Preferences_TestConnection;
            labelSqlPort.Text = Resources.Preferences_Port;
            labelSqlPassword.Text = Resources.Preferences_Password;
            labelSqlUsername.Text = Resources.Preferences_Username;
            labelSqlHost.Text = Resources.Preferences_Hostname;

            // --- Backup group ---
            groupBoxBackupDb.Text = Resources.Preferences_BackupGroup;
            checkBoxBackupDbEnable.Text = Resources.Preferences_Enable;
            label4.Text = Resources.Preferences_Backups;
            label2.Text = Resources.Preferences_Hours;
            labelBackupDbHours.Text = Resources.Preferences_BackupEvery;
            label3.Text = Resources.Preferences_StoreLast;
            labelPathToBackup.Text = Resources.Preferences_PathToBackup;

            // --- Bottom controls ---
            labelRecommendedVersion.Text = Resources.Preferences_RecommendedVersions;
            buttonImportDatabase.Text = Resources.Preferences_ImportDatabaseEllipsis;
            buttonConvertPaths.Text = Resources.Preferences_ConvertPaths;
            radioButtonMySQL.Text = Resources.Preferences_MySQLRadio;
            radioButtonSqlLite.Text = Resources.Preferences_SQLiteRadio;
            buttonRestoreDatabase.Text = Resources.Forms_RestoreDatabase;
            buttonOptimizeDatabase.Text = Resources.Preferences_OptimizeDatabaseBtn;
            buttonApplyDbOperations.Text = Resources.Common_Apply;
            buttonDatabaseProgressCancel.Text = Resources.Common_Stop;
            labelDatabaseProgress.Text = Resources.Preferences_Optimize;
            // ToUpper uses the current culture, so the Close caption is upper-cased by that
            // culture's casing rules.
            btnClose.Text = Resources.Common_Close.ToUpper();

            // --- Missing Assets Lookup ---
            groupBoxAssetsCache.Text = Resources.Preferences_MissingAssetsLookup;
            checkBoxUseForRelink.Text = Resources.Preferences_SearchInDatabase;

            // --- Tooltips ---
            _toolTip1.SetToolTip(BackupDelete, Resources.Preferences_TooltipClearBackup);
            _toolTip1.SetToolTip(chkBitmapProxyMgr, Resources.Preferences_TooltipDisableBitmapProxies);
            _toolTip1.SetToolTip(checkBoxDisable3dInteractiveRendering, Resources.Preferences_TooltipDisable3dInteractive);
            _toolTip1.SetToolTip(rbtnSetNewPath, Resources.Preferences_TooltipSetNewPath);
            _toolTip1.SetToolTip(checkBoxMergeExcludEmptyGeometry, Resources.Preferences_TooltipSkipEmptyGeometry);
            // The clear-cache button's tooltip reuses its own caption string, not a separate
            // tooltip resource.
            _toolTip1.SetToolTip(buttonClearCache, Resources.Preferences_ClearImageMaterialsCache);
            _toolTip1.SetToolTip(buttonSetDbBackupPath, Resources.Preferences_TooltipSetPath);
            _toolTip1.SetToolTip(buttonSetDataBasePath, Resources.Preferences_TooltipSetPath);
            _toolTip1.SetToolTip(buttonSetPathCache, Resources.Preferences_TooltipSetPath);
            _toolTip1.SetToolTip(buttonDataBasePathReset, Resources.Preferences_TooltipResetPathDefault);
            _toolTip1.SetToolTip(buttonImportDatabase, Resources.Preferences_TooltipImportDatabase);
            _toolTip1.SetToolTip(buttonConvertPaths, Resources.Preferences_ConvertPaths);
            _toolTip1.SetToolTip(checkBoxTeamWorkCachePath, Resources.Preferences_TooltipUseTeamWorkCache);
            _toolTip1.SetToolTip(buttonSetTeamWorkPath, Resources.Preferences_TooltipSetTeamWorkPath);
            // The tooltip is attached to the label, not to checkBoxUseForRelink, so it only
            // appears while hovering the label.
            _toolTip1.SetToolTip(labelUseForRelink, Resources.Preferences_TooltipUseForRelink);
            _toolTip1.SetToolTip(textSbsrender, Resources.Preferences_TooltipSbsrender);
            _toolTip1.SetToolTip(checkBoxRestoreExpandedDirectories, Resources.Preferences_TooltipRestoreExpandedFolders);
            _toolTip1.SetToolTip(checkBoxRestoreLastFolder, Resources.Preferences_TooltipRestoreLastFolder);
            _toolTip1.SetToolTip(checkBoxShowListViewToolTips, Resources.Preferences_TooltipShowItemTooltips);
            _toolTip1.SetToolTip(labelDragDropDirectory, Resources.Preferences_TooltipDragDropDirectory);
            _toolTip1.SetToolTip(checkBoxDragDropApplyToCategories, Resources.Preferences_TooltipDragDropApplyToCategories);
            _toolTip1.SetToolTip(checkBoxDisableDeleteFromMenu, Resources.Preferences_TooltipHideDeleteCommand);
            _toolTip1.SetToolTip(labelMaterialPreview, Resources.Preferences_TooltipMaterialPreviews);
            // The label and the combo share the same tooltip, so hovering either one shows the
            // same text.
            _toolTip1.SetToolTip(comboBoxMaterialPreview, Resources.Preferences_TooltipMaterialPreviews);
        }

        /// <summary>
        /// Replaces the combo's five entries with translated strings. Index 0 is the disabled entry
        /// and indexes 1 to 4 are the sizes in ascending order, which is the mapping
        /// GetMaterialPreviewItem returns.
        /// </summary>
        private void LocalizeMaterialPreviewItems()
        {
            // Read before Clear, because clearing the items resets SelectedIndex to -1 and the
            // choice would otherwise be lost.
            var t = comboBoxMaterialPreview.SelectedIndex;
            comboBoxMaterialPreview.Items.Clear();
            comboBoxMaterialPreview.Items.AddRange(new object[]
            {
                Resources.Preferences_MaterialPreviewDisabled,
                Resources.Preferences_MaterialPreview88,
                Resources.Preferences_MaterialPreview128,
                Resources.Preferences_MaterialPreview256,
                Resources.Preferences_MaterialPreview512,
            });
            // On the first call nothing is selected yet, so t is -1 and the combo falls back to
            // index 1. For example, a previous selection of 3 is restored as 3 after the rebuild.
            comboBoxMaterialPreview.SelectedIndex = t >= 0 ? t : 1;
        }

        /// <summary>
        /// Returns the combo index for a stored preview setting. The disabled flag wins over any
        /// size and gives index 0. Otherwise the size's position in MaterialPreviewItemSizes is
        /// used as the index.
        /// </summary>
        private static int GetMaterialPreviewItem(bool disabled, int size)
        {
            if (disabled)
                return 0;

            var t = Array.IndexOf(MaterialPreviewItemSizes, size);
            // IndexOf returns -1 for a size not in the array, and t <= 0 turns that into 1. A
            // match at position 0 also becomes 1, so index 0 only ever means disabled. For
            // example, a size that matches position 3 returns 3.
            return t <= 0 ? 1 : t;
        }

        /// <summary>
        /// Returns the configured database type together with a string that identifies the
        /// database. When `_properties` is null, the result is the enum's default value and an
        /// empty name. A type other than SQLite or MySQL keeps an empty name.
        /// </summary>
        private (SQLType SQLType, string DbName) GetSqlType()
        {
            var dbName = string.Empty;

            if (_properties == null)
                return (default(SQLType), dbName);

            switch (_properties.SQLType)
            {
                case SQLType.SQLite:
                    // For SQLite, the identifying name is simply the configured directory.
                    dbName = _properties.Config.DataBase.SQLiteDirectory;
                    break;
                case SQLType.MySQL:
                    // The null-conditional call leaves service null when no database object
                    // exists, so the pattern below fails and the config values are used.
                    var service = _properties.DataBase?.GetDbService();
                    if (service?.DbConnector is VelroRen.Core.Connectors.MySqlConnector mySqlConnector)
                    {
                        var (host, port, database) = mySqlConnector.DatabaseAddress;
                        // Joins host, port, database and user with no separator. For example,
                        // "db01", 3306, "lib" and "admin" become "db01" + "3306" + "lib" +
                        // "admin".
                        dbName = host + port + database + _properties.Config.DataBase.User;
                    }
                    else
                        dbName = _properties.Config.DataBase.Host + _properties.Config.DataBase.Port + _properties.Config.DataBase.User;

                    break;
            }

            // Returns the live `_properties.SQLType`, not a copy taken earlier, so it always
            // matches the branch that was chosen.
            return (_properties.SQLType, dbName);
        }

        /// <summary>
        /// Adds the server version to the MySQL radio button's caption. It only does this when the
        /// service uses a MySqlConnector and reports the database as available.
        /// </summary>
        private void UpdateDbVersionLabel(VelroRen.Core.Services.DbService service)
        {
            // A null service makes service?.DbConnector null, so the `is not` test succeeds and
            // the method returns early. Because `||` short-circuits, IsDatabaseAvalible is then
            // never read on a null service.
            if (service?.DbConnector is not VelroRen.Core.Connectors.MySqlConnector || !service.IsDatabaseAvalible)
                return;

            var version = service.GetDbVersion();
            // An empty or blank version leaves the caption set by ApplyLocalization unchanged.
            if (string.IsNullOrWhiteSpace(version))
                return;

            // The version is formatted into a localized pattern rather than appended directly, so
            // translations control where the version appears.
            radioButtonMySQL.Text = string.Format(Resources.Preferences_MySqlWithVersionFormat, version);
        }

        /// <summary>
        /// Shared handler that masks a text box's contents again once focus leaves it. The `is`
        /// check ignores any sender that is not a TextBox.
        /// </summary>
        private void TextBoxSql_LostFocus(object sender, EventArgs e)
        {
            if (sender is TextBox tb)
                tb.UseSystemPasswordChar = true;
        }

        /// <summary>
        /// Counterpart to the LostFocus handler: the text shows in plain characters only while the
        /// box has focus, so it can be checked as it is typed.
        /// </summary>
        private void TextBoxSql_GotFocus(object sender, EventArgs e)
        {
            if (sender is TextBox tb)
                tb.UseSystemPasswordChar = false;
        }

        /// <summary>
        /// Hides each child control but leaves the group box itself visible, so its frame stays on
        /// screen. Setting Tag to false records on the box that its contents are hidden. Clearing
        /// Text by default removes the caption as well.
        /// </summary>
        private void HideGroupBox(GroupBox groupBox, bool hideTitle = true)
        {
            // Control.Controls yields Control instances, so the cast cannot fail for items from
            // this collection.
            foreach (var t in groupBox.Controls)
            {
                ((Control)t).Visible = false;
            }

            groupBox.Tag = false;
            if (hideTitle)
                groupBox.Text = string.Empty;
        }

        /// <summary>
        /// Hides only those children of parent whose Tag holds the given SettingsGroups value.
        /// Unlike HideGroupBox, it does not change parent.Tag.
        /// </summary>
        private void HideItems(Control parent, SettingsGroups tag, bool hideTitle = true)
        {
            foreach (Control t in parent.Controls)
            {
                // Equals is called on the enum value, not on t.Tag, so controls with a null Tag
                // are compared without a null reference. A boxed enum only equals a Tag of the
                // same enum type and value.
                if (tag.Equals(t.Tag)) t.Visible = false;
            }
            
            // Clearing parent.Text only has a visible effect on containers that show a caption,
            // such as a group box.
            if (hideTitle)
                parent.Text = string.Empty;
        }

        /// <summary>
        /// Sets up the drop menu option only for project manager products and the AutoCAD plugin.
        /// For any other plugin, the label, combo and place/paint checkbox are hidden and the combo
        /// stays empty.
        /// </summary>
        private void InitDropMenuCombo()
        {
            if (!Product.IsProjectManager(ParentPlugin) && ParentPlugin != Product.Plugin.AutoCad)
            {
                labelDropMenu.Visible = false;
                comboBoxDropMenu.Visible = false;
                chkUsePlacePaintDialog.Visible = false;
                return;
            }

            // Each item pairs a caption with a DropMenuMode value, and SelectItem below matches
            // the configured mode against these values.
            comboBoxDropMenu.AddItem(Resources.Preferences_DropMenuOff, DropMenuMode.Off);
            comboBoxDropMenu.AddItem(Resources.Preferences_DropMenuWithCtrl, DropMenuMode.WithCtrl);
            comboBoxDropMenu.AddItem(Resources.Preferences_DropMenuAlways, DropMenuMode.Always);
            // Reads `_properties.Config` with no null check, so this must run only after
            // `_properties` has been assigned.
            comboBoxDropMenu.SelectItem(_properties.Config.MergeOptions.DropMenu.Mode);
            chkUsePlacePaintDialog.Checked = _properties.Config.MergeOptions.DropMenu.ShowPlacePaintDialog;

            // The same tooltip is set on the combo and its label so that hovering either one
            // explains the modes.
            _toolTip1.SetToolTip(comboBoxDropMenu, Resources.Preferences_DropMenuTooltip);
            _toolTip1.SetToolTip(labelDropMenu, Resources.Preferences_DropMenuTooltip);
        }
    }
}
