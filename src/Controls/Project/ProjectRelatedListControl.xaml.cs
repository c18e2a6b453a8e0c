/*
 * A WPF user control that lists related mail messages but shows only the two most recently sent
 * ones, with a count of the rest. Assigning MessageList hooks that collection's change
 * notifications, and each change rebuilds the visible subset and the hidden count. The buttons
 * take no action themselves: they raise events, carrying the chosen message where there is one, so
 * the host decides what open, remove, more and add mean. Mouse wheel input over the scroll viewer
 * is taken over here and turned into fixed line steps.
 */
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Controls.Project
{
    public partial class ProjectRelatedMailListControl : UserControl
    {
        /// <summary>
        /// Upper bound on how many messages RefreshVisibleMessageList copies into
        /// VisibleMessageList.
        /// </summary>
        private const int MaxVisibleCount = 2;

        public static readonly DependencyProperty MessageListProperty =
            DependencyProperty.Register(nameof(MessageList), typeof(ObservableCollection<ProjectMessageVM>),
            typeof(ProjectRelatedMailListControl), new PropertyMetadata(null, OnMessageListChanged));

        public static readonly DependencyProperty AllowEditProperty =
            DependencyProperty.Register(nameof(AllowEdit), typeof(bool), typeof(ProjectRelatedMailListControl));

        /// <summary>
        /// Written only by RefreshVisibleMessageList through the private setter; it is the number
        /// of messages not shown.
        /// </summary>
        public static readonly DependencyProperty HiddenCountProperty =
            DependencyProperty.Register(nameof(HiddenCount), typeof(int), typeof(ProjectRelatedMailListControl));

        public ObservableCollection<ProjectMessageVM> MessageList
        {
            get { return (ObservableCollection<ProjectMessageVM>)GetValue(MessageListProperty); }
            set { SetValue(MessageListProperty, value); }
        }

        public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }

        public int HiddenCount
        {
            get { return (int)GetValue(HiddenCountProperty); }
            private set { SetValue(HiddenCountProperty, value); }
        }

        public event EventHandler<ProjectMessageVM> MailItemOpen;

        public event EventHandler<ProjectMessageVM> RemoveButtonClick;

        public event EventHandler MoreButtonClick;

        public event EventHandler AddButtonClick;

        /// <summary>
        /// One instance for the control's lifetime, so bindings follow the Clear and Add calls
        /// rather than a replaced collection.
        /// </summary>
        public ObservableCollection<ProjectMessageVM> VisibleMessageList { get; } = new ObservableCollection<ProjectMessageVM>();

        public ProjectRelatedMailListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unsubscribing from the old collection stops a replaced list from still triggering
        /// refreshes; the refresh also runs when the new value is null, which empties the visible
        /// list.
        /// </summary>
        private static void OnMessageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dp = (ProjectRelatedMailListControl)d;

            if (e.OldValue is ObservableCollection<ProjectMessageVM> oldCollection)
            {
                oldCollection.CollectionChanged -= dp.MessageList_CollectionChanged;
            }
            if (e.NewValue is ObservableCollection<ProjectMessageVM> newCollection)
            {
                newCollection.CollectionChanged += dp.MessageList_CollectionChanged;
            }

            dp.RefreshVisibleMessageList();
        }

        private void MessageList_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshVisibleMessageList();
        }

        /// <summary>
        /// Rebuilds from scratch on every change instead of applying the change's details, newest
        /// DateSent first.
        /// </summary>
        private void RefreshVisibleMessageList()
        {
            VisibleMessageList.Clear();

            if (MessageList != null)
            {
                foreach (var message in
                    MessageList.OrderByDescending(x => x.ProjectRelatedInfo.DateSent).Take(MaxVisibleCount))
                {
                    VisibleMessageList.Add(message);
                }
            }

            // With 5 messages, 2 are shown and HiddenCount is 5 - 2 = 3; with 1 message it is 0;
            // with no list it is 0 - 0 = 0.
            HiddenCount = (MessageList?.Count ?? 0) - VisibleMessageList.Count;
        }

        /// <summary>
        /// A zero delta counts as upward; each notch moves two lines, and marking the event handled
        /// keeps the viewer from also applying its own wheel scrolling.
        /// </summary>
        private void SvScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta >= 0)
            {
                svScrollViewer.LineUp();
                svScrollViewer.LineUp();
            }
            else
            {
                svScrollViewer.LineDown();
                svScrollViewer.LineDown();
            }

            e.Handled = true;
        }

        private void SbOpenMail_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag must hold the drop-down button that owns the menu; without
            // it nothing happens.
            var dottedButton = (sender as FrameworkElement)?.Tag is DevExpress.Xpf.Core.DropDownButton b ? b : null;
            if (dottedButton is null)
            {
                return;
            }

            // The popup is closed before the row is checked, so it also closes when the card's row
            // is not a message.
            dottedButton.IsPopupOpen = false;

            if (!((dottedButton.DataContext as CardData)?.Row is ProjectMessageVM mail))
            {
                return;
            }

            MailItemOpen?.Invoke(this, mail);
        }

        private void SbRemoveMail_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as SbOpenMail_Click, but raises RemoveButtonClick for the card's message.
            var dottedButton = (sender as FrameworkElement)?.Tag is DevExpress.Xpf.Core.DropDownButton b ? b : null;
            if (dottedButton is null)
            {
                return;
            }

            dottedButton.IsPopupOpen = false;

            if (!((dottedButton.DataContext as CardData)?.Row is ProjectMessageVM mail))
            {
                return;
            }

            RemoveButtonClick?.Invoke(this, mail);
        }

        private void SbMore_Click(object sender, RoutedEventArgs e)
        {
            // The routed event args are passed on as the plain EventArgs of the event.
            MoreButtonClick?.Invoke(this, e);
        }

        private void SbAddMail_Click(object sender, RoutedEventArgs e)
        {
            AddButtonClick?.Invoke(this, e);
        }
    }
}
