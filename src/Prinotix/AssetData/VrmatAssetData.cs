/*
 * Reads file paths out of an XML material file and writes resolved paths back into it.
 * GetAssetFiles collects the string parameter values selected by the XPath into AssetFiles.
 * UpdateAssets reloads the XML, swaps each path found in AssetFiles for that entry's resolved
 * path, and saves only when something changed. It therefore relies on AssetFiles already holding
 * entries whose FileName matches the stored text.
 */
using System;
using System.IO;
using System.Linq;

using Prinotix.IO;

namespace Prinotix.AssetData
{
    public sealed class VrmatAssetData : MaxAssetData
    {
        /// <summary>
        /// The leading "//" makes the query search the whole document, whatever node it is run
        /// from.
        /// </summary>
        private const string xPath = "//Asset/plugin/vrayplugin/parameters/parameter[@handler='FileBrowserHandler'][@type='string']/value";

        public VrmatAssetData(string filePath)
            : base(filePath)
        {
        }

        public VrmatAssetData(string filePath, string resolvedFileName, MaxAssetData parent = null)
            : base(filePath, resolvedFileName, parent)
        {
        }

        public override bool IsMetaDataSupport => false;

        /// <summary>
        /// Rebuilds AssetFiles on each call; values that AssetPath rejects are skipped, and each
        /// kept path serves as both file name and resolved name.
        /// </summary>
        public override void GetAssetFiles()
        {
            if (!IsExist)
            {
                return;
            }

            AssetFiles.Clear();

            var doc = new System.Xml.XmlDocument();

            doc.Load(ResolvedFileName);

            var nav = doc.FirstChild.SelectNodes(xPath);

            if (nav == null)
            {
                return;
            }

            foreach (var node in nav)
            {
                //should be fully qualified path
                var vrmatFile = GetVrMatFileName(node as System.Xml.XmlNode);

                if (AssetPath.IsValidPath(vrmatFile))
                {
                    var asset = new AssetData(vrmatFile, vrmatFile, string.Empty);

                    AssetFiles.Add(asset);
                }
            }
        }

        public void UpdateAssets()
        {
            if (!File.Exists(ResolvedFileName))
            {
                return;
            }
            
            var doc = new System.Xml.XmlDocument();

            doc.Load(ResolvedFileName);

            var nav = doc.FirstChild.SelectNodes(xPath);

            if (nav == null)
            {
                return;
            }

            var found = false;

            // Each node's normalized path is compared with every entry's FileName; on a match the
            // resolved path is written with forward slashes.
            foreach (System.Xml.XmlNode node in nav)
            {
                //should be fully qualified path or invalid
                string vrmatFile = GetVrMatFileName(node);

                if (AssetPath.IsValidPath(vrmatFile))
                {
                    var asset = AssetFiles.FirstOrDefault(a => AssetPath.IsPathEquals(a.FileName, vrmatFile));

                    if (asset != null)
                    {
                        var vrmatResolvedFile = asset.ResolvedFileName.Replace("\\", "/");

                        node.InnerText = vrmatResolvedFile;

                        found = true;
                    }
                }
            }

            if (found)
            {
                doc.Save(ResolvedFileName);
            }
        }

        public override MaxAssetData Clone()
        {
            var asset = new VrmatAssetData(FileName, ResolvedFileName, Parent);

            asset.SetAssetFiles(AssetFiles);

            return asset;
        }

        /// <summary>
        /// Text containing a forward or back slash is expanded with AssetPath.GetFullPath, text
        /// without one, such as a bare file name, is returned as is, and a null or blank node gives
        /// an empty string.
        /// </summary>
        private static string GetVrMatFileName(System.Xml.XmlNode xmlNode)
        {
            var sName = string.Empty;

            if (xmlNode != null && !String.IsNullOrWhiteSpace(xmlNode.InnerText))
            {
                sName = xmlNode.InnerText;

                var split = sName.IndexOf("/");

                if (split < 0)
                {
                    split = sName.IndexOf("\\");
                }

                if (split >= 0)
                {
                    sName = AssetPath.GetFullPath(sName);
                }
            }

            return sName;
        }
    }
}
