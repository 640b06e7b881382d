/*
 * Discovers this machine's shared folders and the network drives mapped on it through WMI, then
 * translates file paths between local, UNC share and mapped-drive forms. Instance holds one
 * snapshot of both tables and rebuilds it when it is ten seconds old or after Update discards it.
 * Drive.GetDriveType classifies a path as local, network, mapped or a combination and caches the
 * answer per upper-case root; the Is helpers and the conversion methods branch on those flags. The
 * conversions return the input unchanged when the snapshot found no shares or mappings.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Prinotix.Classes.Extensions;

namespace Prinotix.IO
{
    public sealed class Shares
    {
        public static class Drive
        {
            /// <summary>
            /// Matches a UNC path naming this machine, such as \\MACHINE or \\MACHINE\share,
            /// ignoring case; the name must be followed by a backslash or end the string, so a
            /// longer server name that starts with it does not match.
            /// </summary>
            static readonly Regex RegexLocalNetwork = new Regex(@"\\\\" + Environment.MachineName + @"($|\\)", RegexOptions.IgnoreCase);
            /// <summary>
            /// Results keyed by upper-case path root; nothing in this class removes an entry, so a
            /// cached root keeps its type for the rest of the process.
            /// </summary>
            public static readonly ConcurrentDictionary<string, Type> driveTypeList = new ConcurrentDictionary<string, Type>();
            /// <summary>
            /// Flags combine: Local|Network is a UNC path back to this machine, Local|Mapped a
            /// mapped drive whose target is on this machine; NotInit tells the helper methods that
            /// no type was passed in yet.
            /// </summary>
            [Flags]
            public enum Type
            {
                NotInit = 0,
                Unknown = 1 << 0,
                Local = 1 << 1,
                Network = 1 << 2,
                Mapped = 1 << 3,
            }

            public static Type GetDriveType(string path)
            {
                if (!AssetPath.IsLegalPath(path))
                    return Type.Unknown;

                string drive = AssetPath.GetPathRoot(path).ToUpperInvariant();

                if (driveTypeList.TryGetValue(drive, out Type type))
                {
                    return type;
                }

                // A UNC path to this machine is tested before the generic UNC check so it also
                // gets the Local flag.
                if (RegexLocalNetwork.IsMatch(path))
                {
                    try
                    {
                        driveTypeList[drive] = Type.Local | Type.Network;
                    }
                    catch { }

                    return Type.Local | Type.Network;
                }

                // Off Windows a path rooted at "/" lies on this machine's own file system.
                if (Path.DirectorySeparatorChar == '/' && path.StartsWith("/") && !path.StartsWith("//"))
                    return Type.Local;

                // Other UNC paths are returned without being cached.
                if (path.StartsWith(@"\\"))
                {
                    return Type.Network;
                }

                try
                {
                    // Only drive-letter paths are asked of DriveInfo; anything else, or any
                    // exception, falls through to Unknown.
                    if (path.IndexOf(@":\") == 1 || path.IndexOf(@":/") == 1)
                    {
                        DriveInfo driveInfo = new DriveInfo(drive);

                        if (driveInfo.DriveType != DriveType.Network)
                        {
                            driveTypeList[drive] = Type.Local;
                            return Type.Local;
                        }

                        
                        // A network drive is looked up among the mapped drives to see whether its
                        // target lives on this machine; reading Instance here can trigger a
                        // snapshot rebuild.
                        var match = GetKeyValue(Instance.MappedDrives, path);

                        if (match.Key != null && RegexLocalNetwork.IsMatch(match.Key))
                        {
                            driveTypeList[drive] = Type.Local | Type.Mapped;
                            return Type.Local | Type.Mapped;
                        }

                        driveTypeList[drive] = Type.Mapped;
                        return Type.Mapped;
                    }
                }
                catch
                {
                    // ignored
                }

                return Type.Unknown;
            }
        }

        /// <summary>
        /// Current snapshot; null forces a rebuild on the next Instance access.
        /// </summary>
        private static Shares _instance;

        private static readonly object _lockObject = new object();
        /// <summary>
        /// Set while a snapshot is being built so that Update does not discard the instance under
        /// construction.
        /// </summary>
        private static volatile bool _isupdating;

        /// <summary>
        /// Share UNC path (\\MACHINE\name) to the local folder it exposes, compared
        /// case-insensitively.
        /// </summary>
        private Dictionary<string, string> _sharedDrives;
        /// <summary>
        /// Target UNC path of a network drive to its drive name, for example \\srv\data to Z:\,
        /// compared case-insensitively.
        /// </summary>
        private Dictionary<string, string> _mappedDrives;
        /// <summary>
        /// Tick count of the last rebuild, read by Instance to judge the ten-second lifetime.
        /// </summary>
        private static long _lastUpdate = Environment.TickCount;

        private Shares()
        {
            // Building the tables runs the WMI queries synchronously, so whichever Instance access
            // finds the snapshot expired pays for them.
            Count = GetSharedFolders();
        }
        public IReadOnlyDictionary<string, string> SharedDrives => _sharedDrives;
        public IReadOnlyDictionary<string, string> MappedDrives => _mappedDrives;
        public int Count { get; private set; }
        public static Shares Instance
        {
            get
            {
                var current = _instance;
                // Fast path without locking, using Math.Abs of the tick difference; the same test
                // is repeated under the lock so only one thread rebuilds when several see an
                // expired snapshot.
                if (current != null && Math.Abs(Environment.TickCount - _lastUpdate) < 10000) return current;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_lockObject, ref lockTaken);
                    current = _instance;
                    if (current != null && Math.Abs(Environment.TickCount - _lastUpdate) < 10000) return current;
                    _isupdating = true;
                    current = new Shares();
                    _instance = current;
                    _lastUpdate = Environment.TickCount;
                    return current;
                }
                finally
                {
                    _isupdating = false;
                    if (lockTaken)
                        Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// Drops the snapshot so the next Instance access rebuilds it; the request is ignored while
        /// a rebuild is in progress.
        /// </summary>
        public static void Update()
        {
            if (!_isupdating)
                Interlocked.Exchange(ref _instance, null);
        }

        /// <summary>
        /// Uses a plain case-insensitive prefix test, so a path under \\PC\Data2 also matches a
        /// \\PC\Data key.
        /// </summary>
        public bool IsSharePath(string path)
        {
            return SharedDrives.Keys.Any(netPath => path.StartsWith(netPath, StringComparison.OrdinalIgnoreCase))
                   ||
                   MappedDrives.Keys.Any(netPath => path.StartsWith(netPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Turns a local or mapped path into a UNC share path. Example: with Z:\ mapped to
        /// \\srv\data, Z:\docs\a.txt keeps docs\a.txt after cutting the three characters of Z:\ and
        /// becomes \\srv\data\docs\a.txt.
        /// </summary>
        public string PathToShare(string fileName)
        {
            if (Count == 0 || string.IsNullOrWhiteSpace(fileName))
                return fileName;

            var fileDriveType = Drive.GetDriveType(fileName);

            // Paths already in UNC form are returned as they are.
            if (IsNetworkPath(fileName, fileDriveType))
                return fileName;

            if (IsMappedPath(fileName, fileDriveType))
            {
                var match = GetKeyValue(MappedDrives, fileName);

                if (match.Key != null)
                {
                    fileName = fileName.Substring(match.Value.Length);

                    return AssetPath.Combine(match.Key, fileName);
                }
            }

            // if is SharedPath
            var kv = GetKeyValue(SharedDrives, fileName);

            // Example: share \\PC\Data exposing D:\Data turns D:\Data\a.txt into remainder a.txt,
            // joined as \\PC\Data\a.txt; if the path does not begin with the folder, the share
            // path is joined with an empty remainder.
            if (kv.Value != null)
            {
                var fileSharePath = kv.Key;
                var fileEndPath = string.Empty;

                if (fileName.StartsWith(kv.Value, StringComparison.OrdinalIgnoreCase))
                {
                    fileEndPath = fileName.Substring(kv.Value.Length).TrimStart('\\');
                }

                fileName = AssetPath.Combine(fileSharePath, fileEndPath);
            }

            return fileName;
        }

        /// <summary>
        /// Turns a UNC or mapped path that points back at this machine into its local folder path;
        /// plain local paths and paths on other machines come back unchanged.
        /// </summary>
        public string ShareToPath(string fileName)
        {
            if (Count == 0 || string.IsNullOrWhiteSpace(fileName))
                return fileName;

            var fileDriveType = Drive.GetDriveType(fileName);

            if (IsLocalPath(fileName, fileDriveType) || !IsPathOnLocal(fileName, fileDriveType))
                return fileName;

            string startPath;

            // A mapped path is first rewritten to its UNC form so that the share lookup below can
            // work on it.
            if (IsMappedPath(fileName, fileDriveType))
            {
                var match = GetKeyValue(MappedDrives, fileName);

                if (match.Key != null)
                {
                    fileName = fileName.Substring(match.Value.Length);
                    fileName = AssetPath.Combine(match.Key, fileName);
                }
            }

            var dir = AssetPath.GetPathRoot(fileName);

            // startPath is the part after the root, for example a.txt from \\PC\Data\a.txt.
            startPath = TrimName(fileName, dir);

            // If the root is itself a mapped drive, its UNC target is used to find the share; when
            // that target is not a share key, the target's own root is tried instead.
            if (ContainsValue(MappedDrives, dir))
            {
                var first = MappedDrives.FirstOrDefault(x => x.Value.Equals(dir, StringComparison.OrdinalIgnoreCase));

                if (ContainsKey(SharedDrives, first.Key))
                {
                    fileName = AssetPath.Combine(SharedDrives[first.Key], startPath);
                }
                else
                {
                    dir = AssetPath.GetPathRoot(first.Key);
                    startPath = TrimName(first.Key, dir);

                    if (dir != null && ContainsKey(SharedDrives, dir))
                    {
                        fileName = AssetPath.Combine(SharedDrives[dir], startPath);
                    }
                }
            }
            else if (ContainsKey(SharedDrives, dir))
            {
                // A UNC root that is a share key maps directly onto the shared local folder.
                fileName = AssetPath.Combine(SharedDrives[dir], startPath);
            }

            return fileName;
        }

        /// <summary>
        /// Local paths go through PathToShare first, then the UNC prefix is replaced by the drive.
        /// Example: \\srv\data\docs\a.txt with \\srv\data mapped to Z:\ gives remainder docs\a.txt
        /// and Z:\docs\a.txt.
        /// </summary>
        public string PathToMapped(string fileName)
        {
            if (Count == 0 || string.IsNullOrWhiteSpace(fileName))
                return fileName;

            var fileDriveType = Drive.GetDriveType(fileName);

            if (IsMappedPath(fileName, fileDriveType))
                return fileName;

            if (!IsNetworkPath(fileName, fileDriveType))
                fileName = PathToShare(fileName);

            var match = GetKeyValue(MappedDrives, fileName);

            if (match.Value != null)
            {
                var fileEndPath = string.Empty;

                if (fileName.StartsWith(match.Key, StringComparison.OrdinalIgnoreCase))
                {
                    fileEndPath = fileName.Substring(match.Key.Length).TrimStart('\\');
                }

                return AssetPath.Combine(match.Value, fileEndPath);
            }

            return fileName;
        }

        /// <summary>
        /// True for any type carrying the Local flag, including UNC and mapped paths that lead back
        /// to this machine; passing a known type avoids classifying the path a second time.
        /// </summary>
        public static bool IsPathOnLocal(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);

            return type.HasFlag(Drive.Type.Local);
        }

        /// <summary>
        /// Unlike IsPathOnLocal, only a plain local drive qualifies; Local|Network and Local|Mapped
        /// give false.
        /// </summary>
        public static bool IsLocalPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);

            return type == Drive.Type.Local;
        }

        public static bool IsNetworkPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);

            return type.HasFlag(Drive.Type.Network);
        }

        /// <summary>
        /// Any UNC string counts without lookup; other paths must match a mapped or shared entry.
        /// </summary>
        public bool IsSharedPath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            if (fileName.StartsWith(@"\\"))
                return true;

            var match = GetKeyValue(MappedDrives, fileName);

            if (match.Key == null)
                match = GetKeyValue(SharedDrives, fileName);

            return match.Key != null;
        }

        public static bool IsMappedPath(string fileName, Drive.Type type = Drive.Type.NotInit)
        {
            if (type == Drive.Type.NotInit)
                type = Drive.GetDriveType(fileName);

            return type.HasFlag(Drive.Type.Mapped);
        }

        /// <summary>
        /// Rebuilds both tables from scratch and returns their combined size, which becomes Count.
        /// </summary>
        private int GetSharedFolders()
        {
            void GetSharedDrives()
            {
                try
                {
                    // If the query fails, the enumerator is null and MoveNext throws; the outer
                    // catch then leaves the share table empty.
                    IEnumerator enumerator = ExecuteWmiQuery("SELECT * FROM Win32_Share");

                    while (enumerator.MoveNext())
                    {
                        try
                        {
                            object item = enumerator.Current;

                            var itemType = item?.GetType().InvokeMember("Type", BindingFlags.GetProperty, null, item, null);
                            var itemStatus = item?.GetType().InvokeMember("Status", BindingFlags.GetProperty, null, item, null);

                            // Only Win32_Share entries of Type 0, disk drive shares, whose status
                            // is OK are kept.
                            if (itemType == null || itemStatus == null || itemType.ToString() != "0" ||
                                itemStatus.ToString().ToLowerInvariant() != "ok")
                                continue;

                            var itemNetName = item?.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null);
                            var itemPath = item?.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, item, null);

                            if (string.IsNullOrWhiteSpace(itemNetName?.ToString())) continue;
                            if (string.IsNullOrWhiteSpace(itemPath?.ToString())) continue;

                            // The key is built from the machine name, the same form
                            // RegexLocalNetwork recognises, and is kept only if the share is
                            // reachable as a directory.
                            var netPath = AssetPath.Combine(@"\\" + Environment.MachineName, itemNetName.ToString());

                            if (!AssetDirectory.Exists(netPath))
                                continue;

                            _sharedDrives[netPath] = itemPath.ToString();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            void GetMappedDrives()
            {
                try
                {
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    Dictionary<string, string> cache = new Dictionary<string, string>();

                    // DriveType 4 in Win32_LogicalDisk marks network drives; each result pairs a
                    // device ID such as Z: with its provider UNC path.
                    IEnumerator enumerator = ExecuteWmiQuery("SELECT DeviceID, ProviderName FROM Win32_LogicalDisk WHERE DriveType = 4");

                    while (enumerator.MoveNext())
                    {
                        try
                        {
                            object item = enumerator.Current;

                            var itemDeviceId = item?.GetType().InvokeMember("DeviceID", BindingFlags.GetProperty, null, item, null);
                            var itemProviderName = item?.GetType().InvokeMember("ProviderName", BindingFlags.GetProperty, null, item, null);

                            if (string.IsNullOrWhiteSpace(itemDeviceId?.ToString())) continue;
                            if (string.IsNullOrWhiteSpace(itemProviderName?.ToString())) continue;

                            cache[itemDeviceId.ToString()] = itemProviderName?.ToString();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    // WMI entries are kept only for drives that DriveInfo also reports as network
                    // drives, compared on the first two characters of the drive name, such as Z:
                    // from Z:\.
                    foreach (DriveInfo drive in allDrives)
                    {
                        if (drive.DriveType == DriveType.Network)
                        {
                            foreach (KeyValuePair<string, string> pair in cache)
                            {
                                if (!pair.Key.EqualsIgnoreCase(drive.Name.Substring(0, 2))) continue;

                                string path = pair.Value;
                                // Keyed by UNC target, so when two letters map the same share only
                                // the last one survives.
                                _mappedDrives[path] = drive.Name;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // Connects to root\cimv2 on this machine through the scripting COM locator using late
            // binding; errors are written to the console and give null.
            IEnumerator ExecuteWmiQuery(string query)
            {
                try
                {
                    Type t = Type.GetTypeFromProgID("WbemScripting.SWbemLocator");
                    object o = Activator.CreateInstance(t);
                    object service = t.InvokeMember("ConnectServer", BindingFlags.InvokeMethod, null, o, new object[] { "localhost", @"root\cimv2" });
                    object objSet = service.GetType().InvokeMember("ExecQuery", BindingFlags.InvokeMethod, null, service, new object[] { query });
                    return (IEnumerator)objSet.GetType().InvokeMember("GetEnumerator", BindingFlags.InvokeMethod, null, objSet, null);
                }
                catch (Exception e)
                {
                    Console.WriteLine("WMI Query Error: " + e.Message);
                    return null;
                }
            }

            // New dictionaries are assigned before the local functions fill them, so a failed
            // query leaves an empty table rather than old entries.
            _lastUpdate = Environment.TickCount;
            _sharedDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _mappedDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            GetSharedDrives();
            GetMappedDrives();

            return SharedDrives.Count + MappedDrives.Count;
        }

        /// <summary>
        /// Both helpers do a linear case-insensitive scan, over keys or over values.
        /// </summary>
        private static bool ContainsKey(IReadOnlyDictionary<string, string> dictionary, string key) => dictionary.Any(tr => tr.Key.Equals(key, StringComparison.OrdinalIgnoreCase));

        private static bool ContainsValue(IReadOnlyDictionary<string, string> dictionary, string key) => dictionary.Any(tr => tr.Value.Equals(key, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Values are tried before keys; when nothing matches, the result is the default pair with
        /// null Key and Value, which callers test for.
        /// </summary>
        private static KeyValuePair<string, string> GetKeyValue(IReadOnlyDictionary<string, string> dictionary, string path)
        {
            var startPath = dictionary.FirstOrDefault(x => AssetPath.IsPathAncestorOf(path, x.Value));

            if (startPath.Key == null)
                startPath = dictionary.FirstOrDefault(x => AssetPath.IsPathAncestorOf(path, x.Key));

            return startPath;
        }

        /// <summary>
        /// Removes a leading startPath and one backslash after it, ignoring case; startPath is
        /// escaped so its backslashes match literally. Example: \\PC\Data\a.txt with \\PC\Data
        /// gives a.txt.
        /// </summary>
        private static string TrimName(string fileName, string startPath)
        {
            startPath = Regex.Escape(startPath);
            return Regex.Replace(fileName, "^" + startPath + @"\\" + "|^" + startPath, string.Empty,
                RegexOptions.IgnoreCase);
        }
    }
}
