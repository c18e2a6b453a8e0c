using LanvaNo.Dialogs;
using LanvaNo.ViewModel.Mail;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// Ask user for folders to put as metadata and if user selects some folders and accept - apply plugin and try provide as metadata
    /// </summary>
    public static class MailAccountMmaExtensions
    {
        /// <summary>
        /// If user selects some folders and accept - apply plugin and try provide as metadata
        /// </summary>
        public static async Task AskAndApplyToMmaIfLicensed(this Control control, MailAccountVM accountVM, Action<bool> setProgress)
        {
            // Resolved before yielding so the owner is taken from the control's current visual
            // tree; a control not hosted in a window gives null and ends the method below.
            var owner = Window.GetWindow(control);

            try
            {
                setProgress(true);
                // Yielding at Render priority lets the busy state paint before the modal dialog blocks
                // this thread.
                await Dispatcher.Yield(DispatcherPriority.Render);

                if (owner == null || !owner.IsLoaded || !owner.IsVisible)
                {
                    return;
                }

                var dlg = new MailAccountFolderListDialog(accountVM)
                {
                    Owner = owner
                };

                var result = dlg.ShowDialog();
                // A null result counts as cancel, same as false.
                if (!(result ?? false))
                {
                    return;
                }

                setProgress(true);
                await Dispatcher.Yield(DispatcherPriority.Render);
                await accountVM.
                    AppyExtensionToMmaIfLicensed(saveIfApplied: true,
                    dlg.SelectedFolders.Select(x => x.FullName).ToList());
            }
            finally
            {
                setProgress(false);
            }
        }
    }
}
