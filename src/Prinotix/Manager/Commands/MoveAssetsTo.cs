using Prinotix.Forms.Extensions;

using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Move selected assets to a new location and assets will link to the new path
    /// </summary>
    internal class MoveAssetsTo : CopyAssetsTo
    {
        /// <summary>
        /// This command reuses the copy command's filter and folder picker, but passes MovePath and
        /// runs on F6.
        /// </summary>
        public MoveAssetsTo(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.MoveAssetsTo;
            ShortcutKeys = Keys.F6;
        }

        public override void Execute()
        {
            // Just to update if we can or not.
            this.UpdateState(false);
            // Not Enabled, no need to continue.
            if (!this.Enabled)
            {
                return;
            }

            var items = this.GetAllowedItems();

            this.assetList.SuspendDrawing();
            this.assetList.BeginUpdateRefresh();


            // Show the wait/spin curser.
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            // The MovePath flag changes the picker title and is handed on to SetAssetFileName for
            // each item.
            if (this.ProcessItems(items, SetPath.Move))
            {
                if (this.MainForm is MainFormBase mainForm)
                {
                    assetList.ResumeDrawing();
                    this.assetList.EndUpdateRefresh(true);
                    mainForm.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.ContainerFileNameChanged);
                }

            }

            // Drawing is resumed whether or not anything moved, which mirrors the copy command.
            assetList.ResumeDrawing();
            this.assetList.EndUpdateRefresh(true);

            // Show back the normal curser.
            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }
    }
}
