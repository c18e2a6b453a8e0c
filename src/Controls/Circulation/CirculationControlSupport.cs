using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using MessageLauncher;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>Runs a job over the control's window while a "please wait" window shows.</summary>
    public static class LoadingHelper
    {
        public static Task RunAsync(DependencyObject control, Func<Task> work, string message)
            => Jaldevo.App.Dialogs.ProgressWindow.RunAsync(Window.GetWindow(control), work, message);
    }

    /// <summary>Asks for one line of text; null when the user cancels.</summary>
    public static class InputBox
    {
        public static string Show(string title, Window owner) => LanvaNo.Windows.InputWindow.Show(title, null, null, owner);
    }

    public static class MessageHelper
    {
        /// <summary>Asks the user to confirm; true for yes.</summary>
        public static bool Confirm(DependencyObject control, string message)
            => Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(Window.GetWindow(control), message);
    }

    public static class MessageBoxUtils
    {
        /// <summary>Tells the user of an error that a job ended with.</summary>
        public static void ShowIntegratedErrorMessageBox(DependencyObject control, Exception exception)
            => Jaldevo.App.Dialogs.MessageDialog.Show(exception.Message, Window.GetWindow(control), Jaldevo.App.Dialogs.MessageDialogType.Error);
    }

    /// <summary>The circulation tab's texts, read by key from the language table.</summary>
    public static class Strings
    {
        public static string RS_disableDelete => Multilingual.GetMLACode(nameof(RS_disableDelete));

        public static string LS_cirData => Multilingual.GetMLACode(nameof(LS_cirData));
    }

    public static class ResText
    {
        public static string DeleteCirculationConfirm => Multilingual.GetMLACode(nameof(DeleteCirculationConfirm));
    }

    /// <summary>The program's mail accounts, which the compose window sends from.</summary>
    public static class MailAccountHelper
    {
        public static List<MailAccountVM> GetAccounts(Window owner) => MessageClientVM.GetDefaultMailAccount(owner).ToList();

        /// <summary>The account with that address (or id), else the first account; null when there is none.</summary>
        public static MailAccountVM GetDefaultAccount(Window owner, string address)
        {
            var accounts = GetAccounts(owner);
            return accounts.FirstOrDefault(a => string.Equals(a.MailAccount.EmailAddress, address, StringComparison.OrdinalIgnoreCase) || a.MailAccount.Sid == address) ?? accounts.FirstOrDefault();
        }
    }

    public static class MessageViewer
    {
        public static void Show(DependencyObject control, string message) => Jaldevo.App.Dialogs.MessageDialog.Show(message, Window.GetWindow(control));
    }

    /// <summary>The projects that circulations are linked to.</summary>
    public class PortalProjectManager
    {
        public static PortalProjectManager Instance { get; } = new PortalProjectManager();

        /// <summary>Takes a project that can't be opened off the circulations linked to it.</summary>
        public Task RemoveConnectedProjectAsync(string projectId)
        {
            ViewModelFactory.GetInstance().CirculationVM.Manager.UnlinkProject(projectId);
            return Task.CompletedTask;
        }
    }

    /// <summary>Runs a command of the circulation tab over the control, with a "please wait" window.</summary>
    public static class CirculationCommandRunner
    {
        /// <summary>Reload reads the focused folder's circulations and drafts again.</summary>
        public static Task RunAsync(FrameworkElement control, CirculationCommandKind kind, string message)
        {
            if (kind != CirculationCommandKind.Reload || control.DataContext is not LanvaNo.ViewModel.Circulation.CirculationVM circulationVM)
                return Task.CompletedTask;
            return LoadingHelper.RunAsync(control, () => circulationVM.SetFocusedFolderVM(circulationVM.FocusedFolderVM), message);
        }
    }

    public static class MailUtils
    {
        /// <summary>Opens the compose window for a new circulation under the folder, in front.</summary>
        public static async Task<LanvaNo.Windows.Mail.MailSendWindow> ShowSendWindow(List<MailAccountVM> accounts, MailAccountVM account, Window owner, int? folderId)
        {
            var window = await LanvaNo.Windows.Mail.MailSendWindow.OpenAsync(accounts, account, owner, folderId);
            window.Show();
            return window;
        }
    }

    /// <summary>The layout of the list and its viewer that the user chose, told to the tabs that show one.</summary>
    public static class AppManager
    {
        public static LayoutController AppController { get; } = new LayoutController();

        public static void SetLayoutOption(LayoutOption option) => AppController.Select(option);

        public class LayoutController
        {
            public event EventHandler<LayoutOption> LayoutOptionSelected;

            internal void Select(LayoutOption option) => LayoutOptionSelected?.Invoke(this, option);
        }
    }

    public static class CirculationControlExtensions
    {
        /// <summary>
        /// Where the next items are loaded from once the view scrolled within margin of its end:
        /// the count already loaded; null while more aren't needed or all are loaded.
        /// </summary>
        public static int? GetLoadOffset(this ScrollChangedEventArgs e, double margin, int loadedCount, int totalCount)
            => loadedCount < totalCount && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - margin ? loadedCount : null;

        public static void ChangeValueBy(this ScrollBar scrollBar, double change)
            => scrollBar.Value = Math.Max(scrollBar.Minimum, Math.Min(scrollBar.Maximum, scrollBar.Value + change));

        private const string GridLengthOptionName = "GridLength";

        /// <summary>Gives the column the width kept under its name, if one was kept.</summary>
        public static void LoadLength(this ColumnDefinition column, string name)
        {
            if (OptionStore.Load<Dictionary<string, double>>(GridLengthOptionName).TryGetValue(name, out var width))
                column.Width = new GridLength(width, GridUnitType.Pixel);
        }

        public static void LoadLength(this RowDefinition row, string name)
        {
            if (OptionStore.Load<Dictionary<string, double>>(GridLengthOptionName).TryGetValue(name, out var height))
                row.Height = new GridLength(height, GridUnitType.Pixel);
        }

        public static void SaveLength(this ColumnDefinition column, string name) => SaveLength(name, column.ActualWidth);

        public static void SaveLength(this RowDefinition row, string name) => SaveLength(name, row.ActualHeight);

        private static void SaveLength(string name, double length)
        {
            if (string.IsNullOrEmpty(name) || length <= 0)
                return;
            var lengths = OptionStore.Load<Dictionary<string, double>>(GridLengthOptionName);
            lengths[name] = length;
            OptionStore.Save(GridLengthOptionName, lengths);
        }

        public static Window GetWin(this DependencyObject control) => Window.GetWindow(control);

        public static bool ShowConfirm(this DependencyObject control, string message) => MessageHelper.Confirm(control, message);

        /// <summary>Lets the user pick one of the comma-separated choices; null when he closes the box.</summary>
        public static string ShowSelectionDialog(this DependencyObject control, string message, string choices, Orientation orientation)
            => Jaldevo.App.Dialogs.MessageDialog.Show(message, Window.GetWindow(control), Jaldevo.App.Dialogs.MessageDialogType.Question, choices.Replace(',', '|'), orientation);
    }
}
