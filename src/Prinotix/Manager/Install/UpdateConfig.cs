/*
 * Upgrades a settings XML file in place: UpdateConfiguration loads it, reads the number in the
 * first Version element, applies the steps owed to that number, raises the number with
 * UpdateVersion and saves. A missing Version stays missing, because UpdateVersion only edits an
 * existing node, so such a file counts as version 0 on every run, and the steps are written to
 * tolerate repeating. MigrateConfig is a separate pass over an already loaded document. Every step
 * edits the XmlDocument in memory, and nothing reaches disk until Save.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Manager.Install
{
    public static class UpdateConfig
    {
        /// <summary>
        /// Writes newVersion only when the stored value is lower or is not an integer: a stored 3
        /// with newVersion 2 stays 3, while a stored "abc" becomes "2". A null doc or a document
        /// with no Version element is left unchanged.
        /// </summary>
        public static void UpdateVersion(XmlDocument doc, int newVersion)
        {
            var node = doc?.SelectSingleNode("//Version");
            if (node == null)
            {
                return;
            }

            // Do not downgrade the version
            if (int.TryParse(node.InnerText, out var oldVersion) && (oldVersion >= newVersion))
            {
                return;
            }

            node.InnerText = newVersion.ToString();
        }

        public static int GetVersion(XmlDocument doc)
        {
            var node = doc?.SelectSingleNode("//Version");
            if (node == null)
            {
                return 0;
            }

            // int.TryParse rejects text such as "3.1" or "v3", which therefore reads as 0 and
            // counts as older than every real version.
            if (int.TryParse(node.InnerText, out var version))
            {
                return version;
            }

            return 0; // Not defined
        }

        /// <summary>
        /// Unlike the methods above, doc is used here without a null check. The matches are copied
        /// into a List first, so replacing elements does not disturb the sequence being walked.
        /// </summary>
        public static void MigrateConfig(XmlDocument doc)
        {
            // Covnert old types to a correct key
            var validTypes = new HashSet<string> { "Models", "Materials", "Textures", "IES", "Explorer", "AssetTracking", "Unknown" };
            XmlNodeList nodeList = doc.SelectNodes("//AssetType");
            if (nodeList != null)
            {
                foreach (XmlNode item in nodeList.Cast<XmlNode>().ToList())
                {
                    // Only values found in validTypes are rewritten; any other AssetType element
                    // keeps its old tag.
                    if (!validTypes.Contains(item.InnerText))
                    {
                        continue;
                    }

                    // Migrate from an old tag
                    var newNode = doc.CreateElement("AssetCategory");
                    // The new element receives the old one's child markup but none of its
                    // attributes, since CreateElement starts it empty.
                    newNode.InnerXml = item.InnerXml;
                    item.ParentNode?.ReplaceChild(newNode, item);
                }
            }

            // Deprecated since v3
            RemoveNodes(doc, "//FiltersAdditional");
        }

        /// <summary>
        /// Does nothing when the file is absent. An exception from any step is written to the
        /// console instead of being thrown, and a failure before Save leaves the file untouched.
        /// </summary>
        public static void UpdateConfiguration(string configFile, int version)
        {
            // Configuration must be already copied
            if (File.Exists(configFile) == false)
            {
                return;
            }

            // Update configuration
            try
            {
                var doc = new XmlDocument();
                doc.Load(configFile);

                // Read once before any change, so the checks below see the old number even though
                // UpdateVersion rewrites it afterwards. For example, a version 1 file updated to 4
                // loses its AssetFilters, gains AiSearch and is stamped 4, while a version 3 file
                // only has its number raised.
                var currentVersion = GetVersion(doc);

                // Remove Advanced settings
                if (currentVersion == 1)
                {
                    RemoveNodes(doc, "//AssetFilters");
                }

                // Enable AI filters for configs older than v3
                if (currentVersion < 3)
                {
                    EnableAiSearch(doc);
                }

                UpdateVersion(doc, version);

                doc.Save(configFile);
            }
            catch (Exception exc)
            {
                Console.WriteLine(value: exc);
            }
        }

        // Adds the AiSearch flag to the search and filter flags and turns on interactive search
        private static void EnableAiSearch(XmlDocument doc)
        {
            // SelectSingleNode edits only the first match of each path. The flag text is a list of
            // tokens separated by spaces: "Models Textures" becomes "Models Textures AiSearch",
            // blank text becomes "AiSearch", and text that already holds the token is left alone,
            // so repeated runs add nothing.
            foreach (var path in new[] { "//SearchFlag", "//FilterFlag", "//FilterFlagCurrent" })
            {
                var node = doc.SelectSingleNode(path);
                if (node == null)
                {
                    continue;
                }

                var tokens = (node.InnerText ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (Array.IndexOf(tokens, "AiSearch") < 0)
                {
                    node.InnerText = string.IsNullOrWhiteSpace(node.InnerText) ? "AiSearch" : node.InnerText.TrimEnd() + " AiSearch";
                }
            }

            var interactive = doc.SelectSingleNode("//InteractiveSearch");
            if (interactive != null)
            {
                interactive.InnerText = "true";
            }
        }

        /// <summary>
        /// Remove nodes
        /// </summary>
        private static void RemoveNodes(XmlDocument doc, string xmlPath)
        {
            // Remove node
            XmlNodeList nodeList = doc.SelectNodes(xmlPath);
            if (nodeList == null)
            {
                return;
            }

            // The matches are collected before any is removed, so detaching nodes cannot change
            // the selection while it is being enumerated.
            var removeList = new List<XmlNode>();
            foreach (XmlNode item in nodeList)
            {
                removeList.Add(item);
            }

            foreach (var item in removeList)
            {
                item.ParentNode?.RemoveChild(item);
            }
        }
    }
}
