/*
 * Provides a paging bar whose state lives in dependency properties and whose buttons and editors
 * report user actions to the host through events. The first, previous, next and last buttons first
 * set PageNumber, clamped to the range 1 to PageCount, and then raise their event, so a host
 * handler can reload data for the page now stored. Pressing Enter in the page-number editor and
 * changing the fetch-count editor only raise events and leave paging values to the host. Setting
 * TotalCount updates the summary label through a property-changed callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace LanvaNo.Controls
{
    public partial class MessagePagingControl : UserControl
    {
        public event EventHandler FirstButtonClick = null;
        public event EventHandler PrevButtonClick = null;
        public event EventHandler NextButtonClick = null;
        public event EventHandler LastButtonClick = null;
        public event EventHandler PageChanged = null;
        public event EventHandler FetchCountChanged = null;

        /// <summary>
        /// PageNumber, PageCount and FetchCount start at 1 and TotalCount at 0. Only TotalCount has
        /// a change callback, so changes to the other properties drive no UI from this code-behind.
        /// </summary>
        public static readonly DependencyProperty PageNumberProperty = DependencyProperty.Register("PageNumber", typeof(int), typeof(MessagePagingControl), new PropertyMetadata(1));
        public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register("PageCount", typeof(int), typeof(MessagePagingControl), new PropertyMetadata(1));
        public static readonly DependencyProperty FetchCountProperty = DependencyProperty.Register("FetchCount", typeof(int), typeof(MessagePagingControl), new PropertyMetadata(1));
        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.Register("TotalCount", typeof(int), typeof(MessagePagingControl), new PropertyMetadata(0, TotalCount_Changed));
        public static readonly DependencyProperty ShowFirstAndLastButtonProperty = DependencyProperty.Register("ShowFirstAndLastButton", typeof(bool), typeof(MessagePagingControl), new PropertyMetadata(true));

        public int PageNumber
        {
            get { return (int)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public int FetchCount
        {
            get { return (int)GetValue(FetchCountProperty); }
            set { SetValue(FetchCountProperty, value); }
        }

        public int TotalCount
        {
            get { return (int)GetValue(TotalCountProperty); }
            set { SetValue(TotalCountProperty, value); }
        }

        public bool ShowFirstAndLastButton
        {
            get { return (bool)GetValue(ShowFirstAndLastButtonProperty); }
            set { SetValue(ShowFirstAndLastButtonProperty, value); }
        }

        /// <summary>
        /// Runs on each change of TotalCount, including changes from bindings, and rewrites
        /// lblLeftInfo with the new value. The type check skips any sender that is not this
        /// control.
        /// </summary>
        private static void TotalCount_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var me = sender as MessagePagingControl;
            if (me is not null)
            {
                me.lblLeftInfo.Text = $"Toplam {e.NewValue} Kayıt var.";
            }
        }

        public MessagePagingControl()
        {
            InitializeComponent();
        }


        private void BtnFirst_Click(object sender, RoutedEventArgs e)
        {
            // PageNumber is set before the event fires, so a handler that reads it gets the new
            // page.
            PageNumber = 1;
            if (FirstButtonClick is not null) FirstButtonClick(this, e);
        }

        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at 1: from page 1 the page stays 1, but PrevButtonClick is still raised.
            PageNumber = PageNumber > 1 ? PageNumber - 1 : 1;
            if (PrevButtonClick is not null) PrevButtonClick(this, e);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at PageCount: with PageNumber 5 and PageCount 5 the page stays 5, yet
            // NextButtonClick is still raised.
            PageNumber = PageNumber < PageCount ? PageNumber + 1 : PageCount;
            if (NextButtonClick is not null) NextButtonClick(this, e);
        }

        private void BtnLast_Click(object sender, RoutedEventArgs e)
        {
            PageNumber = PageCount;
            if (LastButtonClick is not null) LastButtonClick(this, e);
        }

        private void SePageNumber_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter raises PageChanged. This handler does not set PageNumber, so the host
            // decides which page to load.
            if (e.Key == Key.Enter)
            {
                if (PageChanged is not null) PageChanged(this, e);
            }
        }


        private void CbFetchCount_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // A null new value, as from a cleared editor, raises nothing. Otherwise the editor's
            // event args, with their old and new values, are passed on to handlers.
            if (e.NewValue is not null)
            {
                if (FetchCountChanged is not null) FetchCountChanged(this, e);
            }
        }
    }
}
