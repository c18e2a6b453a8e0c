/*
 * Builds the project mail list entirely in code. A dock panel holds the layout choice on top and,
 * below it, a two-column grid. That grid holds the mail grid, a vertical scroll bar and a wait
 * indicator laid over the rows. InitializeComponent creates every element and wires its events and
 * menu entries to handlers in the class's other part. It binds the rows to the control's own
 * MessageList rather than to its DataContext. BindingColumns then switches the sender and date
 * columns by width, and the label submenus are refilled before use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// The project mail list's elements (no XAML declares them): the layout choice above a grid of
    /// the project's mails (star, subject, sender, date) with its row menu, its scroll bar and its
    /// loading indicator.
    /// </summary>
    public partial class ProjectMailListControl
    {
        /// <summary>
        /// Assigned only in InitializeComponent, so all of these are null until it has run.
        /// </summary>
        internal LayoutOptionControl LayoutOptionControl;
        internal ScrollBar ScrollBar;
        internal GridControl GcGridControl;
        internal TableView TvTableView;
        internal WaitIndicator wiLoading;
        internal GridColumn gcColumn, gcSubject, gcSender, gcDate;
        internal BarButtonItem MarkAsReadButtonItem, MarkAsUnreadButtonItem, StarredButtonItem, UnstarredButtonItem;
        internal BarButtonItem bbiNewLabel, bbiRemoveFromAllLabels, bbiCustomizeMenu;
        internal BarSubItem bsiApplyLabel, bsiRemoveFromLabel;
        internal BarItemSeparator customMailMenuSeparator;

        private void InitializeComponent()
        {
            Loaded += UcControl_Loaded;
            Unloaded += UcControl_Unloaded;

            LayoutOptionControl = new LayoutOptionControl();
            LayoutOptionControl.LayoutOptionClick += LayoutOptionControl_LayoutOptionClick;

            TvTableView = new TableView();
            TvTableView.PreviewMouseLeftButtonUp += TvTableView_PreviewMouseLeftButtonUp;
            TvTableView.RowDoubleClick += TvTableView_RowDoubleClick;
            TvTableView.ShowGridMenu += TvTableView_ShowGridMenu;
            TvTableView.CanSelectRow += TvTableView_CanSelectRow;
            TvTableView.SizeChanged += TvTableView_SizeChanged;
            MarkAsReadButtonItem = MenuItem("Mark as read", MarkAsReadButtonItem_ItemClick);
            MarkAsUnreadButtonItem = MenuItem("Mark as unread", MarkAsUnreadButtonItem_ItemClick);
            StarredButtonItem = MenuItem("Star", StarredButtonItem_ItemClick);
            UnstarredButtonItem = MenuItem("Remove star", UnstarredButtonItem_ItemClick);
            bbiNewLabel = MenuItem("New label", BbiNewLabel_ItemClick);
            bbiRemoveFromAllLabels = MenuItem("Remove from all labels", BbiRemoveFromAllLabels_ItemClick);
            bsiApplyLabel = new BarSubItem { Content = "Apply label" };
            bsiRemoveFromLabel = new BarSubItem { Content = "Remove from label" };
            customMailMenuSeparator = new BarItemSeparator();
            bbiCustomizeMenu = MenuItem("Customize menu", BbiCustomizeMenu_ItemClick);
            foreach (var item in new BarItem[]
            {
                MenuItem("Reply", ReplyButtonItem_ItemClick), MenuItem("Reply all", ReplyAllButtonItem_ItemClick),
                MenuItem("Forward", ForwardButtonItem_ItemClick), MenuItem("Open in a window", BbiOpenWindow_ItemClick),
                MenuItem("Print", BbiPrint_ItemClick), MenuItem("View source", BbiViewSource_ItemClick),
                MarkAsReadButtonItem, MarkAsUnreadButtonItem, StarredButtonItem, UnstarredButtonItem,
                MenuItem("Add comment", BbiAddComment_ItemClick), bsiApplyLabel, bsiRemoveFromLabel,
                MenuItem("Copy to a new project", BbiCopyToNewProject_ItemClick), MenuItem("Copy to project", BbiCopyToProject_ItemClick),
                MenuItem("Delete", DeleteButtonItem_ItemClick), customMailMenuSeparator, bbiCustomizeMenu,
            })
            {
                TvTableView.RowCellMenuCustomizations.Add(item);
            }

            var star = new FrameworkElementFactory(typeof(DXImage));
            star.SetBinding(FrameworkElement.DataContextProperty, new Binding("RowData.Row"));
            star.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(DiStarred_PreviewMouseLeftButtonDown));
            gcColumn = new GridColumn { Header = "", CellTemplate = new DataTemplate { VisualTree = star } };
            gcSubject = new GridColumn { Header = "Subject", FieldName = nameof(ProjectMessageVM.Title) };
            gcSender = new GridColumn { Header = "From", FieldName = "ProjectMail.Sender" };
            gcDate = new GridColumn { Header = "Date", FieldName = "ProjectMail.Date" };

            GcGridControl = new GridControl { View = TvTableView, SelectionMode = MultiSelectMode.MultipleRow };
            foreach (var column in new[] { gcColumn, gcSubject, gcSender, gcDate })
            {
                GcGridControl.Columns.Add(column);
            }
            GcGridControl.SetBinding(GridControl.ItemsSourceProperty, new Binding(nameof(MessageList)) { Source = this });
            GcGridControl.CurrentItemChanged += GcGridControl_CurrentItemChanged;
            GcGridControl.GroupRowCollapsing += GcGridControl_GroupRowCollapsing;
            GcGridControl.PreviewKeyDown += GcGridControl_PreviewKeyDown;

            ScrollBar = new ScrollBar { Orientation = Orientation.Vertical };
            wiLoading = new WaitIndicator();

            var list = new Grid();
            list.ColumnDefinitions.Add(new ColumnDefinition());
            list.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(ScrollBar, 1);
            list.Children.Add(GcGridControl);
            list.Children.Add(ScrollBar);
            list.Children.Add(wiLoading);

            var root = new DockPanel();
            DockPanel.SetDock(LayoutOptionControl, Dock.Top);
            root.Children.Add(LayoutOptionControl);
            root.Children.Add(list);
            Content = root;
        }

        /// <summary>
        /// Each call makes a new item with its own click handler, so no menu entry is shared
        /// between places.
        /// </summary>
        private static BarButtonItem MenuItem(string content, ItemClickEventHandler handler)
        {
            var item = new BarButtonItem { Content = content };
            item.ItemClick += handler;
            return item;
        }

        /// <summary>The wide layout shows the subject, sender and date columns, the narrow one the star and subject.</summary>
        private void SetWideMode(bool wideMode)
        {
            isWideMode = wideMode;
            // Only the sender and date columns change here; the star and subject columns keep
            // whatever visibility they already have. A width equal to the threshold counts as
            // wide.
            gcSender.Visible = wideMode;
            gcDate.Visible = wideMode;
        }

        /// <summary>Shows the columns for the given width, or for the list's own width when it is 0.</summary>
        public void BindingColumns(double actualWidth) =>
            SetWideMode((actualWidth > 0 ? actualWidth : TvTableView.ActualWidth) >= (ShowOwner ? MinWideModeWidthWithOwner : MinWideModeWidth));

        /// <summary>The user's labels (as the mail tab offers them), each to put on the selected mails.</summary>
        private void UpdateApplyLabelMenu()
        {
            // Cleared first so each refill starts empty and entries from an earlier refill are not
            // repeated; the new-label entry always comes first.
            bsiApplyLabel.Items.Clear();
            bsiApplyLabel.Items.Add(bbiNewLabel);
            PopulateLabelMenu(bsiApplyLabel, Types.Mail.MailStore.Active.Labels.ToList(), ApplyLabelButtonItemClick);
        }

        /// <summary>The labels that the selected mails carry, each to take off them.</summary>
        private void UpdateRemoveFromLabelMenu()
        {
            bsiRemoveFromLabel.Items.Clear();
            bsiRemoveFromLabel.Items.Add(bbiRemoveFromAllLabels);
            // Only labels carried by the current selection are offered, after the remove-from-all
            // entry.
            PopulateLabelMenu(bsiRemoveFromLabel, DistinctLabels(SelectedItems), RemoveFromLabelButtonItemClick);
        }

        /// <summary>
        /// Keeps the first label object seen for each Id, in selection order: mails labelled {1,2}
        /// and {2,3} give 1, 2, 3. An empty selection gives an empty list.
        /// </summary>
        private static List<Types.Mail.MailLabel> DistinctLabels(IEnumerable<ProjectMessageVM> messages) =>
            messages.SelectMany(m => m.Labels).GroupBy(l => l.Id).Select(g => g.First()).ToList();
    }

    internal static class ProjectMailListMenuExtensions
    {
        /// <summary>The customize entry, behind its separator, closes the row menu.</summary>
        public static void ApplyCustomMailMenu(this TableView view, GridMenuEventArgs e, BarItemSeparator separator, BarButtonItem customizeMenu)
        {
            // Both entries are made visible on every call; the other row menu items are left as
            // they are.
            separator.IsVisible = true;
            customizeMenu.IsVisible = true;
        }
    }
}
