namespace Prinotix.Manager.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using Prinotix.DataBase;
    using Prinotix.Forms;
    using Prinotix.IO;
    using Prinotix.IO.Shell;
    using Prinotix.Manager.Controls;
    using Prinotix.Manager.Settings;
    using Prinotix.MaxBindings.Plugin;
    using Prinotix.MaxOps;
    using Prinotix.Settings;
    using Prinotix.Shared;
    using VelroRen.Core;
    using Paths = Prinotix.Manager.Settings.Paths;
    using DuplicateFileCollect = Prinotix.Settings.DuplicateFileCollect;
    using RadioButton = System.Windows.Forms.RadioButton;
    using Renderer = Prinotix.MaxBindings.Plugin.Renderer;
    using Font = System.Drawing.Font;
    using Color = System.Drawing.Color;

    public sealed partial class PreferencesForm : MetroForm
    {
        #region Overrides of Form
 
        /// <summary>
        /// Lays out and fills the dialog once per load, in three phases: first hide or move option
        /// groups according to ParentPlugin, then fill lists only for groups still visible, then
        /// copy stored settings into controls. Event handlers are attached after the lists are
        /// filled, so filling them does not write settings back.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // In the designer, skip everything, including base.OnLoad, so no settings, database or
            // MaxScript calls run while the form is being designed.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime || this.DesignMode || CustomControls.IsInDesignMode())
            {
                return;
            }

            base.OnLoad(e);

            // Each block below tests one plugin value on its own, so at most one of these layout
            // blocks applies. Later code reads Visible and Tag on the group boxes, so this layout
            // phase must stay ahead of it.
            if (ParentPlugin == Product.Plugin.MgrRelink)
            {
                Controls.Add(groupRelinkCollect);
                tabControl.Visible = false;
                this.chkRefreshStart.Visible = false;
                this.chkRemoveMaterials_inxRef.Visible = false;
                // The update checkbox is moved only when this dialog belongs to the plugin named
                // in _properties. It is placed one checkbox height plus 5 pixels below
                // chkBitmapProxyMgr.
                if (ParentPlugin == this._properties.Plugin)
                {
                    groupBoxRelinkMiscellaneous.Controls.Add(this.chkAutoCheckUpdates);
                    Point loc = this.chkBitmapProxyMgr.Location;
                    loc.Y += this.chkAutoCheckUpdates.Height + 5;
                    this.chkAutoCheckUpdates.Location = loc;
                }
                this.HideGroupBox(this.groupBoxCache, true);
                this.HideGroupBox(this.groupBoxMergeAdvanced, true);
                this.HideGroupBox(this.groupBoxMergeRelink, true);
                this.HideGroupBox(this.groupBoxTexture, true);
                this.HideGroupBox(this.groupBoxProxyMerge, true);
                this.HideGroupBox(this.groupBoxExtractArchive, true);
                this.HideGroupBox(this.groupBoxOpenScene, true);
                this.HideItems(this.tableLayoutPanelImageCache, SettingsGroups.SubstanceRender, true);
                this.HideGroupBox(this.groupBoxPauseInteractiveRendering, true);
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = false;
                this.checkBoxShowListViewToolTips.Visible = false;
            }

            if (ParentPlugin == Product.Plugin.MgrRelinkGui)
            {
                this.tabControl.TabPages.Remove(this.tabAssetFiles);
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = false;
                this.HideItems(this.tableLayoutPanelImageCache, SettingsGroups.SubstanceRender, true);
                this.HideGroupBox(this.groupBoxTexture, true);
                this.checkBoxPauseInteractiveForMaterial.Visible = false;
                this.checkBoxPauseInteractiveForIes.Visible = false;
                this.checkBoxRelinkMissingMaterials.Visible = false;
                this.groupBoxMergeRelink.Text = Manager.Localization.Properties.Resources.Preferences_MergeModelsOnly;
            }

            if (ParentPlugin == Product.Plugin.MgrRelinkForMaterial)
            {
                this.tabControl.TabPages.Remove(this.tabAssetFiles);
                this.HideGroupBox(this.groupBoxMergeAdvanced, true);
                this.HideGroupBox(this.groupBoxTexture, true);
                this.HideGroupBox(this.groupBoxProxyMerge, true);
                this.HideGroupBox(this.groupBoxExtractArchive, true);
                this.HideGroupBox(this.groupBoxOpenScene, true);
                this.HideItems(this.tableLayoutPanelImageCache, SettingsGroups.SubstanceRender, true);
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = true;
                this.checkBoxPauseInteractiveForModel.Visible = false;
                this.checkBoxPauseInteractiveForIes.Visible = false;
                this.checkBoxRelinkMissingModels.Visible = false;
                this.groupBoxMergeRelink.Text = Manager.Localization.Properties.Resources.Preferences_MergeMaterialsOnly;
            }

            if (ParentPlugin == Product.Plugin.Explorer || ParentPlugin == Product.Plugin.MgrExplorer)
            {
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = true;
                this.textSbsrender.Text = SettingsMain.Explorer.SubstanceRender;
                this.groupBoxAssetsCache.Visible = true;
            }
            if (ParentPlugin == Product.Plugin.MgrRelinkXref)
            {
                // Index 1 is chosen before the two tabs are removed. If the tab order changes,
                // this index points at a different page.
                this.tabControl.SelectedIndex = 1;
                this.tabControl.TabPages.Remove(this.tabExplorer);
                this.tabControl.TabPages.Remove(this.tabPageDataBase);
                this.HideGroupBox(this.groupBoxCache, true);
                this.HideGroupBox(this.groupBoxMergeAdvanced, true);
                this.HideGroupBox(this.groupBoxMergeRelink, true);
                this.HideGroupBox(this.groupBoxTexture, true);
                this.HideGroupBox(this.groupBoxProxyMerge, true);
                this.HideGroupBox(this.groupBoxExtractArchive, true);
                this.HideGroupBox(this.groupBoxOpenScene, true);
                this.HideItems(this.tableLayoutPanelImageCache, SettingsGroups.SubstanceRender, true);
                this.HideGroupBox(this.groupBoxPauseInteractiveRendering, true);
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = false;
            }
            if (ParentPlugin == Product.Plugin.MgrRelinkRenameMaterial)
            {
                this.tabControl.SelectedIndex = 1;
                this.tabControl.TabPages.Remove(this.tabExplorer);
                this.tabControl.TabPages.Remove(this.tabPageDataBase);
                this.HideGroupBox(this.groupBoxCache, true);
                this.HideGroupBox(this.groupBoxMergeAdvanced, true);
                this.HideGroupBox(this.groupBoxMergeRelink, true);
                this.HideGroupBox(this.groupBoxTexture, true);
                this.HideGroupBox(this.groupBoxProxyMerge, true);
                this.HideGroupBox(this.groupBoxExtractArchive, true);
                this.HideGroupBox(this.groupBoxOpenScene, true);
                this.HideItems(this.tableLayoutPanelImageCache, SettingsGroups.SubstanceRender, true);
                this.HideGroupBox(this.groupBoxPauseInteractiveRendering, true);
                labelMaterialPreview.Visible = comboBoxMaterialPreview.Visible = false;
                this.checkBoxShowListViewToolTips.Visible = false;
            }

            // Visible is read after the layout phase. A Tag of false also disables the block, so a
            // group box can be turned off without hiding it.
            if (this.groupBoxProxyMerge.Visible)
            {
                bool enabled = false;
                // Equals with a boxed false is true only when Tag holds the bool false. A null Tag
                // or any other value still lets the block run.
                if (!enabled.Equals(this.groupBoxProxyMerge.Tag))
                {
                    this.numericUpDownProxyFaces.Enabled = false;
                    List<RenderFlags> renderFlags = new List<RenderFlags>();
                    List<Renderer> renderers = new List<Renderer>(PluginManager.Instance.Renderers);
                    // FindAll returns a separate list, so removing entries from renderers inside
                    // this loop does not change the list being looped over.
                    foreach (Renderer renderer in renderers.FindAll(rend => rend.RenderFlags == RenderFlags.Mrax))
                    {
                        if (!renderer.IsCreatable)
                        {
                            renderers.Remove(renderer);
                        }
                    }

                    foreach (Renderer renderer in renderers)
                    {
                        // At most one entry per RenderFlags value: the first renderer that has
                        // that flag and a usable proxy view wins. Renderers that have a parent are
                        // skipped.
                        if (!renderFlags.Contains(renderer.RenderFlags) && renderer.Proxy != null && !PluginManager.Renderer.HasParent(renderer))
                        {
                            ProxyView view = renderer.Proxy.ProxyView;
                            if (view != null && view.Default != ProxyView.Display.Unknown)
                            {
                                comboBoxProxyRenderer.AddItem(renderer.DisplayName, renderer);
                                renderFlags.Add(renderer.RenderFlags);
                            }
                        }
                    }

                    // The handlers are attached before SelectedIndex is set to 0, so the first
                    // renderer's handler runs once during load. When no renderer qualifies, the
                    // list stays empty and no index is set.
                    this.comboBoxProxyPreview.SelectedIndexChanged += this.comboBoxProxyPreview_IndexChanged;
                    this.comboBoxProxyRenderer.SelectedIndexChanged += this.comboBoxProxyRenderer_IndexChanged;

                    if (this.comboBoxProxyRenderer.Items.Count > 0)
                    {
                        this.comboBoxProxyRenderer.SelectedIndex = 0;
                    }

                    this.numericUpDownProxyFaces.ValueChanged += this.numericUpDownProxyFaces_ValueChanged;
                }
            }

            if (this.groupBoxExtractArchive.Visible)
            {
                bool enabled = false;
                if (!enabled.Equals(this.groupBoxExtractArchive.Tag))
                {
                    this.comboBoxExtractArchivePath.Items.Add(@"<FilePath>\<FileName>");
                    this.comboBoxExtractArchivePath.Items.Add(@"<FilePath>\Archives\<FileName>");
                    this.comboBoxExtractArchivePath.Items.Add(@"<Temp>");

                    // Every edit of the path text writes straight into MergeOptions. A temp path
                    // forces AlwaysOverwrite and disables the policy choice. Any other path
                    // restores the stored policy, which relies on the enum values matching the
                    // order of the combo items added below.
                    this.comboBoxExtractArchivePath.TextChanged += (sender, args) =>
                    {
                        ComboBoxEx control = (ComboBoxEx)sender;
                        this._properties.Config.MergeOptions.ExtractArchivePath = this.comboBoxExtractArchivePath.Text;
                        this.comboBoxExtractOverwrite.Enabled = !Paths.IsTempPath(this._properties.Config.MergeOptions.ExtractArchivePath);

                        string strTip;

                        if (this.comboBoxExtractOverwrite.Enabled)
                        {
                            // This cast to an index is valid only while the ExtractPolicy values
                            // match the AddItem order: SkipIfExists, OverwriteIfNewer,
                            // AlwaysOverwrite, Ask.
                            this.comboBoxExtractOverwrite.SelectedIndex = (int)this._properties.Config.MergeOptions.ExtractArchivePolicy;
                            strTip = "Extract file and all nearest content to the specified directory";
                        }
                        else
                        {
                            this.comboBoxExtractOverwrite.SelectedIndex = (int)ExtractPolicy.AlwaysOverwrite;
                            strTip = "Extract file to the temp directory";
                        }

                        this._toolTip1.SetToolTip(control, strTip);
                        this._toolTip1.Show(strTip, control, new Point(0, control.Height), 5000);
                    };

                    this.comboBoxExtractOverwrite.AddItem(Manager.Localization.Properties.Resources.Preferences_ExtractSkipIfExists, ExtractPolicy.SkipIfExists);
                    this.comboBoxExtractOverwrite.AddItem(Manager.Localization.Properties.Resources.Preferences_ExtractOverwriteIfNewer, ExtractPolicy.OverwriteIfNewer);
                    this.comboBoxExtractOverwrite.AddItem(Manager.Localization.Properties.Resources.Preferences_ExtractAlwaysOverwrite, ExtractPolicy.AlwaysOverwrite);
                    this.comboBoxExtractOverwrite.AddItem(Manager.Localization.Properties.Resources.Preferences_ExtractAskUser, ExtractPolicy.AskUser);
                    this.comboBoxExtractOverwrite.SelectedIndexChanged += this.ComboBoxExtractOverwrite_SelectedIndexChanged;
                    // Setting Text comes last, after the overwrite items exist. The TextChanged
                    // handler then runs right away and sets SelectedIndex on a filled list.
                    this.comboBoxExtractArchivePath.Text = this._properties.Config.MergeOptions.ExtractArchivePath;
                }
            }

            this.comboBoxDragDropDirectory.AddItem(Manager.Localization.Properties.Resources.Preferences_DragDropAlwaysAllow, DragDropDir.Enable);
            this.comboBoxDragDropDirectory.AddItem(Manager.Localization.Properties.Resources.Preferences_DragDropAskBeforeCopy, DragDropDir.AskUser);
            this.comboBoxDragDropDirectory.AddItem(Manager.Localization.Properties.Resources.Preferences_DragDropDoNotAllow, DragDropDir.Disable);

            // SelectItem is called after the three items are added, so the stored DragDropDir
            // value can be matched.
            this.comboBoxDragDropDirectory.SelectItem(this._properties.Config.Explorer.DragDropDirectory);
            this.checkBoxDragDropApplyToCategories.Checked = this._properties.Config.Explorer.DragDropApplyToCategories;

            this.InitDropMenuCombo();


            // Proxy path and HDRI map choices are filled for these plugins; a project manager's
            // close saves both, so its lists are filled too.
            switch (ParentPlugin)
            {
                case Product.Plugin.ProjectManager_3:
                case Product.Plugin.ProjectManager_4:
                case Product.Plugin.Explorer:
                case Product.Plugin.MgrRelinkGui:
                case Product.Plugin.MgrExplorer:
                    {
                        string text = "Create/Reuse proxy from Model's directory";
                        comboBoxProxyPath.AddItem(@"<FilePath>\<FileName>", text);

                        text = "Create/Reuse proxy from Project's directory"
                               + "\n" + Paths.GetFullPath("<ProjectFolder>", string.Empty) + @"\<FileName>";
                        comboBoxProxyPath.AddItem(@"<ProjectFolder>\<FileName>", text);

                        text = "Create/Reuse proxy from Proxies's directory"
                               + "\n" + Paths.GetFullPath("<Proxies>", string.Empty) + @"\<FileName>";
                        comboBoxProxyPath.AddItem(@"<Proxies>\<FileName>", text);

                        text = "Create/Reuse proxy from Scene's directory"
                               + "\n" + Paths.GetFullPath("<Scene>", string.Empty) + @"\<FileName>";
                        comboBoxProxyPath.AddItem(@"<Scene>\<FileName>", text);

                        this.comboBoxProxyPath.TextChanged += this.comboBoxProxyPath_IndexChanged;
                        // Setting Text after attaching the handler runs
                        // comboBoxProxyPath_IndexChanged once with the stored path.
                        this.comboBoxProxyPath.Text = this._properties.Config.MergeOptions.ProxyPath;

                        this.comboBoxHdriMapClass.AddItem(Manager.Localization.Properties.Resources.Preferences_HdriMapClassDefault, "Default");
                        string[] classNames = new string[] { "osl_HDRIenv", "VRayHDRI" };
                        // Index 0 is the "Default" entry. It stays selected when the stored
                        // HdriMapClass matches no class added here.
                        int selectedIndex = 0;
                        Dictionary<string, string> texMaps = new Dictionary<string, string>();
                        foreach (string className in classNames)
                        {
                            // A class is offered only if MaxScript reports it as a creatable
                            // textureMap. Both script calls run once for each candidate class.
                            if (MaxScript.OnExecuteMaxScript<bool>("classof " + className + " == textureMap and " + className + ".creatable"))
                            {
                                string displayName = MaxScript.OnExecuteMaxScript<string>(className + ".localizedName");
                                if (className.Equals("osl_HDRIenv", StringComparison.OrdinalIgnoreCase))
                                {
                                    displayName += " (OSL)";
                                }

                                // The display name is compared after " (OSL)" may have been
                                // appended. A class whose localized name is VRayBitmap is left
                                // out.
                                if (!displayName.Equals("VRayBitmap", StringComparison.OrdinalIgnoreCase))
                                {
                                    texMaps.Add(className, displayName);
                                }
                            }
                        }

                        foreach (Renderer renderer in PluginManager.Instance.Renderers)
                        {
                            // ContainsKey keeps renderer textures from duplicating a class already
                            // added. Dictionary.Add would throw on a duplicate key.
                            if (renderer.IsCreatable && renderer.Texture?.IsCreatable == true && !texMaps.ContainsKey(renderer.Texture.ClassName))
                            {
                                texMaps.Add(renderer.Texture.ClassName, renderer.Texture.DisplayName);
                            }
                        }

                        foreach (KeyValuePair<string, string> item in texMaps)
                        {
                            this.comboBoxHdriMapClass.AddItem(item.Value, item.Key);
                            if (this._properties.Config.MergeOptions.Texture.HdriMapClass.Equals(item.Key, StringComparison.OrdinalIgnoreCase))
                            {
                                // Each item's index equals Count - 1 right after it is added. If
                                // several keys match, the last match is kept.
                                selectedIndex = this.comboBoxHdriMapClass.Items.Count - 1;
                            }
                        }

                        this.comboBoxHdriMapClass.SelectedIndex = selectedIndex;

                        break;
                    }
            }

            BackupExplore.Click += this.ButtonClick;
            BackupDelete.Click += this.ButtonClick;
            MaterialClear.Click += this.ButtonClick;
            CheckNetworkPaths.Click += this.ButtonClick;
            ConfigurePaths.Click += this.ButtonClick;
            resetSettingsButton.Click += this.ButtonClick;

            DataBasePathsConvert = ConvertPaths.None;
            // Database write actions are enabled only when a database exists and ReadOnly is not
            // true. A null ReadOnly still counts as writable.
            this.buttonConvertPaths.Enabled = this.buttonRestoreDatabase.Enabled = this.buttonOptimizeDatabase.Enabled = _properties.DataBase != null && _properties.DataBase.ReadOnly != true;
            // The backup buttons depend on the folder existing at load time and are not updated
            // later in this method.
            this.BackupExplore.Enabled = this.BackupDelete.Enabled = Directory.Exists(GetFullBackupPath(RelinkSettings.Backup, false));

            this.UpdateColors();

            this.numericUpDownProxyFaces.BindToTarget();
            this.numericBackupDbTime.BindToTarget();
            this.numericBackupDbStore.BindToTarget();
            this.numericBackupDbTime.Margin = this.numericBackupDbStore.Margin = this.textBoxBackupDbPath.Margin = new Padding(3);

            IPreferences settings = (IPreferences)this._settings;
            DuplicateFileCollect duplicate = RelinkSettings.DuplicateFileCollect;
            // The foreach casts every child to RadioButton, so a control of any other type in
            // groupBoxDuplicate throws InvalidCastException.
            foreach (RadioButton button in groupBoxDuplicate.Controls)
            {
                if (button?.Tag != null && button.Tag.Equals(duplicate))
                {
                    button.Checked = true;
                    break;
                }
            }

            this.chkMakeLog.Checked = settings.Preferences.GetSetting<bool>(PrefNames.LOG_RELINKED, true);
            this.chkRemoveMaterials.Checked = settings.Preferences.GetSetting<bool>(PrefNames.REMOVE_MATERIAL_FROM_OBJECT, false);

            // The two blocks split on MgrRelink, so exactly one of them runs. Both load the same
            // four backup fields.
            if (ParentPlugin == Product.Plugin.MgrRelink)
            {
                this.chkUseBackUp.Checked = RelinkSettings.Backup.Enable;
                this.chkIncrementalBackup.Checked = RelinkSettings.Backup.IncBackup;
                this.numBackupFiles.Value = RelinkSettings.Backup.MaxBackups;
                this.textBoxBackupPath.Text = RelinkSettings.Backup.GetFullPath();
                // MgrRelink reads LBL_USE_MAPS from BatchSettings with a default of true. Other
                // plugins read it from this dialog's preferences with no default.
                this.chkBitmapProxyMgr.Checked = BatchSettings.Preferences.GetSetting<bool>(PrefNames.LBL_USE_MAPS, true);
            }

            if (ParentPlugin != Product.Plugin.MgrRelink)
            {
                this.chkUseBackUp.Checked = RelinkSettings.Backup.Enable;
                this.chkIncrementalBackup.Checked = RelinkSettings.Backup.IncBackup;
                this.numBackupFiles.Value = RelinkSettings.Backup.MaxBackups;
                this.textBoxBackupPath.Text = RelinkSettings.Backup.GetFullPath();
                this.chkRefreshStart.Checked = settings.Preferences.GetSetting<bool>(PrefNames.REFRESH_START);
                // The combo index comes from both the disable flag and the stored icon size. When
                // MAX_ICON is unset, the size defaults to MaterialPreviewItemSizes[1].
                this.comboBoxMaterialPreview.SelectedIndex = GetMaterialPreviewItem(SettingsMain.Explorer.DisableMatInteractiveRendering, settings.Preferences.GetSetting<int>(PrefNames.MAX_ICON, MaterialPreviewItemSizes[1]));
                this.checkBoxDisable3dInteractiveRendering.Checked = SettingsMain.Explorer.Disable3dInteractiveRendering;

                this.checkBoxShowListViewToolTips.Checked = SettingsMain.Interface.ShowListViewToolTips;
                this.checkBoxRestoreExpandedDirectories.Checked = SettingsMain.Explorer.RestoreExpandedFolders;
                this.checkBoxRestoreLastFolder.Checked = SettingsMain.Explorer.RestoreLastFolder;

                this.checkBoxPauseInteractiveForMaterial.Checked = SettingsMain.MergeOptions.PauseInteractiveMaterial;
                this.checkBoxPauseInteractiveForModel.Checked = SettingsMain.MergeOptions.PauseInteractiveModel;
                this.checkBoxPauseInteractiveForIes.Checked = SettingsMain.MergeOptions.PauseInteractiveIes;

                this.checkBoxUseForRelink.Checked = SettingsMain.DataBase.AllowAssetCacheUseForRelink;
                this.chkRemoveMaterials_inxRef.Checked = settings.Preferences.GetSetting<bool>(PrefNames.REMOVE_MATERIAL_FROM_XREF);

                if (Product.IsProjectManager(ParentPlugin) || ParentPlugin.HasAnyEnum(Product.Plugin.MgrRelinkGui, Product.Plugin.MgrRelinkForMaterial))
                {
                    this.chkHideFormAfterMerge.Checked = SettingsMain.MergeOptions.HideFormAfterMerge;
                    this.chkHideFormAfterMerge.Visible = ParentPlugin != Product.Plugin.MgrRelinkForMaterial;
                    this.checkBoxDisableDeleteFromMenu.Checked = SettingsMain.FormSettings.DisableDeleteFromMenu;

                    this.checkBoxTeamWorkCachePath.Checked = SettingsMain.Explorer.UseTeamWorkCachePath;
                    this.comboBoxCacheLocation.SelectedIndex = (int)SettingsMain.Explorer.CacheType;
                    // Calling the handler directly applies the cache type's dependent state at
                    // load. Setting SelectedIndex alone does not call it here.
                    this.comboBoxCacheLocation_SelectedIndexChanged(this.comboBoxCacheLocation, EventArgs.Empty);
                    this.textBoxCache.Text = PluginPaths.Cache;
                }

                this.checkBoxMergeExcludEmptyGeometry.Checked = SettingsMain.MergeOptions.Exclude.ExcludEmptyGeometry;
                this.checkBoxMergeFixTransformation.Checked = SettingsMain.MergeOptions.FixTransformation;
                this.checkBoxMergeActiveLayer.Checked = SettingsMain.MergeOptions.MergeActiveLayer;
                this.checkBoxMergeInstance.Checked = SettingsMain.MergeOptions.MergeInstance;

                this.checkBoxRelinkMissingModels.Checked = SettingsMain.MergeOptions.MergeRelinkModels;
                this.checkBoxRelinkMissingMaterials.Checked = SettingsMain.MergeOptions.MergeRelinkMaterials;

                int selected = SettingsMain.MergeOptions.OpenFileInCurrent;
                // This casts every child of groupBoxOpenScene to RadioButton. Each button whose
                // Tag equals the stored value is checked.
                this.SetChecked(this.groupBoxOpenScene.Controls, selected);

                // Each dependent checkbox starts in line with its parent checkbox's stored value.
                this.chkRemoveMaterials_inxRef.Enabled = this.chkRemoveMaterials.Checked;
                this.chkIncrementalBackup.Enabled = this.chkUseBackUp.Checked;

                this.chkBitmapProxyMgr.Checked = settings.Preferences.GetSetting<bool>(PrefNames.LBL_USE_MAPS);

                this.GetDataBaseSettings();
                // The handler is attached after the checkbox has been given its stored value, so
                // loading does not fire it.
                this.checkBoxTeamWorkCachePath.CheckedChanged += this.CheckBoxTeamWorkCachePath_CheckedChanged;
            }

            // When the common ini file is missing, automatic update checks count as on. Otherwise
            // the stored value is used, defaulting to true.
            this.chkAutoCheckUpdates.Checked = !File.Exists(_properties.Paths.CommonSettingsIniFile) || IniSettings.GetIniSettingType<bool>(_properties.Paths.CommonSettingsIniFile, "Update", "AutoCheckUpdates", true);

            if (Product.IsProjectManager(ParentPlugin) || ParentPlugin.HasAnyEnum(Product.Plugin.MgrRelinkGui, Product.Plugin.MgrRelinkForMaterial))
            {
                // The message label is shown only for the plugins handled in this check. Other
                // plugins never attach the tab handler.
                this.tabControl.SelectedIndexChanged += this.TabControl_SelectedIndexChanged;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Tab and bottom panel colors are copied from the form after it is shown, and only
            // when the form is visible. MgrRelink is excluded because the tab control is hidden
            // for it.
            if (ParentPlugin != Product.Plugin.MgrRelink && this.Visible)
            {
                foreach (TabPage tab in this.tabControl.TabPages)
                {
                    tab.BackColor = this.BackColor;
                    tab.ForeColor = this.ForeColor;
                }

                this.panelbottom.BackColor = this.BackColor;
                this.panelbottom.ForeColor = this.ForeColor;
            }
        }

        #endregion

        /// <summary>
        /// Fills the message label only when it is visible and the plugin supports the database.
        /// Otherwise the label is left unchanged.
        /// </summary>
        void UpdateMessageText()
        {
            if (!labelPrefMessages.Visible)
            {
                return;
            }

            if (!Product.SupportDataBase(this.ParentPlugin))
            {
                return;
            }

            string text = string.Empty;

            // Teamwork cache messages apply only to SQLite. In every other case the label is
            // cleared to an empty string.
            if (SettingsMain.Explorer.UseTeamWorkCachePath == true && this._properties.SQLType == SQLType.SQLite)
            {
                string cachePath = this._properties.DataBase.GetOption(OptionId.TeamWorkPath);
                if (!string.IsNullOrWhiteSpace(cachePath))
                {
                    // When the network path is the same as the local cache, the path is reported
                    // without checking whether the directory exists.
                    if (!AssetPath.IsPathEquals(PluginPaths.Cache, cachePath))
                    {
                        if (!Directory.Exists(cachePath))
                        {
                            text = "Can't acess to cache directory on network." + Environment.NewLine
                                                                + cachePath + Environment.NewLine +
                                                                " The default directory is used.";
                        }
                        else
                        {
                            text = "Current teamwork cache path: " + cachePath;
                        }
                    }
                    else
                    {
                        text = "Current teamwork cache path: " + cachePath;
                    }
                }
                else
                {
                    text = "Current teamwork cache path is empty";
                }
            }

            this.labelPrefMessages.Text = text;
        }

        void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The label is shown only on the Misc tab. It must be made visible before
            // UpdateMessageText, because that method returns early while the label is hidden.
            labelPrefMessages.Visible = tabControl.SelectedTab == tabMisc;
            UpdateMessageText();
        }

        /// <summary>
        /// Checks every RadioButton whose Tag equals value, so more than one can match. A child
        /// control that is not a RadioButton throws InvalidCastException from the cast.
        /// </summary>
        void SetChecked(IEnumerable controls, object value)
        {
            foreach (RadioButton button in controls)
            {
                if (object.Equals(button.Tag, value))
                {
                    button.Checked = true;
                }
            }
        }
    }
}
