/*
 * Keeps a process-wide registry of commands and a list of keyboard shortcuts. Commands are keyed
 * by the plugin's text followed by the command name, so two plugins can register the same name,
 * and Clear removes a plugin's commands by that prefix. Registering a command with shortcut keys
 * also adds a shortcut entry named after it, unless that name is already listed. UpdateShortcut
 * replaces an entry and makes the commands with that name refresh their menu items. The command
 * dictionary is created on first use and dropped when disposing a plugin leaves it empty.
 */
namespace Prinotix.Manager.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using static Prinotix.Product;
    using Prinotix.Proxy;

    using WinForm = System.Windows.Forms;

    public static class CommandManager
    {
        private static Dictionary<string, AbstractCommand> _commands;
        private static readonly List<Shortcut> _shortcuts = [];

        public static event EventHandler OnRegister;

        public static IEnumerable<Shortcut> Shortcuts { get { return _shortcuts; } }

        public static bool AddShortcut(Shortcut shortcut)
        {
            // Rejects a blank name or a key that an existing entry already uses; a found entry
            // with a null Name counts as no match.
            if (string.IsNullOrWhiteSpace(shortcut.Name)) return false;
            var foundShortcut = _shortcuts.FirstOrDefault(comm => comm.Key == shortcut.Key);
            if (foundShortcut.Name == null) {
                _shortcuts.Add(shortcut);
                return true;
            }
            return false;
        }

        public static bool AddShortcut(AbstractCommand command, WinForm.Keys key)
        {
            if (command.Name == CommandNames.None) return false;
            var commandName = command.Name.ToString();

            // This overload checks for duplicates by name rather than by key, so two entries may
            // share a key. The description is the attribute's text, else the menu item's text,
            // else the name's description; Customizable needs the attribute with its Customizable
            // flag set.
            var foundShortcut = _shortcuts.FirstOrDefault(comm => comm.Name == commandName);
            if (foundShortcut.Name == null) {
                var shortcutAttribute = command.Name.GetAttribute<CustomizeShortcutAttribute>();
                var text = shortcutAttribute?.Text;
                if (string.IsNullOrWhiteSpace(text)) {
                    text = command.Parent != null ? command.Parent.Text : command.Name.GetDescription();
                }
                var shortcut = new Shortcut() {
                    Name = commandName,
                    Description = text,
                    Key = key,
                    Customizable = shortcutAttribute != null && shortcutAttribute.Customizable,
                    Enabled = true,
                };
                _shortcuts.Add(shortcut);
                return true;
            }
            return false;
        }

        public static void UpdateShortcut(Shortcut shortcut)
        {
            // IndexOf locates the entry through the type's equality, so a shortcut that is not in
            // the list changes nothing.
            var index = _shortcuts.IndexOf(shortcut);
            if (index >= 0 && index < _shortcuts.Count)
            {
                _shortcuts[index] = shortcut;
                // The commands of that name follow it at once (their menu items' keys).
                foreach (var command in Commands.Values.Where(command => command.Name.ToString() == shortcut.Name))
                    command.UpdateParentShortcut();
            }
        }

        public static bool IsCustomizable(WinForm.Keys key)
        {
            return _shortcuts.FirstOrDefault(comm => comm.Key == key).Customizable;
        }

        public static AbstractCommand[] GetCommandsByShortcut(WinForm.Keys key)
        {
            // Keys.None returns null rather than an empty array; any other key returns every
            // registered command currently set to it.
            if (key == WinForm.Keys.None) return null;
            return (from comm in Commands where comm.Value.ShortcutKeys == key select comm.Value).ToArray();
        }

        public static void Register(AbstractCommand command, bool update)
        {
            // Same key format that GetCommand and Clear use, the plugin's text directly followed
            // by the command name.
            string name = command.PluginContext.Plugin + command.Name.ToString();

            if (command.ShortcutKeys != WinForm.Keys.None) {
                AddShortcut(command, command.ShortcutKeys);
            }

            // With update, an earlier command under the same key is replaced; otherwise a
            // duplicate is only logged and the first stays. OnRegister fires only when a command
            // is added.
            if (update) {
                Commands.Remove(name);
            }
            if (!Commands.ContainsKey(name)) {
                Commands.Add(name, command);
                OnRegister?.Invoke(command, EventArgs.Empty);
            } else {
                Logging.Instance.Debug("Commands.ContainsKey(name): " + name);
            }
        }

        public static void Dispose(Plugin plugin)
        {
            Clear(plugin);
            if (_commands != null && _commands.Count == 0) {
                _commands = null;
            }
        }

        public static AbstractCommand GetCommand(Plugin plugin, CommandNames name)
        {
            string key = plugin + name.ToString();
            if (Commands != null && Commands.ContainsKey(key)) {
                return Commands[key];
            }
            return null;
        }

        private static Dictionary<string, AbstractCommand> Commands
        {
            get
            {
                _commands ??= [];
                return _commands;
            }
        }

        /// <summary>
        /// Keys are collected first because removing from a dictionary while enumerating it throws;
        /// StartsWith matches any key that begins with the plugin text.
        /// </summary>
        private static void Clear(Plugin plugin)
        {
            if (_commands == null) {
                return;
            }

            var items = new List<string>();
            foreach (var comm in _commands) {
                if (comm.Key.StartsWith(plugin.ToString())) {
                    items.Add(comm.Key);
                }
            }
            foreach (var item in items) {
                _commands.Remove(item);
            }
        }
    }
}
