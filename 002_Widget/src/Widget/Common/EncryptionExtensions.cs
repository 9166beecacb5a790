using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TordeNia.Widget.Common
{
    public static class EncryptionExtensions
    {
        /// <summary>
        /// Encrypts the text with AES: the key is the SHA-256 hash of <paramref name="key"/>, a new IV leads the cipher
        /// text, and both are given as base64.
        /// </summary>
        public static string AesEncrypt(this string text, string key)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
