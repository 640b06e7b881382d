/*
 * Copies the preferences of the version 2 tool into the current configuration. The constructor
 * loads both sources, and UpdateConfigurations maps each old value onto its new setting. Plain
 * values are assigned directly. Numeric codes for enum settings are applied only when they name a
 * defined member. A group of flags is stored by key through Preferences.AddSetting. A single Save
 * at the end writes the result.
 */
using System;

using Prinotix.Configuration;

namespace Prinotix.Update.Settings
{
    public sealed class Updater
    {
        /// <summary>
        /// Nullable because Load may return no settings object; UpdateConfigurations reaches it
        /// only through the null-forgiving operator, so a failed load surfaces on the first
        /// assignment there.
        /// </summary>
        private readonly Configuration.Settings? Settings;
        private readonly Version2Setting Version2Settings;

        /// <summary>
        /// Loads the current settings and the version 2 ini so UpdateConfigurations can copy values
        /// across.
        /// </summary>
        public Updater(string configFile, string version2Ini)
        {
            Settings = Configuration.Settings.Load(configFile);
            Version2Settings = new Version2Setting(version2Ini);
        }

        public void UpdateConfigurations()
        {
            // Throws if the settings file could not be loaded into a Settings object.
            this.Settings!.MergeOptions.Exclude.ExcludeHidden = Version2Settings.ExcludeHidden;
            this.Settings!.MergeOptions.Exclude.ExcludEmptyGeometry = Version2Settings.ExcludEmptyGeometry;
            this.Settings!.MergeOptions.Exclude.ExcludeShapes = Version2Settings.ExcludeShapes;

            // Explorer values come from two sections of the old ini: cache and rendering switches
            // from Prefs, tab and tree settings from its Explorer section.
            this.Settings!.Explorer.Cache = Version2Settings.Prefs.Cache;
            this.Settings.Explorer.UseTeamWorkCachePath = Version2Settings.Prefs.UseTeamWorkCachePath;
            this.Settings.Explorer.DisableMatInteractiveRendering = Version2Settings.Prefs.DisableMatInteractiveRendering;
            this.Settings.Explorer.Disable3dInteractiveRendering = Version2Settings.Prefs.Disable3dInteractiveRendering;
            this.Settings.Explorer.Explorer3DTab = Version2Settings.Explorer.Explorer3DTab;
            // Example: an ini value of 2 is applied only if MaterialViewType has a member numbered
            // 2, while a value such as 99 leaves the view type already stored in the config.
            int value = Version2Settings.Explorer.MaterialTreeViewType;
            // Numeric values from the old ini are applied only when they name a defined enum
            // member; otherwise the current setting is kept.
            if (Enum.IsDefined(typeof(Configuration.MaterialViewType), value))
            {
                this.Settings.Explorer.MaterialTreeViewType = (Configuration.MaterialViewType)value;
            }

            this.Settings.Explorer.OpenExplorerPanel = Version2Settings.Explorer.OpenExplorerPanel;
            this.Settings.Explorer.ShowSubDirectoriesLevel = Version2Settings.Explorer.ShowSubDirectoriesLevel;
            this.Settings.Explorer.UseSystemIcons = Version2Settings.Prefs.UseSystemIcons;

            // The old FilePathFinder section feeds the form settings of the new configuration.
            this.Settings.FormSettings.CurrentPage = Version2Settings.FilePathFinder.CurrentPage;
            this.Settings.FormSettings.DisableDeleteFromMenu = Version2Settings.FilePathFinder.DisableDeleteFromMenu;

            this.Settings.MergeOptions.DefaultMaterial = Version2Settings.DefaultMaterial;
            this.Settings.MergeOptions.DisplayAsBox = Version2Settings.DisplayAsBox;
            this.Settings.MergeOptions.FixTransformation = Version2Settings.FixTransformation;

            // MaterialMerge arrives as a plain int; the same number feeds MaterialMerge here and,
            // unchecked, SceneMaterialMerge further down.
            int mergeOption = Version2Settings.MaterialMerge;
            if (Enum.IsDefined(typeof(Configuration.MaterialMerge), mergeOption))
            {
                this.Settings.MergeOptions.MaterialMerge = (Configuration.MaterialMerge)mergeOption;
            }

            // MergeOptionsModel is cast to int for the check, so only a value equal to a
            // ModelMerge member number replaces the stored model merge mode.
            var modelMergeOption = Version2Settings.MergeOptionsModel;
            if (Enum.IsDefined(typeof(Configuration.ModelMerge), (int)modelMergeOption))
            {
                this.Settings.MergeOptions.ModelMerge = (Configuration.ModelMerge)modelMergeOption;
            }

            this.Settings.MergeOptions.ProxyFileUse = Version2Settings.ProxyFileUse;
            this.Settings.MergeOptions.ProxyPlace = Version2Settings.ProxyPlace;
            this.Settings.MergeOptions.SaveBitmapsWithMaterials = Version2Settings.SaveWithMaterials;
            // SceneMaterialMerge takes the raw MaterialMerge value without the defined-member
            // check used above.
            this.Settings.MergeOptions.SceneMaterialMerge = Version2Settings.MaterialMerge;

            // The texture merge value is checked against the MaterialMerge enum, the same one the
            // material merge uses, and cast to it only when defined.
            var textureMergeOption = Version2Settings.TextureMaterialMerge;
            if (Enum.IsDefined(typeof(Configuration.MaterialMerge), (int)textureMergeOption))
            {
                this.Settings.MergeOptions.TextureMaterialMerge = (Configuration.MaterialMerge)textureMergeOption;
            }

            this.Settings.MergeOptions.UseIESbyRenderer = Version2Settings.UseIESbyRenderer;
            this.Settings.MergeOptions.UseModifiers = Version2Settings.UseModifiers;

            this.Settings.Preferences.UseDarkTheme = Version2Settings.Prefs.UseDarkTheme;
            // These five preferences are stored by PrefNames key through AddSetting rather than
            // assigned to a property.
            this.Settings.Preferences.AddSetting(PrefNames.BitmapProxyDisable, Version2Settings.Prefs.BitmapProxyDisable);
            this.Settings.Preferences.AddSetting(PrefNames.ClearMatEditor, Version2Settings.Prefs.ClearMatEditor);
            this.Settings.Preferences.AddSetting(PrefNames.ClearMatxRef, Version2Settings.Prefs.ClearMatxRef);
            this.Settings.Preferences.AddSetting(PrefNames.MakeLog, Version2Settings.Prefs.MakeLog);
            this.Settings.Preferences.AddSetting(PrefNames.RefreshStart, Version2Settings.Prefs.RefreshStart);

            // Nothing is written to the config file until every value has been copied.
            this.Settings.Save();
        }
    }
}
