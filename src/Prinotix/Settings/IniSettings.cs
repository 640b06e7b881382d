using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Prinotix.Settings
{
    /// <summary>
    /// Reads and writes INI files ([section] lines, key=value lines) as Windows' private profile
    /// calls do: section and key names match without regard to case, a missing file or key gives
    /// the default, and each write rewrites the file at once. Booleans are written "true"/"false".
    /// </summary>
    public static class IniSettings
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// One section of a file, to change in memory and write back with UpdateIniSetting.
        /// </summary>
        public struct IniSection
        {
            public string Name;
            public Dictionary<string, string> Section;

            public void Remove(string key) => Section?.Remove(key);
        }

        public static string GetIniSetting(string file, string section, string key, string defaultValue = "")
        {
            var values = ReadSection(file, section);
            return values != null && values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// The keys of the section, in file order; empty when the file or section is missing.
        /// With <paramref name="distinct"/> a key written twice is listed once.
        /// </summary>
        public static string[] GetIniSetting(string file, string section, bool distinct = false)
        {
            var keys = ReadSection(file, section)?.Keys.ToArray() ?? Array.Empty<string>();
            return distinct ? keys.Distinct(StringComparer.OrdinalIgnoreCase).ToArray() : keys;
        }

        public static string[] GetIniSetting(string file, string section) => GetIniSetting(file, section, false);

        /// <summary>
        /// The names of the file's sections.
        /// </summary>
        public static List<string> GetIniSetting(string file) => Read(file).Keys.ToList();

        public static List<string> GetIniSections(string file) => GetIniSetting(file);

        /// <summary>
        /// The value read as <typeparamref name="T"/> (bool also from 0/1, enums by name or number);
        /// the default when it is missing or does not parse.
        /// </summary>
        public static T GetIniSettingType<T>(string file, string section, string key, T defaultValue = default)
        {
            var values = ReadSection(file, section);
            if (values == null || !values.TryGetValue(key, out var text))
                return defaultValue;

            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                text = text.Trim();
                if (type == typeof(string))
                    return (T)(object)text;
                if (type == typeof(bool))
                    return (T)(object)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
                if (type.IsEnum)
                    return (T)Enum.Parse(type, text, true);
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the value; with <paramref name="onlyIfExists"/> a key that is not there yet is left out.
        /// </summary>
        public static void SetIniSetting<T>(string file, string section, string key, T value, bool onlyIfExists = false)
        {
            Update(file, sections =>
            {
                var values = GetOrAdd(sections, section);
                if (!onlyIfExists || values.ContainsKey(key))
                    values[key] = Format(value);
            });
        }

        /// <summary>
        /// Writes each key with the same value.
        /// </summary>
        public static void SetIniSettings<T>(string file, string section, IEnumerable<string> keys, T value)
        {
            Update(file, sections =>
            {
                var values = GetOrAdd(sections, section);
                foreach (var key in keys)
                    values[key] = Format(value);
            });
        }

        public static IniSection GetSection(string file, string section)
            => new IniSection { Name = section, Section = ReadSection(file, section) };

        /// <summary>
        /// Replaces the file's section of that name by the one given.
        /// </summary>
        public static void UpdateIniSetting(string file, IniSection section)
        {
            Update(file, sections =>
            {
                var values = GetOrAdd(sections, section.Name);
                values.Clear();
                foreach (var pair in section.Section ?? new Dictionary<string, string>())
                    values[pair.Key] = pair.Value;
            });
        }

        /// <summary>
        /// Removes the whole section.
        /// </summary>
        public static void DelIniSetting(string file, string section)
            => Update(file, sections => sections.Remove(section));

        public static void DelIniSetting(string file, string section, string key)
            => Update(file, sections => ReadFrom(sections, section)?.Remove(key));

        public static bool DelIniSections(string file, IEnumerable<string> sectionNames)
        {
            try
            {
                Update(file, sections =>
                {
                    foreach (var name in sectionNames)
                        sections.Remove(name);
                });
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool HasIniSetting(string file, string section) => ReadSection(file, section) != null;

        public static bool HasIniSetting(string file, string section, string key)
            => ReadSection(file, section)?.ContainsKey(key) == true;

        private static string Format<T>(T value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool flag:
                    return flag ? "true" : "false";
                case IFormattable formattable:
                    return value is Enum ? value.ToString() : formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static Dictionary<string, string> ReadSection(string file, string section) => ReadFrom(Read(file), section);

        private static Dictionary<string, string> ReadFrom(Dictionary<string, Dictionary<string, string>> sections, string section)
            => section != null && sections.TryGetValue(section, out var values) ? values : null;

        private static Dictionary<string, string> GetOrAdd(Dictionary<string, Dictionary<string, string>> sections, string section)
        {
            if (!sections.TryGetValue(section, out var values))
                sections[section] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return values;
        }

        /// <summary>
        /// The file's sections in file order (Dictionary keeps the order of adds without removes).
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> Read(string file)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
                return sections;

            Dictionary<string, string> current = null;
            lock (FileLock)
            {
                foreach (var raw in File.ReadAllLines(file, Encoding.UTF8))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line[0] == ';')
                        continue;

                    if (line[0] == '[' && line.EndsWith("]"))
                    {
                        current = GetOrAdd(sections, line.Substring(1, line.Length - 2).Trim());
                        continue;
                    }

                    int equals = line.IndexOf('=');
                    if (current == null)
                        continue;

                    var key = (equals < 0 ? line : line.Substring(0, equals)).Trim();
                    var value = equals < 0 ? string.Empty : line.Substring(equals + 1).Trim();
                    // A quoted value loses its quotes, as GetPrivateProfileString returns it.
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        value = value.Substring(1, value.Length - 2);
                    if (!current.ContainsKey(key))
                        current[key] = value;
                }
            }

            return sections;
        }

        private static void Update(string file, Action<Dictionary<string, Dictionary<string, string>>> change)
        {
            lock (FileLock)
            {
                var sections = Read(file);
                change(sections);
                var text = new StringBuilder();
                foreach (var section in sections)
                {
                    text.Append('[').Append(section.Key).Append("]\r\n");
                    foreach (var pair in section.Value)
                        text.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
                }

                var directory = Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                File.WriteAllText(file, text.ToString(), new UTF8Encoding(false));
            }
        }
    }
}
