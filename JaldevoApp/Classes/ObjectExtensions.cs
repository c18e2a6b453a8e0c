using DevExpress.Xpf.Editors;
using Jaldevo.App.Dialogs;
using Newtonsoft.Json;
using System.Windows;

namespace Jaldevo.App.Classes
{
    /// <summary>Small helpers that the windows call on objects, editors and windows.</summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value) => value == null;

        /// <summary>A copy that shares nothing with the original (through JSON).</summary>
        public static T DeepClone<T>(this T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        public static bool IsEmptyText(this TextEdit edit) => string.IsNullOrWhiteSpace(edit.Text);

        public static void ShowWarningDialog(this Window owner, string message) => MessageDialog.Show(message, owner, MessageDialogType.Error);
    }

    /// <summary>The program's messages by code, from its string table (an absent one reads as its number).</summary>
    public static class ST
    {
        public static string Get(Message_Code code) => StringResourceLoader.GetString((int)code);
    }

    /// <summary>The codes of the program's messages in its string table.</summary>
    public enum Message_Code
    {
        EditName_Empty,
        PopDeleteMsg,
        PopProcessFailed,
    }
}
