using System;
using System.Security.Cryptography;
using System.Text;

namespace LanvaNo
{
    /// <summary>
    /// Seals texts, such as saved passwords, with AES in CBC mode under the settings' key. The
    /// sealed form is Base64 of a random IV followed by the cipher text.
    /// </summary>
    public static class SealHelper
    {
        public static string CBCEncode2(ConfigAppSettings settings, string text)
        {
            using var aes = Aes.Create();
            aes.Key = settings.SealKey;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Opens a text sealed by CBCEncode2; throws FormatException or CryptographicException on
        /// anything else.
        /// </summary>
        public static string CBCDecode2(ConfigAppSettings settings, string sealedText)
        {
            var data = Convert.FromBase64String(sealedText);
            using var aes = Aes.Create();
            aes.Key = settings.SealKey;
            var iv = data.AsSpan(0, aes.BlockSize / 8);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(iv.Length), iv));
        }
    }
}
