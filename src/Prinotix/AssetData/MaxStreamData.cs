/*
 * Reads and rewrites the asset metadata stream and the property-set summary streams inside OLE
 * compound files, using OpenMcdf for the container and NPOI's HPSF classes for summary text.
 * GetCompoundFile opens the file. The metadata stream is a direct child of the root storage, named
 * after one of two record versions. ReadAssetsFromStream parses it into AssetMetaData records, and
 * the update and delete methods rebuild the whole stream in memory before committing it.
 * GetSummaryInformation turns the document summary's docparts blob into text lines that fill a
 * MaxFileData, and MarkRenderOutputs matches the render output path found there against loaded
 * assets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using NPOI.HPSF;
using OpenMcdf;

namespace Prinotix.AssetData
{
    public static class MaxStreamData
    {
        /// <summary>
        /// Stream names looked up among the root storage's direct children; the matching name also
        /// chooses the record layout in ReadAssetMetadataFromStream.
        /// </summary>
        private const string FILE_ASSET_METADATA2 = "FileAssetMetaData2";

        private const string FILE_ASSET_METADATA3 = "FileAssetMetaData3";

        /// <summary>
        /// Terminator written after every serialized string, stripped again when reading, and
        /// removed from the docparts text before parsing.
        /// </summary>
        private const string STRING_DELIMITER = "\0";

        /// <summary>
        /// Byte length of a serialized GUID, the first field of every record.
        /// </summary>
        private const int GUID_SIZE = 16;

        /// <summary>
        /// Byte length of the int32 length prefix written before each string.
        /// </summary>
        private const int TYPE_SIZE = 4;

        /// <summary>
        /// True only when the file exists, opens as a compound file and has a metadata stream
        /// holding at least one byte; failing to read the stream data also gives false.
        /// </summary>
        public static bool IsMetadataSupport(string file)
        {
            if (!FileEx.Exists(file))
            {
                return false;
            }

            using (var cFile = GetCompoundFile(file))
            {
                if (cFile != null)
                {
                    var assetDataStorage = cFile.RootStorage;

                    var assetDataStream = GetAssetMetadataStream(assetDataStorage);

                    if (assetDataStream != null)
                    {
                        try
                        {
                            var data = assetDataStream.GetData();

                            return data != null && data.Length > 0;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the metadata stream exists but holds zero bytes; a missing file, an
        /// unopenable file or a missing stream gives false here as in IsMetadataSupport, and any
        /// exception also gives false.
        /// </summary>
        public static bool IsAssetMetadataStreamEmpty(string file)
        {
            if (!FileEx.Exists(file))
            {
                return false;
            }

            try
            {
                using (var cFile = GetCompoundFile(file))
                {
                    if (cFile == null)
                    {
                        return false;
                    }

                    var assetDataStorage = cFile.RootStorage;

                    var assetDataStream = GetAssetMetadataStream(assetDataStorage);

                    if (assetDataStream == null)
                    {
                        return false;
                    }

                    var data = assetDataStream.GetData();

                    return data != null && data.Length == 0;
                }
            }
            catch
            {
                // Silently fail
            }

            return false;
        }

        /// <summary>
        /// Returns null when the file cannot be opened as a compound file, but an empty list when
        /// it opens without usable metadata, so callers can tell the two apart; the file is closed
        /// before returning.
        /// </summary>
        public static List<AssetMetaData> GetAssetMetadata(string filePath)
        {
            List<AssetMetaData> result;

            using (var cFile = GetCompoundFile(filePath))
            {
                if (cFile == null)
                {
                    return null;
                }

                result = GetAssetMetadata(cFile);
            }

            return result;
        }

        /// <summary>
        /// Rewrites the metadata stream only when some incoming asset shares a GUID with a stored
        /// record but has a different file name, compared case-insensitively; otherwise, or when
        /// there is no metadata stream, nothing is written or committed.
        /// </summary>
        public static void UpdateAssetsInFile(string fileFullPath, IList<AssetMetaData> assets)
        {
            using (var cFile = GetCompoundFile(fileFullPath, CFSUpdateMode.Update))
            {
                if (cFile == null)
                {
                    return;
                }


                var assetDataStorage = cFile.RootStorage;

                var assetDataStream = GetAssetMetadataStream(assetDataStorage);

                IList<AssetMetaData> existingAssets;

                if (assetDataStream != null)
                {
                    existingAssets = ReadAssetsFromStream(assetDataStream);

                    if (!existingAssets.Any(a => assets.Any(na => na.Guid == a.Guid && System
                                                                      .String.Compare(na.FileName, a.FileName,
                                                                      StringComparison.OrdinalIgnoreCase) !=
                                                                  0)))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Every stored record is written back in its original order, so the record count
                // stays the same; the first incoming asset with a matching GUID replaces the
                // stored record only when its name differs.
                using (var newStream = new MemoryStream())
                {
                    foreach (var asset in existingAssets)
                    {
                        var newasset = assets.FirstOrDefault(ba => ba.Guid == asset.Guid);

                        if (newasset != null
                            && string.Compare(newasset.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase) !=
                            0)
                        {
                            WriteAssetMetadataToStream(newStream, newasset);
                        }
                        else
                        {
                            WriteAssetMetadataToStream(newStream, asset);
                        }
                    }

                    assetDataStream.SetData(newStream.ToArray());
                }

                // Commit writes the rebuilt stream back into the file opened in Update mode.
                cFile.Commit();
            }
        }

        /// <summary>
        /// Matching records are blanked instead of removed, so the record count and order stay the
        /// same; GetAssetMetadata later drops them because their file names are empty.
        /// </summary>
        public static void DeleteAssets(string fileFullPath, IList<AssetMetaData> assetsToDelete)
        {
            using (var cFile = GetCompoundFile(fileFullPath, CFSUpdateMode.Update))
            {
                if (cFile == null)
                {
                    return;
                }

                var assetDataStorage = cFile.RootStorage;

                var assetDataStream = GetAssetMetadataStream(assetDataStorage);

                IList<AssetMetaData> existingAssets;

                if (assetDataStream != null)
                {
                    existingAssets = ReadAssetsFromStream(assetDataStream);

                    if (!existingAssets.Any(fileasset => assetsToDelete.Any(delasset => delasset.Guid == fileasset.Guid)))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                using (var newStream = new MemoryStream())
                {
                    foreach (var fileAsset in existingAssets)
                    {
                        var asset = assetsToDelete.FirstOrDefault(ba => ba.Guid == fileAsset.Guid);

                        if (asset != null)
                        {
                            // The blank record carries the third string only for the version-3
                            // layout, so it has the same field count as the record it replaces and
                            // the rest of the stream still parses.
                            bool isAssetMetaData3 = fileAsset is AssetMetaData3;

                            WriteEmptyAssetToStream(newStream, fileAsset.Guid.ToByteArray().Length, isAssetMetaData3);
                        }
                        else
                        {
                            WriteAssetMetadataToStream(newStream, fileAsset);
                        }
                    }

                    assetDataStream.SetData(newStream.ToArray());
                }

                cFile.Commit();
            }
        }

        /// <summary>
        /// Returns without changes when the file, the root or the document summary stream is
        /// missing, and logs and returns when parsing the docparts text throws; in those cases
        /// Description is not read either, because it is handled after the line loop.
        /// </summary>
        public static void GetSummaryInformation(MaxFileData fileInfo, CompoundFile cFile)
        {
            if (cFile == null || cFile.RootStorage == null)
            {
                return;
            }

            var dataStorage = cFile.RootStorage;


            var cfstreamDocInf = GetSummaryInformationStream(dataStorage, NPOI.HPSF.DocumentSummaryInformation.DEFAULT_STREAM_NAME);

            if (cfstreamDocInf == null)
            {
                return;
            }

            List<string> summaries;

            try
            {
                summaries = GetDocumentSummaryInfo(cfstreamDocInf);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, $"{fileInfo} {cfstreamDocInf.Size}");
                return;
            }

            // Each line is tested against every label, so one line can set several fields; for
            // most labels the last matching line wins, but Version is set only while it is still
            // zero, so the first version label found in line order sticks.
            foreach (var entry in summaries)
            {
                int intValue;

                string value;

                // Example: the line "Saved As Version: 26.0" yields the token "26", which
                // GetMaxVersion maps to 2024.
                if (GetStringInfo(entry, "Saved As Version:", out value) && int.TryParse(value, out intValue))
                {
                    fileInfo.SavedAsVersion = GetMaxVersion(intValue);
                }

                if (fileInfo.Version == 0 && GetStringInfo(entry, "3ds Max Version:", out value)
                                          && int.TryParse(value, out intValue))
                {
                    fileInfo.Version = GetMaxVersion(intValue);
                }

                if (fileInfo.Version == 0 && GetStringInfo(entry, "3D Studio MAX Version:", out value)
                                          && int.TryParse(value, out intValue))
                {
                    fileInfo.Version = GetMaxVersion(intValue);
                }

                if (fileInfo.Version == 0 && GetStringInfo(entry, "Autodesk VIZ Version:", out value)
                                          && int.TryParse(value, out intValue))
                {
                    fileInfo.Version = GetMaxVersion(intValue);
                }

                double inDouble;

                // Fallback while Version is still zero: the text after the last colon is parsed as
                // an invariant-culture number with commas turned into dots, e.g. " 14,5" becomes
                // 14.5, is truncated to 14 and maps to 2012.
                if (fileInfo.Version == 0 && entry.StartsWith("3ds Max "))
                {
                    var split = entry.Split(':');

                    if (split.Length > 1 && double.TryParse(split[split.Length - 1].Trim().Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                                                            out inDouble))
                    {
                        fileInfo.Version = GetMaxVersion((int)inDouble);
                    }
                }


                long longValue;

                // Vertices and faces parse as long and the other counts as int; a token that does
                // not parse leaves the field unchanged.
                if (GetStringInfo(entry, "Vertices:", out value) && long.TryParse(value, out longValue))
                {
                    fileInfo.Vertices = longValue;
                }

                if (GetStringInfo(entry, "Faces:", out value) && long.TryParse(value, out longValue))
                {
                    fileInfo.Faces = longValue;
                }

                if (GetStringInfo(entry, "Objects:", out value) && int.TryParse(value, out intValue))
                {
                    fileInfo.Objects = intValue;
                }

                if (GetStringInfo(entry, "Lights:", out value) && int.TryParse(value, out intValue))
                {
                    fileInfo.Lights = intValue;
                }

                if (GetStringInfo(entry, "Cameras:", out value) && int.TryParse(value, out intValue))
                {
                    fileInfo.Cameras = intValue;
                }
                string rendererValue;
                if (GetRenderer(entry, "Renderer Name", out rendererValue))
                {
                    // strip the render output glued to the renderer name
                    var s = "Render Output=";
                    if (rendererValue.IndexOf(s, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        s = System.Text.RegularExpressions.Regex.Escape(s);
                        // The leading dot also removes the single character just before the token,
                        // and the trailing ".*" drops the path that follows it.
                        rendererValue = System.Text.RegularExpressions.Regex.Replace(rendererValue, @".(" + s + @").*", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }

                    fileInfo.Renderer = rendererValue;
                }

                // The greedy ".*" removes everything through the last "Render Output=" in the
                // line, so the path after it remains; blank values are skipped, and each matching
                // line adds one entry.
                if (entry.IndexOf("Render Output=", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var renderOutputFile = System.Text.RegularExpressions.Regex
                                               .Replace(entry, @".*Render Output=", string.Empty)
                                               .Trim();

                    if (!string.IsNullOrWhiteSpace(renderOutputFile))
                    {
                        fileInfo.RenderOutputFiles.Add(renderOutputFile);
                    }
                }
            }

            try
            {
                var sCfstreamDoc = GetSummaryInformationStream(dataStorage, "\u0005SummaryInformation");

                if (sCfstreamDoc != null)
                {
                    try
                    {
                        var sCfstreamDocData = sCfstreamDoc.GetData();

                        if (sCfstreamDocData != null && sCfstreamDocData.Length > 0 && PropertySet.IsPropertySetStream(sCfstreamDocData, 0, sCfstreamDocData.Length))
                        {
                            var si = new SummaryInformation(new PropertySet(sCfstreamDocData));
                            fileInfo.Description = si.Comments ?? string.Empty;
                        }
                    }
                    catch
                    {
                        fileInfo.Description = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // Just silently fail as this is minor piece of data.
            }
        }

        /// <summary>
        /// Returns the trimmed text between "Render Output=" and the "\x1CRender Output Gamma="
        /// marker, or null when either is absent or the capture is blank; the regex is
        /// case-sensitive, and its greedy capture runs to the last marker on the line.
        /// </summary>
        private static string FindRenderOutput(string docpartsText)
        {
            if (string.IsNullOrEmpty(docpartsText) ||
                !docpartsText.Contains("Render Output=", true))
                return null;

            var m = RenderOutputRegex.Match(docpartsText);
            if (!m.Success || m.Groups.Count < 3)
                return null;

            var raw = m.Groups[2].Value.Trim(); // full path/file as written
            if (raw.Length <= 0)
                return null;

            return raw;
        }

        /// <summary>
        /// Decodes the document summary stream again on its own and turns any failure into null, so
        /// MarkRenderOutputs gets no exception from here.
        /// </summary>
        private static string GetRenderOutputFile(CompoundFile cFile)
        {
            try
            {
                if (cFile?.RootStorage == null)
                    return null;

                var cfstream = GetSummaryInformationStream(cFile.RootStorage, NPOI.HPSF.DocumentSummaryInformation.DEFAULT_STREAM_NAME);
                var bytes = GetStreamData(cfstream);
                if (bytes == null || bytes.Length == 0 || !NPOI.HPSF.PropertySet.IsPropertySetStream(bytes, 0, bytes.Length))
                    return null;

                var dsi = new NPOI.HPSF.DocumentSummaryInformation(new NPOI.HPSF.PropertySet(bytes));
                if (dsi.Docparts == null || dsi.Docparts.Length == 0)
                    return null;

                // NULs are removed before matching so that the path and its marker form contiguous
                // text.
                var docpartsText = System.Text.Encoding.UTF8.GetString(dsi.Docparts)
                                          .Replace("\0", string.Empty);

                return FindRenderOutput(docpartsText);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets IsRenderOutput on each asset whose stored or resolved file name equals the render
        /// output path under AssetPath.IsPathEquals; assets already flagged from their type are
        /// skipped, and nothing changes when the list is empty or no path is found.
        /// </summary>
        public static void MarkRenderOutputs(IList<AssetMetaData> assets, CompoundFile cFile)
        {
            if (assets == null || assets.Count == 0)
                return;

            var renderOutput = GetRenderOutputFile(cFile);
            if (renderOutput == null)
                return;

            foreach (var asset in assets)
            {
                if (asset.IsRenderOutput)
                    continue;

                if (AssetPath.IsPathEquals(asset.FileName, renderOutput)
                    || AssetPath.IsPathEquals(asset.ResolvedFileName, renderOutput))
                {
                    asset.IsRenderOutput = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// The render output path is captured from the NUL-free text first, because the cleanup
        /// below turns path separators into line breaks. A missing stream, data that is not a
        /// property set, or empty docparts gives an empty list. An OverflowException also gives an
        /// empty list, after a collection and a short pause. Other exceptions reach
        /// GetSummaryInformation, which logs them.
        /// </summary>
        private static List<string> GetDocumentSummaryInfo(CFStream cfstream)
        {
            try
            {
                if (cfstream != null)
                {
                    var data = GetStreamData(cfstream);

                    if (data != null && data.Length > 0
                        && PropertySet.IsPropertySetStream(data, 0, data.Length))
                    {
                        var dsi = new DocumentSummaryInformation(new PropertySet(data));

                        if (dsi.Docparts != null && dsi.Docparts.Length > 0)
                        {
                            var str = System.Text.Encoding
                                .UTF8.GetString(dsi.Docparts);

                            // Handle null characters system specific
                            str = str.Replace(STRING_DELIMITER, string.Empty);

                            // Extract Render Output=<path/file> 
                            // (which comes merged/glued (w/o token delimiter) right after Renderer PCOMP=<file>(000*)Anti-aliasing=..PDWORDs)
                            var renderOutput = FindRenderOutput(str);

                            // Update to handle any special characters
                            var chars = new[]
                            {
                                '\x1', '\x2', '\x3', '\x4', '\x5', '\x6', '\a', '\b', '\t', '\n',
                                '\v', '\f', '\r', '\xE', '\xF', '\x10', '\x11', '\x12', '\x13',
                                '\x14', '\x15', '\x16', '\x17', '\x18', '\x19', '\x1A', '\x1B',
                                '\x1C', '\x1D', '\x1E', '\x1F', '\f', '\b', '\x1C'
                            };

                            // Every character other than word characters, whitespace, comma,
                            // caret, colon, dot, equals and hyphen becomes a line break, e.g.
                            // "Render Output=C:\out\a.png" splits into "Render Output=C:", "out"
                            // and "a.png".
                            str = System.Text.RegularExpressions.Regex
                                .Replace(str, @"[^\w,^\s,^\:,^\.,^\=,^\-]", Environment.NewLine);

                            // Splitting on the line breaks and the other control characters listed
                            // above drops empty pieces, while spaces inside a line are kept.
                            var docparts = new List<string>(
                                str.Split(chars, StringSplitOptions.RemoveEmptyEntries));

                            if (!string.IsNullOrWhiteSpace(renderOutput))
                            {
                                // Added back as one whole entry, in place of the lines the cleanup
                                // split it into, so the caller can read the full path.
                                docparts.RemoveAll(s => s.TrimStart().StartsWith("Render Output=", StringComparison.OrdinalIgnoreCase));
                                docparts.Add("Render Output=" + renderOutput);
                            }

                            return docparts;
                        }
                    }
                }
            }
            catch (OverflowException)
            {
                // Memory consumptions, as .Net thrown System.OverflowException (when encountered driver error)
                // Force garbage collection, followed by thread sleep will fix this condition
                // Usually error condition only as ReadOnly or driver error encountered
                GC.Collect();
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception)
            {
                throw;
            }

            return new List<string>();
        }

        /// <summary>
        /// Deletes everything through the last case-insensitive occurrence of the label, plus any
        /// non-digits after it, and returns the first word-character run left. For example,
        /// "Vertices: 1234 x" gives "1234", and "Saved As Version: 26.0" gives "26" because the dot
        /// splits tokens. The result is false with an empty value when the label is absent or
        /// nothing remains.
        /// </summary>
        private static bool GetStringInfo(string str, string search, out string outValue)
        {
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                search = System.Text.RegularExpressions.Regex.Escape(search);

                var found = System.Text.RegularExpressions.Regex.Split(
                                             System.Text.RegularExpressions.Regex.Replace(str, @".*\s*.*" + search + @"[^0-9]*",
                                                                                          string.Empty,
                                                                                          System.Text.RegularExpressions.RegexOptions
                                                                                                 .IgnoreCase),
                                             @"[^\w]",
                                             System.Text.RegularExpressions.RegexOptions.Compiled)
                                  .Where(s => s.Trim() != string.Empty)
                                  .ToArray();

                if (found.Length > 0)
                {
                    outValue = found[0];

                    return true;
                }
            }

            outValue = string.Empty;

            return false;
        }

        /// <summary>
        /// Removes everything through the last "Renderer Name=" that is followed by a word
        /// character and returns the rest; if the label appears without such a match, the whole
        /// line comes back unchanged, and a blank result gives false.
        /// </summary>
        private static bool GetRenderer(string str, string search, out string outValue)
        {
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                search = System.Text.RegularExpressions.Regex.Escape(search);

                var found = System.Text.RegularExpressions.Regex.Replace(str, @".*(" + search + @")+?(\=\b)",
                                                                         string.Empty,
                                                                         System.Text.RegularExpressions.RegexOptions
                                                                                .IgnoreCase);

                outValue = found;

                return !string.IsNullOrWhiteSpace(found);
            }

            outValue = string.Empty;

            return false;
        }

        /// <summary>
        /// Values below 10 pass through; from 10 on, the result is 2008 plus the difference, e.g.
        /// 10 gives 2008, 16 gives 2014 and 27 gives 2025.
        /// </summary>
        private static int GetMaxVersion(int version)
        {
            const int DIFF_VERSION = 10;

            // offset from MAX versions less than 10... 

            return version < DIFF_VERSION ? version : 2008 + version - DIFF_VERSION;
        }

        /// <summary>
        /// Opens in the given mode, read-only by default, and returns null instead of throwing when
        /// the file is missing or unparsable or has no source stream; the caller owns and disposes
        /// the result, as the using blocks here do, and an OverflowException adds a collection and
        /// short pause first.
        /// </summary>
        public static CompoundFile GetCompoundFile(string filePath,
                                                   CFSUpdateMode mode = CFSUpdateMode.ReadOnly)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                var cFile = new CompoundFile(filePath, mode,
                                             CFSConfiguration.Default);

                if (cFile.HasSourceStream)
                {
                    return cFile;
                }
            }
            catch (OverflowException)
            {
                // Memory consumptions, as .Net thrown System.OverflowException (when encountered driver error)
                // Force garbage collection, followed by thread sleep will fix this condition
                // Usually error condition only as ReadOnly or driver error encountered
                GC.Collect();

                System.Threading.Thread.Sleep(20);
            }
            catch (CFFileFormatException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Scans only the storage's direct children, because the false argument turns off
        /// recursion, and returns the last entry named for either metadata version, or null; an
        /// entry with that name is cast to a stream.
        /// </summary>
        public static CFStream GetAssetMetadataStream(CFStorage storage)
        {
            CFStream assetDataStream = null;

            storage.VisitEntries(cfStream =>
                                 {
                                     if (cfStream.Name != FILE_ASSET_METADATA2 && cfStream.Name != FILE_ASSET_METADATA3)
                                     {
                                         return;
                                     }

                                     assetDataStream = (CFStream)cfStream;
                                 }, false);
            return assetDataStream;
        }

        /// <summary>
        /// Never returns null: a missing, empty or unreadable stream gives an empty list, and
        /// records that survive the blank-name filter are then checked against the summary's render
        /// output path.
        /// </summary>
        internal static List<AssetMetaData> GetAssetMetadata(CompoundFile cFile)
        {
            List<AssetMetaData> ret = new List<AssetMetaData>();

            var assetDataStorage = cFile.RootStorage;

            var assetDataStream = GetAssetMetadataStream(assetDataStorage);

            if (assetDataStream != null)
            {
                try
                {
                    var data = assetDataStream.GetData();

                    if (data != null && data.Length > 0)
                    {
                        var assets = ReadAssetsFromStream(assetDataStream);

                        if (assets != null)
                        {
                            ret = new List<AssetMetaData>();

                            foreach (var asset in assets)
                            {
                                //max can produce Assetmetadata with empty paths....ex boxd
                                if (!string.IsNullOrWhiteSpace(asset.FileName))
                                {
                                    ret.Add(asset);
                                }
                            }

                            MarkRenderOutputs(ret, cFile);
                        }
                    }
                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads records back to back until the buffer is used up; the stream's name picks the
        /// layout, so callers pass streams found by GetAssetMetadataStream, and unreadable data
        /// gives an empty list.
        /// </summary>
        public static List<AssetMetaData> ReadAssetsFromStream(CFStream cfstream)
        {
            var assets = new List<AssetMetaData>();

            var data = GetStreamData(cfstream);

            if (data != null)
            {
                using (var cfsDataStream = new MemoryStream(data))
                {
                    while (cfsDataStream.Position < cfsDataStream.Length)
                    {
                        var res = ReadAssetMetadataFromStream(cfsDataStream, cfstream.Name);

                        if (res != null)
                        {
                            assets.Add(res);
                        }
                    }
                }
            }

            return assets;
        }

        /// <summary>
        /// Same direct-children scan as GetAssetMetadataStream, with an exact, case-sensitive name
        /// match.
        /// </summary>
        public static CFStream GetSummaryInformationStream(CFStorage storage, string streamName)
        {
            CFStream summaryStream = null;

            storage.VisitEntries(cfStream =>
                                 {
                                     if (cfStream.Name != streamName)
                                     {
                                         return;
                                     }

                                     summaryStream = (CFStream)cfStream;
                                 }, false);
            return summaryStream;
        }

        /// <summary>
        /// Returns null instead of throwing when the stream is null or its data cannot be read.
        /// </summary>
        private static byte[] GetStreamData(CFStream cfstream)
        {
            try
            {
                if (cfstream != null)
                {
                    return cfstream.GetData();
                }
            }
            catch
            {
            }

            return null;
        }

        private static AssetMetaData ReadAssetMetadataFromStream(Stream stream, string name)
        {
            switch (name)
            {
                case FILE_ASSET_METADATA2:
                    return ReadAssetMetadata2FromStream(stream);

                case FILE_ASSET_METADATA3:
                    return ReadAssetMetadata3FromStream(stream);
            }

            return null;
        }

        /// <summary>
        /// Writes one record in the layout GetAssetData reads: 16 GUID bytes, then type and file
        /// name as length-prefixed strings, plus the resolved name only for AssetMetaData3
        /// instances.
        /// </summary>
        private static void WriteAssetMetadataToStream(Stream stream, AssetMetaData asset)
        {
            var guidByteArray = asset.Guid.ToByteArray();

            stream.Write(guidByteArray, 0, guidByteArray.Length);

            WriteString(stream, asset.Type);

            WriteString(stream, asset.FileName);

            var metaData3 = asset as AssetMetaData3;

            if (metaData3 != null)
            {
                WriteString(stream, metaData3.ResolvedFileName);
            }
        }

        /// <summary>
        /// A blank record has a GUID-sized run of zero bytes and empty strings, each taking 4
        /// length bytes and a 2-byte terminator, so it is 28 bytes for version 2 and 34 bytes for
        /// version 3.
        /// </summary>
        private static void WriteEmptyAssetToStream(Stream stream, int guidSize, bool isAssetMetaData3)
        {
            var guid = new byte[guidSize];

            for (var i = 0; i < guid.Length; i++)
            {
                guid[i] = 0;
            }

            stream.Write(guid, 0, guid.Length);

            WriteString(stream, string.Empty);

            WriteString(stream, string.Empty);

            if (!isAssetMetaData3)
            {
                return;
            }

            WriteString(stream, string.Empty);
        }

        private static AssetMetaData ReadAssetMetadata2FromStream(Stream stream)
        {
            Guid guid;
            string type;
            string fileName;

            GetAssetData(stream, out guid, out type, out fileName);

            var asset = new AssetMetaData(guid, type, fileName, false);

            return asset;
        }

        /// <summary>
        /// Version-3 records add a resolved file name after the shared fields; a blank file name is
        /// replaced by the resolved one, and the type "renderoutput", in any case, flags the asset
        /// as a render output.
        /// </summary>
        private static AssetMetaData3 ReadAssetMetadata3FromStream(Stream stream)
        {
            Guid guid;

            string type;

            string fileName;

            GetAssetData(stream, out guid, out type, out fileName);

            var resolvedFileNameSize = ReadSize(stream, TYPE_SIZE);

            var resolvedFileName = ReadString(stream, resolvedFileNameSize);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = resolvedFileName;
            }

            var isRenderOutput = type.ToLowerInvariant() == "renderoutput";

            var asset = new AssetMetaData3(guid, type, fileName, resolvedFileName, isRenderOutput);

            return asset;
        }

        /// <summary>
        /// Reads the fields shared by both layouts in order: the GUID, then the type length and
        /// text, then the file name length and text.
        /// </summary>
        private static void GetAssetData(Stream stream, out Guid guid, out string type, out string fileName)
        {
            guid = ReadGuid(stream, GUID_SIZE);

            var typeSize = ReadSize(stream, TYPE_SIZE);

            type = ReadString(stream, typeSize);

            var fileNameSize = ReadSize(stream, TYPE_SIZE);
            
            fileName = ReadString(stream, fileNameSize);
        }

        /// <summary>
        /// If fewer than 16 bytes remain, the unread tail of the buffer stays zero, so a truncated
        /// record still yields a Guid.
        /// </summary>
        private static Guid ReadGuid(Stream stream, int guidSize)
        {
            var guidByteArray = new byte[guidSize];

            stream.Read(guidByteArray, 0, guidSize);

            var guid = new Guid(guidByteArray);
            
            return guid;
        }

        /// <summary>
        /// Decodes the 4-byte length in the machine's byte order, which BitConverter.GetBytes in
        /// WriteString also uses; bytes that are not read count as zero.
        /// </summary>
        private static int ReadSize(Stream stream, int byteSize)
        {
            var sizeByteArray = new byte[byteSize];
            
            stream.Read(sizeByteArray, 0, byteSize);
            
            var size = BitConverter.ToInt32(sizeByteArray, 0);
            
            return size;
        }

        /// <summary>
        /// The size counts characters without the terminator, so (size + 1) * 2 bytes are read;
        /// e.g. size 6 reads 14 bytes, decodes 7 characters and drops the final NUL. A negative
        /// size reads nothing. A size past the end of a seekable stream is clipped to the bytes
        /// remaining. The long arithmetic keeps int.MaxValue from overflowing.
        /// </summary>
        private static string ReadString(Stream stream, int size)
        {
            var requestedByteSize = ((long)size + 1) * sizeof(char);

            if (requestedByteSize < 0)
            {
                requestedByteSize = 0;
            }

            if (stream.CanSeek)
            {
                var remaining = Math.Max(0L, stream.Length - stream.Position);

                if (requestedByteSize > remaining)
                {
                    requestedByteSize = remaining;
                }
            }

            // Guards the cast to int, which a value not clipped above, as from a non-seekable
            // stream, could exceed.
            if (requestedByteSize > int.MaxValue)
            {
                throw new InvalidDataException("String size exceeds the available data.");
            }

            var dataByteSize = (int)requestedByteSize;

            var stringByteArray = new byte[dataByteSize];

            stream.Read(stringByteArray, 0, dataByteSize);

            var result = System.Text.Encoding.Unicode.GetString(stringByteArray);

            if (result.EndsWith(STRING_DELIMITER))
            {
                return result.Remove(result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Mirrors ReadString, so value must be non-null: a 4-byte prefix holding value.Length,
        /// then the UTF-16 bytes of the value plus a NUL, e.g. "Bitmap" becomes 4 + 14 bytes.
        /// </summary>
        private static void WriteString(Stream stream, string value)
        {
            var lengthByteArray = BitConverter.GetBytes(value.Length);

            stream.Write(lengthByteArray, 0, lengthByteArray.Length);

            var stringByteArray =
                System.Text.Encoding.Unicode.GetBytes(value + STRING_DELIMITER);

            stream.Write(stringByteArray, 0, stringByteArray.Length);
        }

        // Matches: Render Output=<path/file> up to the following Render Output Gamma= token
        private static readonly System.Text.RegularExpressions.Regex RenderOutputRegex =
            new System.Text.RegularExpressions.Regex(@"(Render Output=)(.*)(\u001CRender Output Gamma=)",
                                                 System.Text.RegularExpressions.RegexOptions.Compiled);
    }
}
