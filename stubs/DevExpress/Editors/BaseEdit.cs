// Stand-in for DevExpress WPF: the editor base keeps EditValue and raises EditValueChanged; it
// also carries the error text shown as a tooltip and the Validate event raised when a value the
// user edited is committed (focus leaves the editor or Enter is pressed).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue, RoutedEvent routedEvent) : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class ValidationEventArgs : RoutedEventArgs
    {
        public ValidationEventArgs(RoutedEvent routedEvent, object source, object value) : base(routedEvent, source)
        {
            Value = value;
        }

        public object Value { get; }
        public bool IsValid { get; set; } = true;
    }

    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);

    public class BaseEdit : ContentControl
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(BaseEdit),
            new PropertyMetadata(false, (d, e) => ((BaseEdit)d).OnIsReadOnlyChanged()));

        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register(
            nameof(ErrorText), typeof(string), typeof(BaseEdit), new PropertyMetadata(null, OnErrorTextChanged));

        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(
            nameof(StyleSettings), typeof(object), typeof(BaseEdit),
            new PropertyMetadata(null, (d, e) => ((BaseEdit)d).OnStyleSettingsChanged()));

        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanged), RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public static readonly RoutedEvent ValidateEvent = EventManager.RegisterRoutedEvent(
            nameof(Validate), RoutingStrategy.Direct, typeof(ValidationEventHandler), typeof(BaseEdit));

        private bool edited;

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>A validation message; while set, the editor gets a red border and the text as tooltip.</summary>
        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        /// <summary>The look of the editor (for example marquee progress or tag cloud list).</summary>
        public object StyleSettings
        {
            get => GetValue(StyleSettingsProperty);
            set => SetValue(StyleSettingsProperty, value);
        }

        /// <summary>The inner element that takes the input (the text box of a text editor).</summary>
        public virtual FrameworkElement EditCore => Content as FrameworkElement;

        public event EditValueChangedEventHandler EditValueChanged
        {
            add => AddHandler(EditValueChangedEvent, value);
            remove => RemoveHandler(EditValueChangedEvent, value);
        }

        public event ValidationEventHandler Validate
        {
            add => AddHandler(ValidateEvent, value);
            remove => RemoveHandler(ValidateEvent, value);
        }

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            edited |= IsKeyboardFocusWithin;
            RaiseEvent(new EditValueChangedEventArgs(oldValue, newValue, EditValueChangedEvent));
        }

        private protected virtual void OnIsReadOnlyChanged() { }

        private protected virtual void OnStyleSettingsChanged() { }

        /// <summary>Raises Validate for the current EditValue; a handler that marks it invalid sets ErrorText.</summary>
        private protected bool DoValidate()
        {
            if (!edited)
                return true;
            edited = false;
            var args = new ValidationEventArgs(ValidateEvent, this, EditValue);
            RaiseEvent(args);
            ErrorText = args.IsValid ? null : ErrorText ?? "Invalid value";
            return args.IsValid;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!IsKeyboardFocusWithin)
                DoValidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && !e.Handled)
                DoValidate();
        }

        private static void OnErrorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (BaseEdit)d;
            bool hasError = !string.IsNullOrEmpty((string)e.NewValue);
            if (hasError)
            {
                // The error text replaces any tooltip, border brush or border thickness set on the
                // editor, and clearing the error removes those local values as well; DevExpress
                // instead shows an error icon inside the editor, with the text as its tooltip.
                edit.ToolTip = e.NewValue;
                edit.BorderBrush = Brushes.Red;
                edit.BorderThickness = new Thickness(1);
            }
            else
            {
                edit.ClearValue(ToolTipProperty);
                edit.ClearValue(BorderBrushProperty);
                edit.ClearValue(BorderThicknessProperty);
            }
        }
    }
}
