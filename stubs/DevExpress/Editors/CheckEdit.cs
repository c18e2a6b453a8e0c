// Stand-in for DevExpress WPF: a check box editor. IsChecked and EditValue follow each other;
// a click raises EditValueChanging with the coming value, then changes the value.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Unlike the DevExpress class of the same name, these args carry no OldValue and no IsCancel.
    /// </summary>
    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public EditValueChangingEventArgs(RoutedEvent routedEvent, object source, object newValue)
            : base(routedEvent, source)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool?), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckEdit)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public static readonly RoutedEvent EditValueChangingEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanging), RoutingStrategy.Direct, typeof(EditValueChangingEventHandler), typeof(CheckEdit));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            nameof(Checked), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(CheckEdit));

        private static readonly ControlTemplate CheckTemplate = Xpf.Core.Templates.Parse<ControlTemplate>(
            "<ControlTemplate TargetType='ContentControl'><CheckBox x:Name='PART_Box' Content='{TemplateBinding Content}' VerticalAlignment='Center'/></ControlTemplate>");

        private CheckBox box;

        public CheckEdit()
        {
            Template = CheckTemplate;
            EditValue = false;
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event EditValueChangingEventHandler EditValueChanging
        {
            add => AddHandler(EditValueChangingEvent, value);
            remove => RemoveHandler(EditValueChangingEvent, value);
        }

        public event RoutedEventHandler Checked
        {
            add => AddHandler(CheckedEvent, value);
            remove => RemoveHandler(CheckedEvent, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (box != null)
                box.Click -= OnBoxClick;
            box = GetTemplateChild("PART_Box") as CheckBox;
            if (box == null)
                return;
            box.IsChecked = IsChecked;
            box.Click += OnBoxClick;
        }

        private void OnBoxClick(object sender, RoutedEventArgs e)
        {
            bool? wanted = box.IsChecked;
            box.IsChecked = IsChecked;
            if (IsReadOnly)
                return;
            // The change to IsChecked below always goes ahead after this event, whatever a handler
            // does. In DevExpress, a handler can set IsCancel to stop the edit.
            RaiseEvent(new EditValueChangingEventArgs(EditValueChangingEvent, this, wanted));
            IsChecked = wanted;
        }

        private void OnIsCheckedChanged(bool? value)
        {
            if (box != null)
                box.IsChecked = value;
            if (!Equals(EditValue, value))
                EditValue = value;
            if (value == true)
                RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            bool? value = newValue as bool?;
            if (IsChecked != value)
                IsChecked = value;
            base.OnEditValueChanged(oldValue, newValue);
        }
    }
}
