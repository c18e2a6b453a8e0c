/*
 * A user control that ties a circulation view model to a member tab list (cmtcMemberTabList) and a
 * message view (mivcControl). When CirculationVM is replaced, the control moves its MemberSelected
 * subscription from the old view model to the new one and refreshes once at once. Each later
 * selection reloads the message view for the chosen member. The related-thread button selects the
 * member tab that matches a message's sender or recipients, and the all button clears that
 * selection by address. The public refresh methods just forward to the child controls.
 */
using DevExpress.Xpf.Core;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace LanvaNo.Controls.Circulation
{
    public partial class CirculationMemberListControl : UserControl
    {
        /// <summary>
        /// The change callback rewires the selection event whenever the bound view model is
        /// swapped.
        /// </summary>
        public static readonly DependencyProperty CirculationVMProperty = DependencyProperty.Register(nameof(CirculationVM), typeof(CirculationItemVM), typeof(CirculationMemberListControl), new PropertyMetadata(null, CirculationVMPropertyChanged));
        public CirculationItemVM CirculationVM
        {
            get => (CirculationItemVM)GetValue(CirculationVMProperty);
            set => SetValue(CirculationVMProperty, value);
        }

        public static readonly DependencyProperty IsMemberExpandedProperty = DependencyProperty.Register(nameof(IsMemberExpanded), typeof(bool), typeof(CirculationMemberListControl), new PropertyMetadata(false));
        public bool IsMemberExpanded
        {
            get => (bool)GetValue(IsMemberExpandedProperty);
            set => SetValue(IsMemberExpandedProperty, value);
        }

        private static void CirculationVMPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CirculationMemberListControl c))
                return;

            // Unsubscribing first stops a replaced view model from still refreshing this control.
            if (e.OldValue is CirculationItemVM oldVM)
                oldVM.MemberSelected -= c.ItemVM_MemberSelected; ;

            if (!(e.NewValue is CirculationItemVM newVM))
                return;

            newVM.MemberSelected += c.ItemVM_MemberSelected;

            // Calling the handler directly shows the new view model's current selection without
            // waiting for the next event.
            c.ItemVM_MemberSelected(newVM, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the message view in step with the member chosen in the view model: his mails and
        /// his replies; no member selected changes nothing.
        /// </summary>
        private async void ItemVM_MemberSelected(object sender, EventArgs e)
        {
            if (CirculationVM?.SelectedMemberItem is not CirculationMemberVM member)
                return;
            // Because the handler is async void, an exception that escaped here would reach the
            // dispatcher, so failures are shown in an error box instead.
            try
            {
                await mivcControl.Refresh(member);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowIntegratedErrorMessageBox(this, ex);
            }
        }

        /// <summary>
        /// Handles the message view's move-to-related-thread request. Messages that are not
        /// circulation messages do nothing.
        /// </summary>
        private void MivcControl_ClickMoveToRelatedThreadButton(object sender, MessageBaseVM messageBaseVM)
        {
            if (!(messageBaseVM is CirculationMessageVM circulationMessageVM))
                return;

            // The member tab is chosen by email address string, so for an inbound mail the
            // sender's address is enough.
            if (circulationMessageVM.Direction == Types.Enums.MessageDirectionEnum.Inbound)
            {
                cmtcMemberTabList.SellectedCirculationMemberVM = circulationMessageVM.SenderMailAddress;
            }
            else if (circulationMessageVM.Direction == Types.Enums.MessageDirectionEnum.Outbound)
            {
                // Outbound mail can go to several members at once, so matching is done against all
                // recipients.
                SelectRecipientMember();
            }

            void SelectRecipientMember()
            {
                // For example, with members a, b and c, To b and Cc c and d, the matches are b and
                // c, so a dialog is shown. A single match is selected directly, and no match
                // leaves the selection unchanged.
                IEnumerable<string> memberAddresses = circulationMessageVM.Circulation.Members.Select(x => x.Email);

                List<string> recipientAddresses = new List<string>();
                recipientAddresses.AddRange(circulationMessageVM.MailHeader.To.Addresses.Select(x => x.Address));
                recipientAddresses.AddRange(circulationMessageVM.MailHeader.Cc.Addresses.Select(x => x.Address));

                // Intersect yields distinct values using case-sensitive string equality, so an
                // address in both To and Cc counts once, while differing case does not match.
                IEnumerable<string> matchedAddresses = memberAddresses.Intersect(recipientAddresses);
                if (!matchedAddresses.Any())
                    return;

                if (matchedAddresses.Count() == 1)
                {
                    cmtcMemberTabList.SellectedCirculationMemberVM = matchedAddresses.First();
                    return;
                }

                // The matched addresses are offered as one comma-joined string. An empty or null
                // answer leaves the tab selection as it was.
                string selectedAddress = this.ShowSelectionDialog("", string.Join(",", matchedAddresses), Orientation.Horizontal);
                if (!string.IsNullOrEmpty(selectedAddress))
                    cmtcMemberTabList.SellectedCirculationMemberVM = selectedAddress;
            }
        }

        private void SbMoveToAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty address means no particular member is selected.
            cmtcMemberTabList.SellectedCirculationMemberVM = string.Empty;
        }

        public void RefreshData()
        {
            cmtcMemberTabList.RefreshData();
        }

        public void RefreshSelectedMessage()
        {
            // Refreshing is skipped until the message view reports that it has fully loaded.
            if (!mivcControl.IsFullLoaded)
                return;

            mivcControl.RefreshData();
        }
    }
}
