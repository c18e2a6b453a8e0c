// Stand-in for DevExpress WPF: menus and bars. A PopupMenu is a WPF ContextMenu of bar items
// (Opening may cancel its opening); one placed in a panel shows only when it opens, in a popup
// below the panel; BarManager.DXContextMenu makes one an element's context menu;
// a BarManager lays out its Bars (tool bars) at the sides named by their DockInfo.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public class PopupMenu : ContextMenu
    {
        static PopupMenu()
        {
            IsOpenProperty.OverrideMetadata(typeof(PopupMenu), new FrameworkPropertyMetadata(false, null, CoerceIsOpen));
        }

        /// <summary>The popup that shows the menu in place of a panel's child, which a ContextMenu can't open as.</summary>
        private Popup host;

        public PopupMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (host != null)
                    host.IsOpen = false;
            }));
        }

        /// <summary>Raised before the menu opens; setting Cancel keeps it closed.</summary>
        public event CancelEventHandler Opening;

        public bool IsPopupOpen
        {
            get => IsOpen;
            set => IsOpen = value;
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent is Panel panel)
                Dispatcher.BeginInvoke(new Action(() => MoveIntoPopup(panel)));
        }

        private void MoveIntoPopup(Panel panel)
        {
            int index = panel.Children.IndexOf(this);
            if (index < 0)
                return;
            panel.Children.RemoveAt(index);
            host = new Popup { Child = this, StaysOpen = false, Placement = PlacementMode.Bottom };
            panel.Children.Insert(index, host);
        }

        private static object CoerceIsOpen(DependencyObject d, object value)
        {
            var menu = (PopupMenu)d;
            bool open = (bool)value;
            if (open && !menu.IsOpen && menu.host?.IsOpen != true)
            {
                var args = new CancelEventArgs();
                menu.Opening?.Invoke(menu, args);
                open = !args.Cancel;
            }
            if (menu.host == null)
                return open;
            menu.host.IsOpen = open;
            return false;
        }
    }

    public enum BarContainerType { None, Top, Bottom, Left, Right }

    public class BarDockInfo : DependencyObject
    {
        public BarContainerType ContainerType { get; set; } = BarContainerType.Top;
    }

    public class Bar : ToolBar
    {
        public static readonly DependencyProperty DockInfoProperty = DependencyProperty.Register(
            nameof(DockInfo), typeof(BarDockInfo), typeof(Bar));

        public ItemCollection ItemLinks => Items;

        /// <summary>Items wrap into several columns; the stand-in keeps one.</summary>
        public bool IsMultiColumn { get; set; }

        public BarDockInfo DockInfo
        {
            get => (BarDockInfo)GetValue(DockInfoProperty);
            set => SetValue(DockInfoProperty, value);
        }
    }

    /// <summary>A tool bar of bar items.</summary>
    public class ToolBarControl : ToolBar { }

    public class BarManager : DockPanel
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached(
            "DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new PropertyMetadata(null, (d, e) =>
            {
                if (d is FrameworkElement element)
                    element.ContextMenu = (PopupMenu)e.NewValue;
                else if (d is FrameworkContentElement content)
                    content.ContextMenu = (PopupMenu)e.NewValue;
            }));

        public BarManager()
        {
            LastChildFill = false;
            Bars.CollectionChanged += OnBarsChanged;
        }

        public ObservableCollection<Bar> Bars { get; } = new ObservableCollection<Bar>();

        /// <summary>Lets the user rearrange bars at run time; the stand-in's bars stay put.</summary>
        public bool AllowCustomization { get; set; }

        public static PopupMenu GetDXContextMenu(DependencyObject element) => (PopupMenu)element.GetValue(DXContextMenuProperty);

        public static void SetDXContextMenu(DependencyObject element, PopupMenu value) => element.SetValue(DXContextMenuProperty, value);

        private void OnBarsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            foreach (var bar in Bars)
            {
                var side = bar.DockInfo?.ContainerType ?? BarContainerType.Top;
                var tray = new ToolBarTray { Orientation = side == BarContainerType.Left || side == BarContainerType.Right ? Orientation.Vertical : Orientation.Horizontal };
                if (bar.Parent is ToolBarTray oldTray)
                    oldTray.ToolBars.Remove(bar);
                tray.ToolBars.Add(bar);
                SetDock(tray, side == BarContainerType.Left ? Dock.Left : side == BarContainerType.Right ? Dock.Right : side == BarContainerType.Bottom ? Dock.Bottom : Dock.Top);
                Children.Add(tray);
            }
        }
    }
}
