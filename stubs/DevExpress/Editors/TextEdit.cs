// Stand-in for DevExpress WPF: a text editor on a WPF TextBox. The text box shows the display
// text of EditValue (CustomDisplayText may replace it); typed text goes to OnDisplayTextChanged,
// which for a plain text editor makes it the EditValue.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Editors
{
    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public CustomDisplayTextEventArgs(RoutedEvent routedEvent, object source, object editValue, string displayText)
            : base(routedEvent, source)
        {
            EditValue = editValue;
            DisplayText = displayText;
        }

        public object EditValue { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class TextEdit : BaseEdit
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEdit)d).OnTextPropertyChanged((string)e.NewValue)));

        public static readonly DependencyProperty AcceptsReturnProperty = System.Windows.Controls.Primitives.TextBoxBase.AcceptsReturnProperty.AddOwner(typeof(TextEdit));

        public static readonly DependencyProperty TextWrappingProperty = TextBox.TextWrappingProperty.AddOwner(typeof(TextEdit));

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register(
            nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(TextEdit),
            new PropertyMetadata(ScrollBarVisibility.Hidden));

        public static readonly RoutedEvent CustomDisplayTextEvent = EventManager.RegisterRoutedEvent(
            nameof(CustomDisplayText), RoutingStrategy.Direct, typeof(CustomDisplayTextEventHandler), typeof(TextEdit));

        protected readonly TextBox textBox = new TextBox();
        private bool updatingText;

        public TextEdit()
        {
            Content = textBox;
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBox.SetBinding(System.Windows.Controls.Primitives.TextBoxBase.AcceptsReturnProperty, new Binding(nameof(AcceptsReturn)) { Source = this });
            textBox.SetBinding(TextBox.TextWrappingProperty, new Binding(nameof(TextWrapping)) { Source = this });
            textBox.SetBinding(ScrollViewer.VerticalScrollBarVisibilityProperty, new Binding(nameof(VerticalScrollBarVisibility)) { Source = this });
            UpdateTextBoxReadOnly();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool AcceptsReturn
        {
            get => (bool)GetValue(AcceptsReturnProperty);
            set => SetValue(AcceptsReturnProperty, value);
        }

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);
            set => SetValue(TextWrappingProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public override FrameworkElement EditCore => textBox;

        public event CustomDisplayTextEventHandler CustomDisplayText
        {
            add => AddHandler(CustomDisplayTextEvent, value);
            remove => RemoveHandler(CustomDisplayTextEvent, value);
        }

        /// <summary>Shows the display text of the current EditValue in the text box.</summary>
        protected void UpdateDisplayText()
        {
            var args = new CustomDisplayTextEventArgs(CustomDisplayTextEvent, this, EditValue, FormatDisplayText(EditValue));
            RaiseEvent(args);
            updatingText = true;
            try
            {
                // The handler's DisplayText is used whether or not the handler set Handled.
                // DevExpress applies a custom display text only when the handler marks the event
                // handled.
                SetCurrentValue(TextProperty, args.DisplayText ?? string.Empty);
            }
            finally
            {
                updatingText = false;
            }
        }

        /// <summary>Called when the user changes the text; a plain text editor takes it as its value.</summary>
        protected virtual void OnDisplayTextChanged(string displayText)
        {
            EditValue = displayText;
        }

        private protected virtual string FormatDisplayText(object editValue) => editValue?.ToString() ?? string.Empty;

        private protected virtual bool TextBoxEditable => true;

        private protected void UpdateTextBoxReadOnly() => textBox.IsReadOnly = IsReadOnly || !TextBoxEditable;

        private protected override void OnIsReadOnlyChanged() => UpdateTextBoxReadOnly();

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!updatingText)
                UpdateDisplayText();
            base.OnEditValueChanged(oldValue, newValue);
        }

        private void OnTextPropertyChanged(string text)
        {
            if (updatingText)
                return;
            updatingText = true;
            try
            {
                OnDisplayTextChanged(text ?? string.Empty);
            }
            finally
            {
                updatingText = false;
            }
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this))
                textBox.Focus();
        }
    }
}
