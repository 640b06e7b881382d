/*
 * A tree or list command. ArchivePath picks the archive from whichever control the command was
 * built for. UpdateState shows and enables the command only when that path is an archive. Execute
 * extracts it through ArchiveHelper with the configured target and policy, calling AskOverwrite on
 * each clash, and then reloads the view that holds the result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO.Shell;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>
    /// Extracts the chosen archive (the tree's focused node or the list's selected file) into the
    /// folder the merge options name for extracted archives, then shows the folder's new content.
    /// </summary>
    internal sealed class ExtractArchive : EditCommand
    {
        public ExtractArchive(Plugin plugin, TreeviewAsset treeView) : base(plugin, treeView, CommandNames.ExplorerGroupUnZip)
        {
            Caption = Resources.EditCommand_ExtractCaption;
        }

        public ExtractArchive(Plugin plugin, ShellListView listView) : base(plugin, listView, CommandNames.ExplorerGroupUnZip)
        {
            Caption = Resources.EditCommand_ExtractCaption;
        }

        /// <summary>
        /// The list side needs exactly one selected item; with none or several there is no archive,
        /// so the command is hidden.
        /// </summary>
        private string ArchivePath => TargetControl switch
        {
            TreeView => GetFocusedNode()?.NodeShell?.ParsingName,
            ShellListView listView when listView.SelectedIndices.Count == 1 => listView.GetSelectedItem(0)?.Name,
            _ => null
        };

        public override void UpdateState(bool fastLook = false)
        {
            Visible = Enabled = ArchiveHelper.IsArchive(ArchivePath);
        }

        public override void Execute()
        {
            string archive = ArchivePath;
            // The selection can change between UpdateState and Execute, so the path is checked
            // again here.
            if (!ArchiveHelper.IsArchive(archive))
                return;

            string target = Paths.GetArchiveExtractPath(PluginContext.Config.MergeOptions.ExtractArchivePath, archive);
            // The policy is passed by ref, so a choice made in AskOverwrite can change it for the
            // rest of this extraction.
            ExtractPolicy policy = PluginContext.Config.MergeOptions.ExtractArchivePolicy;
            int count = 0;
            var files = new List<string>();
            bool extracted = ArchiveHelper.ExtractArchive(archive, null, target, ref count, ref files, ref policy, AskOverwrite);
            // A run that reports failure but still wrote some files counts as partial, not failed,
            // so no error box is shown for it.
            if (!extracted && files.Count == 0)
            {
                MessageBox.Show(TargetControl?.FindForm(), Resources.TreeViewMethods_ExtractionErrorMessage, Resources.TreeViewMethods_ExtractionFailedCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // For the tree, the focused node's parent is reloaded, since the extracted folder
            // appears beside the archive. For the list, the current folder is opened again with
            // reload flags so the new entries are read.
            if (TargetControl is TreeView && GetFocusedNode() is ShellTreeNode node)
                (node.Parent as ShellTreeNode)?.UpdateNodes(true);
            else if (TargetControl is ShellListView listView && listView.CurrentNode is FolderBase folder)
                listView.Navigate(folder, true, true);
        }

        /// <summary>A file of the archive is there already: Yes overwrites it and the next ones, No keeps them, Cancel stops.</summary>
        private void AskOverwrite(ArchiveHelper.ExtractionDecision decision)
        {
            switch (MessageBox.Show(TargetControl?.FindForm(), decision.Path, Resources.EditCommand_ExtractCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    decision.Overwrite(true);
                    break;
                case DialogResult.No:
                    decision.Skip(true);
                    break;
                // Closing the box counts as Cancel, so it also stops the extraction.
                default:
                    decision.Cancel();
                    break;
            }
        }
    }
}
