// Stand-in for DevExpress WPF: a drop-down list editor. The popup lists ItemsSource (or Items);
// the picked item is SelectedItem and EditValue, shown by its DisplayMember (a list of tokens item by item); typed text selects
// the item with that display text.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    public class ComboBoxEditItem : ListBoxItem { }

    [ContentProperty(nameof(Items))]
    public class ComboBoxEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(object), typeof(ComboBoxEdit),
            new PropertyMetadata(null, (d, e) => ((ComboBoxEdit)d).OnItemsChanged()));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ComboBoxEdit)d).OnSelectedItemChanged(e.NewValue)));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ComboBoxEdit)d).OnSelectedIndexChanged((int)e.NewValue)));

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(ComboBoxEdit),
            new PropertyMetadata(null, (d, e) => ((ComboBoxEdit)d).UpdateDisplayText()));

        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register(
            nameof(AllowNullInput), typeof(bool), typeof(ComboBoxEdit), new PropertyMetadata(true));

        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ComboBoxEdit));

        private ListBox list;
        private bool syncing;

        public ComboBoxEdit()
        {
            Items.CollectionChanged += (s, e) => OnItemsChanged();
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Items declared in place; used when ItemsSource is not set.</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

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

        /// <summary>Whether clearing the text clears the value.</summary>
        public bool AllowNullInput
        {
            get => (bool)GetValue(AllowNullInputProperty);
            set => SetValue(AllowNullInputProperty, value);
        }

        public event RoutedEventHandler SelectedIndexChanged
        {
            add => AddHandler(SelectedIndexChangedEvent, value);
            remove => RemoveHandler(SelectedIndexChangedEvent, value);
        }

        private protected IList ItemList =>
            ItemsSource is IList items ? items : ItemsSource is IEnumerable source ? source.Cast<object>().ToList() : (IList)Items;

        private protected override object CreatePopupContent()
        {
            if (list == null)
            {
                list = new ListBox { MaxHeight = 300, BorderThickness = new Thickness(0) };
                list.PreviewMouseLeftButtonUp += (s, e) =>
                {
                    if (ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) != null)
                        ClosePopup(PopupCloseMode.Normal);
                };
            }
            list.ItemsSource = ItemList;
            list.DisplayMemberPath = DisplayMember;
            list.SelectedItem = SelectedItem;
            return list;
        }

        private protected override void AcceptPopupValue(PopupCloseMode mode)
        {
            if (mode == PopupCloseMode.Normal && list != null && list.SelectedItem != null && ((ContentControl)PopupContentControl).Content == list)
                SelectedItem = list.SelectedItem;
        }

        private protected override string FormatDisplayText(object editValue)
        {
            if (editValue is IList tokens)
                return string.Join(", ", tokens.Cast<object>().Select(FormatDisplayText));
            if (editValue is ContentControl item)
                return item.Content?.ToString() ?? string.Empty;
            if (editValue != null && !string.IsNullOrEmpty(DisplayMember))
                return editValue.GetType().GetProperty(DisplayMember)?.GetValue(editValue)?.ToString() ?? string.Empty;
            return base.FormatDisplayText(editValue);
        }

        protected override void OnDisplayTextChanged(string displayText)
        {
            if (displayText.Length == 0)
            {
                if (AllowNullInput)
                    SelectedItem = null;
                return;
            }
            object match = ItemList.Cast<object>().FirstOrDefault(i => string.Equals(FormatDisplayText(i), displayText, StringComparison.CurrentCultureIgnoreCase));
            if (match != null)
                SelectedItem = match;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
                Sync(() =>
                {
                    SetCurrentValue(SelectedItemProperty, newValue);
                    SetCurrentValue(SelectedIndexProperty, ItemList.IndexOf(newValue));
                });
            base.OnEditValueChanged(oldValue, newValue);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || (e.Key != Key.Up && e.Key != Key.Down) || IsReadOnly)
                return;
            int step = e.Key == Key.Down ? 1 : -1;
            if (IsPopupOpen && list != null)
            {
                list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex + step));
                list.ScrollIntoView(list.SelectedItem);
                e.Handled = true;
            }
            else if (!IsTextEditable && ItemList.Count > 0)
            {
                SelectedIndex = Math.Max(0, Math.Min(ItemList.Count - 1, SelectedIndex + step));
                e.Handled = true;
            }
        }

        private void OnSelectedItemChanged(object item)
        {
            if (syncing)
                return;
            Sync(() =>
            {
                SetCurrentValue(SelectedIndexProperty, ItemList.IndexOf(item));
                // EditValue is always the picked item itself, because this stub has no
                // ValueMember. In DevExpress, ValueMember can make EditValue one property of the
                // item.
                EditValue = item;
            });
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (!syncing)
            {
                var items = ItemList;
                SelectedItem = index >= 0 && index < items.Count ? items[index] : null;
            }
            RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }

        private void OnItemsChanged()
        {
            Sync(() => SetCurrentValue(SelectedIndexProperty, ItemList.IndexOf(EditValue)));
            if (ItemList.Contains(EditValue))
                Sync(() => SetCurrentValue(SelectedItemProperty, EditValue));
            UpdateDisplayText();
        }

        private void Sync(Action action)
        {
            bool was = syncing;
            syncing = true;
            try
            {
                action();
            }
            finally
            {
                syncing = was;
            }
        }
    }

    /// <summary>A font picker: a ComboBoxEdit over the fonts put in ItemsSource.</summary>
    public class FontEdit : ComboBoxEdit { }

    /// <summary>{dxe:EnumItemsSource EnumType=...}: the values of an enum, as a list for ItemsSource.</summary>
    [MarkupExtensionReturnType(typeof(IEnumerable))]
    public class EnumItemsSource : MarkupExtension
    {
        public Type EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            EnumType == null ? Array.Empty<object>() : Enum.GetValues(Nullable.GetUnderlyingType(EnumType) ?? EnumType);
    }
}
