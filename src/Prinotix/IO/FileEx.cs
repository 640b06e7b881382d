/*
 * Checks whether file paths are reachable before touching them, and wraps delete and copy so that
 * illegal paths, missing sources and exceptions are silently ignored. Exists goes through
 * IsPathReady, which tests local paths directly and sends network and mapped paths through
 * CheckNetworkPath and IsDriveReady. IsDriveReady probes a drive root on a background task with a
 * six-second limit. It records results in two shared lists: servers that answered, which are only
 * ever added to, and roots that did not, which are cleared by the first check made more than two
 * minutes after the last probe.
 */
using Prinotix.Classes.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Prinotix.IO
{
    public static class FileEx
    {
        /// <summary>
        /// Drive roots whose probe failed or timed out; IsDriveReady answers false for them without
        /// probing again until the list is cleared.
        /// </summary>
        static readonly ThreadSafeList<string> missingPaths = new ThreadSafeList<string>();
        /// <summary>
        /// Server names, or mapped drive roots, whose probe succeeded; entries are only added, so a
        /// server that once answered is treated as ready from then on.
        /// </summary>
        static volatile ThreadSafeList<string> validServers = new ThreadSafeList<string>();
        static readonly object _lockObject = new object();

        /// <summary>
        /// Does nothing for an illegal or absent path, and swallows any exception from the delete,
        /// so callers get no signal of failure.
        /// </summary>
        public static void Delete(string file)
        {
            if (!AssetPath.IsLegalPath(file)) return;
            if (!AssetFile.Exists(file)) return;

            try
            {
                AssetFile.Delete(file);
            }
            catch { /* ignored */ }
        }

        /// <summary>
        /// Only the source path is checked; targetFile is passed through as given, and any
        /// exception from the copy is swallowed.
        /// </summary>
        public static void Copy(string file, string targetFile, bool overwrite)
        {
            if (!AssetPath.IsLegalPath(file)) return;
            if (!AssetFile.Exists(file)) return;

            try
            {
                AssetFile.Copy(file, targetFile, overwrite);
            }
            catch { /* ignored */ }
        }

        /// <summary>
        /// A file counts as existing only if its path is ready first, so network paths pass the
        /// cached, time-limited reachability check before AssetFile.Exists is called.
        /// </summary>
        public static bool Exists(string file) => IsPathReady(file) && AssetFile.Exists(file);

        public static bool IsPathReady(string path)
        {
            // Relative paths are rejected outright, since they cannot be classified as local or
            // network.
            if (!AssetPath.IsLegalPath(path) || !AssetPath.IsPathRooted(path))
                return false;

            // Local paths are judged by whether the containing directory exists; the file itself
            // need not exist.
            if (Shares.IsPathOnLocal(path))
            {
                if (!AssetPath.IsValidPath(path))
                    return false;

                return AssetDirectory.Exists(AssetPath.GetDirectoryName(path));
            }

            return CheckNetworkPath(path);
        }

        private static bool IsNetworkPath(string path) => path.StartsWith($"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}");

        static bool CheckNetworkPath(string path)
        {
            try
            {
                // A mapped drive is probed by its root, so the root string also serves as the
                // server name stored in validServers.
                if (Shares.IsMappedPath(path))
                    return IsDriveReady(AssetPath.GetPathRoot(path), path);

                // For a UNC path such as \\srv\share\a.txt the Uri host is srv; a path that yields
                // no host gives false, and a path Uri cannot parse lands in the catch and also
                // gives false.
                Uri uri = new Uri(path);
                string serverName = uri.Host;

                if (string.IsNullOrWhiteSpace(serverName))
                    return false;

                // Paths naming this machine's own host, or lying under a known share or mapping,
                // skip the probe.
                if (serverName.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase) || Shares.Instance.IsSharePath(path))
                    return true;

                return IsDriveReady(serverName, path);
            }
            catch { return false; }
        }

        /// <summary>
        /// Environment.TickCount of the last probe; zero means no probe has run yet, so the
        /// missing-path cache is not consulted.
        /// </summary>
        static int lastNetworkPathCheckTime = 0;

        /// <summary>
        /// Runs the directory test on a task and waits at most timeout milliseconds; a timeout
        /// counts as missing, while the task keeps running and may still record the server later.
        /// </summary>
        static bool VerifyDirectoryExists(string serverName, string checkPath, int timeout)
        {
            Uri url = new Uri(checkPath);
            System.Threading.Tasks.Task<bool> tsk = new System.Threading.Tasks.Task<bool>(() => {
                DirectoryInfo di = new DirectoryInfo(url.LocalPath);
                if (di.Exists)
                {
                    AddUniqueServer(serverName); // Use method to ensure uniqueness
                    return true;
                }
                else
                {
                    AddUniqueMissingPath(checkPath);
                    return false;
                }
            });
            tsk.Start();
            // tsk.Result is read only after Wait has succeeded, so reading it does not block
            // again.
            if (tsk.Wait(timeout) && tsk.Result)
            {
                AddUniqueServer(serverName); // Ensure uniqueness when updating status
                return true;
            }
            else
            {
                AddUniqueMissingPath(checkPath);
                return false;
            }
        }

        /// <summary>
        /// serverName is the cache key for success, but failures are cached under the drive root of
        /// fullPath.
        /// </summary>
        static bool IsDriveReady(string serverName, string fullPath)
        {
            if (!AssetPath.IsValidPath(fullPath)) return false;
            string drive = AssetPath.GetPathRoot(fullPath);

            // Perform time-based validation before proceeding
            if (lastNetworkPathCheckTime != 0)
            {
                // Environment.TickCount wraps after about 24.9 days; the difference is taken as
                // unsigned so the elapsed time stays correct across the wrap.
                if (unchecked((uint)(Environment.TickCount - lastNetworkPathCheckTime)) > TimeSpan.FromMinutes(2).TotalMilliseconds)
                {
                    // Example: last probe at tick 100000 and now 250000 gives 150000 ms, over the
                    // 120000 ms limit, so all cached failures are dropped and roots are probed
                    // again.
                    missingPaths.Clear();
                }
                else if (missingPaths.Contains(drive, StringComparer.InvariantCultureIgnoreCase))
                {                    
                    return false;  // Already exists in missing paths, return immediately
                }
            }

            // Check if server is already validated
            if (validServers.Contains(serverName)) return true;

            bool isReady = false;

            // Proceed with verification only if all checks passed
            try
            {
                // The time is stamped before probing, so a slow probe still opens a two-minute
                // window during which cached failures are trusted.
                lastNetworkPathCheckTime = Environment.TickCount;

                // The drive root, not the full path, is what gets probed and cached.
                if (VerifyDirectoryExists(serverName, drive, 6000))
                {
                    isReady = true;
                }
            }
            catch (Exception)
            {
                lastNetworkPathCheckTime = Environment.TickCount;

                // If the probe threw, a server already recorded as valid, possibly by an earlier
                // task, still counts as ready.
                if (validServers.Contains(serverName)) return true;

                isReady = false;
            }

            return isReady;
        }

        private static void AddUniqueServer(string serverName)
        {
            if (!validServers.Contains(serverName))
            {
                validServers.Add(serverName);
            }
        }

        private static void AddUniqueMissingPath(string missingPath)
        {
            if (!missingPaths.Contains(missingPath))
            {
                missingPaths.Add(missingPath);
            }
        }
    }
}
