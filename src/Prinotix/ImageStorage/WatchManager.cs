using System;
using System.Collections.Generic;
using System.IO;

namespace Prinotix.ImageStorage
{
    /// <summary>
    /// Watches up to a set number of folders and reports each change in one of them; a folder whose
    /// watcher failed or overflowed counts as unreliable, so its cached answers are kept shorter.
    /// </summary>
    public sealed class WatchManager
    {
        public enum WatchHealth
        {
            Unknown,
            Healthy,
            Unreliable
        }

        private readonly int _maxWatchers;
        private readonly Action<string> _onDirectoryChanged;
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, WatchHealth> _health = new(StringComparer.OrdinalIgnoreCase);

        public WatchManager(int maxWatchers, Action<string> onDirectoryChanged)
        {
            _maxWatchers = maxWatchers;
            _onDirectoryChanged = onDirectoryChanged;
        }

        /// <summary>
        /// Starts watching a folder unless it is watched already or the limit is reached.
        /// </summary>
        public void Watch(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                return;

            lock (_watchers)
            {
                if (_watchers.ContainsKey(directory) || _watchers.Count >= _maxWatchers)
                    return;

                try
                {
                    var watcher = new FileSystemWatcher(directory)
                    {
                        NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
                    };
                    FileSystemEventHandler changed = (s, e) => _onDirectoryChanged?.Invoke(directory);
                    watcher.Changed += changed;
                    watcher.Created += changed;
                    watcher.Deleted += changed;
                    watcher.Renamed += (s, e) => _onDirectoryChanged?.Invoke(directory);
                    watcher.Error += (s, e) =>
                    {
                        lock (_watchers)
                            _health[directory] = WatchHealth.Unreliable;
                        _onDirectoryChanged?.Invoke(directory);
                    };
                    watcher.EnableRaisingEvents = true;
                    _watchers[directory] = watcher;
                    _health[directory] = WatchHealth.Healthy;
                }
                catch (Exception)
                {
                    _health[directory] = WatchHealth.Unreliable;
                }
            }
        }

        /// <summary>
        /// The health of the folder's watch: Unknown when it is not watched.
        /// </summary>
        public WatchHealth GetAdaptiveTtlFor(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                return WatchHealth.Unknown;

            lock (_watchers)
                return _health.TryGetValue(directory, out var health) ? health : WatchHealth.Unknown;
        }
    }
}
