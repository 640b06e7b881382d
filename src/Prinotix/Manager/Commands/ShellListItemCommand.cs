using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Base class for commands that target a shell list view.
    /// </summary>
    abstract class ShellListItemCommand : EditCommand
    {
        #region / / / / / / / / / / Properties / / / / / / / / /

        /// <summary>
        /// A current tree command target takes precedence over the constructor's list; a non-shell
        /// source control yields null.
        /// </summary>
        protected ShellListView ListView
        {
            get
            {
                var targetState = TreeCommandTargetState.Current;
                return targetState != null ? targetState.SourceControl as ShellListView : Subject as ShellListView;
            }
        }
        #endregion Properties

        #region / / / / / / / / / / Constructors / / / / / / / / /
        /// <summary>
        /// Initializes a new instance of the ShellListItemCommand class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        protected ShellListItemCommand(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
        }
        #endregion Constructors

        #region / / / / / / / / / / Interface implementations / / / / / / / / /

        /// <summary>
        /// Default rule: enabled when a list exists and something is selected.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable();
        }
        #endregion Interface implementations

        #region / / / / / / / / / / Methods / / / / / / / / /

        protected virtual bool IsEnable()
        {
            var listView = this.ListView;
            return listView != null && listView.SelectedIndices.Count > 0;
        }
        #endregion Methods
    }
}
