// Stand-in for DevExpress WPF: a text editor on a WPF TextBox whose text is the EditValue.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Editors
{
    public class TextEdit : BaseEdit
    {
        protected readonly TextBox textBox = new TextBox();

        public TextEdit()
        {
            Content = textBox;
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBox.SetBinding(TextBox.IsReadOnlyProperty, new Binding(nameof(IsReadOnly)) { Source = this });
        }

        public string Text
        {
            get => textBox.Text;
            set => textBox.Text = value;
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
                textBox.Focus();
        }
    }
}
