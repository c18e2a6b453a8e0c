using LanvaNo.Types.Card;
using LanvaNo.Types.Contacts;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows
{
    /// <summary>The compose window, opened from the cards' and the address book's send and circulation buttons and from a mailto: link.</summary>
    public partial class MainWindow
    {
        /// <summary>The active accounts of the mail layer, which a mail can be sent from.</summary>
        private static List<MailAccountVM> OnlineMailAccountVMs() => MessageClientVM.GetDefaultMailAccount(null).Where(a => a.IsActive).ToList();

        /// <summary>The cards in a new mail, which the card manager marks sent once it goes out.</summary>
        private static void GoToSendMailControl(Window owner, List<ICardItem> cardItems)
            => MailSendWindow.OpenForCards(MessageLauncher.ViewModelFactory.GetInstance().CardPageVM.CardManagerVM.CardManager, cardItems);

        private static void GoToSendMailControl(Window owner, List<Contact> contacts)
            => MailSendWindow.LoadWithContacts(OnlineMailAccountVMs(), contacts, owner).Show();

        private static void GoToSendMailControl(Window owner, ContactGroup group, List<Contact> contacts)
            => MailSendWindow.LoadWithContactGroup(OnlineMailAccountVMs(), group, contacts, owner).Show();

        private static async void GoToCirculationMailControl(Window owner, List<Contact> contacts) => await OpenCirculationAsync(owner, contacts, null);

        private static async void GoToCirculationMailControl(Window owner, ContactGroup group, List<Contact> contacts) => await OpenCirculationAsync(owner, contacts, group);

        /// <summary>The cards in the compose window, as a new circulation's draft under the circulation tab's focused folder (else its base folder).</summary>
        private static async void GoToCirculationMailControl(Window owner, List<ICardItem> cardItems)
            => (await MailSendWindow.LoadAsCirculation(OnlineMailAccountVMs(), cardItems, owner, CirculationFolderId())).Show();

        /// <summary>
        /// The compose window as a new circulation under the circulation tab's focused folder (else
        /// its base folder), with the contacts, or the group's contacts, as its members.
        /// </summary>
        private static async Task OpenCirculationAsync(Window owner, List<Contact> contacts, ContactGroup group)
        {
            var accounts = OnlineMailAccountVMs();
            var window = await MailSendWindow.OpenAsync(accounts, MailVM.ActiveAccount ?? accounts.FirstOrDefault(), owner, CirculationFolderId(), contacts, group);
            window.Show();
        }

        private static int? CirculationFolderId()
        {
            var circulationVM = MessageLauncher.ViewModelFactory.GetInstance().CirculationVM;
            return (circulationVM.FocusedFolderVM ?? circulationVM.BaseFolderVM)?.Id;
        }

        private void OpenMailToLink(string link)
            => MailSendWindow.LoadAsMailToLink(OnlineMailAccountVMs(), link, this).Show();
    }
}
