/*
 * Reads and rewrites asset-reference records and summary properties stored in OLE compound files
 * through OpenMcdf. The path-based methods open a file with GetCompoundFile, find the
 * FileAssetMetaData2 or FileAssetMetaData3 stream directly under the root storage, and decode it
 * into records. Each record is a 16-byte GUID followed by length-prefixed UTF-16 strings.
 * UpdateAssetsInFile and DeleteAssets decode every record, re-encode them in the same order into a
 * memory buffer, replace the stream's data and commit; deleted records are blanked, not removed.
 * GetSummaryInformation parses the DocumentSummaryInformation and SummaryInformation property sets
 * with NPOI and fills a MaxFileData from labelled text values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenMcdf;

namespace Prinotix.AssetData
{
    public static class MaxStreamData
    {
        /// <summary>
        /// Stream name for the two-string record layout (type, file name).
        /// </summary>
        private const string FILE_ASSET_METADATA2 = "FileAssetMetaData2";
        /// <summary>
        /// Stream name for the three-string record layout, which adds a resolved file name after
        /// the file name.
        /// </summary>
        private const string FILE_ASSET_METADATA3 = "FileAssetMetaData3";
        /// <summary>
        /// Terminator appended after every string on write and stripped once on read; in UTF-16 it
        /// takes two bytes.
        /// </summary>
        private const string STRING_DELIMITER = "\0";
        /// <summary>
        /// Byte length of the GUID that opens each record.
        /// </summary>
        private const int GUID_SIZE = 16;
        /// <summary>
        /// Byte width of each string's length prefix, decoded as an Int32.
        /// </summary>
        private const int TYPE_SIZE = 4;

        /// <summary>
        /// Safely gets a <see cref="CompoundFile" /> from a file on disk
        /// </summary>
        /// <param name="filePath">Path to file on disk</param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static CompoundFile GetCompoundFile(string filePath, CFSUpdateMode mode = CFSUpdateMode.ReadOnly)
        {
            // A missing path gives null before any open is tried, so callers need only a null
            // check.
            if (!File.Exists(filePath)) return null;

            try
            {
                var file = new CompoundFile(filePath, mode, CFSConfiguration.Default);
                // The file is returned only when it has a source stream; otherwise control falls
                // through to the null at the end.
                if (file.HasSourceStream)
                {
                    return file;
                }
            }
            catch (System.OverflowException)
            {
                // An OverflowException forces a garbage collection and a short pause, then the
                // method returns null without retrying.
                System.GC.Collect();
                System.Threading.Thread.Sleep(20);
            }
            catch (CFFileFormatException)
            {
                // Catch one specific exception, this just means it is NOT an OLE Compound File
            }
            catch (Exception ex)
            {
                // rare other exceptions can happen as well in corrupt files:
                // - NullReferenceException in OpenMcdf.CFSFileStream.Seek
                // - CFCorruptedFileException
                // - EndOfStreamException
                if (ex.GetType() != typeof(CFFileFormatException))
                {
                    // Other failures from corrupt files are written to debug output, and the
                    // method returns null.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            }
            return null;
        }
        public static CFStream GetAssetMetadataStream(CFStorage storage)
        {
            CFStream assetDataStream = null;
            // Only direct children of the storage are visited. If both metadata streams exist, the
            // later visited one wins because each match overwrites the variable.
            storage.VisitEntries(cfStream =>
            {
                // Entries with other names are ignored; a matching entry is cast to CFStream, so
                // it must be a stream, not a storage.
                if (cfStream.Name != FILE_ASSET_METADATA2 && cfStream.Name != FILE_ASSET_METADATA3) return;
                assetDataStream = (CFStream)cfStream;
            }, recursive: false);

            return assetDataStream;
        }
        /// <summary>
        /// Reads the asset metadata in the <see cref="CompoundFile"/> and maps them to an <see cref="AssetMetaData"/>
        /// </summary>
        /// <param name="cFile"></param>
        /// <returns></returns>
        internal static System.Collections.Generic.List<AssetMetaData> GetAssetMetadata(CompoundFile cFile)
        {
            // Looks only in the root storage; nested storages are not searched.
            CFStream assetsStream = GetAssetMetadataStream(cFile.RootStorage);
            var assets = new System.Collections.Generic.List<AssetMetaData>();

            if (assetsStream != null)
            {
                try
                {
                    // The raw data is read here only to skip parsing when the stream is empty;
                    // ReadAssetsFromStream reads it again.
                    var streamData = assetsStream.GetData();
                    if (streamData != null && streamData.Length > 0)
                    {
                        var fileAssets = ReadAssetsFromStream(assetsStream);
                        if (fileAssets != null)
                        {
                            // The list is rebuilt, so an exception thrown later inside the try
                            // leaves only the records added before it.
                            assets = new System.Collections.Generic.List<AssetMetaData>();
                            foreach (var fileAsset in fileAssets)
                            {
                                // skipping empty assets
                                if (string.IsNullOrWhiteSpace(fileAsset.FileName))
                                {
                                    continue;
                                }
                                assets.Add(fileAsset);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Never null; an absent, empty or undecodable stream gives an empty list.
            return assets;
        }
        /// <summary>
        /// Reads all the asset information from a stream, could be either <see cref="FILE_ASSET_METADATA2"/> or <see cref="FILE_ASSET_METADATA3"/>
        /// </summary>
        /// <param name="cfstream"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<AssetMetaData> ReadAssetsFromStream(CFStream cfstream)
        {
            var assets = new System.Collections.Generic.List<AssetMetaData>();
            // Null when the stream is null or its data cannot be read, which gives an empty list.
            var array = GetStreamData(cfstream);

            if (array != null)
            {
                using (var stream = new System.IO.MemoryStream(array))
                {
                    // Each pass decodes one record from the in-memory buffer; the reads in the
                    // per-layout readers move the position forward.
                    while (stream.Position < stream.Length)
                    {
                        // The stream's name, not its content, picks the record layout.
                        var asset = ReadAssetMetadataFromStream(stream, ((CFItem)cfstream).Name);
                        if (asset != null)
                            assets.Add(asset);
                    }
                }
            }
            return assets;
        }
        public static CFStream GetSummaryInformationStream(CFStorage storage, string streamName)
        {
            CFStream summaryStream = null;
            // Same non-recursive lookup as GetAssetMetadataStream, but by any name; the last match
            // wins.
            storage.VisitEntries(cfStream =>
            {
                if (cfStream.Name != streamName) return;
                summaryStream = (CFStream)cfStream;
            }, recursive: false);

            return summaryStream;
        }

        /// <summary>
        /// Reads the raw data in a <see cref="CFStream"/>
        /// </summary>
        /// <param name="cfstream"></param>
        /// <returns></returns>
        private static byte[] GetStreamData(CFStream cfstream)
        {
            // Any read failure is swallowed, so callers see null for both a null stream and a
            // failed read.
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
        /// <summary>
        /// Reads the asset information from a stream, could be either <see cref="FILE_ASSET_METADATA2"/> or <see cref="FILE_ASSET_METADATA3"/>
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="name">Name of the stream</param>
        /// <returns></returns>
        private static AssetMetaData ReadAssetMetadataFromStream(System.IO.Stream stream, string name)
        {
            // The name must be one of the two metadata stream names; any other name returns null
            // without consuming bytes.
            switch (name)
            {
                case FILE_ASSET_METADATA2:
                    return ReadAssetMetadata2FromStream(stream);
                case FILE_ASSET_METADATA3:
                    return ReadAssetMetadata3FromStream(stream);
                default: return null;
            }


        }

        /// <summary>
        /// Writes an array of bytes into the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="asset"></param>
        private static void WriteAssetMetadataToStream(System.IO.Stream stream, AssetMetaData asset)
        {
            // Layout matches the readers: GUID bytes, Type, FileName, and ResolvedFileName only
            // for AssetMetaData3.
            var guidBytes = asset.Guid.ToByteArray();
            stream.Write(guidBytes, 0, guidBytes.Length);
            WriteString(stream, asset.Type);
            WriteString(stream, asset.FileName);

            // The runtime type of the asset decides whether a third string is written. It must
            // match the stream's layout, or the reader drifts out of alignment for every later
            // record.
            var assetMetadata3 = asset as AssetMetaData3;
            if (assetMetadata3 != null)
            {
                WriteString(stream, assetMetadata3.ResolvedFileName);
            }
        }
        /// <summary>
        /// Writes an empty asset entry (blank guid and empty strings) into a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="guidSize"></param>
        /// <param name="isAssetMetaData3"></param>
        private static void WriteEmptyAssetToStream(System.IO.Stream stream, int guidSize, bool isAssetMetaData3)
        {
            // DeleteAssets passes the GUID byte length (16), so the blank record keeps the size of
            // a real GUID.
            var bytes = new byte[guidSize];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = 0;
            stream.Write(bytes, 0, bytes.Length);
            // Empty type and file name each encode as a zero length prefix plus a two-byte
            // terminator, so 6 bytes each.
            WriteString(stream, string.Empty);
            WriteString(stream, string.Empty);
            // The third empty string is written only for the three-string layout. A blanked record
            // is 28 bytes in the two-string layout and 34 bytes in the three-string layout.
            if (!isAssetMetaData3)
                return;
            WriteString(stream, string.Empty);
        }

        /// <summary>
        /// Reads the asset information from the stream, sets the Guid, Type and FileName
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static AssetMetaData ReadAssetMetadata2FromStream(System.IO.Stream stream)
        {
            // Reads the three fields shared by both layouts and builds a plain AssetMetaData from
            // them.
            GetAssetData(stream, out var guid, out var assetType, out var fileName);
            return new AssetMetaData(guid, assetType, fileName, false);
        }
        /// <summary>
        /// Reads the asset information from the stream, sets the Guid, Type, FileName and ResolvedFileName
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static AssetMetaData3 ReadAssetMetadata3FromStream(System.IO.Stream stream)
        {
            GetAssetData(stream, out var guid, out var assetType, out var fileName);
            // After the shared fields, the three-string layout carries one more length-prefixed
            // string, the resolved name.
            var sizeOfString = ReadSize(stream, TYPE_SIZE);
            var resolvedName = ReadString(stream, sizeOfString);
            // A blank file name falls back to the resolved name, so a record with only a resolved
            // name is not dropped as empty by GetAssetMetadata.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = resolvedName;
            }
            // Case-insensitive match on the type, so "RenderOutput" and "renderoutput" both set
            // the flag.
            var isRenderOutput = assetType.ToLowerInvariant() == "renderoutput";

            return new AssetMetaData3(guid, assetType, fileName, resolvedName, isRenderOutput);
        }

        /// <summary>
        /// Sets the Guid, Type and FileName from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="fileName"></param>
        private static void GetAssetData(System.IO.Stream stream, out Guid guid, out string type, out string fileName)
        {
            // Field order (GUID, type length, type, name length, name) must mirror
            // WriteAssetMetadataToStream and WriteString.
            guid = ReadGuid(stream, GUID_SIZE);
            var sizeOfType = ReadSize(stream, TYPE_SIZE);
            type = ReadString(stream, sizeOfType);
            var sizeOfString = ReadSize(stream, TYPE_SIZE);
            fileName = ReadString(stream, sizeOfString);
        }

        /// <summary>
        /// Reads 16 bytes to generate a <see cref="Guid"/>
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="guidSize">The byte size</param>
        /// <returns></returns>
        private static Guid ReadGuid(System.IO.Stream stream, int guidSize)
        {
            var guidData = new byte[guidSize];
            // The count returned by Read is ignored; at the end of data, the unread bytes of the
            // array stay zero.
            stream.Read(guidData, 0, guidSize);
            return new Guid(guidData);
        }
        /// <summary>
        /// Read a certain byte size from the stream, 4 bytes used for <see cref="Int32"/> conversion
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="byteSize"></param>
        /// <returns></returns>
        private static int ReadSize(System.IO.Stream stream, int byteSize)
        {
            var sizeData = new byte[byteSize];
            stream.Read(sizeData, 0, byteSize);
            // The prefix is decoded in machine byte order, the same order BitConverter.GetBytes
            // uses in WriteString. byteSize must be at least 4, or ToInt32 throws.
            return BitConverter.ToInt32(sizeData, 0);
        }
        /// <summary>
        /// Reads a string from the stream, use the size parameter for the string's size 
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static string ReadString(System.IO.Stream stream, int size)
        {
            // Bytes left in the stream, never negative; this caps the read so a bad length cannot
            // run past the end.
            var remaining = Math.Max(0L, stream.Length - stream.Position);
            // The length counts characters without the terminator, so one is added and the sum
            // doubled for UTF-16. For example, a prefix of 3 requests (3+1)*2 = 8 bytes, which
            // decode to "abc\0". The math is done in long so a prefix near int.MaxValue cannot
            // overflow.
            var requested = ((long)size + 1) * 2;
            // A negative prefix is clamped to zero. For example, -5 requests -8 bytes, so 0 bytes
            // are read and the result is an empty string.
            var fullSize = (int)Math.Max(0L, Math.Min(requested, remaining));
            var stringData = new byte[fullSize];
            stream.Read(stringData, 0, fullSize);
            var converted = System.Text.Encoding.Unicode.GetString(stringData);
            // Only one trailing NUL is removed; a string cut short by the end of data keeps all
            // its characters.
            if (converted.EndsWith(STRING_DELIMITER))
            {
                return converted.Remove(converted.Length - 1);
            }
            return converted;
        }
        /// <summary>
        /// Writes a <see cref="string"/> into the stream and also writes the size of the string
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        private static void WriteString(System.IO.Stream stream, string value)
        {
            // The prefix is value.Length in UTF-16 code units, excluding the terminator, matching
            // the reader's (size+1)*2. For example, "abc" writes 3 and then 8 string bytes. value
            // must not be null.
            var sizeBytes = BitConverter.GetBytes(value.Length);
            stream.Write(sizeBytes, 0, sizeBytes.Length);
            var stringBytes = System.Text.Encoding.Unicode.GetBytes(value + STRING_DELIMITER);
            stream.Write(stringBytes, 0, stringBytes.Length);
        }


        /// <summary>
        /// See if a file supports the asset metadata stream, indicating that the file support embedded assets
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsMetadataSupport(string file)
        {
            // Returns false early when the file-existence check fails.
            if (!Prinotix.IO.FileEx.Exists(file))
                return false;

            // The compound file is disposed when the block ends, including on the early return
            // below.
            using (var cFile = GetCompoundFile(file))
            {
                if (cFile != null)
                {
                    var assetsStream = GetAssetMetadataStream(cFile.RootStorage);
                    if (assetsStream != null)
                    {
                        try
                        {
                            var streamData = assetsStream.GetData();
                            // True only when the metadata stream exists and holds at least one
                            // byte; a read exception gives false.
                            return (streamData != null && streamData.Length > 0);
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
        /// Checks if the asset stream is empty, do not use if files does not contain asset stream.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsAssetMetadataStreamEmpty(string file)
        {
            // False covers a missing file, a file that cannot be opened, an absent stream and an
            // exception, so a false result alone does not mean the stream has data.
            if (!Prinotix.IO.FileEx.Exists(file))
                return false;

            try
            {
                using (var cFile = GetCompoundFile(file))
                {
                    if (cFile != null)
                    {
                        var assetsStream = GetAssetMetadataStream(cFile.RootStorage);
                        if (assetsStream != null)
                        {
                            var streamData = assetsStream.GetData();
                            // True only when the stream exists and its data is zero bytes long.
                            return (streamData != null && streamData.Length == 0);
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gets a list of <see cref="AssetMetaData"/> that are embedded in the file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<AssetMetaData> GetAssetMetadata(string filePath)
        {
            List<AssetMetaData> assets;
            using (var cFile = GetCompoundFile(filePath))
            {
                // Null means the file could not be opened as a compound file. An empty list means
                // it opened but had no usable records.
                if (cFile == null)
                    return null;

                // The list is built before the compound file is disposed, since reading needs it
                // open.
                assets = GetAssetMetadata(cFile);
            }
            return assets;
        }
        /// <summary>
        /// Updates the asset path in the file, use when changing paths or to update relative paths to absolute
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="assets"></param>
        public static void UpdateAssetsInFile(string fileFullPath, System.Collections.Generic.IList<AssetMetaData> assets)
        {
            // Update mode is required so that SetData and Commit below write back to the file.
            using (var cFile = GetCompoundFile(fileFullPath, CFSUpdateMode.Update))
            {
                if (cFile == null) return;

                var metaStream = GetAssetMetadataStream(cFile.RootStorage);
                System.Collections.Generic.IList<AssetMetaData> fileAssets;
                if (metaStream != null)
                {
                    // This unfiltered decode keeps blank records, so rewriting preserves every
                    // slot in its place.
                    fileAssets = ReadAssetsFromStream(metaStream);
                }
                else return;
                // Rewrites only when some GUID matches with a different file name, compared
                // case-insensitively. For example, "C:\a.png" against "c:\A.PNG" counts as
                // unchanged, and the method returns without writing.
                var pathChanged = fileAssets.Any(asset => assets.Any(newasset => newasset.Guid == asset.Guid && !string.Equals(newasset.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase)));
                if (!pathChanged)
                    return;

                using (var stream = new System.IO.MemoryStream())
                {
                    // Every existing record is written back in its original order, so the stream's
                    // record count never changes.
                    foreach (var FileAsset in fileAssets)
                    {
                        var asset = FileAsset;
                        // When the caller's list holds a GUID more than once, its first entry is
                        // used.
                        var modified = assets.FirstOrDefault(ba => ba.Guid == asset.Guid);
                        if (modified != null && !string.Equals(modified.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase))    // Guid and path should be same but they are different
                        {
                            WriteAssetMetadataToStream(stream, modified);
                        }
                        else
                        {
                            WriteAssetMetadataToStream(stream, asset);
                        }
                    }
                    // Replaces the whole stream content with the re-encoded buffer.
                    metaStream.SetData(stream.ToArray());
                }
                // Persists the new stream data to disk; without it, SetData would not reach the
                // file.
                cFile.Commit();
            }
        }
        /// <summary>
        /// Deletes all the embedded file information in the file for all the provided <see cref="AssetMetaData"/> objects
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="assetsToDelete"></param>
        public static void DeleteAssets(string fileFullPath, System.Collections.Generic.IList<AssetMetaData> assetsToDelete)
        {
            using (var cFile = GetCompoundFile(fileFullPath, CFSUpdateMode.Update))
            {
                if (cFile == null) return;

                var metaStream = GetAssetMetadataStream(cFile.RootStorage);
                System.Collections.Generic.IList<AssetMetaData> fileAssets;
                if (metaStream != null)
                {
                    fileAssets = ReadAssetsFromStream(metaStream);
                }
                else return;
                // Nothing is written unless at least one stored GUID appears in assetsToDelete.
                var pathChanged = fileAssets.Any(fileasset => assetsToDelete.Any(delasset => delasset.Guid == fileasset.Guid));
                if (!pathChanged)
                    return;


                using (var stream = new System.IO.MemoryStream())
                {
                    foreach (var fileAssetTmp in fileAssets)
                    {
                        var fileAsset = fileAssetTmp;
                        // Matching is by GUID only; names in assetsToDelete are not compared.
                        var toBeDeleted = assetsToDelete.FirstOrDefault(ba => ba.Guid == fileAsset.Guid);
                        if (toBeDeleted != null)
                        {
                            var assetMetadata3 = fileAsset as AssetMetaData3;
                            // The matched record is blanked with the layout of the stored record,
                            // not the caller's object, so the three-string records get the third
                            // empty string.
                            WriteEmptyAssetToStream(stream, fileAsset.Guid.ToByteArray().Length, assetMetadata3 != null);
                        }
                        else
                        {
                            WriteAssetMetadataToStream(stream, fileAsset);
                        }
                    }
                    // Replaces the stream content; blanked records have empty names, so
                    // GetAssetMetadata skips them afterwards.
                    metaStream.SetData(stream.ToArray());
                }
                cFile.Commit();
            }
        }
        /// <summary>
        /// Reads the DocumentSummaryInfo and SummaryInfo to get extra information about the file
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="cFile"></param>
        public static void GetSummaryInformation(MaxFileData fileInfo, CompoundFile cFile)
        {
            // Leaves fileInfo unchanged when there is no file or root storage.
            if (cFile == null || cFile.RootStorage == null)
                return;
            // Without a DocumentSummaryInformation stream, nothing is read, including the
            // SummaryInformation description.
            var streamDocumentSummaryInformation = GetSummaryInformationStream(cFile.RootStorage, NPOI.HPSF.DocumentSummaryInformation.DEFAULT_STREAM_NAME);
            if (streamDocumentSummaryInformation == null)
                return;

            List<string> values;
            try
            {
                // Only the OverflowException is handled inside; every other parse failure is
                // rethrown and handled here.
                values = GetDocumentSummaryInfo(streamDocumentSummaryInformation);
            }
            catch (System.Exception exe)
            {
                // Logs the file info and stream size, then returns without reading the
                // SummaryInformation stream.
                Prinotix.Proxy.Logging.Instance.Error(exe, $"{fileInfo} {streamDocumentSummaryInformation.Size}");

                return;
            }

            // Every value is checked against every label. Count fields take the last match, while
            // the Version checks stop once Version is non-zero.
            foreach (var val in values)
            {
                // SavedAsVersion is overwritten by each value that carries this label.
                if (GetStringInfo(val, "Saved As Version:", out var verString) && int.TryParse(verString, out var num))
                {
                    fileInfo.SavedAsVersion = GetMaxVersion(num);
                }
                // The three version labels are tried in this order, and a value fills Version only
                // while it is still 0.
                if (fileInfo.Version == 0 && GetStringInfo(val, "3ds Max Version:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Version = GetMaxVersion(num);
                }
                if (fileInfo.Version == 0 && GetStringInfo(val, "3D Studio MAX Version:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Version = GetMaxVersion(num);
                }
                if (fileInfo.Version == 0 && GetStringInfo(val, "Autodesk VIZ Version:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Version = GetMaxVersion(num);
                }

                // Fallback for values such as "3ds Max Build: 12,5". The text after the last colon
                // becomes "12.5", is truncated to 12 and mapped to 2010.
                if (fileInfo.Version == 0 && val.StartsWith("3ds Max "))
                {
                    var strings = val.Split(':');
                    if (strings.Length > 1 && double.TryParse(strings[strings.Length - 1].Trim().Replace(",", "."), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var flt))
                    {
                        fileInfo.Version = GetMaxVersion((int)flt);
                    }
                }

                // GetStringInfo returns the first run of word characters after the label. For
                // example, "Faces: 980" gives 980.
                if (GetStringInfo(val, "Vertices:", out verString) && long.TryParse(verString, out var lngVertices))
                {
                    fileInfo.Vertices = lngVertices;
                }
                if (GetStringInfo(val, "Faces:", out verString) && long.TryParse(verString, out var lngFaces))
                {
                    fileInfo.Faces = lngFaces;
                }
                if (GetStringInfo(val, "Objects:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Objects = num;
                }
                if (GetStringInfo(val, "Lights:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Lights = num;
                }
                if (GetStringInfo(val, "Cameras:", out verString) && int.TryParse(verString, out num))
                {
                    fileInfo.Cameras = num;
                }
                // GetRenderer returns the text after "Renderer Name=".
                if (GetRenderer(val, "Renderer Name", out verString))
                {
                    var renderOutput = "Render Output=";
                    // The check uses > 0, so the label is stripped only when it does not start the
                    // string.
                    if (verString.IndexOf(renderOutput, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        renderOutput = System.Text.RegularExpressions.Regex.Escape(renderOutput);
                        // The pattern removes the single character before the label and everything
                        // after it. For example, "Scanline Render Output=out.png" becomes
                        // "Scanline".
                        verString = System.Text.RegularExpressions.Regex.Replace(verString, "." + renderOutput + ".*", string.Empty,
                                                                            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }
                    fileInfo.Renderer = verString;
                }
                if (val.IndexOf("Render Output=", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The greedy ".*" removes through the last "Render Output=" in the value. This
                    // also picks up the entry appended by GetDocumentSummaryInfo.
                    var renderOutput = System.Text.RegularExpressions.Regex.Replace(val, ".*Render Output=", string.Empty).Trim();
                    if (!string.IsNullOrWhiteSpace(renderOutput))
                    {
                        fileInfo.RenderOutputFiles.Add(renderOutput);
                    }
                }
            }

            try
            {
                // The outer try covers the stream lookup; the inner one covers reading and parsing
                // the data.
                var streamSummaryInformation = GetSummaryInformationStream(cFile.RootStorage, NPOI.HPSF.SummaryInformation.DEFAULT_STREAM_NAME);
                if (streamSummaryInformation != null)
                {
                    try
                    {
                        var summaryInformationByte = streamSummaryInformation.GetData();
                        // Only data that NPOI recognises as a property set is parsed.
                        if (summaryInformationByte != null && summaryInformationByte.Length > 0 && NPOI.HPSF.PropertySet.IsPropertySetStream(summaryInformationByte, 0, summaryInformationByte.Length))
                        {
                            var sumInfo = new NPOI.HPSF.SummaryInformation(new NPOI.HPSF.PropertySet(summaryInformationByte));
                            // A missing Comments property is stored as an empty string.
                            fileInfo.Description = sumInfo.Comments ?? string.Empty;
                        }
                    }
                    catch
                    {
                        //there are a few strange exceptions we've noticed in this part, so we swallow them.
                        fileInfo.Description = string.Empty;
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Uses <see cref="NPOI.HPSF.DocumentSummaryInformation"/> and <see cref="System.Text.Encoding"/> to read the value
        /// </summary>
        /// <param name="cfstream"></param>
        /// <returns></returns>
        private static List<string> GetDocumentSummaryInfo(CFStream cfstream)
        {
            try
            {
                if (cfstream != null)
                {
                    // The whole stream is loaded; null or empty data falls through to the empty
                    // list at the end.
                    var wholeData = GetStreamData(cfstream);
                    if (wholeData != null && wholeData.Length > 0 && NPOI.HPSF.PropertySet.IsPropertySetStream(wholeData, 0, wholeData.Length))
                    {
                        var docinfo = new NPOI.HPSF.DocumentSummaryInformation(new NPOI.HPSF.PropertySet(wholeData));
                        if (docinfo.Docparts != null && docinfo.Docparts.Length > 0)
                        {
                            // The doc-parts bytes are read as UTF-8, and the embedded NULs are
                            // removed before any matching.
                            string str = System.Text.Encoding.UTF8.GetString(docinfo.Docparts);
                            str = str.Replace("\0", string.Empty);
                            string renderOutput = null;
                            if (Prinotix.Classes.Extensions.StringExtensions.Contains(str, "Render Output=", true))
                            {
                                // The path is taken before the replacement below, which would turn
                                // characters such as a path's backslashes into line breaks. Group
                                // 2 is the text between the label and the gamma entry.
                                var regex = new System.Text.RegularExpressions.Regex(@"(Render Output=)(.*)(\x1CRender Output Gamma=)");
                                var match = regex.Match(str);
                                if (match.Success && match.Groups.Count > 1)
                                {
                                    renderOutput = match.Groups[2].Value;
                                }
                            }
                            // Control characters \x01 to \x1F used as separators; the repeated
                            // entries at the end add nothing to the set.
                            char[] chrs = new[] { '\x01', '\x02', '\x03', '\x04', '\x05', '\x06', '\x07', '\x08', '\x09', '\x0A', '\x0B', '\x0C', '\x0D', '\x0E', '\x0F', '\x10', '\x11', '\x12', '\x13', '\x14', '\x15', '\x16', '\x17', '\x18', '\x19', '\x1A', '\x1B', '\x1C', '\x1D', '\x1E', '\x1F', '\x0C', '\x08', '\x1C' };
                            // Each character that is not a word character, whitespace, or one of ,
                            // ^ : . = - becomes a line break. Line-break characters are in the
                            // split set, so each one also becomes a split point.
                            str = System.Text.RegularExpressions.Regex.Replace(str, @"[^\w,^\s,^\:,^\.,^\=,^\-]", System.Environment.NewLine);
                            //split the data into strings, separated by the control characters used in Max
                            var values = new List<string>(str.Split(chrs, System.StringSplitOptions.RemoveEmptyEntries));
                            if (!string.IsNullOrWhiteSpace(renderOutput))
                            {
                                // The render output captured earlier is added back whole, so
                                // GetSummaryInformation can read it in one piece.
                                values.Add("Render Output=" + renderOutput);
                            }
                            return values;
                        }
                    }
                }
            }
            catch (System.OverflowException)
            {
                // On an OverflowException, forces a collection and pauses, then returns an empty
                // list.
                System.GC.Collect();
                System.Threading.Thread.Sleep(50);
            }
            catch (System.Exception)
            {
                // Other exceptions go to the caller, which logs them.
                throw;
            }
            // Empty when the stream is null, is not a property set, or has no doc parts.
            return new List<string>();
        }
        /// <summary>
        /// For internal usage, searches a string and finds the value that follows the search text
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <param name="outValue"></param>
        /// <returns></returns>

        private static bool GetStringInfo(string str, string search, out string outValue)
        {
            // A case-insensitive check that skips the regex work when the label is absent.
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                search = System.Text.RegularExpressions.Regex.Escape(search);
                // Removes everything through the label and any following non-digits, then splits
                // the rest on non-word characters. For example, "Objects: 42" leaves "42", and
                // "12.5" would give "12".
                var strs = System.Text.RegularExpressions.Regex.Split(
                        System.Text.RegularExpressions.Regex.Replace(str, ".*\\s*.*" + search + "[^0-9]*", string.Empty,
                                                                                    System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                        @"[^\w]",
                        System.Text.RegularExpressions.RegexOptions.Compiled).Where(s => s.Trim() != string.Empty).ToArray();

                // The first non-blank piece is the value. A label with nothing after it gives
                // false and an empty value.
                if (strs.Length > 0)
                {
                    outValue = strs[0];
                    return true;
                }
            }
            outValue = string.Empty;
            return false;
        }
        private static bool GetRenderer(string str, string search, out string outValue)
        {
            if (str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                search = System.Text.RegularExpressions.Regex.Escape(search);

                // Removes everything up to the label when "=" follows it at a word boundary. If
                // the pattern does not match, the whole input is returned unchanged, and true if
                // it is not blank.
                var temp = System.Text.RegularExpressions.Regex.Replace(str, ".*(" + search + ")+?(\\=\\b)", string.Empty,
                                                                                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                outValue = temp;
                return !string.IsNullOrWhiteSpace(temp);
            }
            outValue = string.Empty;
            return false;
        }


        /// <summary>
        /// Values below 10 are returned unchanged; 10 and above map to 2008 + (version - 10). For
        /// example, 12 gives 2010 and 23 gives 2021.
        /// </summary>
        private static int GetMaxVersion(int version)
        {
            if (version < 10)
            {
                return version;
            }
            return 2008 + (version - 10);
        }
    }
}
