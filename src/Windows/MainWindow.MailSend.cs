/*
 * Opens mail-related windows from the main window: the mail-send dialog for contacts, for a
 * contact group or for selected cards, a card's document window, and the editors for sent and
 * received card mail. Each send handler first shows the waiting screen, then validates its input,
 * then awaits MailSendWindow.CreateAsync with the enabled mail accounts and shows the result as a
 * modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App;
using Jaldevo.App.ViewModel.Check;
using Jaldevo.App.Windows;
using Jaldevo.App.Windows.Base;
using Jaldevo.Check.Types.Instance;
using Jaldevo.Core.Secure;
using Jaldevo.Log.Writer;
using LanvaNo.Controls;
using LanvaNo.Events.Instruction.Project;
using LanvaNo.Extensions;
using LanvaNo.Types.Account;
using LanvaNo.Types.Card;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Account.Company;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Card.Approval;
using LanvaNo.ViewModel.Card.Correspond;
using LanvaNo.ViewModel.Card.Cost;
using LanvaNo.ViewModel.Card.External;
using LanvaNo.ViewModel.Card.Fax;
using LanvaNo.ViewModel.Card.General;
using LanvaNo.ViewModel.Card.Invoice;
using LanvaNo.ViewModel.Card.Plan;
using LanvaNo.ViewModel.Card.Statement;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.ViewModel.Card.User;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.System;
using LanvaNo.Windows.Base;
using LanvaNo.Windows.Mail;
using Jaldevo.WebView.Interops;

namespace LanvaNo.Windows
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// The window opens only if CheckAvailableMailAccount accepts the contact list; otherwise
        /// the handler returns without creating it.
        /// </summary>
        private async void OnContactMailSend(List<Contact> contactList)
        {
            JaldevoScreen.ShowWaiting( this );

            if ( !CheckAvailableMailAccount( contactList ) )
            {
                return;
            }

            MailSendWindow mailSendWindow = await MailSendWindow.CreateAsync( GetEnabledMailAccountList( ), null, this, null, contactList, null );
            mailSendWindow.ShowDialog( );
        }

        /// <summary>
        /// Works like the single-argument overload, but also hands the group to CreateAsync as its
        /// last argument.
        /// </summary>
        private async void OnContactMailSend(List<Contact> contactList, ContactGroup group)
        {
            JaldevoScreen.ShowWaiting( this );

            if ( !CheckAvailableMailAccount( contactList ) )
            {
                return;
            }

            MailSendWindow mailSendWindow = await MailSendWindow.CreateAsync( GetEnabledMailAccountList( ), null, this, null, contactList, group );
            mailSendWindow.ShowDialog( );
        }

        private async void OnSendCardMail(List<ICardItem> selectedCardItemList)
        {
            JaldevoScreen.ShowWaiting( this );

            // An empty selection shows a message and opens no window.
            if ( selectedCardItemList.Any() == false )
            {
                ShowMessage( "" );
                return;
            }

            // Uses the CreateAsync overload that takes the selected cards and the owner window.
            MailSendWindow mailSendWindow = await MailSendWindow.CreateAsync( GetEnabledMailAccountList(), selectedCardItemList , this);
            mailSendWindow.ShowDialog( );
        }
       
        private async void OpenTonnageCard(LanvaNo.ViewModel.Card.Tonnage.TonnageItemVM cardItemVM)
        {
            JaldevoScreen.ShowWaiting( this );

            // The document window is centred on its owner.
            await CardDocumentWindow.OpenDocumentWindow( this, WindowProjectStartupLocation( WindowStartupLocation.CenterOwner ), cardItemVM );
        }
        
        /// <summary>
        /// Only Item1 of the tuple reaches the editor; the card item in Item2 is not passed on.
        /// </summary>
        private async void OpenCardMailSendEditor(ValueTuple<CardMailInfo, ICardItem> e)
        {
            await MailEditorWindow.EditorCardMailFlyOut(this,e.Item1,viewModel);
        }

        private async void OpenCardMailReceiveEditor(CardMailItem e)
        {
            await MailEditorWindow.EditorFlyOut(this, e , viewModel.GetHasReceiveMailAccountVM());
        }

        /// <summary>
        /// The returned flag is AppManager.IsUseAlarm, read after the check finishes, not a value
        /// returned by the check itself.
        /// </summary>
        private async Task<bool> CheckAuthentication(string key)
        {
            await viewModel.CheckAuthentication(key);

            return AppManager.IsUseAlarm;
        }
    }
}
