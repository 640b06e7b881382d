/*
 * Builds regular expression text from tag-based suffix and separator settings, prunes a directory
 * list, and handles the add and remove buttons for the custom directory list. GetSuffix parses the
 * suffix text into tokens, calls GetSeparators for an optional separator group in front of them,
 * and appends an extension pattern built from the process extensions. CheckSettings reads the
 * application settings and deletes the configuration file named by a ConfigurationErrorsException.
 * GetOptimizedDirs drops duplicates and nested entries, and the two click handlers edit
 * listViewCustomDirectories directly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.IO;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using AssetFile = Prinotix.IO.AssetFile;
    public partial class AutoAssignPreviewForm : MetroForm
    {
        /// <summary>
        /// Returns a pattern shaped as "(seps?(name))ext". For example, suffix "&lt;DIGITS&gt;",
        /// separators "&lt;_&gt;" and extensions ".jpg" and ".png" give
        /// "((_)?([0-9]{1,}))\.(jpg|png)?(\w{2,})$".
        /// </summary>
        private static string GetSuffix(string text, string separators, IEnumerable<string> processExtensions)
        {
            List<string> textes = [];
            text = text.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                // The whole pattern is one capturing group, so Split keeps each "<...>" tag as its
                // own element. Only those tag elements are read below, and any plain text between
                // tags is dropped.
                Regex regxForTag = new("(\\<(?:\\<??[^\\<]*?\\>))");
                var texts = regxForTag.Split(text);
                foreach (var item in texts)
                {
                    if (item.StartsWith("<") && item.EndsWith(">"))
                    {
                        string t = item.TrimStart('<').TrimEnd('>').Trim();
                        // A REGEX body keeps its case so the user's pattern is not altered. Other
                        // tags are uppercased so that "<digits>" still hits the DIGITS keyword
                        // below.
                        bool regex = t.StartsWith("REGEX:", StringComparison.OrdinalIgnoreCase);
                        if (regex)
                        {
                            // A REGEX tag with nothing after its prefix is skipped entirely.
                            if (string.IsNullOrWhiteSpace(t.ToUpperInvariant().Replace("REGEX:", string.Empty).Trim()))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            t = t.ToUpperInvariant();
                        }

                        if (!string.IsNullOrWhiteSpace(t) && !textes.Contains(t))
                        {
                            textes.Add(t);
                            // A non-empty REGEX tag throws away every tag collected before it and
                            // ends the scan, so it becomes the only token.
                            if (regex)
                            {
                                textes.Clear();
                                textes.Add(t);
                                break;
                            }
                        }
                    }
                }
            }

            // If no usable tag was found, the whole trimmed text becomes one literal token.
            // Whitespace-only input yields an empty token, which adds nothing to name.
            if (textes.Count == 0)
            {
                textes.Add(text);
            }

            var modelExt = string.Empty;
            var exts = processExtensions.Select(extension => extension.TrimStart('.')).ToArray();
            if (exts.Any())
            {
                // Example: extensions ".jpg" and "png" produce "\.(jpg|png)?(\w{2,})$". With no
                // extensions, modelExt stays empty and the result has no end anchor.
                modelExt = "\\.(" + string.Join("|", exts) + ")?(\\w{2,})$";
            }
            var name = string.Empty;
            // Only one replaced.
            if (textes.Count == 1)
            {
                foreach (var v in textes)
                {
                    // DIGITS and LETTERS map to character classes, and a REGEX token is used raw.
                    // The continue statements skip the literal escaping at the bottom of the loop.
                    switch (v)
                    {
                        case "DIGITS":
                            name += "[0-9]{1,}";
                            continue;
                        case "LETTERS":
                            name += "[a-zA-Z]{1,}";
                            continue;
                        default:
                            if (v.StartsWith("regex:", StringComparison.OrdinalIgnoreCase))
                            {
                                name = Regex.Replace(v, "REGEX:", string.Empty, RegexOptions.IgnoreCase).Trim();
                                continue;
                            }
                            break;
                    }

                    name += Regex.Escape(v);
                }
            }
            else if (textes.Contains("DIGITS") && textes.Contains("LETTERS"))
            {
                // When DIGITS and LETTERS appear together, they collapse into a single class and
                // any other tags are ignored.
                name = "[a-zA-Z,0-9]{1,}";
            }
            else if (textes.Count > 0)
            {
                // In every other multi-token case, the tokens are escaped and joined as
                // alternatives, so DIGITS or LETTERS without its partner is matched as the literal
                // word.
                for (var i = 0; i < textes.Count; i++)
                {
                    textes[i] = Regex.Escape(textes[i]);
                }
                name = string.Join("|", textes);
            }

            var seps = GetSeparators(separators);

            if (!string.IsNullOrWhiteSpace(seps) && !string.IsNullOrWhiteSpace(name))
            {
                // The separator group is optional, so "_12" and "12" both match "(_)?([0-9]{1,})".
                name = $"{seps}?({name})";
            }
            else
            {
                name = seps + name;
            }

            // With neither separators nor a name, only the extension pattern is returned, and that
            // may be empty.
            if (string.IsNullOrWhiteSpace(name))
            {
                return modelExt ?? string.Empty;
            }
            return $"({name}){modelExt}";
        }

        /// <summary>
        /// Builds an alternation group from the separator tags, for example
        /// "&lt;WHITESPACE&gt;&lt;-&gt;" gives "(\s|-)". Text outside tags is ignored here, unlike
        /// in GetSuffix, so separators without tags produce an empty string.
        /// </summary>
        private static string GetSeparators(string separators)
        {
            List<string> texts = [];
            separators = separators.Trim();
            if (!string.IsNullOrWhiteSpace(separators))
            {
                var regxForTag = new Regex("(\\<(?:\\<??[^\\<]*?\\>))");
                var texts2 = regxForTag.Split(separators);
                foreach (var item in texts2)
                {
                    if (item.StartsWith("<") && item.EndsWith(">"))
                    {
                        string t = item.TrimStart('<').TrimEnd('>').Trim();
                        if (t.StartsWith("REGEX:", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(t.ToUpperInvariant().Replace("REGEX:", string.Empty).Trim()))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Literal separators are uppercased before escaping, so "<x>" becomes
                            // "X".
                            t = t.ToUpperInvariant();
                        }

                        if (!string.IsNullOrWhiteSpace(t) && !texts.Contains(t))
                        {
                            texts.Add(t);
                        }
                    }
                }
            }

            var name = string.Empty;
            foreach (var v in texts)
            {
                switch (v)
                {
                    case "WHITESPACE":
                        name += "\\s|";
                        break;
                    default:
                        if (v.StartsWith("regex:", StringComparison.OrdinalIgnoreCase))
                        {
                            // A REGEX tag returns its body at once, without parentheses, and
                            // discards the separators collected before it.
                            name = Regex.Replace(v, "REGEX:", string.Empty, RegexOptions.IgnoreCase).Trim();
                            return name;
                        }
                        if (!string.IsNullOrWhiteSpace(v.Trim()))
                        {
                            name += Regex.Escape(v) + "|";
                        }
                        break;
                }
            }
            // Every branch appends a trailing bar, and this trim removes the last one before the
            // list is wrapped in a group.
            name = name.TrimEnd('|');
            if (!string.IsNullOrWhiteSpace(name))
            {
                name = $"({name})";
            }
            return name;
        }

        /// <summary>
        /// Reading the config path and the settings forces the user configuration to load. If that
        /// file is corrupt, the exception names it and the file is deleted if it exists.
        /// </summary>
        private static void CheckSettings()
        {
            try
            {
                _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                _ = Properties.Settings.Default.DirectoryFilter;

                if (Properties.Settings.Default.ProcessExtensionsModels is not null)
                {
                    Trace.Write(string.Empty);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                if (AssetFile.Exists(ex.Filename))
                {
                    AssetFile.Delete(ex.Filename);
                }
            }
        }

        /// <summary>
        /// Returns the distinct directories minus every entry that AssetPath.IsPathAncestorOf
        /// relates to another entry. Null or empty input gives an empty list.
        /// </summary>
        private static List<string> GetOptimizedDirs(IList<string> directories)
        {
            List<string> items = [];
            if (directories == null || directories.Count == 0)
            {
                return items;
            }

            items.AddRange(directories);
            // Deduplication ignores case and keeps the first spelling of each path.
            items = [.. items.Distinct(StringComparer.OrdinalIgnoreCase)];

            List<string> excludeDirs = [];
            // The nesting test runs over the original list, not the deduplicated one. Null entries
            // never cause an exclusion.
            for (var i = directories.Count - 1; i > -1; i--)
            {
                for (var j = 0; j < directories.Count; j++)
                {
                    if (i == j)
                    {
                        continue;
                    }

                    if (directories[i] is null || directories[j] is null)
                    {
                        continue;
                    }

                    // The test runs in both directions, so an entry is excluded whether it is the
                    // ancestor or the descendant of the other one.
                    if (AssetPath.IsPathAncestorOf(directories[i], directories[j]) || AssetPath.IsPathAncestorOf(directories[j], directories[i]))
                    {
                        excludeDirs.Add(directories[i]);
                        break;
                    }
                }
            }

            // Contains compares strings exactly, so only spellings identical to an excluded entry
            // are removed.
            _ = items.RemoveAll(dir => excludeDirs.Contains(dir));

            return items;
        }

        private void buttonRemoveDirectories_Click(object? sender, EventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems while it
            // is being enumerated.
            ListViewItem[] selected = [.. listViewCustomDirectories.SelectedItems.Cast<ListViewItem>()];
            if (selected.Length == 0)
            {
                _ = MessageBox.Show(this, Localization.Properties.Resources.AssignPreviews_RemoveConfirm, Localization.Properties.Resources.Common_Remove, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (ListViewItem item in selected)
            {
                item.Remove();
            }
        }

        private void buttonAddDirectories_Click(object? sender, EventArgs e)
        {
            using FolderBrowser browser = new("", true);
            if (browser.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            foreach (var dir in browser.FileNames.ToList())
            {
                // Items are keyed by the lowercased path, so a directory already in the list under
                // any casing is not added again.
                if (listViewCustomDirectories.Items.Find(dir.ToLowerInvariant(), false).Length == 0)
                {
                    var item = listViewCustomDirectories.Items.Add(dir);
                    item.Name = dir.ToLowerInvariant();
                    item.Checked = true;
                }
            }

            // Widens the first column to the client width minus the scrollbar width and
            // AssignedLabelStep.
            listViewCustomDirectories.Columns[0].Width = listViewCustomDirectories.ClientSize.Width - (SystemInformation.VerticalScrollBarWidth + AssignedLabelStep);
        }

        protected override void Dispose(bool disposing)
        {
            // Designer-created components are released only on an explicit dispose, before the
            // base form cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
