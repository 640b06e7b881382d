using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using OpenMcdf;
using NPOI.HPSF;
using System.Text.RegularExpressions;
using System.Threading;

namespace Prinotix.Manager.Assets
{
	/// <summary>
	/// Helper class to extract Asset MetaData from Max Files.
	/// </summary>
	public static class MaxFileProperties
    {
        /// <summary>
        /// The TMM asset property stream name.
        /// </summary>
        private const string FILE_ASSET_METADATA2 = "FileAssetMetaData2";

        /// <summary>
        /// The TMM asset property v3 stream name.
        /// </summary>
        private const string FILE_ASSET_METADATA3 = "FileAssetMetaData3";

        /// <summary>
        /// The 3DS Max summary stream name.
        /// </summary>
        private const string SUMMARY_INFORMATION = "\u0005SummaryInformation";

        /// <summary>
        /// Checks if the 3ds Max file supports metadata.
        /// </summary>
        /// <param name="file">File to check.</param>
        /// <returns>True if the file supports metadata.</returns>
        public static bool IsMetadataSupport(string file)
        {
            // A missing file is reported as unsupported rather than letting the compound file
            // reader throw.
            if (!IO.FileEx.Exists(file))
            {
                return false;
            }

            // The compound file is disposed on every path, including the early returns inside the
            // block.
            using (var cf = GetCompoundFile(file))
            {
                if (cf != null)
                {
                    // Either the v2 or the v3 metadata stream counts as metadata support.
                    var assetMetaData = GetAssetMetadataStream(cf.RootStorage);
                    if (assetMetaData != null)
                    {
                        // A stream that fails to read is treated the same as an absent or empty
                        // one.
                        try
                        {
                            var data = assetMetaData.GetData();

                            // An existing but zero-length metadata stream still means no metadata
                            // support.
                            return data != null && data.Length > 0;
                        }
                        catch { }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opens 3dsMax file and gets <see cref="CompoundFile"/>.
        /// </summary>
        /// <param name="filePath">Select max file path.</param>
        /// <param name="mode">Specify mode to open.</param>
        /// <returns>Max file binary <see cref="CompoundFile"/> or null.</returns>
        internal static CompoundFile GetCompoundFile(string filePath, CFSUpdateMode mode = CFSUpdateMode.ReadOnly)
        {
            try
            {
                // The reader is opened without sector recycling or data erasure, so a read-only
                // open never rewrites the file.
                var cf = new CompoundFile(filePath, mode, false, false);
                // A compound file without a source stream is not returned, so callers only get
                // null or a readable file.
                if (cf.HasSourceStream)
                {
                    return cf;
                }
            }
            catch (OverflowException)
            {
                // Forcing a collection lets finalizers release handles still held on the file
                // before the short wait.
                GC.Collect();

                // In some ocasions the compound file is not accessible because is being used by the windows thumb explorer
                // we wait a bit to give the OS time to free the resources.
                Thread.Sleep(50);
            }
            catch (Exception)
            {
            }

            // Every failure path returns null, so callers must null-check instead of catching.
            return null;
        }

        /// <summary>
        /// Fill summary information from iNformation stream.
        /// </summary>
        /// <param name="storage">Storage stream.</param>
        /// <returns>Summary stream.</returns>
        internal static CFStream GetDocumentSummaryInformationStream(CFStorage storage)
        {
            CFStream summaryStream = null;

            // The visit is not recursive, so only direct children of the given storage are
            // examined.
            storage.VisitEntries(
                cfStream =>
                {
                    if (cfStream.Name != DocumentSummaryInformation.DEFAULT_STREAM_NAME)
                    {
                        return;
                    }

                    // If several entries share the name, the last one visited wins.
                    summaryStream = (CFStream)cfStream;
                }, false);

            return summaryStream;
        }

        /// <summary>
        /// Fill summary information from iNformation stream.
        /// </summary>
        /// <param name="storage">Storage stream.</param>
        /// <returns>Summary stream.</returns>
        internal static CFStream GetSummaryInformationStream(CFStorage storage)
        {
            CFStream summaryStream = null;

            storage.VisitEntries(
                cfStream =>
                {
                    if (cfStream.Name != SUMMARY_INFORMATION)
                    {
                        return;
                    }

                    summaryStream = (CFStream)cfStream;
                }, false);

            return summaryStream;
        }

        /// <summary>
        /// Fill asset metadata information from stream.
        /// </summary>
        /// <param name="storage">Storage stream.</param>
        /// <returns>Asset metadata stream.</returns>
        internal static CFStream GetAssetMetadataStream(CFStorage storage)
        {
            CFStream assetDataStream = null;

            storage.VisitEntries(
                cfStream =>
                {
                    // When both v2 and v3 streams exist, whichever is visited last is returned,
                    // and its name later selects the parser.
                    if (cfStream.Name != FILE_ASSET_METADATA2 && cfStream.Name != FILE_ASSET_METADATA3)
                    {
                        return;
                    }

                    assetDataStream = (CFStream)cfStream;
                }, false);

            return assetDataStream;
        }

        /// <summary>
        /// Fill summary information using iNformation stream.
        /// </summary>
        /// <param name="fileInfo">Max file information.</param>
        /// <param name="stream">Summary stream.</param>
        internal static void FillSummaryInformation(MaxFileInfo fileInfo, CFStream stream)
        {
            if (stream == null)
            {
                return;
            }

            // An unreadable stream yields an empty list, which leaves every field of fileInfo
            // unchanged.
            var info = GetDocumentSummaryInfo(stream);
            // Once "Saved As Version:" has produced a value, later lines cannot overwrite it; the
            // other version labels apply only while Version is still 0.
            int version = 0;
            foreach (var str in info)
            {
                int outInt;
                if (version == 0 && GetStringInfo(str, "Saved As Version:", out string checkVersion) && int.TryParse(checkVersion, out outInt))
                {
                    fileInfo.Version = GetMaxVersion(outInt);
                    version = fileInfo.Version;
                }

                // These fallback labels are checked in order, and the first that parses sets
                // Version.
                if (fileInfo.Version == 0 && GetStringInfo(str, "3ds Max Version:", out checkVersion) && int.TryParse(checkVersion, out outInt))
                {
                    fileInfo.Version = GetMaxVersion(outInt);
                }

                if (fileInfo.Version == 0 && GetStringInfo(str, "3D Studio MAX Version:", out checkVersion) && int.TryParse(checkVersion, out outInt))
                {
                    fileInfo.Version = GetMaxVersion(outInt);
                }

                if (fileInfo.Version == 0 && GetStringInfo(str, "Autodesk VIZ Version:", out checkVersion) && int.TryParse(checkVersion, out outInt))
                {
                    fileInfo.Version = GetMaxVersion(outInt);
                }

                // Count fields are overwritten by each matching line, so the last occurrence wins.
                if (GetStringInfo(str, "Vertices:", out string checkValue) && int.TryParse(checkValue, out outInt))
                {
                    fileInfo.Vertices = outInt;
                }

                if (GetStringInfo(str, "Faces:", out checkValue) && int.TryParse(checkValue, out outInt))
                {
                    fileInfo.Faces = outInt;
                }

                if (GetStringInfo(str, "Objects:", out checkValue) && int.TryParse(checkValue, out outInt))
                {
                    fileInfo.Objects = outInt;
                }

                if (GetStringInfo(str, "Lights:", out checkValue) && int.TryParse(checkValue, out outInt))
                {
                    fileInfo.Lights = outInt;
                }

                if (GetStringInfo(str, "Cameras:", out checkValue) && int.TryParse(checkValue, out outInt))
                {
                    fileInfo.Cameras = outInt;
                }

                if (GetRenderer(str, "Renderer Name", out string renderer))
                {
                    string search = "Render Output=";
                    // Greater than zero means the output marker follows some renderer text; the
                    // marker and everything after it, plus the one character before it, are
                    // removed.
                    if (renderer.IndexOf(search, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        search = Regex.Escape(search);
                        renderer = Regex.Replace(renderer, "." + search + ".*", string.Empty, RegexOptions.IgnoreCase);
                    }

                    fileInfo.Renderer = renderer;
                }

                // When GetDocumentSummaryInfo captured the whole path, its re-added line stands in
                // for the split lines that began with the token.
                if (str.IndexOf("Render Output=", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The greedy pattern keeps only the text after the last "Render Output=" on
                    // the line.
                    string outputFile = Regex.Replace(str, ".*Render Output=", string.Empty).Trim();

                    if (!string.IsNullOrWhiteSpace(outputFile))
                    {
                        fileInfo.RenderOutputFiles.Add(outputFile);
                    }
                }
            }
        }

        /// <summary>
        /// Get summary info from cfstream.
        /// </summary>
        /// <param name="cfstream">Cf stream.</param>
        /// <returns>String info collection.</returns>
        private static List<string> GetDocumentSummaryInfo(CFStream cfstream)
        {
            try
            {
                if (cfstream != null)
                {
                    byte[] data = GetStreamData(cfstream);
                    if (data != null)
                    {
                        PropertySet ps = new PropertySet(data);
                        DocumentSummaryInformation dsi = new DocumentSummaryInformation(ps);

                        if (dsi.Docparts != null)
                        {
                            // The doc parts bytes are decoded as UTF-8, and the embedded null
                            // characters are then stripped.
                            string docParts = Encoding.UTF8.GetString(dsi.Docparts);

                            // Remove null characters
                            docParts = docParts.Replace("\0", string.Empty);

                            // Render Output is available only on 3ds Max v2012 or superior.
                            string renderOutput = null;
                            if (docParts.Contains("Render Output="))
                            {
                                // The output path is captured before the character cleanup below
                                // can break it; it only succeeds when the "Render Output Gamma="
                                // entry follows, separated by character 28.
                                Match match = new Regex("(Render Output=)(.*)(\\u001CRender Output Gamma=)").Match(docParts);
                                if (match.Success && match.Groups.Count > 1)
                                {
                                    renderOutput = match.Groups[2].Value;
                                }
                            }

                            // The delimiters are control characters 1 to 31, and the duplicates at
                            // the end have no effect on the split.
                            char[] prefixDelimiter = new char[]
                            {
                                (char)1,
                                (char)2,
                                (char)3,
                                (char)4,
                                (char)5,
                                (char)6,
                                (char)7,
                                (char)8,
                                (char)9,
                                (char)10,
                                (char)11,
                                (char)12,
                                (char)13,
                                (char)14,
                                (char)15,
                                (char)16,
                                (char)17,
                                (char)18,
                                (char)19,
                                (char)20,
                                (char)21,
                                (char)22,
                                (char)23,
                                (char)24,
                                (char)25,
                                (char)26,
                                (char)27,
                                (char)28,
                                (char)29,
                                (char)30,
                                (char)31,
                                (char)12,
                                (char)8,
                                (char)28,
                            };

                            // Characters outside word, whitespace, comma, caret, colon, period,
                            // equals and hyphen become new lines; new lines are themselves control
                            // characters, so entries split there as well.
                            docParts = Regex.Replace(docParts, @"[^\w,^\s,^\:,^\.,^\=,^\-]", Environment.NewLine);
                            string[] prefix = docParts.Split(prefixDelimiter, StringSplitOptions.RemoveEmptyEntries);
                            var docPartsList = new List<string>(prefix);

                            if (!string.IsNullOrWhiteSpace(renderOutput))
                            {
                                // The output path captured earlier replaces the split lines and is
                                // re-added whole, so it survives even when the cleanup has split it apart.
                                docPartsList.RemoveAll(s => s.TrimStart().StartsWith("Render Output=", StringComparison.OrdinalIgnoreCase));
                                docPartsList.Add("Render Output=" + renderOutput);
                            }

                            return docPartsList;
                        }
                    }
                }
            }
            catch (OverflowException)
            {
                // This matches the retry delay in GetCompoundFile; an empty list is then returned.
                GC.Collect();

                // In some ocasions the compound file is not accessible because is being used by the windows thumb explorer
                // we wait a bit to give the OS time to free the resources.
                Thread.Sleep(50);
            }
            catch (Exception)
            {
            }

            return new List<string>();
        }

        /// <summary>
        /// Get string info.
        /// </summary>
        /// <param name="str">String separated by non word characters.</param>
        /// <param name="search">Value to search (NOT escaped).</param>
        /// <param name="outValue">Result.</param>
        /// <returns>True if value found.</returns>
        private static bool GetStringInfo(string str, string search, out string outValue)
        {
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string searchEscaped = Regex.Escape(search);
                // This removes everything up to the label and the non-digits after it, so
                // "Vertices: 1234" leaves "1234".
                var value = Regex.Replace(str, ".*\\s*.*" + searchEscaped + "[^0-9]*", string.Empty, RegexOptions.IgnoreCase);
                // Only the first word-character token is kept, so "1,234" yields "1", which still
                // parses as an integer.
                string[] items = Regex.Split(value, @"[^\w]", RegexOptions.Compiled).Where(s => s.Trim() != string.Empty).ToArray();

                if (items.Length > 0)
                {
                    outValue = items[0];
                    return true;
                }
            }

            outValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Get string info.
        /// </summary>
        /// <param name="str">String separated by non word characters.</param>
        /// <param name="search">Value to search (NOT escaped).</param>
        /// <param name="outValue">Result.</param>
        /// <returns>True if value found.</returns>
        private static bool GetRenderer(string str, string search, out string outValue)
        {
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                search = Regex.Escape(search);
                // This strips everything up to "Renderer Name" followed by "=" and a word
                // boundary, leaving the renderer name.
                var value = Regex.Replace(str, ".*(" + search + ")+?(\\=\\b)", string.Empty, RegexOptions.IgnoreCase);
                outValue = value;

                // A label with no value after it counts as not found.
                return !string.IsNullOrWhiteSpace(value);
            }

            outValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets maximum version.
        /// </summary>
        /// <param name="version">Runtime version.</param>
        /// <returns>Max version.</returns>
        private static int GetMaxVersion(int version)
        {
            // Values below 10 are returned unchanged; from 10 on they map to years, so 10 gives
            // 2008 and 14 gives 2012.
            if (version < 10)
            {
                return version;
            }

            return 2008 + (version - 10);
        }

        /// <summary>
        /// Gets stream data.
        /// </summary>
        /// <param name="cfstream">Stream to get data.</param>
        /// <returns>Data or null.</returns>
        private static byte[] GetStreamData(CFStream cfstream)
        {
            try
            {
                if (cfstream != null)
                {
                    return cfstream.GetData();
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Read asset information from Max <see cref="CFStream"/>.
        /// </summary>
        /// <param name="cfstream">Stream to read asset info.</param>
        /// <returns>Collection of <see cref="AssetMetaData"/> of every user defined path.</returns>
        internal static List<AssetMetaData> ReadAssetsFromStream(CFStream cfstream)
        {
            List<AssetMetaData> assets = new List<AssetMetaData>();

            // Records are parsed one after another until the buffer is used up; each read moves
            // the position forward.
            byte[] sortableMarocodeSummaryInfo = GetStreamData(cfstream);
            if (sortableMarocodeSummaryInfo != null)
            {
                using (MemoryStream ms = new MemoryStream(sortableMarocodeSummaryInfo))
                {
                    while (ms.Position < ms.Length)
                    {
                        // An unrecognised stream name gives null without reading anything, so the
                        // position does not move and this loop never ends.
                        AssetMetaData data = AssetMetaDataUtil.ReadAssetMetadataFromStream(ms, cfstream.Name);
                        if (data != null)
                        {
                            assets.Add(data);
                        }
                    }
                }
            }

            return assets;
        }
    }
}
