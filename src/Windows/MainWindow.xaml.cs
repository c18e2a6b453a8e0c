/*
 * Routes actions raised by the card manager and address book tabs of the main window into mail,
 * vessel-editing and card-selection flows. Both tab controls are built lazily on first request,
 * each given the shared mailControl and wired to handlers here before being placed as tab content.
 * Card handlers open mails in the mail tab or hand selected cards to send or circulation flows,
 * while address book handlers first require a non-empty contact list. Circulation flows also await
 * MailUtil.CanSendMailwithSyncDelete and stop when it returns false. Public methods switch to the
 * card tab and forward a selection to the card control.
 */
using DevExpress.XtraScheduler;
using LanvaNo.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Controls.Card;
using LanvaNo.Converters.Project;
using LanvaNo.Controls.Contacts;
using LanvaNo.Controls.Vessel;
using LanvaNo.Types;
using System;
using LanvaNo;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Card;
using System.Windows.Controls;
using LanvaNo.Types.Contacts;
using System.Collections.Generic;
using DevExpress.Mvvm;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Card;
using LanvaNo.Types.Vessel;
using LanvaNo.Types.Mma;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using LanvaNo.ViewModel.Card.Tonnage;
using System.Windows.Threading;
using LanvaNo.Extensions;

namespace LanvaNo.Windows {
    public partial class MainWindow : BaseWindow {
        /// <summary>
        /// Mail control handed to both lazily built tab controls through SetMailControl and used
        /// here to open mails; each control receives the value this field holds at the moment that
        /// control is created.
        /// </summary>
        internal MailControl mailControl;

        /// <summary>
        /// Returns the card tab's control, building it on the first call when ensureInstance is
        /// true. Creation runs through Dispatcher.Invoke so the control is built on the UI thread.
        /// Handlers are attached only while Content is null, so repeated calls don't subscribe
        /// twice. With ensureInstance false and no control yet, the result is null.
        /// </summary>
        CardManagerControl GetCardControl(bool ensureInstance = true) {
            if (TiCardManager.Content == null && ensureInstance) {
                Dispatcher.Invoke(() => {
                    var instance = new CardManagerControl();

                    instance.SetMailControl(mailControl);

                    instance.SendButtonClicked += CardManagerControl_SendButtonClicked;
                    instance.OnShowMail += CardManagerControl_OnShowMail;
                    instance.NewVesselButtonClicked += CardManagerControl_NewVesselButtonClicked;
                    instance.OnShowSentCardMail += CardManagerControl_OnShowSentCardMail;
                    instance.CirculationButtonClicked += CardManagerControl_CirculationButtonClicked;

                    // Content is assigned after wiring, so later calls see a non-null tab and skip
                    // creation.
                    TiCardManager.Content = instance;
                });
            }

            return TiCardManager.Content as CardManagerControl;
        }

        async void CardManagerControl_OnShowMail(object sender, (CardMailInfo CardMailInfo, ICardItem CardItemVM) cardMailInfo) {
            // A card mail without a message id has nothing to open, so the handler returns and the
            // tab stays unchanged.
            if (string.IsNullOrEmpty(cardMailInfo.CardMailInfo.MessageId)) {
                return;
            }

            mailControl.OpenMail(cardMailInfo.CardMailInfo.AccountSid, cardMailInfo.CardMailInfo.MessageId);
            ShowTab(TiMail);
        }

        void CardManagerControl_SendButtonClicked(object sender, List<ICardItem> selectedCardItemList) {
            if (selectedCardItemList.Any() == false) {
                // An empty selection shows a message box and stops before any mail flow starts.
                this.ShowMessageBox("선택된 카드가 없습니다");

                return;
            }

            GoToSendMailControl(this, selectedCardItemList);
        }

        async void CardManagerControl_CirculationButtonClicked(object sender, List<ICardItem> selectedCardItemList) {
            // Circulation goes on only when this awaited check returns true; a false result ends
            // the handler without a message from this code.
            if (await MailUtil.CanSendMailwithSyncDelete(this) == false) {
                return;
            }

            GoToCirculationMailControl(this, selectedCardItemList);
        }

        async void CardManagerControl_OnShowSentCardMail(object sender, CardMailItem cardMailItem) {
            // Switches to the mail tab first, then opens the mail with the Sent folder type passed
            // along.
            ShowTab(TiMail);

            mailControl.OpenMail(cardMailItem.AccountSid, cardMailItem.MessageId, LanvaNo.Types.Mail.MailFolderType.Sent);
        }

        async void CardManagerControl_NewVesselButtonClicked(object sender, TonnageItemVM cardItemVM) {
            await CreateCardRelatedVessel(this.GetWindowPosition(), cardItemVM);
        }

        /// <summary>
        /// Opens the vessel editor filled from the tonnage card; the editor (VesselEditWindow) stores
        /// the new vessel in the vessel list when the user saves it. A cancelled dialog stores
        /// nothing.
        /// </summary>
        public async Task CreateCardRelatedVessel(WindowPosition windowPosition, TonnageItemVM baseCardItemVM) {
            // Any exception while filling the vessel or opening the editor is caught here: the
            // user sees a message box and the viewModel shows and sends the error.
            try {
                var item = new Jaldevo.Types.Vessel();

                // Copies data from the tonnage card into the new vessel before the editor opens,
                // so the dialog starts prefilled.
                item.UpdateByCardItem(baseCardItemVM);

                Vessel.VesselEditWindow.OpenAsDialog(item, this);

                await Task.CompletedTask;
            } catch (Exception exception) {
                this.ShowMessageBox("응답이 없습니다. 서버 연결이 원활하지 않아 선박 추가시 오류가 발생했습니다.");

                viewModel.ShowErrorMessageAndLogSend(exception);
            }
        }

        public void SelectCardWithVessel(int? cardId, int? vesselId) {
            // The tab is shown before the control is ensured, so on first use the card control is
            // created and then immediately receives the selection.
            ShowTab(TiCardManager);

            var cardControl = GetCardControl(ensureInstance: true);

            cardControl.SelectCardWithVessel(cardId, vesselId);
        }

        public void SelectCardWithMailInfo(CardType cardType, int? cardId, CardMailInfo mailInfo, string mailSubject) {
            ShowTab(TiCardManager);

            var cardControl = GetCardControl(ensureInstance: true);

            cardControl.SelectCardWithMailInfo(cardType, cardId, mailInfo, mailSubject);
        }

        /// <summary>
        /// Same lazy pattern as GetCardControl for the contact tab: built once on the UI thread,
        /// given mailControl, and wired to the four send and circulation events.
        /// </summary>
        AddressBookControl GetAddressBookControl(bool ensureInstance = true) {
            if (TiContact.Content == null && ensureInstance) {
                Dispatcher.Invoke(() => {
                    var instance = new AddressBookControl();

                    instance.SetMailControl(mailControl);

                    instance.NewCirculationWithContactsClicked += AddressBookControl_NewCirculationWithContactsClicked;
                    instance.NewCirculationWithGroupClicked += AddressBookControl_NewCirculationWithGroupClicked;
                    instance.SendEmailWithContactsClicked += AddressBookControl_SendEmailWithContactsClicked;
                    instance.SendEmailWithGroupClicked += AddressBookControl_SendEmailWithGroupClicked;

                    TiContact.Content = instance;
                });
            }

            return TiContact.Content as AddressBookControl;
        }

        void AddressBookControl_SendEmailWithContactsClicked(List<Contact> contactList) {
            if (CheckContactExist(contactList) == false) {
                return;
            }

            GoToSendMailControl(this, contactList);
        }

        /// <summary>
        /// Shared guard for all four address book handlers: an empty list shows a message box and
        /// returns false, a non-empty one returns true with no prompt.
        /// </summary>
        bool CheckContactExist(List<Contact> contactList) {
            if (contactList.Any() == false) {
                this.ShowMessageBox("선택된 주소록이 없습니다");

                return false;
            }

            return true;
        }

        void AddressBookControl_SendEmailWithGroupClicked(ContactGroup group, List<Contact> contactList) {
            if (CheckContactExist(contactList) == false) {
                return;
            }

            GoToSendMailControl(this, group, contactList);
        }

        async void AddressBookControl_NewCirculationWithContactsClicked(List<Contact> contactList) {
            if (CheckContactExist(contactList) == false) {
                return;
            }

            // This async check only runs for a non-empty selection, because the contact guard
            // returns first.
            if (await MailUtil.CanSendMailwithSyncDelete(this) == false) {
                return;
            }

            GoToCirculationMailControl(this, contactList);
        }

        async void AddressBookControl_NewCirculationWithGroupClicked(ContactGroup group, List<Contact> contactList) {
            if (CheckContactExist(contactList) == false) {
                return;
            }

            if (await MailUtil.CanSendMailwithSyncDelete(this) == false) {
                return;
            }

            // The group variant passes the group together with its contacts to the circulation
            // flow.
            GoToCirculationMailControl(this, group, contactList);
        }
    }
}
