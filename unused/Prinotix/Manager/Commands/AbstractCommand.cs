/*
 * Base of menu commands: it holds the displayed state (caption, enabled, visible, checked,
 * shortcut, image) and raises Changed when a setter alters it, so bound menu items can follow.
 * Subclasses set Name and that state, recompute it in UpdateState, and do their work in Execute. A
 * disabled command can carry an Info message that DisplayMessage shows to explain why it cannot
 * run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Prinotix.Manager.Settings;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    public abstract class AbstractCommand
    {
        private string _caption;
        private bool _enabled;
        private bool _visible;
        private Keys _shortcutKeys;
        private bool _checked;

        public abstract void Execute();

        protected internal CommonProperties CommonProperties { get; private set; }

        /// <summary>
        /// Commands start visible and enabled; Checked starts false and Caption null.
        /// </summary>
        protected AbstractCommand(Plugin plugin)
        {
            CommonProperties = CommonProperties.GetProperty(plugin);
            _visible = true;
            _enabled = true;
        }

        public CommandNames Name { get; protected set; }

        public string Caption
        {
            get { return _caption; }
            protected set
            {
                // Unlike the other setters, Caption raises Changed even when the text is the same.
                _caption = value;
                OnChange();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                OnChange();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            protected set
            {
                // Every call, even one with the current value, wipes the explanation message
                // before the equality check.
                Info = default(Message);
                if (_visible == value)
                    return;
                _visible = value;
                OnChange();
            }
        }

        public bool Checked
        {
            get { return _checked; }
            protected set
            {
                if (_checked == value)
                    return;
                _checked = value;
                OnChange();
            }
        }

        public Keys ShortcutKeys
        {
            get { return _shortcutKeys; }
            protected internal set
            {
                if (_shortcutKeys == value)
                    return;
                _shortcutKeys = value;
                OnChange();
            }
        }

        protected Message Info { get; set; }

        public Image Image { get; set; }

        public event EventHandler Changed;

        private void OnChange()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        public void DisplayMessage(Control parent)
        {
            // Nothing is shown for an enabled command or for one whose message has no caption.
            if (Enabled || string.IsNullOrEmpty(Info.Caption))
                return;
            MessageBox.Show(parent, Info.Info, Info.Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        protected static int GetNumSelectedNodesFromScene()
        {
            // Counts the nodes currently selected in the scene.
            return MaxExplorerBindings.ExplorerUtilities.GetSelectedNodesFromScene().Length;
        }

        /// <summary>
        /// The default does nothing, so the state set in the constructor stays in place.
        /// </summary>
        public virtual void UpdateState()
        {
        }

        /// <summary>
        /// By default the sender is ignored and the parameterless Execute runs.
        /// </summary>
        public virtual void Execute(Control sender)
        {
            Execute();
        }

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
    }
}
