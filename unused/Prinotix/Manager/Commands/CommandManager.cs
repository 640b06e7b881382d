/*
 * Keeps one shared registry of commands, keyed by the plugin's text followed by the command name,
 * so a plugin's command for a given name can be looked up later. Register adds a command only when
 * its key is new and then raises OnRegister. GetCommand builds the same key to find it. Dispose
 * removes every entry whose key starts with the plugin's text and drops the dictionary once it is
 * empty. The Commands property creates a new dictionary on the next use. The static state is
 * shared by all callers and has no locking.
 */
using System;
using System.Collections.Generic;
using Prinotix.Manager.Assets;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    public static class CommandManager
    {
        #region Fields

        /// <summary>
        /// Null until first read through Commands, and set back to null by Dispose when it ends up
        /// empty.
        /// </summary>
        private static Dictionary<string, AbstractCommand> _commands;

        #endregion

        public static event EventHandler OnRegister;

        #region Private Prpperties

        /// <summary>
        /// Creates the dictionary on demand, so Register and GetCommand work even after Dispose has
        /// nulled it.
        /// </summary>
        private static Dictionary<string, AbstractCommand> Commands
        {
            get
            {
                if (_commands == null)
                {
                    _commands = new Dictionary<string, AbstractCommand>();
                }
                return _commands;
            }
        }

        #endregion

        #region Public Methods

        public static void Register(AbstractCommand command)
        {
            // The key is the plugin's string form directly followed by the name text; GetCommand
            // must build it the same way or lookups miss.
            var key = command.CommonProperties.Plugin + command.Name.ToString();
            // A duplicate key is ignored: the first registered command stays and no event is
            // raised.
            if (!Commands.ContainsKey(key))
            {
                Commands.Add(key, command);
                if (OnRegister != null)
                {
                    // The registered command, not the manager, is passed as sender.
                    OnRegister(command, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Private Methods

        private static void Clear(Plugin plugin)
        {
            if (_commands == null)
                return;
            // Matching keys are gathered first, because removing entries from a Dictionary while
            // enumerating it throws.
            var keys = new List<string>();
            foreach (var item in _commands)
            {
                if (item.Key.StartsWith(plugin.ToString()))
                {
                    keys.Add(item.Key);
                }
            }
            foreach (var key in keys)
            {
                _commands.Remove(key);
            }
        }

        #endregion

        #region Public Methods

        public static void Dispose(Plugin plugin)
        {
            Clear(plugin);
            // For example, if the dictionary held entries for two plugins and one is disposed, the
            // other's entries remain and the dictionary is kept; once it is empty it is released.
            if (_commands != null && _commands.Count == 0)
                _commands = null;
        }

        public static AbstractCommand GetCommand(Plugin plugin, CommandNames name)
        {
            var key = plugin + name.ToString();
            if (Commands != null && Commands.ContainsKey(key))
            {
                return Commands[key];
            }
            return null;
        }

        #endregion
    }
}
