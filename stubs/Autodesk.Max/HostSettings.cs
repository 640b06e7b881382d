// Stand-in for 3ds Max (not the host's API): the settings that tell the 3ds Max stand-ins
// (stubs/Autodesk.Max, stubs/ManagedServices) about the host they play, so that a query answers
// from them instead of from a running 3ds Max. They come from a small "key=value" file, named by
// the environment variable PRINOTIX_3DSMAX_SETTINGS or found as 3dsmax.standin.ini beside this
// assembly. Keys: Version (maxVersion()[1], e.g. 26000), Renderers (its renderer classes, name=id0,id1;...),
// ProjectFolder, FileInGamma, SceneMaterials (a library file holding the scene's materials), Scene and
// SceneAssets (the open scene and its assets), Selection (the handles of the scene's selected objects,
// handle;handle;...), and one key per host folder (MaxUserScripts=..., ...).
// A folder without a key lies under %LOCALAPPDATA%/3dsMax StandIn/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Max
{
    public static class HostSettings
    {
        private static readonly Dictionary<string, string> Values = Load();

        public static string Get(string key, string fallback = null)
        {
            return Values.TryGetValue(key, out var value) ? value : fallback;
        }

        /// <summary>The scene handles a setting lists ("handle;handle;..."), such as the selected objects of Selection.</summary>
        public static ulong[] GetHandles(string key)
        {
            return (Get(key) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(handle => ulong.Parse(handle.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>A folder of the host, created on first use so that listing it works.</summary>
        public static string GetFolder(string key)
        {
            var folder = Get(key) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "3dsMax StandIn", key);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var file = Environment.GetEnvironmentVariable("PRINOTIX_3DSMAX_SETTINGS");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(HostSettings).Assembly.Location) ?? ".", "3dsmax.standin.ini");
            if (!File.Exists(file))
                return values;

            foreach (var line in File.ReadAllLines(file))
            {
                var split = line.IndexOf('=');
                if (split > 0 && !line.TrimStart().StartsWith("#"))
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }

            return values;
        }
    }
}
