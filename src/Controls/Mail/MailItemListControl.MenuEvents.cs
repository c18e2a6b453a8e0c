/*
 * Exposes six menu click events of the mail item list, each keeping its subscribers in its own
 * delegate field through two shared helpers. The helpers update that field without a lock: they
 * build a new combined or reduced delegate from a snapshot and store it only if the field still
 * holds that snapshot, retrying otherwise. Concurrent subscribe and unsubscribe calls through
 * these helpers therefore do not overwrite each other's changes.
 */
using DevExpress.Xpf.Bars;
using LanvaNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailItemListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailItemListControl : UserControl, IDataItemModel
    {
        /// <summary>
        /// Each event maps to its own field, so adding two handlers here makes ItemClickHandlerSix
        /// a two-entry multicast delegate invoked in subscription order.
        /// </summary>
        public event ItemClickEventHandler ForwardButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerSix, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerSix, value); }
        }

        public event ItemClickEventHandler CirculateButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerSeven, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerSeven, value); }
        }

        public event ItemClickEventHandler ViewSourceButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerEight, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerEight, value); }
        }

        public event ItemClickEventHandler RemoveFromLabelButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerNine, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerNine, value); }
        }

        public event ItemClickEventHandler MoveToFolderButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerTen, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerTen, value); }
        }

        public event ItemClickEventHandler CopyToFolderButtonItemClick
        {
            add { AddItemClickHandler(ref ItemClickHandlerEleven, value); }
            remove { RemoveItemClickHandler(ref ItemClickHandlerEleven, value); }
        }

        /// <summary>
        /// The field is passed by ref so CompareExchange acts on the event's real storage; a null
        /// value leaves the list unchanged because Delegate.Combine returns the other operand.
        /// </summary>
        private static void AddItemClickHandler(ref ItemClickEventHandler handler, ItemClickEventHandler value)
        {
            ItemClickEventHandler current = handler;
            ItemClickEventHandler previous;
            do
            {
                previous = current;
                ItemClickEventHandler combined = (ItemClickEventHandler)Delegate.Combine(previous, value);
                // Stores combined only if the field still equals previous and returns what it
                // found; if another thread changed it meanwhile, the loop retries on the newer
                // list.
                current = Interlocked.CompareExchange(ref handler, combined, previous);
            }
            while (current != previous);
        }

        private static void RemoveItemClickHandler(ref ItemClickEventHandler handler, ItemClickEventHandler value)
        {
            ItemClickEventHandler current = handler;
            ItemClickEventHandler previous;
            do
            {
                previous = current;
                // Removes the last occurrence of value; if value was never added, reduced equals
                // previous, and removing the only handler yields null.
                ItemClickEventHandler reduced = (ItemClickEventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref handler, reduced, previous);
            }
            while (current != previous);
        }
    }
}
