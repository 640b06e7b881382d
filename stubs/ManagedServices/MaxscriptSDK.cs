// Stand-in for 3ds Max's ManagedServices assembly: MaxscriptSDK. No MAXScript runs here: every
// command and query is recorded in Executed, so a run or a test can read what was sent. A query
// answers from Answers (the exact script text; "(maxVersion())[1]" comes from the Version
// setting), and units.formatValue / units.decodeValue format and read a plain number. A query over
// RendererClass.Classes lists the host's renderer classes as #(name, #(classId0, classId1)) from the
// Renderers setting ("name=id0,id1;..."; the default is the scanline renderer, class 1,0). Any other
// query gives the type's empty value. The open scene is the Scene setting (a file path), its asset tracking lists
// the files of the SceneAssets setting ("file;file;..."), and the handles of its selected objects are the Selection
// setting's ("handle;handle;...").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Max;

namespace ManagedServices
{
    public static class MaxscriptSDK
    {
        public enum ScriptSource
        {
            NonEmbedded,
        }

        /// <summary>Every script sent, in order.</summary>
        public static readonly List<string> Executed = new List<string>();

        /// <summary>The answer to a query, by the query's text.</summary>
        public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>
        {
            { "(maxVersion())[1]", int.Parse(HostSettings.Get("Version", "26000"), CultureInfo.InvariantCulture) },
        };

        public static bool ExecuteMaxscriptCommand(string command, ScriptSource source = ScriptSource.NonEmbedded)
        {
            Record(command);
            return true;
        }

        public static float ExecuteFloatMaxscriptQuery(string query, ScriptSource source = ScriptSource.NonEmbedded)
        {
            return Convert.ToSingle(Query(query) ?? 0f, CultureInfo.InvariantCulture);
        }

        public static int ExecuteIntMaxscriptQuery(string query, ScriptSource source = ScriptSource.NonEmbedded)
        {
            return Convert.ToInt32(Query(query) ?? 0, CultureInfo.InvariantCulture);
        }

        public static bool ExecuteBooleanMaxscriptQuery(string query, ScriptSource source = ScriptSource.NonEmbedded)
        {
            return Convert.ToBoolean(Query(query) ?? false, CultureInfo.InvariantCulture);
        }

        public static string ExecuteStringMaxscriptQuery(string query, ScriptSource source = ScriptSource.NonEmbedded)
        {
            return Convert.ToString(Query(query) ?? string.Empty, CultureInfo.InvariantCulture);
        }

        /// <summary>A query whose answer is an array or any other value; null when the host has none.</summary>
        public static object ExecuteMaxscriptQuery(string query, ScriptSource source = ScriptSource.NonEmbedded)
        {
            return Query(query);
        }

        private static object Query(string query)
        {
            Record(query);
            lock (Answers)
            {
                if (Answers.TryGetValue(query ?? string.Empty, out var answer))
                    return answer;
            }

            // The open scene (the Scene setting) and the files its asset tracking lists (SceneAssets, "file;file;...").
            if (query == "maxFilePath + maxFileName")
                return HostSettings.Get("Scene");
            if ((query ?? string.Empty).Contains("ATSOps.GetFiles"))
                return (HostSettings.Get("SceneAssets") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if ((query ?? string.Empty).Contains("in selection collect (getHandleByAnim obj)"))
                return HostSettings.GetHandles("Selection").Cast<object>().ToArray();

            if ((query ?? string.Empty).Contains("RendererClass.Classes"))
                return HostSettings.Get("Renderers", "Default_Scanline_Renderer=1,0")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(renderer => renderer.Split('='))
                    .Select(pair => (object)new object[] { pair[0].Trim(), pair[1].Split(',').Select(id => (object)long.Parse(id.Trim(), CultureInfo.InvariantCulture)).ToArray() })
                    .ToArray();

            // The scene's units are plain numbers here: a value keeps its number, a unit suffix goes.
            var units = Regex.Match(query ?? string.Empty, "^units\\.(formatValue|decodeValue)\\s+\"?\\s*([-+]?[0-9]*[.,]?[0-9]+(?:[eE][-+]?[0-9]+)?)");
            if (!units.Success)
                return null;
            var value = float.Parse(units.Groups[2].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
            return units.Groups[1].Value == "formatValue" ? (object)value.ToString(CultureInfo.InvariantCulture) : value;
        }

        private static void Record(string script)
        {
            lock (Executed)
                Executed.Add(script);
        }
    }
}
