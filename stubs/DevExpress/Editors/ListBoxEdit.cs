// Stand-in for DevExpress WPF: a list editor on a WPF ListBox; the selected item is the EditValue.
// With TagCloudStyleSettings the items flow side by side.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Editors
{
    public class ListBoxEdit : BaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(ListBoxEdit));

        /// <summary>
        /// Only one item can ever be selected here, because there is no SelectionMode or
        /// SelectedItems. DevExpress's ListBoxEdit can select several items.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ListBoxEdit)d).EditValue = e.NewValue));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(ListBoxEdit));

        public static readonly DependencyProperty ItemTemplateProperty = ItemsControl.ItemTemplateProperty.AddOwner(typeof(ListBoxEdit));

        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ListBoxEdit));

        private readonly ListBox list = new ListBox();

        public ListBoxEdit()
        {
            Content = list;
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            list.SetBinding(ItemsControl.ItemTemplateProperty, new Binding(nameof(ItemTemplate)) { Source = this });
            list.SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding(nameof(DisplayMember)) { Source = this });
            list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new Binding(nameof(SelectedIndex)) { Source = this, Mode = BindingMode.TwoWay });
            // The list sets its index before its item: the event is raised once both have changed.
            list.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == list)
                    RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
            };
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public event RoutedEventHandler SelectedIndexChanged
        {
            add => AddHandler(SelectedIndexChangedEvent, value);
            remove => RemoveHandler(SelectedIndexChangedEvent, value);
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!Equals(SelectedItem, newValue))
                SelectedItem = newValue;
            base.OnEditValueChanged(oldValue, newValue);
        }

        private protected override void OnIsReadOnlyChanged() => list.IsEnabled = !IsReadOnly;

        private protected override void OnStyleSettingsChanged()
        {
            list.ItemsPanel = StyleSettings is TagCloudStyleSettings
                ? Xpf.Core.Templates.Parse<ItemsPanelTemplate>("<ItemsPanelTemplate><WrapPanel/></ItemsPanelTemplate>")
                : (ItemsPanelTemplate)ItemsControl.ItemsPanelProperty.GetMetadata(typeof(ListBox)).DefaultValue;
            if (StyleSettings is TagCloudStyleSettings)
                ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
        }
    }
}
