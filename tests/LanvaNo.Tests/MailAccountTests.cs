/*
 * Drives mail account registration, server folders, labels and mail rules through the view models
 * the windows use, against local IMAP and SMTP servers from MailServersFixture. Each test starts
 * on a fresh profile. RegisterAsync replays the register window's manual path and adds the account
 * to a MailVM. SendAsync delivers a message and then polls the inbox until it appears. Random
 * tokens in subjects and folder names keep tests on the shared mailbox apart. New MailVM or
 * LabelVM instances are built to check what was saved rather than what is held in memory.
 */
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Label;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;
using LanvaNo.ViewModel.Project;
using MimeKit;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// The mail account jobs through the view models as the windows call them, against Dovecot
    /// and aiosmtpd on this machine.
    /// </summary>
    public class MailAccountTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailAccountTests(MailServersFixture servers)
        {
            this.servers = servers;
            // Each test starts on a fresh profile, so accounts, labels and rules saved by earlier
            // tests are not seen by new MailVM or LabelVM instances.
            servers.NewProfile();
        }

        /// <summary>Registers the fixture's account as the register window's OK and the tree do.</summary>
        private async Task<(MailVM, MailAccountVM)> RegisterAsync()
        {
            // The Registered event is recorded so the helper can assert that a successful manual
            // submit raises it.
            var register = new MailAccountRegisterVM();
            var registered = false;
            register.Registered += (sender, e) => registered = true;
            await register.InitSubmitTask("");      // the Manual page
            servers.FillIn(register.MailAccount);
            Assert.True(register.IsManualAccountEnabled);   // the OK's first check
            // The second call runs after the account is filled in. If the manual sign-in then
            // fails, the assertion shows the view model's ErrorMessage.
            await register.InitSubmitTask("");
            Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
            Assert.True(registered);
            var mailVM = new MailVM();
            // Adds the account to a new MailVM with protocol detection on and returns its
            // MailAccountVM.
            return (mailVM, await mailVM.AddAccountAndApplyMmaAsync(register.MailAccount, detectProtocol: true));
        }

        /// <summary>
        /// Sends a message from a fixed sender to the fixture user, then waits for it in the
        /// account's inbox.
        /// </summary>
        private async Task SendAsync(MailAccountVM account, string subject)
        {
            var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = "Open 20 Dec" } };
            message.From.Add(MailboxAddress.Parse("owner@ship.test"));
            message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            await MailService.Instance.SendAsync(account.MailAccount, message);
            var inbox = account.GetFolder(MailFolderType.Inbox);
            // Waits at most 50 times 100 ms for the subject to appear; the loop simply stops at
            // the limit and leaves the outcome to the caller's assertions.
            for (var i = 0; i < 50 && !(await inbox.GetMessagesAsync()).Any(m => m.Subject == subject); i++)
                await Task.Delay(100);
        }

        [Fact]
        public async Task RegisteredAccountIsKeptWithItsFolders()
        {
            var (_, account) = await RegisterAsync();

            // NodeStatus.None is the account node's state after a clean registration.
            Assert.Equal(LanvaNo.Types.NodeStatus.None, account.Status.Status);
            foreach (var type in new[] { MailFolderType.Inbox, MailFolderType.Sent, MailFolderType.Drafts, MailFolderType.Trash, MailFolderType.Junk })
                Assert.NotNull(account.GetFolder(type));
            // A new MailVM reads the accounts saved in the profile, so this checks what was stored
            // rather than the instance used for registration.
            var reopened = new MailVM();
            Assert.Equal(MailServersFixture.User, Assert.Single(reopened.MailAccounts).MailAccount.EmailAddress);
            Assert.True(await reopened.MailAccounts[0].LoadFoldersAsync());
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithTheServersMessage()
        {
            var register = new MailAccountRegisterVM();
            register.Registered += (sender, e) => Assert.Fail("a refused sign-in goes no further");
            // The second argument replaces the password, and the Registered handler fails the test
            // if the refused sign-in goes any further.
            servers.FillIn(register.MailAccount, "wrong");
            await register.InitSubmitTask("");

            Assert.False(await register.AccountRegisterSubmitManual());
            // The server's authentication failure text is passed through into ErrorMessage.
            Assert.Contains("Authentication failed", register.ErrorMessage);
        }

        [Fact]
        public async Task CustomServerOptionsAreUsedForTheSignIn()
        {
            var register = new MailAccountRegisterVM();
            servers.FillIn(register.MailAccount);
            // With custom options on, the account's own server settings are used: no SSL and
            // CRAM-MD5 for incoming mail, which the local server refuses here.
            register.MailAccount.UseCustomOption = true;
            register.MailAccount.IncomingServer.SslMode = (int)MailSslMode.None;
            register.MailAccount.IncomingServer.AuthenticationMethods = (int)MailAuthenticationMethods.CramMd5;

            Assert.False(await register.AccountRegisterSubmitManual());

            // Switching to Plain and giving the outgoing server a separate account makes the
            // sign-in succeed.
            register.MailAccount.IncomingServer.AuthenticationMethods = (int)MailAuthenticationMethods.Plain;
            register.MailAccount.OutgoingServer.UseCustomAccount = true;
            register.MailAccount.OutgoingServer.CustomAccount = "relay";
            // The custom account password is held encrypted with
            // BcryptHelper.PasswordEncryptionKey, so the test stores it the same way.
            register.MailAccount.OutgoingServer.CustomAccountPassword = "relay-secret".Encrypt(BcryptHelper.PasswordEncryptionKey);
            Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
        }

        [Fact]
        public void ReauthenticateFormLeavesTheAccountAsItWasUntilConfirmed()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            var register = new MailAccountRegisterVM();
            // The checks below show that edits made through register.MailAccount do not reach the
            // original account object.
            register.SetReconnectAccount(account);      // the window opened on the account

            register.MailAccount.IncomingServer.Host = "imap.elsewhere.test";
            register.MailAccount.OutgoingServer.Port = 2525;

            // The original keeps the host and port that FillIn gave it.
            Assert.Equal("127.0.0.1", account.IncomingServer.Host);
            Assert.Equal(servers.SmtpPort, account.OutgoingServer.Port);
        }

        [Fact]
        public void ConnectionTestSendsTheTypedCommandAndShowsTheReply()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            // The using declaration disposes the extender when the method ends.
            using var extender = new LanvaNo.Business.Mail.MailExtender(account, null);

            // The text goes to the IMAP server as a raw command.
            var reply = extender.ExecuteImapCommand("STATUS INBOX (MESSAGES)");

            // The reply holds the untagged STATUS line and the tagged completion, which here
            // carries the tag A2.
            Assert.Contains("* STATUS INBOX (MESSAGES", reply);
            Assert.Contains("A2 OK", reply);
        }

        [Fact]
        public async Task FoldersAreCreatedRenamedEmptiedAndDeletedOnTheServer()
        {
            var (mailVM, account) = await RegisterAsync();
            // Six hex characters of a GUID keep folder names from clashing with folders left on
            // the shared server.
            var name = "Chartering" + Guid.NewGuid().ToString("N").Substring(0, 6);

            var top = await account.CreateFolderAsync(name);
            var sub = await top.CreateFolderAsync("Fixtures");
            await sub.AddToFavoritesAsync();
            // Renaming the parent changes the child's full name too, with "/" as the hierarchy
            // delimiter.
            await top.RenameFolderAsync(name + "X");
            Assert.Equal(name + "X/Fixtures", sub.FullName);
            // A message is appended directly so that EmptyAsync has something to remove.
            await MailService.Instance.AppendAsync(account.MailAccount, sub.FullName, new MimeMessage { Subject = "kept", Body = new TextPart("plain") { Text = "" } });
            await sub.EmptyAsync();
            Assert.Empty(await sub.GetMessagesAsync());

            // A new MailVM reloads the account and its folders from saved state, which shows the
            // favourite mark followed the rename.
            var reopened = new MailVM().MailAccounts[0];
            await reopened.LoadFoldersAsync();
            Assert.True(reopened.GetMailFolderByPath(name + "X/Fixtures").IsFavorite);
            Assert.Null(reopened.GetMailFolderByPath(name));

            // The child is deleted before its parent.
            await sub.DeleteAsync();
            await top.DeleteAsync();
            await reopened.LoadFoldersAsync();
            Assert.Null(reopened.GetMailFolderByPath(name + "X"));
            // Deleting the favourite folder also removes it from the favourites list.
            Assert.Empty(reopened.Favorites);
        }

        [Fact]
        public async Task LabelsAreAddedChangedAndDeleted()
        {
            var labels = new LabelVM();
            var item = await labels.AddAsync(Color.Red, "Fixture");
            // ToData yields a separate data object, which is edited and passed in as the new
            // value.
            var changed = item.ToData();
            changed.Name = "Fixed";
            await labels.UpdateAsync(item, changed);

            // A new LabelVM reads the saved labels, so this checks what was stored.
            var stored = Assert.Single(new LabelVM().Labels);
            Assert.Equal("Fixed", stored.Name);
            // Colors are compared by ARGB value because Color equality also compares whether a
            // color is a named one, which can differ after storage.
            Assert.Equal(Color.Red.ToArgb(), stored.Color.ToArgb());

            await labels.DeleteAsync(item);
            Assert.Empty(new LabelVM().Labels);
        }

        [Fact]
        public async Task SavedRuleMovesTheMatchingMessagesItFound()
        {
            var (_, account) = await RegisterAsync();
            // Eight hex characters mark this test's messages, since the inbox is shared with other
            // tests.
            var token = Guid.NewGuid().ToString("N").Substring(0, 8);
            await SendAsync(account, "Fixture " + token);
            await SendAsync(account, "Weather " + token);
            var target = await account.CreateFolderAsync("Fixtures" + token);

            var rule = new MailRuleVM(null, new MailRule(), account);
            // The filter text is lower case yet matches "Fixture", so subject matching ignores
            // case; the "Weather" message does not match.
            rule.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Subject, Text = "fixture " + token });
            rule.SelectedFolder = target.Folder;
            await rule.SearchAsync();
            Assert.Single(rule.MailMessageList);
            // With ApplyImmediately set, saving also moves the messages the search found.
            rule.ApplyImmediately = true;
            Assert.True(await rule.SaveAsync());

            var inbox = account.GetFolder(MailFolderType.Inbox);
            // Only this test's messages are looked at here; the Weather message stays in the
            // inbox.
            Assert.Equal(new[] { "Weather " + token }, (await inbox.GetMessagesAsync()).Select(m => m.Subject).Where(s => s.EndsWith(token)));
            Assert.Equal("Fixture " + token, Assert.Single(await target.GetMessagesAsync()).Subject);
            // The rule manager for the account lists the one saved rule.
            var manager = new MailRuleManagerVM(new() { account }) { SelectedMailAccountVM = account };
            await manager.InitMailRuleAsync();
            Assert.Single(manager.MailRuleVMList);
        }

        [Fact]
        public async Task RuleKeepsItsProjectMenuStarAndJunkActionsAndDoesThem()
        {
            var (_, account) = await RegisterAsync();
            var token = Guid.NewGuid().ToString("N").Substring(0, 8);
            await SendAsync(account, "Fixture " + token);
            // The user's own projects, as the program has them (signed out: none shared).
            MessageCore.User.Current = null;
            var projects = new ProjectVM();
            await projects.LoadAsync();
            // The project list becomes the master view model before the rule refers to one of its
            // projects.
            ViewModelSource.SetMasterViewModel(projects);
            var project = await projects.ProjectFolderVM.CreateNewItem(new ProjectItem("Rules " + token, null));
            var copies = Directory.CreateTempSubdirectory().FullName;
            // The menu runs /bin/cp with {0} followed by the quoted copies folder; the .eml file
            // that appears there later shows the message was saved and copied.
            MailMenuCache.UpdateCustomMenu(ProjectManager.CurrentProject, new() { new CustomMailMenu { Name = "Keep", ProgramPath = "/bin/cp", Arguments = "{0} \"" + copies + "\"" } });

            var rule = new MailRuleVM(null, new MailRule(), account);
            rule.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Subject, Text = token });
            rule.SelectedProjectVM = project;
            // The rule gets a copy of the project's single saved menu.
            rule.CustomMailMenu = MailMenuCache.DeepCloneCustomMailMenu(ProjectManager.CurrentProject).Single();
            rule.ActionCheckedMap[RuleActionType.FlagMessage] = true;
            rule.ActionCheckedMap[RuleActionType.MoveMessageToJunk] = true;
            Assert.True(await rule.SaveAsync());
            // The rule is rebuilt from the account's only saved rule, as a window reopening it
            // would rebuild it.
            var reopened = new MailRuleVM(null, Assert.Single(account.Rules), account);
            // The project resolves to the same view model instance, not a copy.
            Assert.Same(project, reopened.SelectedProjectVM);
            Assert.Equal("Keep", reopened.CustomMailMenu.Name);

            var inbox = account.GetFolder(MailFolderType.Inbox);
            // Applying the rules to the inbox carries out every checked action on the matching
            // message.
            await account.ApplyRulesAsync(inbox);

            Assert.DoesNotContain(await inbox.GetMessagesAsync(), m => m.Subject == "Fixture " + token);
            // The message ends up in the spam folder, flagged.
            Assert.True(Assert.Single(await account.GetSpamFolder().GetMessagesAsync(), m => m.Subject == "Fixture " + token).MailHeader.Flagged);
            Assert.Equal("Fixture " + token, Assert.Single(project.MessageList).Title);
            // The menu program runs on its own, so the copy is awaited for up to 50 times 100 ms.
            for (var i = 0; i < 50 && Directory.GetFiles(copies, "*.eml").Length == 0; i++)
                await Task.Delay(100);
            Assert.Contains("Fixture " + token, File.ReadAllText(Assert.Single(Directory.GetFiles(copies, "*.eml"))));
        }

        [Fact]
        public async Task RulesLabelInOrderAndListWhatFails()
        {
            var (_, account) = await RegisterAsync();
            var token = Guid.NewGuid().ToString("N").Substring(0, 8);
            await SendAsync(account, "Cargo " + token);
            var label = await new LabelVM().AddAsync(Color.Blue, "Cargo");
            var gone = await account.CreateFolderAsync("Gone" + token);

            var labelling = new MailRuleVM(null, new MailRule(), account);
            labelling.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Subject, Text = token });
            // The first rule only sets a label.
            labelling.SelectedMailLabel = label.Label;
            Assert.True(await labelling.SaveAsync());
            var moving = new MailRuleVM(null, new MailRule(), account);
            // The body filter "open 20" matches the body text "Open 20 Dec" although the case
            // differs.
            moving.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Body, Text = "open 20" });
            moving.SelectedFolder = gone.Folder;
            Assert.True(await moving.SaveAsync());
            // The second rule's target folder is deleted after saving, so its move has to fail.
            await gone.DeleteAsync();

            var inbox = account.GetFolder(MailFolderType.Inbox);
            await account.ApplyRulesAsync(inbox);

            var message = (await inbox.GetMessagesAsync()).Single(m => m.Subject == "Cargo " + token);
            // The label was still set, so the failing move did not undo the first rule's action.
            Assert.Equal("Cargo", Assert.Single(message.Labels).Name);
            var failures = new MailFailureRuleListVM(moving);
            await failures.LoadFailureRuleListAsync();
            // The failed move is listed for the second rule under the message's Sid.
            Assert.Contains(failures.MailFailureRules, failure => failure.MessageSid == message.Sid);
        }
    }
}
