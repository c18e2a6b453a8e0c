using LanvaNo.ViewModel;
using System;
using System.Text;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// Keeps the passwords that the account options store encrypted (AES, SecurityHelper) with a
    /// key of this machine's user.
    /// </summary>
    public static class BcryptHelper
    {
        public static byte[] PasswordEncryptionKey => Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + Environment.UserName);

        public static string Encrypt(this string text, byte[] key) => Convert.ToBase64String(SecurityHelper.EncryptBytes(Encoding.UTF8.GetBytes(text ?? ""), key));

        /// <summary>The text that Encrypt gave; throws when it was made with another key or isn't encrypted.</summary>
        public static string Decrypt(this string text, byte[] key) => Encoding.UTF8.GetString(SecurityHelper.DecryptBytes(Convert.FromBase64String(text ?? ""), key));
    }
}
