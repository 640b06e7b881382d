/*
 * Base for commands that act on a list view. The target list comes from the current tree command
 * target when one is set, and otherwise from the list given at construction. The owning main form
 * is found lazily from that list. By default a command is enabled when the resolved list has a
 * selection and label editing is off. Subclasses override UpdateState or IsEnable, and
 * Execute(ListViewBase) ignores its argument and calls the parameterless Execute.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.Assets;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Define list item command.
    /// </summary>
    abstract class ListItemCommand : AbstractCommand
    {
        #region / / / / / / / / / / / / / / / / / / Fields/Property

        /// <summary>
        /// Indicate the default list view.
        /// </summary>
        private ListViewBase _defaultList;

        /// <summary>
        /// Indicate the main form.
        /// </summary>
        private IMainForm _form;

        protected virtual ListViewBase ListView
        {
            get
            {
                TreeCommandTarget targetState = TreeCommandTargetState.Current;
                // When a current target exists, its SourceControl wins; if that control is not a
                // ListViewBase the result is null, not the default list.
                return targetState == null ? this._defaultList : targetState.SourceControl as ListViewBase;
            }
        }

        protected ShellListView shellList
        {
            get { return this.ListView as ShellListView; }
        }

        protected AssetListView assetList
        {
            get { return this.ListView as AssetListView; }
        }

        public override Control Subject
        {
            get { return this._defaultList; }
            // The setter casts directly, so assigning a control that is not a ListViewBase throws
            // InvalidCastException.
            set { this._defaultList = (ListViewBase)value; }
        }

        protected IMainForm MainForm
        {
            get
            {
                // The form is looked up on first use and cached. A null lookup, meaning no form or
                // a form that is not IMainForm, is retried on the next access. A found form is
                // kept even if ListView later resolves to another list.
                if (this._form == null && this.ListView != null)
                {
                    this._form = this.ListView.FindForm() as IMainForm;
                }
                return this._form;
            }
        }
        #endregion / / / / / / / / / Fields/Property

        #region / / / / / / / / / / / / / / / / / / Constructor

        /// <summary>
        /// Represent a group command.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        protected ListItemCommand(Plugin plugin, ListViewBase listView)
            : base(plugin)
        {
            this._defaultList = listView;
        }

        #endregion / / / / / / / / / Constructor

        #region / / / / / / / / / / / / / / / / / / Methods

        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable();
        }

        /// <summary>
        /// The argument is not used; the target still comes from the ListView property.
        /// </summary>
        public virtual void Execute(ListViewBase listView)
        {
            this.Execute();
        }

        protected virtual bool IsEnable()
        {
            var listView = this.ListView;
            // A list with LabelEdit turned on never enables the command through this default rule.
            return (listView != null && listView.SelectedIndices.Count > 0 && listView.LabelEdit == false);
        }

        #endregion / / / / / / / / / Methods
    }
}
