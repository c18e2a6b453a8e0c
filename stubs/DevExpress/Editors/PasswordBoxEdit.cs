// Stand-in for DevExpress WPF: a password editor on a WPF PasswordBox; Password and EditValue
// follow what is typed.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class PasswordBoxEdit : BaseEdit
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();

        public PasswordBoxEdit()
        {
            Content = passwordBox;
            passwordBox.PasswordChanged += (s, e) =>
            {
                Password = passwordBox.Password;
                EditValue = passwordBox.Password;
            };
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (PasswordBoxEdit)d;
            if (edit.passwordBox.Password != (string)e.NewValue)
                edit.passwordBox.Password = (string)e.NewValue ?? string.Empty;
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
                passwordBox.Focus();
        }
    }
}
