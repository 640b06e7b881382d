using System.IO;
using System.Text;
using Prinotix.Classes.Extensions;

namespace Prinotix.Drawing.Render
{
    public static class FileVersion
    {
        public static bool IsSupported(string fileName)
        {
            // Files whose version cannot be read return -1, which is below 7100, so an FBX with no
            // readable version is rejected. Other extensions always pass.
            if (fileName.EndsWith(".fbx", System.StringComparison.OrdinalIgnoreCase) && GetFBXVersion(fileName) < 7100)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Gets the FBX version of a file.
        /// </summary>
        /// <param name="file">The path to the FBX file.</param>
        /// <returns>The FBX version as an integer (e.g., 7300 for FBX 2013), or -1 if the version cannot be determined.</returns>
        /// <remarks>
        /// This method attempts to read the version from the FBX file header first, which is more efficient for newer files.
        /// If that fails, it falls back to reading the textual data in the file.
        /// </remarks>
        public static int GetFBXVersion(string file)
        {
            // Check newer file format modern.
            int fbxversionInHeader = GetFBXVersionFromHeader(file);
            // -1 from the header read means unknown, so the code falls back to searching the file
            // text.
            if (fbxversionInHeader != -1)
            {
                return fbxversionInHeader;
            }

            byte[] searchPattern = new byte[]
            {
                0x46, 0x42, 0x58, 0x20, 0x50, 0x6C, 0x75, 0x67, // FBX Plug-
                0x69, 0x6E, 0x73, 0x20, 0x76, 0x65, 0x72, 0x73, // ins vers
                0x69, 0x6F, 0x6E, 0x20 // ion `version `
            };

            try
            {
                // Open the file for reading
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                {
                    long versionOffset = reader.BaseStream.FindPosition(searchPattern);
                    // The version text is read as four ASCII digits right after the pattern.
                    long beginningOfVersion = versionOffset + searchPattern.Length;

                    // Ensure we found the pattern and there are enough bytes for the version string
                    if (versionOffset > 0 && (beginningOfVersion + 4) <= stream.Length)
                    {
                        reader.BaseStream.Seek(beginningOfVersion, SeekOrigin.Begin);
                        byte[] versionBytes = reader.ReadBytes(4);

                        // Convert the bytes to a string and validate
                        if (int.TryParse(Encoding.ASCII.GetString(versionBytes), out int versionLegacy))
                        {
                            // Only a year is converted; any other parsed number is returned
                            // unchanged, so 2010 stays 2010 and passes the 7100 check.
                            return ConvertLegacyVersionToNumeric(versionLegacy); // Valid version found (if needed).
                        }
                    }
                }
            }
            catch
            {
            }

            // Any I/O failure is swallowed by the empty catch and also ends here.
            return -1; // Version not found
        }

        /// <summary>
        /// Gets the FBX version from a file header.
        /// </summary>
        /// <param name="file">The path to the FBX file.</param>
        /// <returns>The FBX version or -1 if not found.</returns>
        public static int GetFBXVersionFromHeader(string file)
        {
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The FBX version is stored at position 23 (0x17) as a 32-bit integer
                    if (stream.Length < 27) // Minimum required file size (23 + 4 bytes)
                        return -1;

                    using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                    {
                        // Offset 23 follows the binary FBX magic header. Text FBX files lack
                        // that header and fall back to the text search.
                        byte[] magic = reader.ReadBytes(18);
                        if (Encoding.ASCII.GetString(magic) != "Kaydara FBX Binary")
                            return -1;
                        reader.BaseStream.Seek(23, SeekOrigin.Begin);
                        // BinaryReader reads the integer little-endian.
                        int version = reader.ReadInt32();

                        // Check for valid version (values are typically 5000+)
                        if (version >= 5000)
                            return version;
                    }
                }
            }
            catch
            {
                // If reading fails, return -1 to indicate fallback to text search should be used
            }

            return -1;
        }

        /// <summary>
        /// Converts legacy FBX version format (e.g., 2011) to the numeric format (e.g., 7100).
        /// </summary>
        private static int ConvertLegacyVersionToNumeric(int legacyVersion)
        {
            return legacyVersion switch
            {
                2011 => 7100, // FBX 2011 -> FBX 7.1
                2012 => 7200, // FBX 2012 -> FBX 7.2
                2013 => 7300, // FBX 2013 -> FBX 7.3
                _ when legacyVersion > 2013 => 7300, // Default to 7.3 for newer versions
                _ => legacyVersion // Return original for unknown values
            };
        }
    }
}
