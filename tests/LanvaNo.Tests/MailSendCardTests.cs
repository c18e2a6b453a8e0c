/*
 * Sends a card through mail from start to finish. CardManager raises SendRequested with the chosen
 * cargo ids, and the handler builds a compose bound to that manager. The compose's send must first
 * fail on a bad recipient list and leave every card unsent. A second send must then mark exactly
 * the chosen card as sent. Finally the mail is read back from the account's Sent folder to check
 * that the card was rendered as an HTML table row.
 */
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>Cards sent as mail: the card page's send opens the compose, and the cards are marked sent once the mail went out.</summary>
    public class MailSendCardTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailSendCardTests(MailServersFixture servers)
        {
            this.servers = servers;
            // xUnit builds a new class instance for each test while sharing the fixture across the
            // class, so every test starts on a fresh profile against the same servers.
            servers.NewProfile();
        }

        [Fact]
        public async Task CardsSentAsMailAreMarkedSentOnlyOnceTheMailWentOut()
        {
            var register = new MailAccountRegisterVM();
            servers.FillIn(register.MailAccount);
            await register.InitSubmitTask("");
            Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
            var account = await new MailVM().AddAccountAndApplyMmaAsync(register.MailAccount, detectProtocol: true);
            // A new random directory under the temp path keeps these card records apart from any
            // other run's.
            var manager = new CardManager(new CardStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
            await manager.SaveCargo(new CargoItem { CargoName = "Coal" }, null, null);
            await manager.SaveCargo(new CargoItem { CargoName = "Grain" }, null, null);
            MailSendVM compose = null;
            // The handler must be attached before Send raises the event. compose is assigned only
            // inside it, so the lines after Send depend on the handler having run.
            manager.SendRequested += (s, items) =>
            {
                compose = new MailSendVM(new List<MailAccountVM> { account }, null) { CardManager = (CardManager)s };
                compose.LoadAsCard(items);
            };

            await manager.Send(CardType.Cargo, new List<int> { 2 });
            // The second entry is not a mail address, which makes the first send throw
            // InputInvalidException.
            MailSendVM.AddAddresses(compose.MailTo, "owner@ship.test, broker at lanvano");
            compose.Subject = "Grain " + Guid.NewGuid().ToString("N");
            await Assert.ThrowsAsync<InputInvalidException>(compose.SendMailAsync);
            Assert.All(manager.GetRecords(CardType.Cargo), r => Assert.Null(r.Sent));

            // Removing index 1 leaves only the valid recipient, so this send goes through.
            compose.MailTo.RemoveAt(1);
            await compose.SendMailAsync();

            // Only id 2, the Grain card according to the body check below, may carry a Sent value.
            Assert.Equal(new[] { 2 }, manager.GetRecords(CardType.Cargo).Where(r => r.Sent != null).Select(r => r.Id));
            var sent = account.GetFolder(MailFolderType.Sent);
            var mail = await MailServersFixture.WaitForAsync(sent, compose.Subject);
            Assert.Contains("<th>Cargo</th><td>Grain</td>", (await MailService.Instance.GetMessageAsync(account.MailAccount, sent.FullName, mail.Sid)).HtmlBody);
        }
    }
}
