/*
 * A WPF user control for network options. Its constructor fills the proxy authentication scheme
 * and firewall type combo boxes with enum member names. Three auto-detect check editors each
 * disable their related manual fields while checked. A shared key handler turns Tab, Shift+Tab,
 * Return and the Up/Down arrows into wrapping focus moves. Two value converters translate between
 * those enum values and the name strings the combo boxes hold.
 */
using DevExpress.Xpf.Editors;
using nsoftware.IPWorks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// NetworkOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NetworkOptionControl : UserControl
    {
        public NetworkOptionControl()
        {
            InitializeComponent();
            // The option keeps the scheme and the type by name.
            cbeAuthScheme.ItemsSource = Enum.GetNames(typeof(ProxyAuthSchemes));
            cbeFirewall.ItemsSource = Enum.GetNames(typeof(FirewallTypes));
        }

        private void CeProxyAutoDetect_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Comparing with != true leaves the manual fields enabled when the box is unchecked or
            // indeterminate (null), and disables them only when it is checked.
            var isEnabled = ceProxyAutoDetect.IsChecked != true;
            teProxyAddress.IsEnabled = isEnabled;
            seProxyPort.IsEnabled = isEnabled;
            cbeAuthScheme.IsEnabled = isEnabled;
        }

        private void CeFirewallAutoDetect_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var isEnabled = ceFirewallAutoDetect.IsChecked != true;
            teFirewallAddress.IsEnabled = isEnabled;
            seFirewallPort.IsEnabled = isEnabled;
            cbeFirewall.IsEnabled = isEnabled;
        }

        private void CeServerAutoDetect_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var isEnabled = ceServerAutoDetect.IsChecked != true;
            cbeServer.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Each listed key is marked Handled before focus moves, so the editor does not also
        /// process it, while every other key passes through unchanged.
        /// </summary>
        private void TextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            switch (key)
            {
                case Key.Tab:
                    e.Handled = true;
                    // This is an exact comparison: only Shift alone moves backwards, and Shift
                    // with Ctrl or Alt falls to the forward branch.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        MoveFocusPrevious();
                    }
                    else
                    {
                        MoveFocusNext();
                    }
                    break;
                case Key.Return:
                    e.Handled = true;
                    MoveFocusNext();
                    break;
                case Key.Up:
                    e.Handled = true;
                    MoveFocusPrevious();
                    break;
                case Key.Down:
                    e.Handled = true;
                    MoveFocusNext();
                    break;
            }
        }

        /// <summary>
        /// Both requests are shared by every instance, and Wrapped lets focus move from the last
        /// element back to the first and the other way round.
        /// </summary>
        static readonly TraversalRequest nextDirection = new(FocusNavigationDirection.Next)
        {
            Wrapped = true
        };

        static readonly TraversalRequest prevDirection = new(FocusNavigationDirection.Previous)
        {
            Wrapped = true
        };

        /// <summary>
        /// Focus moves from whatever element holds keyboard focus, not from this control, and
        /// nothing happens when that element is not a UIElement.
        /// </summary>
        internal static void MoveFocusNext()
        {
            if (Keyboard.FocusedElement is UIElement element)
                element.MoveFocus(nextDirection);
        }

        internal static void MoveFocusPrevious()
        {
            if (Keyboard.FocusedElement is UIElement element)
                element.MoveFocus(prevDirection);
        }
    }

    public class ProxyAuthSchemesConverter : IValueConverter
    {
        /// <summary>
        /// Enum.GetName returns null for a value that is not a defined member, so the converter
        /// gives an empty string instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
             Enum.GetName(typeof(ProxyAuthSchemes), value) ?? string.Empty;

        /// <summary>
        /// The selected item is cast to string and parsed by name, so an empty or unknown name
        /// makes Enum.Parse throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            Enum.Parse(typeof(ProxyAuthSchemes), (string)value);
    }

    /// <summary>
    /// This mirrors ProxyAuthSchemesConverter for the firewall type combo box.
    /// </summary>
    public class FirewallTypesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            Enum.GetName(typeof(FirewallTypes), value) ?? string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            Enum.Parse(typeof(FirewallTypes), (string)value);
    }
}
