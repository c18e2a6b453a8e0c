using System;
using System.Security.Cryptography;
using System.Text;

namespace LanvaNo
{
    /// <summary>
    /// The program's settings on this machine. Its seal key is made from the machine's and the
    /// signed-in Windows user's names, so what one user sealed opens only for that user there.
    /// </summary>
    public class ConfigAppSettings
    {
        public ConfigAppSettings(string keySource)
        {
            SealKey = SHA256.HashData(Encoding.UTF8.GetBytes(keySource));
        }

        public static ConfigAppSettings ApplicationSettings { get; } =
            new ConfigAppSettings(Environment.MachineName + "\\" + Environment.UserName);

        /// <summary>The AES key (32 bytes) that SealHelper seals with.</summary>
        public byte[] SealKey { get; }
    }
}
