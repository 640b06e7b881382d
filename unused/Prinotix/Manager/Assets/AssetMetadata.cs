using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Asset metadata version 2.
    /// </summary>
    public class AssetMetaData
    {
        /// <summary>
        /// Gets asset guid.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets asset type.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets asset filename.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// True if asset is a renderoutput.
        /// </summary>
        public bool IsRenderOutput { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaData"/> class.
        /// </summary>
        /// <param name="guid">Asset guid.</param>
        /// <param name="type">Asset type.</param>
        /// <param name="fileName">Asset file name.</param>
        /// <param name="isRenderOutput">True if asset is a renderout.</param>
        public AssetMetaData(Guid guid, string type, string fileName, bool isRenderOutput = false)
        {
            Guid = guid;
            Type = type;
            FileName = fileName;
            IsRenderOutput = isRenderOutput;
        }
    }

    /// <summary>
    /// Asset metadata version 3.
    /// </summary>
    public class AssetMetaData3 : AssetMetaData
    {
        /// <summary>
        /// Gets the resolved file name if the filename is relative.
        /// </summary>
        public string ResolvedFileName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaData3"/> class.
        /// </summary>
        /// <param name="guid">Asset guid.</param>
        /// <param name="type">Asset type.</param>
        /// <param name="fileName">Asset file name.</param>
        /// <param name="isRenderOutput">True if asset is a renderout.</param>
        public AssetMetaData3(Guid guid, string type, string fileName, bool isRenderOutput = false)
            : base(guid, type, fileName, isRenderOutput)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaData3"/> class.
        /// </summary>
        /// <param name="guid">Asset guid.</param>
        /// <param name="type">Asset type.</param>
        /// <param name="fileName">Asset file name.</param>
        /// <param name="resolvedFileName">Asset resolved file name.</param>
        /// <param name="isRenderOutput">True if asset is a renderout.</param>
        public AssetMetaData3(Guid guid, string type, string fileName, string resolvedFileName, bool isRenderOutput = false)
            : this(guid, type, fileName, isRenderOutput)
        {
            ResolvedFileName = resolvedFileName;
        }
    }

    /// <summary>
    /// Utility to extract asset metadata.
    /// </summary>
    internal static class AssetMetaDataUtil
    {
        /// <summary>
        /// Valid GUID size.
        /// </summary>
        private const int GUID_SIZE = 16;

        /// <summary>
        /// Valid size of variable type integer.
        /// </summary>
        private const int TYPE_SIZE = 4;

        /// <summary>
        /// The string delimiter.
        /// </summary>
        private const string STRING_DELIMITER = "\0";

        /// <summary>
        /// The TMM asset property stream name.
        /// </summary>
        private const string FILE_ASSET_METADATA2 = "FileAssetMetaData2";

        /// <summary>
        /// The TMM asset property v3 stream name.
        /// </summary>
        private const string FILE_ASSET_METADATA3 = "FileAssetMetaData3";

        /// <summary>
        /// Gets asset metadata based on file type.
        /// </summary>
        /// <param name="stream">Metadata stream with asset information.</param>
        /// <param name="name">Metadata stream name.</param>
        /// <returns>Valid asset metadata.</returns>
        internal static AssetMetaData ReadAssetMetadataFromStream(Stream stream, string name)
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
        /// Reads version 2 asset metadata from stream.
        /// </summary>
        /// <param name="stream">Metadata stream with asset information.</param>
        /// <returns>Valid asset metadata.</returns>
        private static AssetMetaData ReadAssetMetadata2FromStream(Stream stream)
        {
            GetAssetData(
                stream, 
                out Guid guid, 
                out string type, 
                out string fileName);

            AssetMetaData asset = new AssetMetaData(guid, type, fileName);
            return asset;
        }

        /// <summary>
        /// Read asset metadata info from stream.
        /// </summary>
        /// <param name="stream">Metadata stream with asset information.</param>
        /// <returns>Valid asset metadata.</returns>
        private static AssetMetaData3 ReadAssetMetadata3FromStream(Stream stream)
        {
            GetAssetData(
                stream,
                out Guid guid,
                out string type,
                out string fileName);

            // Next block after file name is resolved path name.
            int size = ReadSize(stream, TYPE_SIZE);
            string resolvedFileName = ReadString(stream, size);
            // If the stored file name is blank, the resolved path is used as the file name
            // instead.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = resolvedFileName;
            }

            // The type is compared case-insensitively against "renderoutput"; a null type would
            // throw here, though ReadString never returns null.
            bool isRenderOutput = type.ToLower() == "renderoutput";
            AssetMetaData3 asset = new AssetMetaData3(guid, type, fileName, resolvedFileName, isRenderOutput);
            return asset;
        }

        /// <summary>
        /// Read metadata asset guid, type and filename.
        /// </summary>
        /// <param name="stream">Steam to read data.</param>
        /// <param name="guid">Out metadata guid.</param>
        /// <param name="type">Out metadata asset type.</param>
        /// <param name="fileName">Out metadata file name.</param>
        private static void GetAssetData(Stream stream, out Guid guid, out string type, out string fileName)
        {
            // First 16 bytes is asset guid.
            guid = ReadGuid(stream, GUID_SIZE);

            // Next block size determines the size of asset type.
            int size = ReadSize(stream, TYPE_SIZE);
            type = ReadString(stream, size);

            // Next block size determines the size of asset file name.
            size = ReadSize(stream, TYPE_SIZE);
            fileName = ReadString(stream, size);
        }

        /// <summary>
        /// Read asset guid from stream.
        /// </summary>
        /// <param name="stream">Stream to read asset information.</param>
        /// <param name="guidSize">Guid size.</param>
        /// <returns>Valid asset guid information.</returns>
        private static Guid ReadGuid(Stream stream, int guidSize)
        {
            var array = new byte[guidSize];
            // A short read leaves the rest of the array zeroed, so truncated data yields a
            // partially zero GUID without throwing.
            stream.Read(array, 0, guidSize);

            var guid = new Guid(array);
            return guid;
        }

        /// <summary>
        /// Read generic variable type from stream.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        /// <param name="byteSize">Variable type size.</param>
        /// <returns>The variable type number.</returns>
        private static int ReadSize(Stream stream, int byteSize)
        {
            var array = new byte[byteSize];
            stream.Read(array, 0, byteSize);

            // The length prefix is read in the machine's byte order, which is little-endian on
            // .NET Framework on Windows.
            int result = BitConverter.ToInt32(array, 0);
            return result;
        }

        /// <summary>
        /// Read metadata string from stream.
        /// </summary>
        /// <param name="stream">Stream to read metadata.</param>
        /// <param name="size">The string size.</param>
        /// <returns>A trimmed string.</returns>
        private static string ReadString(Stream stream, int size)
        {
            // Extra size is delimiter size.
            long metaSize = (((long)size + 1) * 2);
            if (stream.CanSeek)
            {
                // The read is clamped to the bytes left, so a corrupt or huge size cannot make it
                // read past the end; a negative size ends up at zero or below.
                metaSize = Math.Min(metaSize, Math.Max(0, stream.Length - stream.Position));
            }

            // An empty string is returned when nothing is left to read or the size is not
            // positive.
            if (metaSize <= 0)
            {
                return string.Empty;
            }

            string name;
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[4096];
                long remaining = metaSize;
                while (remaining > 0)
                {
                    // Reading in 4 KB chunks avoids allocating one buffer sized by an unchecked
                    // length from the file.
                    int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                    if (read <= 0)
                    {
                        break;
                    }

                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }

                // GetBuffer can be longer than the data written, so only buffer.Length bytes are
                // decoded.
                name = Encoding.Unicode.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
            }

            // Remove trailing delimiter just in case.
            if (name.EndsWith(STRING_DELIMITER))
            {
                // Only one trailing null character is removed.
                return name.Remove(name.Length - 1);
            }

            return name;
        }
    }
}
