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
    }
}
