/*
 * Rewrites the paths of the current scene's dependent assets from network share form to local
 * form. The refreshed share table (Shares) does the mapping. Execute checks state, refreshes the
 * shares, and passes the allowed assets to TranslatePaths. When at least one asset is renamed, it
 * also translates the scene's output paths and refreshes the asset view. GetPath is the single
 * virtual hook that picks the direction, and subclasses override it to reverse the mapping.
 */
namespace Prinotix.Manager.Commands
{
    using System;
    using System.Collections.Generic;


    using Prinotix;
    using Prinotix.Drawing;
    using Prinotix.Extensions;
    using Prinotix.Forms.Extensions;
    using Prinotix.IO;
    using Prinotix.IO.Shell;

    using Prinotix.MaxOps;

    using Prinotix.Manager.Controls;
    using Prinotix.Manager.ShellControls;
    using Prinotix.Manager.Assets;

    internal class TranslatePathsToLocal : ListItemCommand
    {
        public TranslatePathsToLocal(Prinotix.Product.Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {         }

        public override void Execute()
        {
            // State is checked again because the selection or scene may have changed since the
            // menu was last refreshed.
            this.UpdateState();
            if (!Enabled) return;

            // Shares are refreshed on every run, so new or removed shares are used. With no shares
            // there is nothing to map to.
            Shares.Update();
            if (Shares.Instance == null || Shares.Instance.Count == 0) return;

            List<AssetFileBase> items = GetAllowedItems();
            if (TranslatePaths(items))
            {
                MainFormBase form = this.MainForm as MainFormBase;
                if (form != null)
                {
                    // Output paths are translated only when some asset was actually renamed, and
                    // only when MainForm is a MainFormBase.
                    this.UpdateOutputPaths();
                    form.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.SettingChange);
                }
            }                     
        }

        private void UpdateOutputPaths(bool fastLook = false)
        {
            if (this.assetList.CurrentMaxFile == null)
                return;

            // Runs only for Max scenes, and only when the IncludeOutput preference is on.
            if (this.assetList.CurrentMaxFile.SceneType == SceneType.Max
			&& this.PluginContext.Config.Preferences.IncludeOutputTranslate)
            {
                string[] paths = MaxScript.OnMaxScriptCommand<string[]>(this.ListView, MaxScriptCommands.GetMaxOutputPaths, null);
                if (paths == null || paths.Length == 0)
                    return;

                // Drawing and list refresh are suspended around the output-path rewrite and
                // resumed afterwards with a forced refresh.
                this.assetList.SuspendDrawing();
                this.assetList.BeginUpdateRefresh();

                List<NameMapping> nameMapping = new List<NameMapping>();
                foreach (string path in paths)
                {
                    string outPath = String.Empty;
                    // Each output path is mapped separately. Paths that GetPath rejects are left
                    // out, so only changed paths are sent back.
                    if (this.GetPath(path, ref outPath))
                    {
                        nameMapping.Add(new NameMapping(path, outPath));
                    }
                }
                if (nameMapping.Count > 0)
                {
                    MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.SetMaxOutputPaths, nameMapping.ToArray());
                }

                this.assetList.ResumeDrawing(true);
                this.assetList.EndUpdateRefresh(true);
            }
        }

        private bool TranslatePaths(List<AssetFileBase> items)
        {
            bool rename = false;
            if (Shares.Instance.Count == 0)
                return false;

            // With more than one item, SetAssetFileName receives multiple = true, which lets it
            // treat the rename as part of a batch.
            bool multiple = items.Count > 1;
            // Quiet mode is turned on for the whole loop, and the previous mode is kept so it can
            // be restored afterwards.
            bool quiteMode = MaxScript.SetQuietMode(true);

            foreach (AssetFileBase afb in items)
            {
                string outPath = String.Empty;
                if (this.GetPath(afb.ResolvedFile, ref outPath))
                {
                    if (afb.SetAssetFileName(outPath, multiple))
                    {
                        rename = true;
                    }
                }
            }
            // The texture cache is invalidated once after all renames, not once per asset.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.InvalidTextureCacheManager, null);

            MaxScript.SetQuietMode(quiteMode);

            // True if at least one asset accepted its new file name.
            return rename;
        }

        /// <summary>
        /// Returns false for illegal paths, for paths already local, and when the share mapping
        /// returns the same path, compared ignoring case. Only a real change yields true, with
        /// outPath set.
        /// </summary>
        protected virtual bool GetPath(string currentPath, ref string outPath)
        {
            if (!AssetPath.IsLegalPath(currentPath) || Shares.IsLocalPath(currentPath))
                return false;

            outPath = Shares.Instance.ShareToPath(currentPath);
            if (outPath.Equals(currentPath, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        public override void UpdateState(bool fastLook = false)
        {
            this.Visible = this.MainForm != null
                && this.assetList != null
                && this.MainForm.Plugin != Prinotix.Product.Plugin.ProjectManagerLite
                && this.MainForm.CurrentList == this.ListView;
            if (!this.Visible)
                this.Enabled = false;
            else
                this.Enabled = GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Collects the current scene's dependent files that can be both relinked and copied,
        /// skipping null entries. Returns an empty list when no scene file is loaded.
        /// </summary>
        private List<AssetFileBase> GetAllowedItems(bool fastLook = false)
        {
            List<AssetFileBase> list = new List<AssetFileBase>();

            if (this.assetList.CurrentMaxFile == null)
                return list;

            foreach (AssetFileBase afb in this.assetList.CurrentMaxFile.DependentFiles)
            {
                if (afb == null) continue;

                if (afb.CanRelink && afb.CanCopy)
                    list.Add(afb);
            }
            return list;
        }
    }
}
