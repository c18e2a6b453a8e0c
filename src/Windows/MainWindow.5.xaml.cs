using Ical.Net.CalendarComponents;
using Microsoft.Win32;
using Jaldevo.App.Bindings;
using Jaldevo.App.Core;
using Jaldevo.App.ViewModel;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using Jaldevo.Seal.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Controls.Mail;
using LanvaNo.Controls.Mma;
using LanvaNo.ViewModel;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region MMA related

        private MmaManagerControl GetMmaControl()
        {
            // The control is built lazily on first request. QueueAction may run it later, so the
            // Content read on the return line can still be null on the first call. Callers must
            // handle a null result.
            if (TiMailAnalyzer.Content == null)
            {
                // Creation is deferred through QueueAction, and the null check sits outside the
                // queued work. Two calls made before the queued work runs can each queue a
                // control, and the later one replaces the first as Content.
                this.QueueAction(() =>
                {
                    var mmaControl = new MmaManagerControl
                    {
                        BindingContext = mailControl,
                    };

                    mmaControl.ReplyButtonClicked += MmaControl_ReplyButtonClicked;
                    mmaControl.NewVesselButtonClicked += MmaManagerControl_NewVesselButtonClicked;
                    mmaControl.ExportToCsvButtonClicked += MmaControl_ExportToCsvButtonClicked;
                    mmaControl.SaveToAddressBookButtonClicked += MmaControl_SaveToAddressBookButtonClicked;
                    mmaControl.ForwardButtonClicked += MmaControl_ForwardButtonClicked;
                    mmaControl.NewCardButtonClicked += MmaControl_NewCardButtonClicked;
                    mmaControl.OnShowMail += MmaControl_OnShowMail;
                    TiMailAnalyzer.Content = mmaControl;
                    mmaControl.ReplyToCardContactClicked += MmaControl_ReplyToCardContactClicked;
                });
            }

            return TiMailAnalyzer.Content as MmaManagerControl;
        }

        private async void MmaControl_OnShowMail(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () => { await ShowMailAsync(e.Mail); })
                .ConfigureAwait(false);
        }

        private async Task RunAndRefreshCardsIfMailMissing(Func<Task> action)
        {
            await action().ConfigureAwait(false);
        }

        private async void MmaControl_ReplyButtonClicked(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () =>
            {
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
            }).ConfigureAwait(false);
        }

        private async void MmaControl_ForwardButtonClicked(object sender, (CardMailInfo Mail, ICardItem Card) e)
        {
            await RunAndRefreshCardsIfMailMissing(async () =>
            {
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
            // window is positioned relative to the window hosting that control.
            if (createNew && sender is UserControl userControl)
            {
                Window mmaWindow = Window.GetWindow(userControl);
                await CreateVesselFromCard(WindowPosition.FromWindow(mmaWindow, true), tonnageCard)
                    .ConfigureAwait(false);
            }
        }

        public async Task CreateVesselFromCard(WindowPosition windowPosition, TonnageItem cardItem)
        {
            var manager = JaldevoTonnageManagementWindow.GetInstance();
            manager.ViewingPosition = windowPosition;
            if (!manager.IsVisible)
            {
                manager.Show();
            }
            else
            {
                manager.Activate();
            }
            // AddNewVesselFromCard must wait until the manager window finishes initializing. The
            // loop polls every 100 ms with no timeout, so it never ends if Initializing stays
            // true.
            while (manager.Initializing)
            { 
                await Task.Delay(100);
            }
            manager.AddNewVesselFromCard(cardItem);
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
                    File.WriteAllLines(dialog.FileName, CardCsvConverter.ToCsv(viewModel.MmaVM,
                        cardItemList));
                    // After a successful write, the folder holding the CSV is opened. Only
                    // IOException is caught here, so other exceptions from writing or from opening
                    // the folder propagate.
                    Process.Start(Path.GetDirectoryName(dialog.FileName));
                }
                catch (IOException ex)
                {
                    ClientMessageArea.ShowFormInMsgBox(this, ex.Message);
                }
            }
        }

        private void MmaControl_NewCardButtonClicked(object sender,
            (ICardItem CardItem, CardMailInfo MailInfo) e)
        {
            UserControl userControl = sender as UserControl;
            // The card view is owned by the window hosting the sender, falling back to this main
            // window when the sender is not a UserControl.
            Window window = userControl is null ? this : Window.GetWindow(userControl);

            ICardItem card; 
            // Only tonnage, cargo and TC cards can be recycled. Any other card type is ignored
            // without feedback.
            if (e.CardItem is TonnageItem tonnage)
            {
                card = tonnage.DeepClone();
            }
            else if (e.CardItem is CargoItem cargo)
            {
                card = cargo.DeepClone();
            }
            else if (e.CardItem is TcItem tc)
            {
                card = tc.DeepClone();
            }
            else
            {
                return;
            }

            // 카드 관리 등을 위해 재활용된 카드는 기본 정보만 남기고 모두 제거한다.
            card.Id = default;
            card.RegistrationDateTime = default;
            // The history is rebuilt from the source card's contact info and resource code only,
            // and other history entries are dropped. This requires e.CardItem.WebCardHistory to be
            // non-null.
            card.WebCardHistory = new PortCallHistory(e.CardItem.WebCardHistory.ContactInfo)
            {
                ResourceCode = e.CardItem.WebCardHistory.ResourceCode
            };

            // Id and RegistrationDateTime were both reset to default just above, so the ??
            // fallback always sends with DateTime.Now as the new registration time.
            card.Send(card.RegistrationDateTime ?? DateTime.Now, true);
            card.View(window);
        }


        private void MmaControl_ReplyToCardContactClicked(object sender,
            (CardMailInfo Mail, CardContactInfo ContactInfo, ICardItem Card) e)
        {
        }

        #endregion MMA related

        #region MMA promotion

        private MmaPromotionControl GetMmaPromotionControl()
        {
            // Like the MMA control, this is created lazily through QueueAction, and the first call
            // may return null.
            if (TiMmaPromotion.Content == null)
            {
                this.QueueAction(() =>
                {
                    var promotionControl = new MmaPromotionControl();
                    promotionControl.BindingContext = viewModel;
                    promotionControl.FreeTrialGot += PromotionControl_FreeTrialGot;
                    TiMmaPromotion.Content = promotionControl;
                });
            }

            return TiMmaPromotion.Content as MmaPromotionControl;
        }
        private void PromotionControl_FreeTrialGot(object sender, EventArgs e)
        {
            // The message is read before RequestLicense so that it reflects the state before the
            // request.
            var message = viewModel.LicenseSupport.FreeTrialMessage;
            viewModel.LicenseSupport.RequestLicense();
            ClientMessageArea.ShowFormInMsgBox(this, message);
        }

        #endregion

    }
}
