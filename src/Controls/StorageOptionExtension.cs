/*
 * Provides save-file dialog helpers for database files. OpenDatabaseFileSaveDialog reads the
 * stored StorageOption and opens a dialog at the directory remembered for the given command kind.
 * It then writes the chosen location back into the option before saving it through the application
 * service. OpenNdbFileSaveDialog builds a SaveFileDialog for .ndb files preset from an existing
 * path, using SplitFilePath to get a starting folder and a file name.
 */
using DevExpress.Mvvm.UI.Interactivity;
using Microsoft.Win32;
using JaldevoApp.Application.Impl;
using LanvaNo.Types.Option;
using LanvaNo.Utils;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace LanvaNo.Controls
{
    public static class StorageOptionExtension
    {
        public static async Task OpenDatabaseFileSaveDialog(this Control control, CirculationCommandKind key, string title)
        {
            var applicationService = JaldevoApp.Application.Application.Service;
            // GetOption returns an untyped value that is cast here, so a different object stored
            // under StorageOption.Key would throw InvalidCastException.
            var option = (StorageOption)await applicationService.GetOption(StorageOption.Key);

            var dialog = FileDialog.OpenDatabaseFileSaveDialog(title,
                option.DirectoryPath(key),
                WindowServices.GetParentWindow(control));
            // A null result skips both the update and the save, so the stored option is left as it
            // was.
            if (dialog is null) {
                return;
            }

            // Must run before SaveOption, because only the updated in-memory option is persisted.
            option.UpdateDirectoryPath(key, dialog);

            await applicationService.SaveOption(option);
        }

        public static string OpenNdbFileSaveDialog(string title, string currentFilePath = null, System.Windows.Window owner = null)
        {
            var (initialDirectory, fileName) = SplitFilePath(currentFilePath);
            var dialog = new SaveFileDialog()
            {
                Title = title,
                Filter = "Jaldevo データベースファイル(*.ndb)|*.ndb",
                DefaultExt = ".ndb",
                CheckPathExists = true,
                AddExtension = true,
                InitialDirectory = initialDirectory,
                FileName = fileName,
            };

            var dialogResult = (owner != null) ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            // ShowDialog returns a bool?, and GetValueOrDefault turns both false and null into a
            // cancel that returns null.
            if (!dialogResult.GetValueOrDefault()) {
                return null;
            }

            return dialog.FileName;
        }

        private static (string, string) SplitFilePath(string filePath)
        {
            // Null or empty input yields (null, null), which leaves the dialog's folder and file
            // name unset.
            if (string.IsNullOrEmpty(filePath)) {
                return (null, null);
            }

            // For example "C:\data\well.ndb" splits into ("C:\data", "well.ndb"); a path that the
            // Path methods reject with ArgumentException falls back to (null, null).
            try {
                return (System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFileName(filePath));
            }
            catch (ArgumentException) {
                return (null, null);
            }
        }
    }
}
