/*
 * F5 command that refreshes whatever list the main form shows. An asset list is refreshed through
 * the asset utility with a file-added-or-deleted notification, and any other list by refreshing
 * the current folder. The caption switches with the list type.
 */
using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.MaxBindings;

namespace Prinotix.Manager.Commands
{
    internal class RefreshList : AbstractCommand
    {
        public RefreshList(MainFormBase form)
            : base(form.Plugin)
        {
            MainForm = form;
            ShortcutKeys = Keys.F5;
        }

        public override void Execute()
        {
            // The caption is updated first, so it matches the kind of list being refreshed.
            UpdateState();
            if (MainForm == null)
                return;

            // The asset branch returns early, so the folder refresh below runs only for non-asset
            // lists.
            if (MainForm.CurrentList is AssetListView)
            {
                MainForm.AssetUtility.Refresh(true, NotificationCode.NotifyFileAddedOrDeleted);
                return;
            }
            MainForm.RefreshFolder(false);
        }

        public override void UpdateState()
        {
            if (MainForm.CurrentList is AssetListView)
            {
                Caption = "刷新资源";
            }
            else
            {
                Caption = "刷新";
            }
            Enabled = true;
            Visible = true;
        }

        protected MainFormBase MainForm { get; private set; }
    }
}
