using DevExpress.Xpf.Bars;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The list's menu events that its handlers raise and no piece declared: its host
    /// (MailListAndViewerControl) handles them.
    /// </summary>
    public partial class MailItemListControl : UserControl, IDataItemModel
    {
        public event ItemClickEventHandler DeleteGroupButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerOne, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerOne, value); }
        }

        public event ItemClickEventHandler MarkAsReadButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerTwo, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerTwo, value); }
        }

        public event ItemClickEventHandler MarkAsUnreadButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerThree, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerThree, value); }
        }

        public event ItemClickEventHandler ReplyButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerFour, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerFour, value); }
        }

        public event ItemClickEventHandler ReplyAllButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerFive, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerFive, value); }
        }

        /// <summary>The Delete key and the Delete menu item.</summary>
        public event EventHandler DeleteButtonItemClick
        {
            add { PlainEventHandler += value; }
            remove { PlainEventHandler -= value; }
        }

        /// <summary>The selected messages (the host's names for SelectedItems).</summary>
        public List<MailMessageVM> GetItems() => SelectedItems;

        public List<MailMessageVM> GetSelectedMessages() => SelectedItems;

        public List<MailMessageVM> SelectedMessageList => SelectedItems;

        /// <summary>Shows the host's layout in the list's layout menu before the host lays itself out.</summary>
        public void LoadColumnCountToSettings(LayoutOption option) => MessageLayoutOption = option;
    }
}
