/*
 * Lets the storage option screen choose a database file path through a save dialog and store it in
 * the options. OpenDatabaseFileSaveDialog reads the current path for one database kind and
 * prefills the dialog from it via SplitFilePath. It saves the option only when the user confirms a
 * file.
 */
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using Jaldevo.Common.Extensions;
using LanvaNo.Types.Option;
using LanvaNo.ViewModule;
using LanvaNo.ViewModule.Option;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using DatabaseKind = LanvaNo.Types.Option.NdbType;
using Path = System.IO.Path;

namespace LanvaNo.Controls.Option {
    /// 
    /// ストレージオプション画面に関連する拡張。
    /// 
    public static class StorageOptionExtension {
        public static async Task OpenDatabaseFileSaveDialog(this Control control, DatabaseKind key, string title) {
            // The default enum value is rejected, so only a concrete database kind can index the
            // option.
            if (key == default(DatabaseKind))
                throw new ArgumentOutOfRangeException(nameof(key));

            // Edits go to the Clone result, and a canceled dialog returns before SetOptionAsync,
            // so nothing is saved then.
            var option = (StorageOption)OptionService.Instance.GetOption().Clone();

            // GetWindow yields null when the control is not in a window, and the dialog then opens
            // without an owner.
            var filePath = OpenNdbFileSaveDialog(title, option[ key], System.Windows.Window.GetWindow(control));
            if (filePath == null)
                return;

            option[ key] = filePath;
            await OptionService.Instance.SetOptionAsync(option);
        }

        public static string OpenNdbFileSaveDialog(string title, string currentFilePath = null, System.Windows.Window owner = null) {

            var (folderPath, fileName) = SplitFilePath(currentFilePath);

            var saveFileDialog = new SaveFileDialog {
                Title = title,
                Filter = message.LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_Filter,
                DefaultExt = message.LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_DefaultExt,
                OverwritePrompt = true,
                AddExtension = true,
                InitialDirectory = folderPath,
                FileName = fileName
            };

            // ShowDialog returns bool?, so both false and null count as cancel and give null.
            var r = owner is null ? saveFileDialog.ShowDialog() : saveFileDialog.ShowDialog(owner);
            if (r != true)
                return null;

            return saveFileDialog.FileName;
        }

        private static (string folderPath, string fileName) SplitFilePath(string filePath) {
            // A missing path, or one Path rejects with ArgumentException, gives (null, null) and
            // the dialog uses its own start folder; C:\data\mail.ndb splits into C:\data and
            // mail.ndb.
            if (filePath.NullOrEmpty())
                return (null, null);
            try {
                return (Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
            } catch (ArgumentException) {
                return (null, null);
            }
        }
    }
}
