/*
 * Carries the node being left, the targeted history entry and whether the move goes backward, as
 * read-only fields set once by the constructor.
 */
using System;

namespace Prinotix.Manager.Settings
{
    public class HistoryEventArgs : EventArgs
    {
        public readonly Prinotix.Forms.ShellControls.ShellTreeNode CurrentNode;
        public readonly History.PathInfo TargetPath;
        public readonly bool NavigateBack;

        public HistoryEventArgs(Prinotix.Forms.ShellControls.ShellTreeNode currentNode, History.PathInfo targetPath, bool navigateBack)
        {
            CurrentNode = currentNode;
            TargetPath = targetPath;
            NavigateBack = navigateBack;
        }
    }
}
