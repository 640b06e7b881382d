/*
 * Shows a checkable menu command that turns on or off whether translating paths to local or
 * network also rewrites the Max scene's output paths. The setting is stored in the plugin
 * preferences, and TranslatePathsToLocal.UpdateOutputPaths reads it.
 */
namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.ShellControls;
    using Prinotix.Manager.Assets;

    class IncludeOutput : ListItemCommand
    {
        public IncludeOutput(Prinotix.Product.Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {          }

        public override void UpdateState(bool fastLook = false)
        {
            this.Visible = this.assetList != null
                && this.MainForm != null
                && this.MainForm.Plugin != Prinotix.Product.Plugin.ProjectManagerLite
                && this.MainForm.CurrentList == this.ListView;

            // A hidden command is also disabled, so it can't run through a shortcut while out of
            // view.
            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            // The check mark is read from the stored preference on each refresh, so it stays in
            // step with changes made elsewhere.
            this.Checked = this.PluginContext.Config.Preferences.IncludeOutputTranslate;
            // Only scenes of type Max have output paths to translate, so other scene types leave
            // the toggle greyed out.
            this.Enabled = this.assetList?.CurrentMaxFile != null
                && this.assetList.CurrentMaxFile.SceneType == SceneType.Max;
        }

        public override void Execute()
        {
            // The new state is written straight to the preferences, and the next UpdateState reads
            // it back from there.
            this.Checked = !this.Checked;
            this.PluginContext.Config.Preferences.IncludeOutputTranslate = this.Checked;
        }
    }
}
