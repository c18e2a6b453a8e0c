using LanvaNo.Controls.Mma;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows
{
    /// <summary>
    /// The mail analysis tab's control and the handlers of its events (moved from .NewCards): its card's
    /// mail shown, replied to, forwarded, its sender replied to, the card exported to CSV, a new
    /// vessel from a tonnage card.
    /// </summary>
    public partial class MainWindow
    {
        #region MMA related

        /// <summary>
        /// The control is made once, on the UI thread, with its events hooked to the handlers
        /// below; once TiMailAnalyzer.Content is set, later calls return that same control.
        /// </summary>
        private MmaManagerControl GetMmaControl()
        {
            if (TiMailAnalyzer.Content == null)
            {
                Dispatcher.Invoke(() =>
                {
                    var mmaControl = new MmaManagerControl();
                    JoinMmaControl(mmaControl);
                    TiMailAnalyzer.Content = mmaControl;
                    viewModel.MmaVM.PropertyChanged += MmaVM_PropertyChanged;
                });
            }

            return TiMailAnalyzer.Content as MmaManagerControl;
        }

        /// <summary>The analysis control's card events to the handlers below: the tab's, and the tab's in its own window (MmaManagerWindow).</summary>
        internal void JoinMmaControl(MmaManagerControl mmaControl)
        {
            mmaControl.ReplyButtonClicked += MmaControl_ReplyButtonClicked;
            mmaControl.NewVesselButtonClicked += MmaManagerControl_NewVesselButtonClicked;
            mmaControl.ExportToCsvButtonClicked += MmaControl_ExportToCsvButtonClicked;
#if MMAMANAGERCONTROL
            mmaControl.SaveToAddressBookButtonClicked += MmaControl_SaveToAddressBookButtonClicked;
#endif
            mmaControl.ForwardButtonClicked += MmaControl_ForwardButtonClicked;
#if MMAMANAGERCONTROL
            mmaControl.NewCardButtonClicked += MmaControl_NewCardButtonClicked;
#endif
            mmaControl.OnShowMail += MmaControl_OnShowMail;
            mmaControl.ReplyToCardContactClicked += MmaControl_ReplyToCardContactClicked;
        }

        private async void MmaControl_OnShowMail(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () => { await ShowMailAsync(e.Mail); })
                .ConfigureAwait(false);
        }

        /// <summary>The card's mail selected in its folder of the mail tab; a mail its account no longer holds shows nothing.</summary>
        internal async Task ShowMailAsync(CardMailInfo mail)
        {
            if (await MailVM.FindCardMailAsync(mail) is MailMessageVM message)
            {
                ShowTab(TiMail);
                await mailControl.SelectFolderMessage(message.Folder, message.Sid);
            }
        }

        private async Task RunAndRefreshCardsIfMailMissing(Func<Task> action)
        {
            await action().ConfigureAwait(false);
        }

        private async void MmaControl_ReplyButtonClicked(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () =>
            {
#if MMAMANAGERCONTROL
                // Managed card mails carry their card directly. Otherwise the card is looked up in
                // the current folder by mail Id, and a null mail Id matches the first record. With
                // no current folder, card stays null and the mail is composed without a card.
                var card = e.Mail is MyManagedCardMailInfo myCard
                    ? myCard.Card
                    : mailControl.GetCurrentFolder()
                        ?.SelectFirstMailRecord(p => p is CardMailInfo c && c.Id == e.Mail.Id || e.Mail.Id == null);

                // Sealed or signed cards must not be replied to. The message box is marshalled
                // through BeginExecute because this code may resume off the UI thread after
                // ConfigureAwait(false).
                if (card is ISealableCard sealableCard && sealableCard.SealFlag == SealFlag.Sealed)
                {
                    BeginExecute(() =>
                    {
                        ClientMessageArea.ShowFormInMsgBox("씰링 되, 또는 서명된 카드는 회신할 수 없습니다.", errorOccured: true, button: MessageBoxButton.OK);
                    });
                    return;
                }
                await mailControl.ComposeMailForReplyAsync(e.Mail, card, false).ConfigureAwait(false);
#else
                // The reply answers the card's mail, found in its account; a mail the account no
                // longer holds opens nothing.
                if (await MailVM.FindCardMailAsync(e.Mail) is MailMessageVM message)
                    (await MailSendWindow.LoadAsReply(OnlineMailAccountVMs(), message, false, this)).Show();
#endif
            }).ConfigureAwait(false);
        }

        private async void MmaControl_ForwardButtonClicked(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () =>
            {
#if MMAMANAGERCONTROL
                var card = e.Mail is MyManagedCardMailInfo myCard
                    ? myCard.Card
                    : mailControl.GetCurrentFolder()
                        ?.SelectFirstMailRecord(p => p is CardMailInfo c && c.Id == e.Mail.Id || e.Mail.Id == null);

                // Forwarding follows the same seal rule as replying, and a sealed card stops
                // before any compose window opens.
                if (card is ISealableCard sealableCard && sealableCard.SealFlag == SealFlag.Sealed)
                {
                    BeginExecute(() =>
                    {
                        ClientMessageArea.ShowFormInMsgBox("씰링 되, 또는 서명된 카드는 전달할 수 없습니다.", errorOccured: true,
                            button: MessageBoxButton.OK);
                    });
                    return;
                }
                await mailControl.ComposeMailForForwardAsync(e.Mail, card, false).ConfigureAwait(false); 
#else
                if (await MailVM.FindCardMailAsync(e.Mail) is MailMessageVM message)
                    (await MailSendWindow.LoadAsForward(OnlineMailAccountVMs(), message, this)).Show();
#endif
            }).ConfigureAwait(false);
        }

        private async void MmaManagerControl_NewVesselButtonClicked(object sender,
            (TonnageItem Card, bool CreateNew) e)
        {
            await SaveCardToVesselManager(sender, e.Card, e.CreateNew).ConfigureAwait(false);
        }

        private async Task SaveCardToVesselManager(object sender,
            TonnageItem tonnageCard, bool createNew)
        {
            // A vessel is created only when CreateNew is set and the sender is a UserControl. The
            // vessel editor opens filled with the card's vessel, as for the cards tab.
            if (createNew && sender is UserControl userControl)
            {
                Window mmaWindow = Window.GetWindow(userControl);
                await CreateCardRelatedVessel(mmaWindow.GetWindowPosition(), new TonnageItemVM(CultureInfo.CurrentCulture, tonnageCard, null, false))
                    .ConfigureAwait(false);
            }
        }

        private void MmaControl_ExportToCsvButtonClicked(object sender, List<ICardItem> cardItemList)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = "Export to CSV",
                Filter = "CSV File (*.csv)|*.csv",
            };
            dialog.ShowDialog();
            // A cancelled dialog leaves FileName empty, and nothing is written in that case.
            if (!string.IsNullOrEmpty(dialog.FileName))
            {
                try
                {
                    File.WriteAllLines(dialog.FileName, CardCsvConverter.ToCsv(cardItemList));
                    // After a successful write, the folder holding the CSV is opened. Only
                    // IOException is caught here, so other exceptions from writing or from opening
                    // the folder propagate.
                    Process.Start(new ProcessStartInfo(Path.GetDirectoryName(dialog.FileName)) { UseShellExecute = true });
                }
                catch (IOException ex)
                {
                    this.ShowMessageBox(ex);
                }
            }
        }

        /// <summary>A reply to the card's sender: the compose window with the sender's address, from the account of the card's mail when it still holds it.</summary>
        private async void MmaControl_ReplyToCardContactClicked(object sender,
            (CardMailInfo Mail, CardContactInfo ContactInfo, ICardItem Card) e)
        {
            var message = await MailVM.FindCardMailAsync(e.Mail);
            (await MailSendWindow.LoadAsReplyToCardContact(OnlineMailAccountVMs(), message, e.ContactInfo, this)).Show();
        }

        #endregion MMA related

        #region MMA promotion

        private MmaPromotionControl GetMmaPromotionControl()
        {
            // Like the MMA control, this is made once, on the UI thread; later calls return the
            // same control.
            if (TiMmaPromotion.Content == null)
            {
                Dispatcher.Invoke(() =>
                {
                    var promotionControl = new MmaPromotionControl();
                    promotionControl.DataContext = viewModel;
                    promotionControl.FreeTrialGot += PromotionControl_FreeTrialGot;
                    TiMmaPromotion.Content = promotionControl;
                });
            }

            return TiMmaPromotion.Content as MmaPromotionControl;
        }

        /// <summary>A free trial was granted: the analysis asks the licence server again.</summary>
        private async void PromotionControl_FreeTrialGot(object sender, EventArgs e)
        {
            await viewModel.MmaVM.StartAnalysisAsync();
        }

        /// <summary>The licence server refused the analysis: the promotion tab shows the licence's state (the free trial, the purchase page).</summary>
        private void MmaVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var analysis = viewModel.MmaVM.Manager;
            if (e.PropertyName != LanvaNo.ViewModel.Mma.MmaManagerVM.AnalysisFinished || analysis.IsLicensed || analysis.StatusMessage == null)
                return;
            Dispatcher.InvokeAsync(async () =>
            {
                var promotionControl = GetMmaPromotionControl();
                ShowTab(TiMmaPromotion);
                await promotionControl.Refresh();
            });
        }

        #endregion
    }
}
