// Stand-in for DevExpress WPF: bar items on WPF menu items. A bar item shows Content with its
// Glyph (or GlyphTemplate) and raises ItemClick when clicked, in a menu, a popup menu or a bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    public interface IBarItem { }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(RoutedEvent routedEvent, BarItem item) : base(routedEvent, item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public abstract class BarItem : MenuItem, IBarItem
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(BarItem),
            new PropertyMetadata(null, (d, e) => ((HeaderedItemsControl)d).Header = e.NewValue));

        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
            nameof(Glyph), typeof(ImageSource), typeof(BarItem), new PropertyMetadata(null, OnGlyphChanged));

        public static readonly DependencyProperty GlyphTemplateProperty = DependencyProperty.Register(
            nameof(GlyphTemplate), typeof(DataTemplate), typeof(BarItem), new PropertyMetadata(null, OnGlyphChanged));

        public static new readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(BarItem),
            new PropertyMetadata(true, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemClick), RoutingStrategy.Direct, typeof(ItemClickEventHandler), typeof(BarItem));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ImageSource Glyph
        {
            get => (ImageSource)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public DataTemplate GlyphTemplate
        {
            get => (DataTemplate)GetValue(GlyphTemplateProperty);
            set => SetValue(GlyphTemplateProperty, value);
        }

        /// <summary>Shows or hides the item (settable, unlike UIElement.IsVisible).</summary>
        public new bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public event ItemClickEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new ItemClickEventArgs(ItemClickEvent, this));
        }

        private static void OnGlyphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (BarItem)d;
            if (item.GlyphTemplate != null)
                item.Icon = new ContentPresenter { ContentTemplate = item.GlyphTemplate };
            else
                item.Icon = item.Glyph == null ? null : new Image { Source = item.Glyph, Width = 16, Height = 16 };
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarItem
    {
        public BarCheckItem()
        {
            IsCheckable = true;
        }

        public new bool? IsChecked
        {
            get => base.IsChecked;
            set => base.IsChecked = value == true;
        }
    }

    /// <summary>
    /// An item that opens its Items as a submenu. WPF opens a menu item's submenu only under a
    /// menu or another menu item, so in a bar (a tool bar) it opens here on the release of a press
    /// that began on the item; a click on one of its items, or outside it, closes it.
    /// </summary>
    public class BarSubItem : BarItem
    {
        private bool pressed;

        public BarSubItem()
        {
            AddHandler(ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (e.OriginalSource != this && !InMenu)
                    IsSubmenuOpen = false;
            }));
        }

        public ItemCollection ItemLinks => Items;

        private bool InMenu => ItemsControlFromItemContainer(this) is MenuBase or MenuItem;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (!InMenu && GetTemplateChild("PART_Popup") is Popup popup)
            {
                popup.StaysOpen = false;
                popup.Closed += (s, e) => IsSubmenuOpen = false;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (InMenu)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }
            pressed = true;
            e.Handled = true;
        }

        /// <summary>Opens on the release, so that the open popup does not take this click as one outside it.</summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (InMenu)
            {
                base.OnMouseLeftButtonUp(e);
                return;
            }
            if (pressed)
                IsSubmenuOpen = true;
            pressed = false;
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            pressed = false;
        }
    }

    /// <summary>A group of items shown as one entry of the menu that holds it.</summary>
    public class BarLinkContainerItem : BarSubItem { }

    public class BarItemSeparator : BarItem
    {
        private static readonly ControlTemplate SeparatorTemplate = Xpf.Core.Templates.Parse<ControlTemplate>(
            "<ControlTemplate TargetType='MenuItem'><Separator Margin='2'/></ControlTemplate>");

        public BarItemSeparator()
        {
            Template = SeparatorTemplate;
            Focusable = false;
            IsHitTestVisible = false;
        }
    }

    /// <summary>A menu change: puts NewItem just after TargetItem (or at the end when TargetItem is not in the menu).</summary>
    public class InsertAction
    {
        public BarItem NewItem { get; set; }
        public BarItem TargetItem { get; set; }

        internal bool Apply(ItemCollection items)
        {
            if (NewItem == null || items.Contains(NewItem))
                return false;
            int target = TargetItem == null ? -1 : items.IndexOf(TargetItem);
            if (target < 0)
                items.Add(NewItem);
            else
                items.Insert(target + 1, NewItem);
            return true;
        }
    }
}
