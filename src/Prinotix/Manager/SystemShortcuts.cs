using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Prinotix.Configuration;
using Prinotix.Proxy;

namespace Prinotix.Manager
{
    /// <summary>The keys the user gave the customizable commands, kept in Shortcuts.xml of the settings folder.</summary>
    public sealed class SystemShortcuts
    {
        private readonly string _file;

        public SystemShortcuts(string settingsPath)
        {
            _file = Path.Combine(settingsPath ?? string.Empty, "Shortcuts.xml");
        }

        /// <summary>The stored shortcuts (none when the file is missing or unreadable).</summary>
        public List<Shortcut> GetShortcuts()
        {
            if (!File.Exists(_file))
                return new List<Shortcut>();
            try
            {
                using var stream = File.OpenRead(_file);
                return ((Shortcut[])new XmlSerializer(typeof(Shortcut[])).Deserialize(stream)).ToList();
            }
            catch (System.Exception ex)
            {
                Logging.Instance.Error(ex, _file);
                return new List<Shortcut>();
            }
        }

        /// <summary>The shortcuts replace the stored ones of the same commands; the others stay.</summary>
        public void UpdateShortcuts(IEnumerable<Shortcut> shortcuts)
        {
            var changed = shortcuts.Where(shortcut => !string.IsNullOrWhiteSpace(shortcut.Name)).ToList();
            var all = GetShortcuts().Where(stored => changed.All(shortcut => shortcut.Name != stored.Name)).Concat(changed).ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            using var stream = File.Create(_file);
            new XmlSerializer(typeof(Shortcut[])).Serialize(stream, all);
        }
    }
}
