using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jaldevo.App.Dialogs
{
    public static partial class MessageDialog
    {
        /// <summary>
        /// Shows the message with the buttons named in buttonContents ("|" between them; OK when
        /// empty) and gives the content of the button pressed, or null when the box is closed.
        /// </summary>
        public static string Show(string message, Window owner, MessageDialogType type = MessageDialogType.Information, string buttonContents = null, Orientation buttonOrientation = Orientation.Horizontal)
        {
            var names = string.IsNullOrEmpty(buttonContents) ? new[] { "OK" } : buttonContents.Split('|');
            string pressed = null;
            var buttons = new StackPanel { Orientation = buttonOrientation, HorizontalAlignment = HorizontalAlignment.Right };
            var window = new Window
            {
                Owner = owner,
                Title = owner?.Title ?? LanvaNo.CommonCaption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new Thickness(12), Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 }, buttons } }
            };
            foreach (var name in names)
            {
                var button = new Button { Content = name, MinWidth = 80, Margin = new Thickness(4, 12, 0, 0), IsDefault = name == names.First() };
                button.Click += (s, e) => { pressed = name; window.Close(); };
                buttons.Children.Add(button);
            }
            window.ShowDialog();
            return pressed;
        }
    
        public static bool AskOkCancel(string message, Window owner)
        {
            return MessageBox.Show(owner, message, owner?.Title ?? LanvaNo.CommonCaption, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        /// <summary>Shows the message with a "Do not show this again" box; true when the user ticks it.</summary>
        public static bool ShowIgnoreNextTime(string message, Window owner)
        {
            var ignore = new CheckBox { Content = "Do not show this again", Margin = new Thickness(0, 12, 0, 0) };
            var ok = new Button { Content = "OK", MinWidth = 80, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            var window = new Window
            {
                Owner = owner,
                Title = owner?.Title ?? LanvaNo.CommonCaption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Margin = new Thickness(12), Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 }, ignore, ok } }
            };
            ok.Click += (s, e) => window.Close();
            window.ShowDialog();
            return ignore.IsChecked == true;
        }

        /// <summary>Shows the message with one line for each detail ("key: message").</summary>
        public static void ShowErrorDetail(List<(string Key, string Message)> details, string message, Window owner, MessageDialogType type)
        {
            Show(string.Join("\n", new[] { message }.Concat(details.Select(d => d.Key + ": " + d.Message))), owner, type);
        }

        /// <summary>The window that holds the element.</summary>
        public static Window GetWindow(this DependencyObject element) => Window.GetWindow(element);
    }
}
