/*
 * F5 command that refreshes whatever the main form is showing. Asset lists go through
 * AssetUtility.Refresh, tagged as a click-triggered refresh; other lists reload the current
 * folder. The caption switches between the two resource strings to match.
 */
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxBindings;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    internal class RefreshList : AbstractCommand
    {
        protected MainFormBase MainForm { get; }

        public RefreshList(MainFormBase form)
            : base(form.Plugin)
        {
            MainForm = form;
            Name = CommandNames.Refresh_List;
            ShortcutKeys = Keys.F5;
        }

        public override void Execute()
        {
            UpdateState();
            if (MainForm == null)
            {
                return;
            }

            // Asset lists return right after their refresh, so the folder reload only runs for
            // other list types.
            if (MainForm.CurrentList is AssetListView)
            {
                MainForm.AssetUtility.Refresh(true, NotificationCode.RefreshByClick);
                return;
            }
            MainForm.RefreshFolder(false, false);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (MainForm.CurrentList is AssetListView)
            {
                Caption = Resources.Commands_RefreshAssets;
            }
            else
            {
                Caption = Resources.Commands_Refresh;
            }
            // Always enabled and visible; only the caption depends on the current list.
            Enabled = true;
            Visible = true;
        }
    }
}
