using System;
using System.Security.Cryptography;
using System.Text;

namespace VelroRen.Core.Helpers;

public static partial class Crypto
{
    /// <summary>
    /// AES-CBC encryption of the UTF-8 text, as Base64. The key and the initialisation vector are
    /// given as text of any length: the key is its SHA-256 digest, the vector its MD5 digest.
    /// </summary>
    public static string Encrypt(string text, string key, string iv)
    {
        using (var aes = Aes.Create())
        using (var sha = SHA256.Create())
        using (var md5 = MD5.Create())
        {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(iv ?? string.Empty));
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
