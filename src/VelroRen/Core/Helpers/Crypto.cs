using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelroRen.Core.Helpers;

/// <summary>
/// Computes MD5 digests as lowercase hex strings; every overload returns null for missing or null
/// input instead of throwing.
/// </summary>
public static partial class Crypto
{
    public static string GetMD5HashFromFile(string fileName)
    {
        if (!File.Exists(fileName))
            return null;

        // FileShare.ReadWrite lets the file be hashed while another process still has it open for
        // writing.
        using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            return GetMD5Hash(file);
    }

    public static string GetMD5HashFromFile(string fileName, int maxBytesRead, int offset, out long fileSize)
    {
        fileSize = 0;

        if (!File.Exists(fileName))
            return null;

        using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            fileSize = file.Length;

            // If the requested window runs past the end, the whole file is hashed from the start
            // instead, e.g. offset 100 and 50 bytes on a 120-byte file hashes all 120 bytes.
            if (maxBytesRead + offset > fileSize)
            {
                maxBytesRead = (int)fileSize;
                offset = 0;
            }

            // Caps the buffer at 1073741823 bytes (2^30 - 1), so larger inputs hash only their
            // leading part.
            if (maxBytesRead > 1073741823)
                maxBytesRead = 1073741823;

            byte[] b = new byte[maxBytesRead];
            // The window starts at offset only when it fits inside the file; otherwise offset was
            // reset to 0 above.
            file.Seek(offset, SeekOrigin.Begin);

            file.Read(b, 0, maxBytesRead);

            return GetMD5Hash(b);
        }
    }

    public static string GetMD5Hash(Stream input)
    {
        if (input == null)
            return null;

        // Reads from the stream's current position, so a stream not at its start yields fewer
        // bytes than Length and the rest of the buffer stays zero.
        long len = input.Length;

        if (len > 1073741823)
            len = 1073741823;

        byte[] b = new byte[len];
        input.Read(b, 0, (int)len);

        return GetMD5Hash(b);
    }

    public static string GetMD5Hash(this string input)
    {
        // Blank or whitespace-only strings give null, not the digest of empty input.
        if (string.IsNullOrWhiteSpace(input))
            return null;

        return GetMD5Hash(Encoding.ASCII.GetBytes(input));
    }

    public static string GetMD5Hash(byte[] bytes)
    {
        if (bytes == null)
            return null;

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Create a new instance of the MD5CryptoServiceProvider object.
        using (MD5 md5Hasher = new MD5CryptoServiceProvider())
        {
            // Compute the hash of the input bytes.
            byte[] data = md5Hasher.ComputeHash(bytes);

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }
}
