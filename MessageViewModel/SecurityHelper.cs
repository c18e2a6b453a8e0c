using System;
using System.Security.Cryptography;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// Encrypts saved sign-in data with AES; the key is derived from the given key bytes and the
    /// random IV is kept in front of the cipher text.
    /// </summary>
    public static class SecurityHelper
    {
        public static byte[] EncryptBytes(byte[] data, byte[] key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(key);
            var cipher = aes.EncryptCbc(data, aes.IV);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return result;
        }

        public static byte[] DecryptBytes(byte[] data, byte[] key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(key);
            var iv = data.AsSpan(0, aes.BlockSize / 8);
            return aes.DecryptCbc(data.AsSpan(iv.Length), iv);
        }
    }
}
