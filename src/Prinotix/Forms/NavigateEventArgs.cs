using Prinotix.Extensions;

using System;



using System.Drawing.Drawing2D;

using System.Drawing.Text;



using System.Windows.Forms;



using Prinotix.Forms.ShellControls;



namespace Prinotix.Forms

{
    /// <summary>

    /// Navigate event args

    /// </summary>

    public class NavigateEventArgs : EventArgs

    {

        /// <summary>

        /// Node

        /// </summary>

        public readonly ShellTreeNode Node;



        /// <summary>

        /// Navigate event args

        /// </summary>

        /// <param name="node">The node</param>

        public NavigateEventArgs(ShellTreeNode node) 

            => Node = node;

    }

}
