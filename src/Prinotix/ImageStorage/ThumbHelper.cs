using Prinotix.IO;
using static Prinotix.IO.Shares;
using Prinotix.MaxBindings.Plugin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.ImageStorage
{
    /// <summary>
    /// Finds preview images for scene and job files and caches each result with a lifetime that
    /// depends on how reliably its folder is watched.
    /// </summary>
    public static class ThumbHelper
    {
        static readonly TimeSpan TtlHealthy = TimeSpan.FromMinutes(30);   // Local drive / healthy watch
        static readonly TimeSpan TtlUnknown = TimeSpan.FromSeconds(180);  // Watch health unknown
        static readonly TimeSpan TtlUnreliable = TimeSpan.FromSeconds(60);  // Unreliable watch

        // Matches the numeric suffix of a .mib render queue name, e.g. "job13.mib" -> "13".
        static readonly Regex _mibDigitsSuffix = new Regex(@"(\d+)\.mib$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        static readonly string[] _thumbExts = [".jpg", ".jpeg", ".png"];

        sealed class ThumbCacheEntry
        {
            public string Path;
            public long LastCheckUtc;   // Unix seconds
        }

        static readonly ConcurrentDictionary<string, ThumbCacheEntry> _thumbPathCache =
            new ConcurrentDictionary<string, ThumbCacheEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A change in a watched folder drops the cached entries under it, so the next lookup
        /// resolves again.
        /// </summary>
        static readonly WatchManager _watchManager = new(maxWatchers: 50, onDirectoryChanged: dir
            =>
        {
            UpdateCache([dir]);
        });

        /// <summary>
        /// Tries candidates in a fixed order and returns the first existing file; if none is found,
        /// or any error occurs, it returns filePath + ".jpg" even though that file may not exist.
        /// </summary>
        static string ResolveThumbPathSlow(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;

            try
            {
                // Some systems like "tyFlow" create a sequence(single image) thumbnail image.
                foreach (var ext in _thumbExts)
                {
                    var thumb = filePath + ext;
                    if (FileEx.Exists(thumb)) return thumb;
                }

                var pathWithoutExt = Path.ChangeExtension(filePath, null);
                foreach (var ext in _thumbExts)
                {
                    var thumb = pathWithoutExt + ext;
                    if (FileEx.Exists(thumb)) return thumb;
                }

                if (PluginManager.Proxy.IsProxyExtension(filePath, out var proxyExt))
                {
                    // For a proxy file, looks for the preview of the ".max" file with the same
                    // base name.
                    var mainFile = filePath.Remove(filePath.Length - proxyExt.Length) + ".max";
                    foreach (var ext in _thumbExts)
                    {
                        if (FileEx.Exists(mainFile + ext)) return mainFile + ext;
                    }

                    // .mib render queue jobs: first try the thumbnail written next to the
                    // job file itself, then fall back to any .bmp in the same directory
                    // that shares the job name's prefix.
                    if (string.Equals(proxyExt, ".mib", StringComparison.OrdinalIgnoreCase))
                    {
                        // The thumbnail keeps the full ".mib" name and appends ".bmp",
                        // e.g. "job874.mib" -> "job874.mib.bmp".
                        var directBmp = filePath + ".bmp";
                        if (FileEx.Exists(directBmp)) return directBmp;

                        var fileDir = AssetPath.GetDirectoryName(filePath);
                        if (!string.IsNullOrEmpty(fileDir))
                        {
                            var fileName = AssetPath.GetFileName(filePath);
                            var match = _mibDigitsSuffix.Match(fileName);
                            if (match.Success)
                            {
                                // Search with the name's prefix before the digits, e.g. "job*.bmp".
                                var searchPattern = $"{fileName.Substring(0, match.Groups[1].Index)}*.bmp";
                                foreach (var cand in Directory.EnumerateFiles(fileDir, searchPattern, SearchOption.TopDirectoryOnly))
                                {
                                    if (FileEx.Exists(cand)) return cand;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Silencing exception and returning fallback value.
            }

            return filePath + ".jpg";
        }

        /// <summary>
        /// Local drives always get the longest lifetime; other drives get theirs from the watch's
        /// health, with 180 seconds when health is unknown.
        /// </summary>
        static TimeSpan GetTtlForDirectory(string directory)
        {
            if (Drive.GetDriveType(directory) == Drive.Type.Local)
                return TtlHealthy;

            return _watchManager.GetAdaptiveTtlFor(directory) switch
            {
                WatchManager.WatchHealth.Healthy => TtlHealthy,
                WatchManager.WatchHealth.Unreliable => TtlUnreliable,
                _ => TtlUnknown,
            };
        }

        /// <summary>Drop every cached thumbnail under the given directories.</summary>
        public static void UpdateCache(string[] directories)
        {
            foreach (string dir in directories)
            {
                // A plain prefix match, so "C:\a" also drops entries under "C:\ab"; the key list
                // is copied first so entries can be removed while looping.
                foreach (var key in _thumbPathCache.Keys.Where(path => path.StartsWith(dir, StringComparison.OrdinalIgnoreCase)).ToList())
                    _thumbPathCache.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Returns the path to a thumbnail for <paramref name="filePath"/>, or
        /// <see cref="string.Empty"/> if the path is blank or its directory doesn't exist.
        /// Watches the directory so <see cref="UpdateCache(string[])"/>
        /// can invalidate its cached entries when it changes.
        /// </summary>
        public static string GetThumbFilePath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;    // Do not set 'no image' image.

            var dir = AssetPath.GetDirectoryName(filePath);
            if (!Directory.Exists(dir))
                return string.Empty;

            _watchManager.Watch(dir);

            var ttl = GetTtlForDirectory(dir);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // A hit is used only while it is younger than the folder's lifetime, e.g. 1800 seconds
            // on a local drive.
            if (_thumbPathCache.TryGetValue(filePath, out var entry)
                && now - entry.LastCheckUtc < (long)ttl.TotalSeconds)
            {
                return entry.Path;
            }

            // A miss fallback path is cached too, so a folder is not searched again until the
            // lifetime ends or it changes.
            var result = ResolveThumbPathSlow(filePath);
            var newEntry = new ThumbCacheEntry
            {
                Path = result,
                LastCheckUtc = now,
            };

            // GetOrAdd won't update an existing entry when its TTL
            // has expired, so refresh it in place.
            _thumbPathCache.AddOrUpdate(filePath, newEntry,
                (_, _) => newEntry);

            return result;
        }
    }
}
