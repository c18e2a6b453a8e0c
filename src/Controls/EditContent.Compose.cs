using MessageCore;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo.Controls
{
    /// <summary>What the editor page's bridge reads from the program: its settings, hashing, the UI thread.</summary>
    public partial class EditContent
    {
        private sealed class Settings
        {
            public static Settings Default { get; } = new Settings();

            public string MachineID => Environment.MachineName;

            public string UserID => User.Current?.UserLoginID;

            /// <summary>The compose options' font size, in points.</summary>
            public int DefaultRichMessageFontSize => LanvaNo.Types.Option.OptionStore.Load<LanvaNo.Types.Option.MailComposeSettings>("MailCompose").DefaultFontSize;

            public void SetClipboard(string text) => Clipboard.SetText(text);
        }

        private static class CryptoUtil
        {
            /// <summary>The MD5 of the text's UTF-8 bytes, as lower-case hex.</summary>
            public static string MD5(string text) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""))).ToLowerInvariant();
        }

        private static class DispatcherInvoker
        {
            public static DispatcherOperation<T> InvokeAsync<T>(Func<T> work, DispatcherPriority priority) => Application.Current.Dispatcher.InvokeAsync(work, priority);
        }
    }
}
