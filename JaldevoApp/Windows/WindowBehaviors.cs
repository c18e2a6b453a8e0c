using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>What the windows do with an error, a close request and their events' flags.</summary>
    public static class WindowBehaviors
    {
        /// <summary>Shows the error's message over the window.</summary>
        public static void ExceptionDispatchBehavior(this Window window, Exception exception)
        {
            MessageBox.Show(window, exception.Message, LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>Asks whether to close the window; true when the user says yes.</summary>
        public static bool? CloseWindow(this Window window, Window owner)
        {
            return MessageBox.Show(owner, "Do you want to close the window?", LanvaNo.CommonCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        public static void SetIsHandledTrue(this RoutedEventArgs e) => e.Handled = true;

        public static void SetIsCancelTrue(this CancelEventArgs e) => e.Cancel = true;
    }

    public static class ProcessManager
    {
        /// <summary>Opens the address in the default browser.</summary>
        public static void OpenURL(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>The busy messages that the windows show.</summary>
    public static class Constant
    {
        public static class Login
        {
            public const string LoginMessage = "Signing in…";
        }

        public static class Schedule
        {
            public const string GroupRegisterCompleteMessage = "Registering the calendar…";
        }
    }

    /// <summary>Keys of the application's shared resources.</summary>
    public static class CommonValueKeyIndex
    {
        public static class Common
        {
            public const string Warning = "Common.Warning";
        }
    }
}
