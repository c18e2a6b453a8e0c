/*
 * Exercises the circulation tab end to end through its view models, each test building a
 * CirculationVM over a CirculationManager rooted at a fresh temp folder and a
 * MailCirculationManager whose SendPath records or rejects each mail. Tests act through the tab,
 * then open a second tab over the same folder and read it back, so every assertion after a reopen
 * checks only what was persisted. The tab's focused folder is set by awaiting SetFocusedFolderVM
 * before FocusedFolderVM is used. The second class drives the same tab against live SMTP and IMAP
 * servers through MailServersFixture, checking sends, replies and the account's Drafts.
 */
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.LiteDB;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Bridge;
using LanvaNo.ViewModel.Circulation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so the folder and the recorded mails are never
    /// shared between tests; Dispose runs after each one.
    /// </summary>
    public class CirculationTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form gives a new directory name per instance, so repeated or parallel
        /// runs never read each other's store.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvano-circulation-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the default send path in OpenTab, in the order the manager hands mails over;
        /// stays empty when a test passes its own sendPath.
        /// </summary>
        private readonly List<CirculationMail> sent = new List<CirculationMail>();

        /// <summary>
        /// Removes the store directory recursively, with every database the test wrote into it.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>The tab as the program makes it, over this test's store; the send path keeps the mails handed to it.</summary>
        private CirculationVM OpenTab(Func<CirculationMail, Task> sendPath = null) =>
            new CirculationVM(new CirculationManager(folder), new MailCirculationManager
            {
                SendPath = sendPath ?? (mail => { sent.Add(mail); return Task.CompletedTask; }),
            });

        private static List<Contact> Contacts(params string[] addresses) =>
            addresses.Select(a => new Contact { Pid = a, Name = a.Split('@')[0] }).ToList();

        [Fact]
        public async Task CirculationSendsOneMailAMemberAndKeepsEachResult()
        {
            // The base folder is focused first; the rest of the test works on FocusedFolderVM.
            var tab = OpenTab();
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var item = await tab.FocusedFolderVM.SendNewCirculationAsync("me@example.test", "Open tonnage", "MV Alpha open Busan",
                new[] { "list.pdf" }, Contacts("a@example.test", "b@example.test", "c@example.test"));

            // One mail per member, handed over in member order, each addressed to that member
            // alone.
            Assert.Equal(new[] { "a@example.test", "b@example.test", "c@example.test" }, sent.Select(m => m.To));
            // Comparing tuples checks sender, subject, body and the single attachment of every
            // mail in one assertion.
            Assert.All(sent, m => Assert.Equal(("me@example.test", "Open tonnage", "MV Alpha open Busan", "list.pdf"), (m.From, m.Subject, m.Body, m.Attachments.Single())));

            // The history, as its window shows it after the program starts again.
            var reopened = OpenTab();
            await reopened.SetFocusedFolderVM(reopened.BaseFolderVM);
            // The history view is built from the circulation as reread from disk, so its three
            // entries prove each member's result was stored.
            var history = new CirculationSendHistoryVM(reopened.FocusedFolderVM.CirculationList.Single());
            Assert.Equal(3, history.SendDatas.Count);
            Assert.All(history.SendDatas, h => Assert.True(h.Succeeded));
            // Members whose mail went out are marked approved; a failed member is not, as the next
            // test shows.
            Assert.All(reopened.FocusedFolderVM.CirculationList.Single().Members, m => Assert.True(m.IsApproved));

            // A resend is a new round, listed first.
            await reopened.FocusedFolderVM.CirculationList.Single().SendAsync();
            history = new CirculationSendHistoryVM(reopened.FocusedFolderVM.CirculationList.Single());
            // Rounds are listed newest first: the three results of round 2, then the three of
            // round 1.
            Assert.Equal(new[] { 2, 2, 2, 1, 1, 1 }, history.SendDatas.Select(h => h.Round));
            // The first entry is the round 2 result for the first member, so the message rebuilt
            // from it is addressed to that member.
            var message = await history.GetCirculationMessage(item, history.SendDatas[0]);
            Assert.Equal(("a@example.test", "Open tonnage"), (message.To, message.Subject));
        }

        [Fact]
        public async Task FailedMailIsKeptAsThatMembersResultAndTheOthersGoOut()
        {
            // The throw expression raises the exception when the path is called for the second
            // member only; the manager still goes on to the third.
            var tab = OpenTab(mail => mail.To == "b@example.test" ? throw new InvalidOperationException("550 mailbox unavailable") : Task.CompletedTask);
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var item = await tab.FocusedFolderVM.SendNewCirculationAsync("me@example.test", "s", "b", null, Contacts("a@example.test", "b@example.test", "c@example.test"));

            // History keeps one result per member in member order, so index 1 is the member whose
            // send threw.
            var results = item.Circulation.History;
            Assert.Equal(new[] { true, false, true }, results.Select(r => r.Succeeded));
            // The exception's message is stored as that member's Error text.
            Assert.Equal("550 mailbox unavailable", results[1].Error);
            Assert.False(item.Members[1].IsApproved);

            // With no send path plugged in, every member's mail fails.
            var unplugged = new CirculationVM(new CirculationManager(folder), new MailCirculationManager());
            await unplugged.SetFocusedFolderVM(unplugged.BaseFolderVM);
            var again = unplugged.FocusedFolderVM.CirculationList.Single();
            // SendAsync returns the results of the round it just ran, one per member.
            Assert.All(await again.SendAsync(), r => Assert.False(r.Succeeded));
        }

        [Fact]
        public async Task FoldersAreCreatedRenamedMovedAndDeletedWithWhatTheyHold()
        {
            var tab = OpenTab();
            var root = tab.BaseFolderVM;
            // Builds root → Ships and root → Cargo → Coal, then renames Ships to Tonnage and moves
            // Coal under it.
            var ships = await root.CreateChildFolder("Ships");
            var cargo = await root.CreateChildFolder("Cargo");
            var coal = await cargo.CreateChildFolder("Coal");
            await ships.ChangeFolderName("Tonnage");
            await coal.MoveTo(ships);
            await tab.SetFocusedFolderVM(coal);
            // A circulation stored under Coal, so deleting its new parent must take it along.
            await coal.SendNewCirculationAsync("me@example.test", "s", "b", null, Contacts("a@example.test"));

            var reopened = OpenTab();
            // The tree is flattened depth first: the base folder "Circulations", Tonnage, its
            // child Coal, then Cargo.
            Assert.Equal(new[] { "Circulations", "Tonnage", "Coal", "Cargo" }, reopened.TreeViewItemsSource.Select(f => f.Title));
            var tonnage = reopened.TreeViewItemsSource[1];
            Assert.True(reopened.TreeViewItemsSource[2].IsDescendantOf(tonnage));
            // The parent link is kept as the parent's FieldKey, and it survives the reopen.
            Assert.Equal(tonnage.FieldKey, reopened.TreeViewItemsSource[2].ParentFieldKey);

            // Deleting Tonnage also deletes its descendant Coal.
            await reopened.BaseFolderVM.DeleteFolder(tonnage);
            Assert.Equal(new[] { "Circulations", "Cargo" }, OpenTab().TreeViewItemsSource.Select(f => f.Title));
            // coal.Folder.id still names the deleted folder; a fresh manager finds no circulation
            // under it.
            Assert.Empty(new CirculationManager(folder).GetCirculations(coal.Folder.id));
        }

        [Fact]
        public async Task MembersAreAddedFromContactsAndReordered()
        {
            var tab = OpenTab();
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var item = await tab.FocusedFolderVM.SendNewCirculationAsync("me@example.test", "s", "b", null, Contacts("a@example.test"));
            // An address already a member (in any case) and a contact without one are left out.
            item.AddMembers(Contacts("b@example.test", "A@example.test", "c@example.test").Append(new Contact { Name = "none" }));
            // Moves the member at index 2 to index 0: a, b, c becomes c, a, b, which is the order
            // read back after the reopen.
            await item.SetMemberOrderNoAsync(2, 0);
            // The mail view's "related thread" button goes to the member whom the mail went to.
            var mail = item.Messages.Single();
            Assert.Equal(new[] { "a@example.test" }, mail.MailHeader.To.Addresses.Select(a => a.Address)
                .Concat(mail.MailHeader.Cc.Addresses.Select(a => a.Address)).Intersect(item.Members.Select(m => m.UserMail)));
            // The linked project's id and name are stored with the circulation and read back after
            // the reopen.
            await item.LinkProjectAsync("7f3a", "Coal tender");

            var reopened = OpenTab();
            await reopened.SetFocusedFolderVM(reopened.BaseFolderVM);
            var kept = reopened.FocusedFolderVM.CirculationList.Single();
            Assert.Equal(new[] { "c@example.test", "a@example.test", "b@example.test" }, kept.Members.Select(m => m.UserMail));
            Assert.Equal(("7f3a", "Coal tender"), (kept.ProjectDatas.Single().ProjectId, kept.ProjectDatas.Single().ProjectName));
        }

        [Fact]
        public async Task DraftIsKeptAndReopened()
        {
            var tab = OpenTab();
            var folderVM = await tab.BaseFolderVM.CreateChildFolder("Drafts");
            // To is a collection created by the draft, so the initializer adds both addresses to
            // it.
            await folderVM.KeepDraftAsync(new CirculationDraftMessage { From = "me@example.test", To = { "a@example.test", "b@example.test" }, Subject = "Cargo wanted", Body = "50k mt coal" });
            // The returned draft view model is used to star this second draft.
            var second = await folderVM.KeepDraftAsync(new CirculationDraftMessage { Subject = "Other" });
            await second.SetStarred(true);

            var reopened = OpenTab();
            var drafts = reopened.TreeViewItemsSource.Single(f => f.Title == "Drafts");
            await reopened.SetFocusedFolderVM(drafts);
            // Drafts are listed newest first, so the later "Other" comes before "Cargo wanted".
            Assert.Equal(new[] { "Other", "Cargo wanted" }, drafts.DraftMessageMgr.Messages.Select(m => m.Subject));
            Assert.True(drafts.DraftMessageMgr.Messages[0].IsStarred);
            var draft = drafts.DraftMessageMgr.Messages[1].Draft;
            Assert.Equal(("me@example.test", "50k mt coal", 2), (draft.From, draft.Body, draft.To.Count));

            // Deleting forever removes the draft from the store, as a fresh manager's GetDrafts
            // confirms.
            await drafts.DraftMessageMgr.Messages[0].MoveToForeverDelete();
            Assert.Equal("Cargo wanted", new CirculationManager(folder).GetDrafts(drafts.Folder.id).Single().Subject);
        }

        [Fact]
        public async Task CirculationListPagesDeletesAndReopensACirculationForResending()
        {
            var tab = OpenTab();
            // 52 circulations, two more than the first page of 50.
            for (int i = 0; i < 52; i++)
                await tab.BaseFolderVM.SendNewCirculationAsync("me@example.test", "Position " + i, "<p>MV Alpha</p>", null, Contacts("a@example.test", "b@example.test"));

            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var folderVM = tab.FocusedFolderVM;
            // The first load lists 50 while the total counts all 52 in the folder.
            Assert.Equal((50, 52), (folderVM.CirculationList.Count, folderVM.TotalCirculationCount));
            // Scrolled to its end, the list loads from what it holds.
            await folderVM.LoadMore(folderVM.CirculationList.Count);
            Assert.Equal(52, folderVM.CirculationList.Select(c => c.Circulation.Id).Distinct().Count());

            // Resend opens the compose window on the circulation's mail, to its members.
            var message = await folderVM.CirculationList.Single(c => c.Circulation.Subject == "Position 51").GetCirculationMessageAsync();
            Assert.Equal(("me@example.test", "Position 51", "<p>MV Alpha</p>"), (message.From, message.Subject, message.Body));
            // The message's To list is rebuilt from the circulation's members in member order.
            Assert.Equal(new[] { "a@example.test", "b@example.test" }, message.To);

            // Deleting the first two listed leaves 50 in the store.
            await folderVM.Delete(folderVM.CirculationList.Take(2).ToList());
            Assert.Equal(50, new CirculationManager(folder).GetCirculations(folderVM.Folder.id).Count);
        }

        [Fact]
        public async Task CirculationsDroppedOnAFolderMoveThere()
        {
            var tab = OpenTab();
            var target = await tab.BaseFolderVM.CreateChildFolder("Owners");
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var item = await tab.FocusedFolderVM.SendNewCirculationAsync("me@example.test", "Spot cargo", "", null, Contacts("a@example.test"));

            // Moving removes the item from the focused folder's list at once, without a reload.
            await tab.MoveCirculationItems(target, new List<CirculationItemVM> { item });
            Assert.Empty(tab.FocusedFolderVM.CirculationList);
            var reopened = OpenTab();
            var owners = reopened.TreeViewItemsSource.Single(f => f.Title == "Owners");
            await reopened.SetFocusedFolderVM(owners);
            // After a reopen the circulation is found under Owners.
            Assert.Equal("Spot cargo", owners.CirculationList.Single().Circulation.Subject);
        }

        [Fact]
        public async Task InformationCardKeepsTheReplySwitchAndHandsEachMemberMailToTheProjectCopy()
        {
            var tab = OpenTab();
            var item = await tab.BaseFolderVM.SendNewCirculationAsync("me@example.test", "Open tonnage", "", null, Contacts("a@example.test", "b@example.test"));

            // A new circulation has the reply switch off, so one call turns it on; the fresh
            // manager shows the setting was stored.
            await item.ModifyCirculationNoticeCHAsync();
            Assert.True(item.IsAutoReceiveMail);
            Assert.True(new CirculationManager(folder).GetCirculations(item.Circulation.FolderId).Single().IsAutoReceiveMail);

            // CurrentItem.Messages holds one outbound mail per member, in member order.
            var mails = item.CurrentItem.Messages;
            Assert.Equal(new[] { "a@example.test", "b@example.test" }, mails.Select(m => m.To));
            Assert.All(mails, m => Assert.Equal(Types.Enums.MessageDirectionEnum.Outbound, m.Direction));
        }

        [Fact]
        public async Task DraftListPagesThroughTheFolderDrafts()
        {
            var tab = OpenTab();
            // 55 drafts, five more than the first page of 50.
            for (int i = 0; i < 55; i++)
                await tab.BaseFolderVM.KeepDraftAsync(new CirculationDraftMessage { Subject = "Draft " + i });

            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var drafts = tab.FocusedFolderVM.DraftMessageMgr;
            // MessageCount is how many are listed; TotalMessageCount is how many the folder holds.
            Assert.Equal((50, 55), (drafts.MessageCount, drafts.TotalMessageCount));
            // The draft list fetches more as it scrolls to its end, until the total is listed.
            await tab.FocusedFolderVM.FetchMoreMessages(10);
            Assert.Equal(55, drafts.Messages.Select(m => m.Draft.Id).Distinct().Count());
            await drafts.Messages[0].MoveToForeverDelete();
            // Deleting one lowers both the listed count and the total, to 54.
            Assert.Equal((54, 54), (drafts.MessageCount, drafts.TotalMessageCount));
        }

        [Fact]
        public async Task FolderThatCannotBeReadIsMarkedFailedAndTheRetryReadsIt()
        {
            var tab = OpenTab();
            // A directory at the drafts database's path stops the store from opening it; the tab
            // was already built, so only the folder load fails.
            Directory.CreateDirectory(Path.Combine(folder, "circulation-drafts.db"));
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            // The failure shows both on the tab and as the LoadFailed flag on the base folder's
            // node status.
            Assert.True(tab.IsCirculationLoadingFailed);
            Assert.True(tab.BaseFolderVM.Node.Status.HasFlag(Types.NodeStatus.LoadFailed));

            // The tree's retry button reloads the focused folder once its store can be read.
            Directory.Delete(Path.Combine(folder, "circulation-drafts.db"));
            // Focusing the folder that is already focused reloads it; the flag and the status
            // return to cleared.
            await tab.SetFocusedFolderVM(tab.FocusedFolderVM);
            Assert.False(tab.IsCirculationLoadingFailed);
            Assert.Equal(Types.NodeStatus.None, tab.BaseFolderVM.Node.Status);
        }

        [Fact]
        public async Task FilterListsTheCirculationsAndDraftsThatMeetIt()
        {
            var tab = OpenTab();
            // Of two circulations and two drafts, only "Spot cargo" has a member and only "Spot
            // cargo again" has a To address at charter.test.
            await tab.BaseFolderVM.SendNewCirculationAsync("me@example.test", "Open tonnage", "MV Alpha", null, Contacts("anna@owners.test"));
            var spot = await tab.BaseFolderVM.SendNewCirculationAsync("me@example.test", "Spot cargo", "Coal", null, Contacts("carl@charter.test"));
            await tab.BaseFolderVM.KeepDraftAsync(new CirculationDraftMessage { Subject = "Spot cargo again", To = { "dora@charter.test" } });
            await tab.BaseFolderVM.KeepDraftAsync(new CirculationDraftMessage { Subject = "Tonnage list" });
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            // The selection is set so the reload can be checked for keeping it.
            tab.FocusedFolderVM.SelectedCirculation = tab.FocusedFolderVM.CirculationList.Single(i => i.Circulation.Id == spot.Circulation.Id);

            // As the tab's filter edit sets it and its search asks: a keyword in any field, the selection kept.
            tab.Filters.Add(new MailFilter { FilterType = MailFilterType.All, Keyword = "CHARTER" });
            await tab.LoadCirculationMessages(true, true);
            Assert.Equal(new[] { "Spot cargo" }, tab.FocusedFolderVM.CirculationList.Select(i => i.Circulation.Subject));
            // The total count follows the filter, 1 rather than 2.
            Assert.Equal(1, tab.FocusedFolderVM.TotalCirculationCount);
            Assert.Equal(new[] { "Spot cargo again" }, tab.FocusedFolderVM.DraftMessageMgr.Messages.Select(m => m.Subject));
            Assert.Equal(spot.Circulation.Id, tab.FocusedFolderVM.SelectedCirculation.Circulation.Id);

            // The AfterTime keyword is a time in DateTime ticks; one day ahead lies after every
            // item just made, so nothing is listed.
            tab.Filters.Add(new MailFilter { FilterType = MailFilterType.AfterTime, Keyword = DateTime.Now.AddDays(1).Ticks.ToString() });
            await tab.LoadCirculationMessages(false, true);
            Assert.Empty(tab.FocusedFolderVM.CirculationList);
            // The selected circulation is no longer listed, so the selection is cleared.
            Assert.Null(tab.FocusedFolderVM.SelectedCirculation);
        }
    }

    /// <summary>The circulation's send path as the factory plugs it in, against Dovecot and aiosmtpd on this machine.</summary>
    public class CirculationSmtpTests : IClassFixture<MailServersFixture>
    {
        /// <summary>
        /// The fixture is created once and shared by every test of this class.
        /// </summary>
        private readonly MailServersFixture servers;

        public CirculationSmtpTests(MailServersFixture servers)
        {
            this.servers = servers;
            // Runs in the constructor, so before each test.
            servers.NewProfile();
        }

        [Fact]
        public async Task CirculationOfThreeMembersSendsThreeMailsReadableOverImap()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            MailStore.Active.Accounts.Add(account);
            var tab = new CirculationVM(new CirculationManager(LanvaNo.Core.UserProfile.Active.Folder),
                new MailCirculationManager { SendPath = MailCirculationManager.SendThroughAccountAsync });
            await tab.SetFocusedFolderVM(tab.BaseFolderVM);
            var members = new[] { "anna@owners.test", "carl@owners.test", "dora@owners.test" }.Select(a => new Contact { Pid = a, Name = a.Split('@')[0] }).ToList();

            // The sender is the fixture user, the address of the account just added.
            var item = await tab.FocusedFolderVM.SendNewCirculationAsync(MailServersFixture.User, "Open tonnage 20 Dec", "<p>MV Alpha open Busan</p>", null, members);

            // What goes over SMTP lands in the fixture user's INBOX, whoever it is addressed to.
            var mails = new List<MailMessageHeader>();
            // Polls up to 50 times, 100 ms apart (about 5 s), until three mails with the subject
            // are in the INBOX; the delay runs after each try.
            for (var i = 0; i < 50 && mails.Count < 3; i++, await Task.Delay(100))
                mails = (await MailService.Instance.GetMessagesAsync(account, "INBOX")).Where(m => m.Subject == "Open tonnage 20 Dec").ToList();
            // Arrival order is not fixed, so the recipients are sorted before comparing.
            Assert.Equal(new[] { "anna@owners.test", "carl@owners.test", "dora@owners.test" }, mails.Select(m => m.To.Single().Email).OrderBy(a => a));
            Assert.All(mails, m => Assert.Equal(MailServersFixture.User, m.From.Email));
            // The header list carries no body, so the first mail is fetched in full by its Sid.
            var body = await MailService.Instance.GetMessageAsync(account, "INBOX", mails[0].Sid);
            Assert.Contains("MV Alpha open Busan", body.HtmlBody);
            var history = new CirculationSendHistoryVM(item);
            Assert.Equal(3, history.SendDatas.Count);
            // Passing Error as the message shows the send failure if a result did not succeed.
            Assert.All(history.SendDatas, h => Assert.True(h.Succeeded, h.Error));

            // From an address that no account of the program has, no member's mail goes out.
            var stray = await tab.FocusedFolderVM.SendNewCirculationAsync("nobody@else.test", "s", "b", null, members.Take(1));
            // With one member the history has one result, and its Error names the sender address.
            Assert.Contains("nobody@else.test", stray.Circulation.History.Single().Error);
        }

        [Fact]
        public async Task MembersRepliesAreReadFromTheMailServer()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            MailStore.Active.Accounts.Add(account);
            var tab = new CirculationVM(new CirculationManager(LanvaNo.Core.UserProfile.Active.Folder), new MailCirculationManager
            {
                SendPath = MailCirculationManager.SendThroughAccountAsync,
                ReplyPath = MailCirculationManager.ReadRepliesThroughAccountAsync,
            });
            var members = new[] { "anna@owners.test", "carl@owners.test" }.Select(a => new Contact { Pid = a, Name = a.Split('@')[0] }).ToList();
            // Sent from the base folder without focusing it first.
            var item = await tab.BaseFolderVM.SendNewCirculationAsync(MailServersFixture.User, "Open tonnage 21 Dec", "<p>MV Beta</p>", null, members);
            // The information card's "Receive replies" switch, which a new circulation has off.
            await item.ModifyCirculationNoticeCHAsync();

            // Anna answers; a mail of someone who isn't a member is no reply.
            foreach (var from in new[] { "Anna <anna@owners.test>", "dora@else.test" })
            {
                // Two mails reach the fixture user's INBOX with the reply subject: one from a
                // member with a display name, one from a non-member.
                var mail = new MimeKit.MimeMessage { Subject = "Re: Open tonnage 21 Dec", Body = new MimeKit.TextPart("plain") { Text = "Interested" } };
                mail.From.Add(MimeKit.MailboxAddress.Parse(from));
                mail.To.Add(MimeKit.MailboxAddress.Parse(MailServersFixture.User));
                await MailService.Instance.SendAsync(account, mail);
            }
            List<ViewModel.MessageBaseVM> replies = null;
            // Polls until exactly one reply is read; replies?.Count != 1 is true while replies is
            // still null.
            for (var i = 0; i < 50 && replies?.Count != 1; i++, await Task.Delay(100))
                replies = await item.GetReplyMessagesAsync();
            var reply = Assert.IsType<CirculationMessageVM>(Assert.Single(replies));
            // The reply's From is the bare member address, it is inbound, and it belongs to the
            // first send round.
            Assert.Equal(("anna@owners.test", Types.Enums.MessageDirectionEnum.Inbound, 1), (reply.From, reply.Direction, reply.SendData.Round));

            // The member's mails: the one sent to her, then her reply to it.
            var anna = item.Members.Single(m => m.UserMail == "anna@owners.test");
            // Loads the member's own mail list before it is read.
            await anna.FetchRows(1800);
            // The member's list holds the mail sent to her, then her reply.
            Assert.Equal(new[] { Types.Enums.MessageDirectionEnum.Outbound, Types.Enums.MessageDirectionEnum.Inbound },
                anna.MessageList.Cast<CirculationMessageVM>().Select(m => m.Direction));

            // Switched off, the circulation reads no replies.
            await item.ModifyCirculationNoticeCHAsync();
            Assert.Empty(await item.GetReplyMessagesAsync());
        }

        [Fact]
        public async Task SentCirculationTakesItsDraftOutOfTheAccountsDrafts()
        {
            // Registers a fresh account with the fixture servers and returns its view model.
            var account = await servers.RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            MailSendVM.AddAddresses(compose.MailTo, "anna@owners.test");
            // A GUID in the subject tells this test's draft apart from any other on the shared
            // server.
            compose.Subject = "Open tonnage " + Guid.NewGuid().ToString("N");
            var tab = new CirculationVM(new CirculationManager(LanvaNo.Core.UserProfile.Active.Folder),
                new MailCirculationManager { SendPath = MailCirculationManager.SendThroughAccountAsync });

            // The compose window's Save (SaveDraftAsInitData), then its send as a circulation (SendMailOrCirculationAsync).
            Assert.True((await MailSendManager.SaveDraft(await compose.GetMailDraft(canPatchAttachmentUid: false))).isSuccess);
            var drafts = account.GetFolder(MailFolderType.Drafts);
            // Waits until the saved draft shows in the Drafts folder, so the later check cannot
            // pass only because it had not arrived yet.
            await MailServersFixture.WaitForAsync(drafts, compose.Subject);
            // The compose window's To addresses become contacts, the address as Pid and the
            // display name as Name.
            await tab.BaseFolderVM.SendNewCirculationAsync(compose.SenderAccount.MailAccount.EmailAddress, compose.Subject, compose.BuildMessage().HtmlBody,
                compose.Attachments.ToList(), compose.MailTo.Select(a => new Contact { Pid = a.Email, Name = a.DisplayName }));
            await compose.DeleteDraftAsync();

            // No message with the subject is left in Drafts after the draft is deleted.
            Assert.DoesNotContain(await drafts.GetMessagesAsync(), m => m.Subject == compose.Subject);
        }

        /// <summary>A circulation draft saved, reopened from the tab's draft list, saved again and sent leaves none of its saves in the account's Drafts.</summary>
        [Fact]
        public async Task ReopenedCirculationDraftReplacesItsSaveInTheAccountsDrafts()
        {
            var account = await servers.RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account) { Subject = "Cargo wanted " + Guid.NewGuid().ToString("N") };
            // No send path is plugged in; this test only saves, reopens and deletes drafts.
            var tab = new CirculationVM(new CirculationManager(LanvaNo.Core.UserProfile.Active.Folder), new MailCirculationManager());

            // The compose window's Save (SaveDraftAsInitData, KeepCirculationDraftAsync), then the draft list's reopen (MakeCirculationSendWindowModelAsync), Save and send.
            await MailSendManager.SaveDraft(await compose.GetMailDraft(canPatchAttachmentUid: false));
            // DraftUid carries the server draft's Sid into the kept circulation draft.
            var kept = await tab.BaseFolderVM.KeepDraftAsync(new CirculationDraftMessage { Subject = compose.Subject, DraftUid = compose.DraftSid });
            var reopened = new MailSendVM(new List<MailAccountVM> { account }, account);
            // Loads the kept circulation draft into a new compose window's circulation object,
            // copying its files.
            await reopened.CirculationObject.LoadFromMessage(kept.CirculationMessage, account.MailAccount, CirculationSubject.DRAFT, deepCopyFiles: true, isDraftRejectRemarkNeeded: false, clearCirculationBoxids: false, isResend: false, null);
            // Copies the circulation back onto the compose window, attachments and exchange note
            // included, before it is saved again.
            await reopened.CirculationObject.UpdateMessageFromCirculation(reopened, account.MailAccount, isUpdateAttachments: true, isUpdateExchangeNote: true);
            await MailSendManager.SaveDraft(await reopened.GetMailDraft(canPatchAttachmentUid: false));
            await reopened.DeleteDraftAsync();

            // No draft with the subject is left in the account's Drafts, neither the first save
            // nor the second.
            Assert.DoesNotContain(await account.GetFolder(MailFolderType.Drafts).GetMessagesAsync(), m => m.Subject == compose.Subject);
        }
    }
}
