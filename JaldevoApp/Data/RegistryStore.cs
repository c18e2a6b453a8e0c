using Microsoft.Win32;
using System.Windows;

namespace Jaldevo.App.Data
{
    /// <summary>Values kept under the program's key of the user's registry (HKCU\Software\LanvaNo\…).</summary>
    public class RegistryStore
    {
        private readonly string keyPath;

        public RegistryStore(string subKey)
        {
            keyPath = @"Software\LanvaNo\" + subKey;
        }

        public object GetRegValue(string name, object defaultValue)
        {
            using var key = Registry.CurrentUser.OpenSubKey(keyPath);
            return key?.GetValue(name, defaultValue) ?? defaultValue;
        }

        public void SetRegValue(string name, object value)
        {
            using var key = Registry.CurrentUser.CreateSubKey(keyPath);
            key.SetValue(name, value);
        }
    }

    /// <summary>The outcome of a job that the user is told about: the message key and its format arguments.</summary>
    public class Result
    {
        public string MessageKey { get; set; }

        public object[] MessageArgs { get; set; } = new object[0];
    }

    /// <summary>The program's messages by key.</summary>
    public static class CoreApp
    {
        public static string GetMessage(string key) => Multilingual.GetMLACode(key);

        public static string GetMessage(string key, params object[] args)
            => args == null || args.Length == 0 ? GetMessage(key) : string.Format(GetMessage(key), args);

        public static string GetMessage(System.Exception exception) => exception.Message;
    }
}

namespace LanvaNo.Core.Windows
{
    /// <summary>Keeps a window's size between runs, by key.</summary>
    public static class WindowExtensions
    {
        private static readonly Jaldevo.App.Data.RegistryStore store = new Jaldevo.App.Data.RegistryStore("WindowSize");

        /// <summary>Gives the window its saved size, or the default size when none is saved.</summary>
        public static void LoadWindowSize(Window window, Size defaultSize, string key)
        {
            window.Width = double.TryParse(store.GetRegValue(key + ".Width", null) as string, out var width) ? width : defaultSize.Width;
            window.Height = double.TryParse(store.GetRegValue(key + ".Height", null) as string, out var height) ? height : defaultSize.Height;
        }

        public static void SaveWindowSize(Window window, string key)
        {
            store.SetRegValue(key + ".Width", window.ActualWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
            store.SetRegValue(key + ".Height", window.ActualHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
