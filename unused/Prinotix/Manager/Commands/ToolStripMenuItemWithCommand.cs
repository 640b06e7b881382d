using System;
using System.Windows.Forms;
using Prinotix.Proxy;
using Prinotix.Tools;

namespace Prinotix.Manager.Commands
{
	/// <summary>
	/// Derived from the .NET <c>ToolStripMenuItem</c> class; a menu item
	/// that is driven by an associated command.
	/// </summary>
	public sealed class ToolStripMenuItemWithCommand : ToolStripMenuItem
	{
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public ToolStripMenuItemWithCommand()
		{
		}

		/// <summary>
		/// Association a <see cref="Command"/> to this menu item.
		/// <para>将命令与此菜单项关联。</para>
		/// </summary>
		public void AddCommand(AbstractCommand command, bool register = false)
		{
			// A menu item binds to one command only; any later call is ignored.
			if (Command != null)
				return;

			Command = command;
			// The command's own shortcut wins over the item's. When the command has none, the
			// item's shortcut is copied back into the command, so both end up with the same keys.
			if (command.ShortcutKeys != Keys.None)
				ShortcutKeys = Command.ShortcutKeys;
			else if (ShortcutKeys != Keys.None)
				if (!command.ShortcutKeys.Equals(ShortcutKeys))
					command.ShortcutKeys = ShortcutKeys;

			if (Image == null && command.Image != null)
				Image = command.Image;
			// Only registered commands can be reached through the CommandManager, for example by
			// shortcut.
			if (register)
				CommandManager.Register(command);

			Update();
			// From here on, any change to the command updates the item's text, visibility, enabled
			// state, check mark and shortcut.
			command.Changed += command_Changed;
		}

		/// <summary>
		/// <inheritdoc cref="AddCommand(AbstractCommand,bool)"/>
		/// </summary>
		public void AddCommand(AbstractCommand command, string text)
		{
			// Text is set after AddCommand because Update would otherwise replace it with the
			// command's caption.
			AddCommand(command);
			Text = text;
		}

		/// <summary>
		/// <c>Gets</c> the associated <see cref="AbstractCommand"/>.
		/// <para>获取关联的 <see cref="AbstractCommand"/>。</para>
		/// </summary>
		public AbstractCommand Command { get; private set; }

		/// <summary>
		/// <c>Update</c> the <see cref="ToolStripMenuItemWithCommand"/> state.
		/// <para>更新菜单项状态。</para>
		/// </summary>
		private void Update()
		{
			if (!String.IsNullOrEmpty(Command.Caption))
				Text = Command.Caption;
			Visible = Command.Visible;
			// A hidden command is also disabled, so its shortcut cannot fire.
			Enabled = Command.Enabled && Command.Visible;
			Checked = Command.Checked;
			ShortcutKeys = Command.ShortcutKeys;
			if (DropDown != null)
				DropDown.Enabled = Enabled;
		}

		/// <summary>
		/// <inheritdoc cref="ToolStripItem.OnClick"/>
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (Command == null)
			{
				Logging.Instance.Warn(new NullReferenceException("_command. MenuItem: " + this));
				return;
			}
			Command.Execute();

			var editCommand = Command as EditCommand;
			// Edit commands clear the shared focused node after running, so the next command does
			// not pick up a stale target.
			if (editCommand?.Subject != null)
			{
				EditCommand.SetFocusedNode(null);
			}
			base.OnClick(e);
		}

		private void command_Changed(object sender, EventArgs e)
		{
			Update();
		}
	}
}
