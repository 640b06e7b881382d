/*
 * Ties a menu item to an AbstractCommand so that the command, not the item, drives the caption,
 * visibility, enabled and checked state and the shortcut. AddCommand or UpdateCommand links the
 * two, syncs shortcut and image, registers the command and subscribes to its Changed event, and
 * each change then reruns Update. A click resolves a tree command target, sets it as shared state
 * only while the command executes and always resets it afterwards.
 */
namespace Prinotix.Manager.Commands
{
    using System;
    using System.Windows.Forms;

    public sealed class ToolStripMenuItemWithCommand : ToolStripMenuItem
    {
        #region Constructor

        public ToolStripMenuItemWithCommand()
            : base()
        {

        }

        #endregion

        #region Properties

        public AbstractCommand Command { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Only the first command is attached; later calls are ignored. To replace the command,
        /// call UpdateCommand directly.
        /// </summary>
        public void AddCommand(AbstractCommand command, bool register = false)
        {
            if (this.Command != null)
                return;

            command.SetParent(this);

            this.UpdateCommand(command, register);
        }

        public void UpdateCommand(AbstractCommand command, bool register = false)
        {
            this.Command = command;

            // A shortcut on the command wins over one on the item. Otherwise a shortcut set on the
            // item, for example Ctrl+T, is copied back to the command so both agree.
            if (command.ShortcutKeys != Keys.None)
            {
                this.ShortcutKeys = this.Command.ShortcutKeys;
            } else if (this.ShortcutKeys != Keys.None)
            {
                if (!command.ShortcutKeys.Equals(this.ShortcutKeys))
                {
                    command.ShortcutKeys = this.ShortcutKeys;
                }
            }

            if (this.Image == null && command.Image != null)
            {
                this.Image = command.Image;
            }

            // Registering also records the shortcut. Without registering, only a non-empty
            // shortcut is added to CommandManager.
            if (register)
            {
                CommandManager.Register(command, true);
            }
            else
            {
                if (command.ShortcutKeys != Keys.None)
                    CommandManager.AddShortcut(command, command.ShortcutKeys);
            }
            
            // Update has to run after Command is assigned, because it reads Command's properties.
            this.Update();

            this.Command.Changed += command_Changed;
        }

        private void Update()
        {
            if (!string.IsNullOrWhiteSpace(this.Command.Caption))
            { 
                this.Text = this.Command.Caption;
            }

            this.Visible = this.Command.Visible;
            // An invisible command never counts as enabled, even if its own Enabled is true.
            this.Enabled = this.Command.Enabled && this.Command.Visible;
            this.Checked = this.Command.Checked;
            // A shortcut the user switched off stays off the item (UpdateParentShortcut).
            this.ShortcutKeys = this.Command.ShortcutEnabled ? this.Command.ShortcutKeys : Keys.None;
            // The drop-down follows the item's enabled state, so submenus of a disabled item can't
            // be opened into.
            if (this.DropDown != null)
            {
                this.DropDown.Enabled = this.Enabled;
            }
        }

        override protected void OnClick(EventArgs e)
        {
            // Run the command, warning if there isn't one.
            if (Command != null)
            {
                // The target is chosen in this order: the active target first, then one pending on
                // the immediate owner strip, then one pending on the top-level strip when the item
                // sits in a nested submenu.
                TreeCommandTarget target =
                    TreeCommandTargetState.Current ??
                    TreeCommandTargetState.TakePending(this.Owner) ??
                    TreeCommandTargetState.TakePending(this.GetRootOwner());
                
                try
                {
                    if (this?.Owner is ContextMenuStrip contextMenuStrip)
                    {
                        // The context menu is closed before the command runs, so any dialog the
                        // command opens doesn't appear behind an open menu.
                        if (contextMenuStrip.AutoClose)
                        {
                            contextMenuStrip.Close();
                        }
                    }

                    TreeCommandTargetState.Set(target);
                    
                    Command.Execute();
                }
                finally
                {
                    // Resetting in finally keeps one click's target from leaking into later
                    // commands, even when Execute throws.
                    TreeCommandTargetState.Reset();
                }
            }
            else
            {
                Prinotix.Proxy.Logging.Instance.Warn(new NullReferenceException("_command. MenuItem: " + this?.ToString()));
                // Returning here skips base.OnClick, so the Click event isn't raised without a
                // command.
                return;
            }
            base.OnClick(e);
        }

        /// <summary>
        /// Climbs from a submenu's drop-down through each owner item's strip to the top-level
        /// strip. Example: third-level submenu, then second-level drop-down, then the context menu
        /// strip.
        /// </summary>
        private ToolStrip GetRootOwner()
        {
            ToolStrip owner = this.Owner;
            while (owner is ToolStripDropDown dropDown && dropDown.OwnerItem != null)
            {
                owner = dropDown.OwnerItem.Owner;
            }

            return owner;
        }

        void command_Changed(object sender, EventArgs e)
        {
            // Warning: don't call Update during construction, since it accesses
            // Command.
            this.Update();
        }

        /// <summary>
        /// Returning false means the item doesn't handle command keys itself. Shortcuts are
        /// recorded with CommandManager in UpdateCommand.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            return false;
        }

        #endregion
    }
}
