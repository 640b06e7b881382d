using Prinotix.Manager.ShellControls;
using System;
using System.Collections.Generic;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// Carries folder nodes that were added during lazy folder loading.
    /// </summary>
    public sealed class FolderNodesAddedEventArgs : EventArgs
    {
        /// <summary>
        /// The list is stored as passed, not copied, and null is not rejected.
        /// </summary>
        public FolderNodesAddedEventArgs(IReadOnlyList<FolderBase> nodes)
        {
            this.Nodes = nodes;
        }

        public IReadOnlyList<FolderBase> Nodes
        {
            get;
        }
    }
}
