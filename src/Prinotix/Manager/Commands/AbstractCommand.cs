/*
 * Base class for menu commands: each subclass supplies Execute, while the base holds caption,
 * enabled, visible, checked and shortcut-key state and raises Changed when one of those values
 * actually changes. The menu item given through SetParent is what UpdateParentShortcut adjusts,
 * using the shortcut list kept by CommandManager. Subclasses raise RunCommand and CompleteCommand
 * around their work, with optional data in CommandEventArgs. A protected Message holds a caption
 * and text that DisplayMessage shows only while the command is disabled.
 */
namespace Prinotix.Manager.Commands
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using static Prinotix.Product;

    public abstract class AbstractCommand
    {
        private string _caption;
        private bool _enabled;
        private bool _visible;
        private Keys _shortcutKeys;
        private bool _checked;

        /// <summary>
        /// abstract function
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Resolved once in the constructor from the plugin passed in; CommandManager builds its
        /// registry keys from this context's Plugin.
        /// </summary>
        protected internal PluginContext PluginContext { get; private set; }


        /// <summary>
        /// Starts true and changes only in UpdateParentShortcut, which copies the Enabled flag of
        /// the matching customizable shortcut.
        /// </summary>
        public bool ShortcutEnabled { get; private set; } = true;

        /// <summary>
        /// A new command starts visible and enabled; caption, checked state and shortcut keys keep
        /// their defaults and raise no Changed event.
        /// </summary>
        protected AbstractCommand(Plugin plugin)
        {
            PluginContext = PluginContext.Get(plugin);
            _visible = true;
            _enabled = true;
        }

        /// <summary>
        /// ToolStripMenuItemEntity object reference. If this property have not any changes, return the a null referenece.
        /// </summary>
        public ToolStripMenuItem Parent { get; private set; }

        public virtual Control Subject { get; set; }

        /// <summary>
        /// command name. this value was defined when object initialize. action command could control with this name.
        /// </summary>
        public CommandNames Name { get; protected set; }

        /// <summary>
        /// menu caption. 
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
            protected set
            {
                // Equal values return early so Changed fires only on a real change; the other
                // setters use the same guard.
                if (_caption == value)
                    return;

                _caption = value;
                OnChange();
            }
        }

        /// <summary>
        /// Enable the ToolStripMenuItemEntity object.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                OnChange();
            }
        }

        /// <summary>
        /// Visible the ToolStripMenuItemEntity object.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            protected set
            {
                // Info is reset on every set, before the equality check, so even assigning the
                // current visibility drops any message that DisplayMessage would show.
                Info = default(Message);
                if (_visible == value)
                    return;

                _visible = value;
                OnChange();
            }
        }

        /// <summary>
        /// Passed check that this menu item.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }
            protected set
            {
                if (_checked == value)
                    return;

                _checked = value;
                OnChange();
            }
        }

        /// <summary>
        /// Does nothing for a command without shortcut keys. Otherwise it looks for the first
        /// customizable shortcut named after this command, and only a match by name updates state:
        /// ShortcutEnabled follows that shortcut, and a set menu item gets the command's keys or
        /// Keys.None, with the shortcut text shown or hidden to match.
        /// CommandManager.UpdateShortcut calls this after an entry is edited.
        /// </summary>
        protected internal void UpdateParentShortcut()
        {

            if (ShortcutKeys == Keys.None) return;

            var shortcut = CommandManager.Shortcuts.FirstOrDefault(sh => sh.Customizable && sh.Name == Name.ToString());
            if (shortcut.Name == Name.ToString()) {
                ShortcutEnabled = shortcut.Enabled;
                if (Parent != null) {
                    if (shortcut.Enabled) Parent.ShortcutKeys = ShortcutKeys;
                    else Parent.ShortcutKeys = Keys.None;
                    Parent.ShowShortcutKeys = shortcut.Enabled;
                }
            }
        }

        /// <summary>
        /// Shortcut keys for command.
        /// </summary>
        public Keys ShortcutKeys
        {
            get
            {
                return _shortcutKeys;
            }
            set
            {
                if (_shortcutKeys == value)
                    return;

                _shortcutKeys = value;
                OnChange();
            }
        }

        /// <summary>
        /// Set by subclasses to give the caption and text that DisplayMessage shows while the
        /// command is disabled.
        /// </summary>
        protected Message Info { get; set; }

        public Image Image { get; set; }

        #region Event Region

        public event EventHandler Changed;

        public event EventHandler<CommandEventArgs> RunCommand;

        public event EventHandler<CommandEventArgs> CompleteCommand;

        #endregion

        #region Private Member Functions

        private void OnChange()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        protected void OnRunCommand(object data = null)
        {
            if (RunCommand != null) {
                var args = new CommandEventArgs(data);
                RunCommand(this, args);
            }
        }

        protected void OnCompleteCommand(object data = null)
        {
            if (CompleteCommand != null) {
                var args = new CommandEventArgs(data);
                CompleteCommand(this, args);
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Shows nothing while the command is enabled or when Info has a blank caption; otherwise
        /// it opens an OK box with the asterisk icon, owned by parent.
        /// </summary>
        public void DisplayMessage(Control parent)
        {
            if (Enabled || string.IsNullOrWhiteSpace(Info.Caption)) return;
            MessageBox.Show(parent, Info.Info, Info.Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

        /// <summary>
        /// As a struct, default(Message) has both fields null, which DisplayMessage treats as no
        /// message.
        /// </summary>
        protected struct Message
        {
            public string Caption;
            public string Info;

            public Message(string caption, string info)
            {
                Caption = caption;
                Info = info;
            }

            public void Clear()
            {
                Caption = null;
                Info = null;
            }
        }

        #endregion

        #region Protected Static Functions

        protected static int GetNumSelectedNodesFromScene()
        {
            return MaxExplorerBindings.ExplorerUtilities.GetSelectedNodesFromScene().Length;
        }

        #endregion
        public virtual void UpdateState(bool fastLook = false)
        {

        }
        /// <summary>
        /// Only stores the menu item. UpdateParentShortcut later sets its keys, and
        /// CommandManager.AddShortcut falls back to its text for a shortcut description.
        /// </summary>
        public void SetParent(ToolStripMenuItem toolStripMenuItem)
        {
            Parent = toolStripMenuItem;
        }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }
}
