/*
 * Handles the signature, recommend-message, meeting, recipient and card controls of the mail send
 * window, relaying choices to the shared view model. The signature popup is rebuilt from
 * viewModel.Signatures whenever the signature dialog closes, and its buttons carry their Signature
 * in Tag so one click handler can both set the view model and re-check the buttons. Signature and
 * recommend-message refreshes both set IsCreatingSignatureUsing and clear it when done. While it
 * is set, the matching view-model change events are ignored. The card list buttons either build a
 * card through a card-type factory or import cards or vessels picked in a modal list window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Jaldevo.App;
using Jaldevo.App.Windows;
using Jaldevo.Core;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Card;
using LanvaNo.Windows.Project;
using LanvaNo.Windows.Vessel;

namespace LanvaNo.Windows.Mail
{
    public partial class MailSendWindow : BaseWindow
    {
        /// <summary>
        /// Builds one popup button per signature, in place of the ones built before, the chosen one
        /// checked. Returns early when the popup content is not a StackPanel.
        /// </summary>
        private void FillSignatureItems()
        {
            StackPanel basePanel = sbSignature.PopupContent as StackPanel;
            if (basePanel == null)
            {
                return;
            }
            // Clearing first keeps repeated calls from stacking a second set of buttons on top of
            // the old ones.
            basePanel.Children.Clear();

            foreach (Signature item in viewModel.Signatures)
            {
                // The check state is compared by Id rather than by reference, so a chosen
                // signature still shows as checked after the list holds new objects.
                SimpleButton signatureMenuItem = new SimpleButton
                {
                    Content = item.Name,
                    Tag = item,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    IsChecked = item.Id == viewModel.Signature?.Id
                };
                signatureMenuItem.Click += SignatureButton_Click;
                basePanel.Children.Add(signatureMenuItem);
            }

            // At this point the panel holds only signature buttons, so with more than four a
            // separator goes after the fourth; for six signatures the order is buttons 1-4,
            // separator, buttons 5-6, separator, no-signature button.
            if (basePanel.Children.Count > 4)
            {
                basePanel.Children.Insert(4, new Separator());
            }
            basePanel.Children.Add(new Separator());

            // This button has no Tag, so its click sends a null signature through
            // SignatureButton_Click and clears the choice.
            SimpleButton nonSignatureMenuItem = new SimpleButton
            {
                Content = "mn_nonSignature",
                HorizontalAlignment = HorizontalAlignment.Left
            };
            nonSignatureMenuItem.Click += SbNonSignature_Click;
            basePanel.Children.Add(nonSignatureMenuItem);
        }

        private void SbNonSignature_Click(object sender, RoutedEventArgs e)
        {
            SignatureButton_Click(sender, e);
        }

        private void SignatureButton_Click(object sender, RoutedEventArgs e)
        {
            SimpleButton selectedSignatureMenuItem = sender as SimpleButton;
            // A null sender or a Tag that is not a Signature both give null, which clears the
            // signature.
            Signature signature = selectedSignatureMenuItem?.Tag as Signature;
            viewModel.Signature = signature;
            foreach (SimpleButton item in (sbSignature.PopupContent as StackPanel)?.Children.OfType<SimpleButton>() ?? Enumerable.Empty<SimpleButton>())
                item.IsChecked = item.Tag != null && item.Tag == signature;
            sbSignature.IsPopupOpen = false;
        }

        private void SbSignature_Click(object sender, RoutedEventArgs e)
        {
            // The Id is read before the dialog opens because the dialog can change the signature
            // list, and the popup is rebuilt from that list afterwards.
            int? selectedSignatureId = viewModel.Signature?.Id;
            SignatureWindow signatureWindow = new SignatureWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner));
            bool? result = signatureWindow.ShowDialog();
            viewModel.ClearSelection();
            FillSignatureItems();

            if (result == true)
            {
                // On OK the dialog's selected Id wins; if it matches no signature, FirstOrDefault
                // yields null and the signature is cleared.
                viewModel.Signature = viewModel.Signatures.FirstOrDefault(c => c.Id == signatureWindow.SelectedSignatureId);
                return;
            }

            // Cancelled with nothing chosen before: there is nothing to restore.
            if (!selectedSignatureId.HasValue)
            {
                return;
            }

            // The earlier signature is looked up again by Id, since the rebuilt list may hold new
            // objects. Only when it is gone is the signature set to null below.
            Signature signature = viewModel.Signatures.FirstOrDefault(c => c.Id == selectedSignatureId);
            if (signature != null)
            {
                viewModel.UpdateSignature(signature);
                return;
            }

            viewModel.Signature = null;
        }

        private async void ViewModel_SignatureChanged(object sender, EventArgs e)
        {
            // Change events that arrive while either refresh is running are skipped, because both
            // refresh methods set this same flag.
            if (!IsCreatingSignatureUsing)
            {
                await RefreshSignature();
            }
        }

        private async Task RefreshSignature()
        {
            // The flag goes up before the view model refreshes and comes down in finally, so it is
            // cleared even when loading or inserting fails.
            IsCreatingSignatureUsing = true;
            try
            {
                viewModel.RefreshSignature();
                // The chosen signature goes into the editor's signature block, once the editor is there.
                if (mecEditorControl.IsEditorReady)
                {
                    await InsertSignatureAsync();
                }
            }
            catch (Exception exception)
            {
                // The error is shown here instead of thrown, because the callers are async void
                // handlers and an exception escaping them would not reach any caller.
                MessageBox.Show(exception, null, $"{localizationStartStr}msg_load_signature_fail");
            }
            finally
            {
                IsCreatingSignatureUsing = false;
            }
        }

        private void SbRecommend_Click(object sender, RoutedEventArgs e)
        {
            // The view model gets the opposite of the button's current IsChecked; an unset (null)
            // state counts as unchecked and gives true.
            bool isUsing = sbRecommend.IsChecked != true;
            viewModel.UseRecommendMessage = isUsing;
        }

        private async void ViewModel_UseRecommendMessageChanged(object sender, EventArgs e)
        {
            if (!IsCreatingSignatureUsing)
            {
                await RefreshRecommendMessage();
            }
        }

        private async Task RefreshRecommendMessage()
        {
            IsCreatingSignatureUsing = true;
            try
            {
                await viewModel.LoadRecommendMessage();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception, null, $"{localizationStartStr}msg_render_recommend_fail");
            }
            finally
            {
                IsCreatingSignatureUsing = false;
            }
        }

        private void ToolBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // WPF's DragMove throws unless the left mouse button is down, so a failure is
                // shown in a message box rather than left to escape the handler.
                GetWindow(this).DragMove();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex, "sys_cmm_msgcap_error", "msg_cannot_use_meetingschedule");
            }
        }

        private void SbMeeting_Click(object sender, RoutedEventArgs e)
        {
            bool isUsing = sbMeeting.IsChecked != true;
            viewModel.IsMeetingScheduleUsing = isUsing;
        }

        private void MecEditorControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is recorded as the user's only after the initial content is ready, so focus
            // during loading is not counted.
            if (isInitialContentReady)
            {
                hasEditorBeenFocused = true;
            }

            // Only the first non-empty recipient field, checked in the order To, Cc, Bcc, gets its
            // editor shown.
            if (!string.IsNullOrEmpty(mleTo.Text))
            {
                mleTo.ShowEditor();
                return;
            }

            if (!string.IsNullOrEmpty(mleCc.Text))
            {
                mleCc.ShowEditor();
                return;
            }

            if (!string.IsNullOrEmpty(mleBcc.Text))
            {
                mleBcc.ShowEditor();
            }
        }

        private void BiBcc_Click(object sender, RoutedEventArgs e)
        {
            SetBccVisible();
        }

        private void SetBccVisible()
        {
            // The Bcc toggle on the Cc field is hidden and the Bcc row is shown, so Bcc cannot be
            // opened twice.
            SetBccButtonCollapsed();
            dpBcc.Visibility = Visibility.Visible;
        }

        private void SetBccButtonCollapsed()
        {
            // If the Cc field has no button named BccSettingButton, nothing is collapsed.
            ButtonInfo buttonInfo = mleCc.Buttons.FirstOrDefault((ButtonInfoBase c) => c.Name == "BccSettingButton") as ButtonInfo;
            if (buttonInfo != null)
            {
                buttonInfo.Visibility = Visibility.Collapsed;
            }
        }

        private void CardItemListEdit_ItemDoubleClicked(object sender, ICardItem cardItem)
        {
            ShowCardEditorWindow(cardItem);
        }

        private void CardItemListEdit_EditButtonClicked(object sender, ICardItem cardItem)
        {
            ShowCardEditorWindow(cardItem);
        }

        private void CardItemListEdit_DeleteButtonClicked(object sender, ICardItem cardItem)
        {
            RemoveCard(cardItem);
        }

        private void CardItemListEdit_CreateTonnageButtonClicked(object sender, EventArgs e)
        {
            // The card type's factory builds the item with this window as owner; a null result
            // adds no card. The Cargo and Time Charter handlers below work the same way.
            ICardItem cardItem = ((ICardCreatedBySelectTypeFactory)new TonnageCard()).CreateItem(this);
            if (cardItem != null)
            {
                viewModel.AddCard(cardItem);
            }
        }

        private void CardItemListEdit_CreateCargoButtonClicked(object sender, EventArgs e)
        {
            ICardItem cardItem = ((ICardCreatedBySelectTypeFactory)new CargoCard()).CreateItem(this);
            if (cardItem != null)
            {
                viewModel.AddCard(cardItem);
            }
        }

        private void CardItemListEdit_CreateTcButtonClicked(object sender, EventArgs e)
        {
            ICardItem cardItem = ((ICardCreatedBySelectTypeFactory)new TimeCharterCard()).CreateItem(this);
            if (cardItem != null)
            {
                viewModel.AddCard(cardItem);
            }
        }

        private void CardItemListEdit_ImportCardButtonClicked(object sender, EventArgs e)
        {
            CardListWindow cardListWindow = new CardListWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner));
            // ShowDialog returns a nullable bool, and only true imports the selected cards.
            if (cardListWindow.ShowDialog() == true)
            {
                viewModel.UseCardRequests(cardListWindow.SelectedCardItems);
            }
        }

        private void CardItemListEdit_ImportVesselButtonClicked(object sender, EventArgs e)
        {
            WindowPosition position = this.ToWindowPosition(WindowStartupLocation.CenterOwner);
            VesselListWindow vesselListWindow = new VesselListWindow(position, null);
            if (vesselListWindow.ShowDialog() == true)
            {
                ImportVessels();
            }

            // The local function captures vesselListWindow, so the tonnage cards are built from
            // that dialog's selection.
            void ImportVessels()
            {
                CreateTonnageFromVessel(vesselListWindow);
            }
        }
    }
}
