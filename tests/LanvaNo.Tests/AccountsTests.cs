/*
 * Runs the mail rules windows' jobs through their view models against the mail servers that
 * MailServersFixture sets up. Both tests start from an account that AccountAsync fills in from the
 * fixture and adds through MailVM. SendAsync mails a message from a fixed sender to the fixture's
 * user, so it lands in that same account's inbox, and waits there until it shows. The first test
 * builds a rule from a message's headers, saves it and checks what it did to the inbox. The second
 * test saves three rules and then reorders and deletes them through MailRuleManagerVM.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The rules windows' jobs through the view models as the windows call them, against the mail servers of this machine.</summary>
    public class AccountsTests : IClassFixture<MailServersFixture>
    {
        /// <summary>
        /// xUnit makes one fixture for the whole class and hands the same instance to every test,
        /// so the servers are shared between tests.
        /// </summary>
        private readonly MailServersFixture servers;

        public AccountsTests(MailServersFixture servers)
        {
            this.servers = servers;
            // xUnit builds a new test class instance for each test, so this runs before every
            // test. The later Assert.Single and Assert.Empty checks on MailStore.Active count on
            // each test starting without the rules and failure rules of the one before.
            servers.NewProfile();
        }

        private async Task<MailAccountVM> AccountAsync()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            return await new MailVM().AddAccountAndApplyMmaAsync(account);
        }

        private static Task<MailMessageVM> WaitForAsync(MailFolderVM inbox, string subject) => MailServersFixture.WaitForAsync(inbox, subject);

        private static async Task<MailMessageVM> SendAsync(MailAccountVM account, string subject)
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = "Open 20 Dec" } };
            message.From.Add(MailboxAddress.Parse("owner@ship.test"));
            message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            await MailService.Instance.SendAsync(account.MailAccount, message);
            // Returns only once a message with this subject is in the inbox view model, so the
            // caller can use its Sid and flags right away.
            return await WaitForAsync(account.GetFolder(MailFolderType.Inbox), subject);
        }

        [Fact]
        public async Task RuleMadeFromAMessageInTheEditWindowMarksReadAndForwardsWhatItFinds()
        {
            var account = await AccountAsync();
            // The random eight characters make the subjects unique to this run. The subject filter
            // and WaitForAsync then match only these messages, not ones left on the shared
            // servers.
            var token = Guid.NewGuid().ToString("N").Substring(0, 8);
            var message = await SendAsync(account, "Tonnage " + token);
            // A control message: it carries the same token but not the "Tonnage" subject, so the
            // rule must leave it unread (checked at the end).
            await SendAsync(account, "Cargo " + token);

            // The edit window opened on a message hands in its sender, recipient and subject, unchecked.
            var rule = new MailRuleVM(null, new MailRule(), account);
            await rule.LoadExtraVMAsync(new List<(MailFilter, bool)>
            {
                (new MailFilter { FilterType = MailFilterType.From, FilterText = message.MailHeader.From.Email }, false),
                (new MailFilter { FilterType = MailFilterType.To, FilterText = MailServersFixture.User }, false),
                (new MailFilter { FilterType = MailFilterType.Subject, FilterText = message.Subject }, false),
            });
            // An action alone does not let the rule save; SaveAsync gives false until at least one
            // filter is checked as well.
            rule.ActionCheckedMap[RuleActionType.MarkAsRead] = true;
            Assert.False(await rule.SaveAsync());   // no condition checked

            // Only the Subject filter is checked; From and To stay unchecked, and that is why the
            // stored rule ends up with a single filter.
            rule.FilterCheckedMap[MailFilterType.Subject] = true;
            rule.FilterForwardMailAddressList = new ObservableCollection<MailAddress> { new MailAddress { Email = MailServersFixture.User } };
            // The search runs the checked filters over the account's messages. It finds the
            // Tonnage message but not the Cargo one, because the filter text is the whole "Tonnage
            // <token>" subject.
            await rule.SearchAsync();
            Assert.Equal(message.Sid, Assert.Single(rule.MailMessageList).Sid);
            // With this set, saving also runs the rule on the messages already in the inbox, so
            // the mark-as-read and the forward happen without a new delivery.
            rule.ApplyImmediately = true;
            Assert.True(await rule.SaveAsync());

            var stored = Assert.Single(MailStore.Active.Rules);
            Assert.Equal(MailFilterType.Subject, Assert.Single(stored.Filters).FilterType);
            var inbox = account.GetFolder(MailFolderType.Inbox);
            // The forward goes back to the same user, so it arrives in this inbox as "Fw: Tonnage
            // <token>". Waiting for it also makes sure the rule has run before the read flags are
            // checked.
            await WaitForAsync(inbox, "Fw: Tonnage " + token);
            var messages = await inbox.GetMessagesAsync();
            Assert.True(messages.Single(m => m.Sid == message.Sid).IsRead);
            Assert.False(messages.Single(m => m.Subject == "Cargo " + token).IsRead);
        }

        [Fact]
        public async Task RuleManagerReordersAndDeletesWithTheRulesFailures()
        {
            var account = await AccountAsync();
            var names = new[] { "First", "Second", "Third" };
            // Unlike the first test, these filters go straight into MailFilterList with Text set.
            // Each rule is then told apart by its name: First, Second, Third.
            foreach (var name in names)
            {
                var rule = new MailRuleVM(null, new MailRule(), account);
                rule.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Subject, Text = name });
                rule.ActionCheckedMap[RuleActionType.DeleteMessage] = true;
                Assert.True(await rule.SaveAsync());
            }
            // Selecting the account is what tells InitMailRuleAsync whose rules to load into
            // MailRuleVMList.
            var manager = new MailRuleManagerVM(new() { account }) { SelectedMailAccountVM = account };
            await manager.InitMailRuleAsync();
            // Reads each row's first filter text, which is the rule's name, so the row order can
            // be compared with plain arrays.
            string[] Order() => manager.MailRuleVMList.Select(r => r.MailFilterList[0].Text).ToArray();

            manager.SelectedMailRuleVM = manager.MailRuleVMList[0];
            await manager.MailRuleMoveUp();     // the first stays first
            Assert.Equal(names, Order());
            // Moving First down swaps it with Second. The next assert checks that the selection
            // follows the moved rule instead of staying on row 0.
            await manager.MailRuleMoveDown();
            Assert.Equal(new[] { "Second", "First", "Third" }, Order());
            Assert.Equal("First", manager.SelectedMailRuleVM.MailFilterList[0].Text);
            // Edit opens a new view model on the row's rule, as the manager window makes it.
            var edited = manager.SelectedMailRuleVM;
            // Building a view model on the row's stored MailRule loads the filter back, which
            // shows the filter was kept with the rule itself.
            Assert.Equal("First", Assert.Single(new MailRuleVM(edited.AppContext, edited.MailRule, edited.MailAccountVM).MailFilterList).Text);

            var third = manager.MailRuleVMList[2];
            // A failure record tied to the third rule and this account. The delete is expected to
            // remove it along with the rule, which leaves FailureRules empty.
            MailStore.Active.FailureRules.Add(new MailFailureRule { RuleId = third.MailRule.Id, AccountSid = account.MailAccount.Sid });
            await manager.DeleteRule(new List<MailRuleVM> { third });
            Assert.Equal(new[] { "Second", "First" }, Order());
            Assert.Empty(MailStore.Active.FailureRules);
            // The rules that remain keep their one DeleteMessage action untouched by the delete.
            Assert.All(MailStore.Active.Rules, r => Assert.Equal(RuleActionType.DeleteMessage, Assert.Single(r.Actions).ActionType));
        }
    }
}
