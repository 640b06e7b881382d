/*
 * Builds the dropdown menu used to choose the AI search language, and produces the label text for
 * a stored choice. The first Populate reads the setting from the plugin preferences and passes the
 * second Populate a callback that writes it back. The second Populate rebuilds the dropdown in
 * this order: a disabled hint, the "current" and "auto" entries, the popular languages that are
 * available, and an "Other" submenu holding the remaining languages. Each item keeps its setting
 * value in Tag, is checked when that value equals the selected one, and passes the value to the
 * save callback when clicked. DisplayTextFor turns a stored value back into label text using the
 * same "current" and "auto" keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    internal static class AiSearchLanguageMenuBuilder
    {
        /// <summary>
        /// Stored values for the two special entries. Both CreateItem and DisplayTextFor compare
        /// them case-sensitively, so "Auto" would not match.
        /// </summary>
        private const string SettingCurrent = "current";
        private const string SettingAuto = "auto";

        /// <summary>
        /// Returns without touching the menu when the context, its config or its preferences are
        /// null. Reading and saving use the same preference name, so a click is seen on the next
        /// call.
        /// </summary>
        public static void Populate(System.Windows.Forms.ToolStripMenuItem root, PluginContext properties)
        {
            Prinotix.Configuration.PreferencesClass preferences = properties?.Config?.Preferences;
            if (preferences == null)
                return;

            Populate(root, properties, preferences.GetSetting<string>(Prinotix.Configuration.PrefNames.Prinotix_Explorer_AiSearch_TranslateLanguage), value => preferences.AddSetting(Prinotix.Configuration.PrefNames.Prinotix_Explorer_AiSearch_TranslateLanguage, value));
        }

        public static void Populate(System.Windows.Forms.ToolStripDropDownItem root, PluginContext properties, string selected, Action<string> saveSetting)
        {
            // Returns early here as well, leaving any existing items in place.
            if (root == null || properties == null)
                return;

            // A blank stored value is treated as "current", so the Current Language entry is the
            // one checked until the user picks something else.
            if (string.IsNullOrWhiteSpace(selected))
                selected = SettingCurrent;

            // Clearing first means repeated calls rebuild the menu instead of appending to it.
            root.DropDownItems.Clear();
            var items = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();

            // Inline search hint — explains the "uk: query" shortcut.
            var hintItem = new System.Windows.Forms.ToolStripMenuItem(Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageInlineHint ?? "Tip: type \"uk: query\" to search once in that language")
            {
                Enabled = false,
            };
            items.Add(hintItem);
            items.Add(new System.Windows.Forms.ToolStripSeparator());

            // "Current Language (X)" — live language picked up from common settings INI.
            string current = AiSearchLanguages.ResolveCurrent(properties.Paths.CommonSettingsIniFile);
            // The current language is re-read from the common settings INI on every rebuild, so
            // the label follows changes made there.
            string currentLabel = string.Format(Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageCurrentFormat ?? "Current Language ({0})", AiSearchLanguages.DisplayNameFor(current));
            items.Add(CreateItem(currentLabel, SettingCurrent, selected, saveSetting));

            // "Auto Detect".
            items.Add(CreateItem(Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageAuto ?? "Auto Detect", SettingAuto, selected, saveSetting));
            items.Add(new System.Windows.Forms.ToolStripSeparator());

            // Inline popular languages (always visible at the top level).
            string translateDir = System.IO.Path.Combine(Prinotix.Shared.AssetAI.Constants.ConfigPath, "translate");
            // multiLanguages may be null; every later use checks for that.
            var installedModels = TranslateModels.DiscoverInstalled(translateDir);
            var multiLanguages = TranslateModels.ReadMultiModelLanguages(translateDir);
            foreach (var popular in AiSearchLanguages.Popular)
            {
                var flores = popular.Item1;
                var display = popular.Item2;
                // A popular language shows up only when it passes IsLanguageInstalled. English
                // always passes.
                if (IsLanguageInstalled(flores, installedModels, multiLanguages))
                    items.Add(CreateItem(WithCode(display, flores), flores, selected, saveSetting));
            }

            // Existing complete language list lives under "Other…".
            var otherMenu = new System.Windows.Forms.ToolStripMenuItem(Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageOther ?? "Other");
            // Case-insensitive set of popular codes, used so an installed model that is already
            // shown at the top level is not listed again under Other.
            var popularSet = new System.Collections.Generic.HashSet<string>(AiSearchLanguages.Popular.Select(p => p.Item1), System.StringComparer.OrdinalIgnoreCase);
            // Keyed by FLORES code, ignoring case. Installed models are added after the catalogue
            // entries, so a model's name overwrites the catalogue name for the same code.
            var allLanguages = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

            if (multiLanguages != null)
            {
                foreach (var language in AiSearchLanguages.Other)
                {
                    if (multiLanguages.Contains(language.Item1))
                        allLanguages[language.Item1] = language.Item2;
                }
            }

            foreach (var model in installedModels)
            {
                if (!popularSet.Contains(model.Flores))
                    allLanguages[model.Flores] = string.IsNullOrWhiteSpace(model.NativeName) ? AiSearchLanguages.DisplayNameFor(model.Flores) : model.NativeName;
            }

            var sortedLanguages = allLanguages
                .Select(language => new System.ValueTuple<string, string>(language.Key, language.Value))
                .OrderBy(language => language.Item2, System.StringComparer.OrdinalIgnoreCase)
                .ToList();

            var languageItems = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
            // Strips every run of non-letter characters, so leading digits or punctuation do not
            // decide a name's letter group.
            const string pattern = @"[^\p{L}]+";

            // Alphabetical nesting for large catalogs.
            if (sortedLanguages.Count > 20)
            {
                foreach (var letterGroup in sortedLanguages
                    .OrderBy(language => language.Item2, System.StringComparer.OrdinalIgnoreCase)
                    .GroupBy(language => GetEnglishAlphabetGroup(language.Item2, language.Item1, pattern))
                    .OrderBy(group => group.Key))
                {
                    var letterMenu = new System.Windows.Forms.ToolStripMenuItem(letterGroup.Key);
                    var letterItems = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();

                    foreach (var language in letterGroup)
                    {
                        var flores = language.Item1;
                        var menuItem = CreateItem(WithCode(language.Item2, flores), flores, selected, saveSetting);
                        letterItems.Add(menuItem);

                        // The check mark is copied to the letter submenu and to Other, so the path
                        // to the selected language is visible.
                        if (menuItem.Checked)
                        {
                            letterMenu.Checked = true;
                            otherMenu.Checked = true;
                        }
                    }

                    if (letterItems.Count > 0)
                        letterMenu.DropDownItems.AddRange(letterItems.ToArray());

                    languageItems.Add(letterMenu);
                }
            }
            else
            {
                // Fallback: keep flat dropdown for smaller lists.
                foreach (var language in sortedLanguages)
                {
                    var flores = language.Item1;
                    var menuItem = CreateItem(WithCode(language.Item2, flores), flores, selected, saveSetting);
                    languageItems.Add(menuItem);

                    if (menuItem.Checked)
                        otherMenu.Checked = true;
                }
            }

            if (languageItems.Count > 0)
                otherMenu.DropDownItems.AddRange(languageItems.ToArray());

            // Other is left out entirely when there are no extra languages to list.
            if (languageItems.Count > 0)
                items.Add(otherMenu);

            root.DropDownItems.AddRange(items.ToArray());
            // Theme colours are applied only after all items are added to the dropdown.
            ColorTheme.UpdateContextMenuColor(root.DropDown);
        }

        /// <summary>Format display text with an "(en)" style short code suffix when applicable.</summary>
        private static string WithCode(string display, string flores)
        {
            // For example, "Deutsch" with a short code of "de" becomes "Deutsch  (de)", with two
            // spaces. With no code, the name is returned unchanged.
            string code = ShortCodeFor(flores);
            return string.IsNullOrWhiteSpace(code) ? display : display + "  (" + code + ")";
        }

        private static string ShortCodeFor(string flores)
        {
            if (string.IsNullOrWhiteSpace(flores))
                return null;

            // English is special — always "en".
            if (string.Equals(flores, "eng_Latn", StringComparison.OrdinalIgnoreCase))
                return "en";

            // Looks up the full catalogue, not just the installed models, ignoring case. A
            // catalogue short code takes priority over the prefix fallback.
            Prinotix.Shared.AssetAI.TranslateModels.LanguageInfo model = Prinotix.Shared.AssetAI.TranslateModels.All
                .FirstOrDefault(item => string.Equals(item.Flores, flores, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(model?.ShortCode))
                return model.ShortCode;

            // Derive short code from FLORES prefix before underscore (e.g. "eng_Latn" → "eng").
            return flores.Split('_')[0];
        }

        /// <summary>
        /// Example: "Українська" keeps its Cyrillic letters after cleaning, but 'У' is not in A–Z,
        /// so it gets "#". The code "ukr_Cyrl" then cleans to "ukrCyrl" and gives "U".
        /// </summary>
        private static string GetEnglishAlphabetGroup(string display, string flores, string pattern)
        {
            string cleaned = System.Text.RegularExpressions.Regex.Replace(display ?? string.Empty, pattern, string.Empty);
            string group = GetEnglishLetter(cleaned);

            if (group != "#")
                return group;

            cleaned = System.Text.RegularExpressions.Regex.Replace(flores ?? string.Empty, pattern, string.Empty);
            return GetEnglishLetter(cleaned);
        }

        private static string GetEnglishLetter(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "#";

            // Upper-casing first means lowercase names fall into the same group as capitalised
            // ones.
            char first = char.ToUpperInvariant(value[0]);
            return first >= 'A' && first <= 'Z' ? first.ToString() : "#";
        }

        private static bool IsLanguageInstalled(string flores, System.Collections.Generic.IEnumerable<Prinotix.Shared.AssetAI.TranslateModels.LanguageInfo> installedModels, System.Collections.Generic.HashSet<string> multiLanguages)
        {
            // English counts as available with no model installed. This check is exact and
            // case-sensitive, unlike the lookups elsewhere.
            if (flores == "eng_Latn")
                return true;

            // Otherwise the language must either be found among the installed models or be listed
            // as supported by a multi-language model.
            return TranslateModels.FindByFlores(installedModels, flores) != null || (multiLanguages != null && multiLanguages.Contains(flores));
        }

        /// <summary>
        /// Returns the display name to show on the menu root button for a given stored setting value.
        /// "" / null / "current" → "Current Language (X)"; "auto" → "Auto Detect"; FLORES code → its display name.
        /// </summary>
        public static string DisplayTextFor(string setting, PluginContext properties)
        {
            // An empty, null or "current" value resolves the live language. Without paths it falls
            // back to English, matching the always-available English entry.
            if (string.IsNullOrWhiteSpace(setting) || setting == SettingCurrent)
            {
                string current = properties?.Paths != null
                    ? AiSearchLanguages.ResolveCurrent(properties.Paths.CommonSettingsIniFile)
                    : "eng_Latn";
                return string.Format(Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageCurrentFormat ?? "Current Language ({0})", AiSearchLanguages.DisplayNameFor(current));
            }

            if (setting == SettingAuto)
                return Prinotix.Manager.Localization.Properties.Resources.AiSearch_LanguageAuto ?? "Auto Detect";

            // Any other value is treated as a FLORES code and shown by its display name, not by
            // the short-code label used in the menu.
            return AiSearchLanguages.DisplayNameFor(setting);
        }

        private static System.Windows.Forms.ToolStripMenuItem CreateItem(string text, string settingValue, string selected, Action<string> saveSetting)
        {
            // Comparison is ordinal, so only an exact match with the stored value marks the item.
            var item = new System.Windows.Forms.ToolStripMenuItem(text)
            {
                Tag = settingValue,
                Checked = string.Equals(settingValue, selected, StringComparison.Ordinal),
            };
            // The handler only saves the value and does not update Checked on any item. Marks
            // change only when Populate runs again.
            item.Click += (s, e) => saveSetting(settingValue);
            return item;
        }
    }
}
