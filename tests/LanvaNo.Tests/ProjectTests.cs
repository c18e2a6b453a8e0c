/*
 * Drives the project tab through its view models as its controls and windows do, against the
 * fixture's test server. Each test signs in one or more new users, each with a profile of its own.
 * It builds projects, folders, mails, comments and shares, then checks the result by loading a new
 * ProjectVM or reading the server's answers. The signed-in user is global, so every step taken for
 * another user is preceded by SignInAs. The order of sign-ins decides whose data a call reads or
 * writes. The second class does the same with mails taken from real mail-server folders.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The project tab's jobs, through the project view models as its controls and windows call them.</summary>
    public class ProjectTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ProjectTests(ServerFixture server)
        {
            // The constructor makes no profile; each test gets one through SignInAsNewUser.
            this.server = server;
        }

        /// <summary>Signs in as a user of his own, with a profile of his own, and loads his project tab.</summary>
        private async Task<(string User, ProjectVM VM)> SignInAsNewUser()
        {
            // A random user name keeps tests from seeing each other's projects on the shared
            // server.
            var user = "broker-" + Guid.NewGuid().ToString("N");
            // The profile is renewed before signing in, so the user's project store starts empty.
            server.NewProfile();
            await server.AuthManager.SignInAsync(user, "secret");
            var vm = new ProjectVM();
            await vm.LoadAsync();
            return (user, vm);
        }

        /// <summary>
        /// Switches only the signed-in user. The active profile stays the last one made by
        /// SignInAsNewUser.
        /// </summary>
        private static Task SignInAs(string user) => new AuthManager().SignInAsync(user, "secret");

        /// <summary>
        /// The message id is built from the uid, so two mails with the same uid also share a
        /// message id.
        /// </summary>
        private static ProjectMail Mail(uint uid, string subject, string sender = "ops@owners.example") =>
            new ProjectMail { AccountId = "broker@example", FolderName = "INBOX", Uid = uid, MessageId = $"<{uid}@owners.example>", Subject = subject, Sender = sender, Date = new DateTime(2026, 12, 1) };

        /// <summary>
        /// With no folder given, the project is created in the tab's root folder.
        /// </summary>
        private static async Task<ProjectItemVM> NewProject(ProjectVM vm, string name, ProjectFolderVM folder = null) =>
            await (folder ?? vm.ProjectFolderVM).CreateNewItem(new ProjectItem(name, null));

        [Fact]
        public async Task NewProject_WithTwoMails_IsKeptInTheStore()
        {
            var (_, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Cape Iron Ore");

            var added = await vm.AddMailsAsync(project, new[] { Mail(1, "Capesize open Qingdao"), Mail(2, "Firm offer") });
            // Adding uid 2 a second time returns an empty list: a mail already in the project is
            // not added twice.
            var again = await vm.AddMailsAsync(project, new[] { Mail(2, "Firm offer") });

            Assert.Equal(2, added.Count);
            Assert.Empty(again);
            var reloaded = new ProjectVM();
            await reloaded.LoadAsync();
            var item = Assert.Single(reloaded.ProjectItemVMs);
            Assert.Equal("Cape Iron Ore", item.Name);
            // The reload keeps the mails in the order they were added, with their uids.
            Assert.Equal(new[] { "Capesize open Qingdao", "Firm offer" }, item.MessageList.Select(m => m.Title));
            Assert.Equal(new uint[] { 1, 2 }, item.MessageList.Select(m => m.Model.Uid));
        }

        [Fact]
        public async Task BlankProjectName_IsRefused()
        {
            var (_, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Grain");

            // A blank name is refused both on creation and on rename.
            await Assert.ThrowsAsync<InputInvalidException>(() => NewProject(vm, "  "));
            await Assert.ThrowsAsync<InputInvalidException>(() => vm.RenameAsync(project, ""));
            // The name is set on the item directly and then OwnerUpdateAsync is called, which
            // checks the same rule on the update path. The name is restored afterwards, and the
            // tab still holds one project named Grain.
            project.Item.Name = " ";
            await Assert.ThrowsAsync<InputInvalidException>(() => project.OwnerUpdateAsync(project.Item));
            project.Item.Name = "Grain";
            Assert.Equal("Grain", Assert.Single(vm.ProjectItemVMs).Name);
        }

        [Fact]
        public async Task Tree_FoldersAndProjectsAreRenamedMovedAndDeleted()
        {
            var (_, vm) = await SignInAsNewUser();
            var fixtures = vm.ProjectFolderVM.CreateFolder("Fixtures");
            var closed = fixtures.CreateFolder("Closed");
            var project = await NewProject(vm, "Coal", closed);

            await vm.RenameAsync(project, "Coal Newcastle");
            vm.Move(project, vm.ProjectFolderVM);
            // Moving a folder into its own subfolder is refused.
            Assert.Throws<InvalidOperationException>(() => vm.Move(fixtures, closed));
            // Deleting Fixtures also removes Closed beneath it. The project was moved to the root
            // first, so it survives.
            await vm.DeleteAsync(fixtures);

            var reloaded = new ProjectVM();
            await reloaded.LoadAsync();
            var item = Assert.IsType<ProjectItemVM>(Assert.Single(reloaded.ProjectFolderVM.Children));
            Assert.Equal("Coal Newcastle", item.Name);
            // The project is the root's only child, and no folders are left in the store.
            Assert.Empty(reloaded.Store.Folders);
        }

        [Fact]
        public async Task Comments_AreWrittenEditedThreadedAndMention()
        {
            var (owner, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Fertiliser");
            await vm.AddMailsAsync(project, new[] { Mail(7, "Urea cargo") });
            var share = vm.ProjectShareVM;
            share.Initialize(project);
            await share.ShareStart();
            var (partner, partnerVM) = await SignInAsNewUser();
            // The partner's sign-in left the partner signed in, so the owner signs in again before
            // inviting.
            await SignInAs(owner);
            await share.Invite(new() { partner });
            // The partner accepts the share so that the comments below reach him.
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            await partnerVM.ShareAgent.AcceptShare(Assert.Single(partnerVM.ProjectItemVMs));
            await SignInAs(owner);

            // The comment has its alarm on and is linked to the project's first mail. The mention
            // is written as @ followed by the user id inside the HTML.
            var first = await ProjectAPIHelper.CreateProjectCommentAsync(project, new ProjectComment { CommentText = $"<p>@{partner} please check</p>", UseAlarm = true },
                new() { new ProjectCommentMessageRelation { ProjectMessageId = project.MessageList[0].Model.ProjectMessageId } });
            first.Comment.CommentText = $"<p>@{partner} checked the urea terms</p>";
            // The edit is made on the returned comment and sent by the owner, who wrote it.
            await ProjectAPIHelper.UpdateProjectCommentAsync(project, first.Comment, null, null);
            await SignInAs(partner);
            var received = Assert.Single(partnerVM.ProjectItemVMs);
            // The partner's view model already holds the accepted project, so only its comments
            // are loaded.
            await received.LoadCommentsAsync();
            var unread = Assert.Single(received.CommentList);
            // A new comment arrives unread for the partner and still carries its alarm.
            Assert.Equal((false, true), (unread.Comment.IsRead, unread.Comment.UseAlarm));
            await unread.MarkAsReadAsync();
            // Marking the comment read and confirming the alarm are separate calls. After both and
            // a reload, it is read and the alarm is off.
            await unread.ConfirmAlarmAsync();
            await received.LoadCommentsAsync();
            Assert.Equal((true, false), (received.CommentList[0].Comment.IsRead, received.CommentList[0].Comment.UseAlarm));
            // The reply is posted from the partner's project item but under the owner's comment
            // id.
            await ProjectAPIHelper.CreateProjectCommentAsync(received, new ProjectComment { CommentText = "Agreed", ParentId = first.Id }, null);
            var notMine = (await ProjectAPIHelper.GetProjectCommentsAsync(received)).First(c => c.ID == first.Id);
            notMine.CommentText = "changed";
            // The partner may not edit the owner's comment, and the server refuses it.
            await Assert.ThrowsAsync<WebClientException>(() => ProjectAPIHelper.UpdateProjectCommentAsync(received, notMine, null, null));

            await SignInAs(owner);
            await project.LoadCommentsAsync();
            var thread = Assert.Single(project.CommentList);
            // PlainText drops the HTML, and the edited text is what the owner sees.
            Assert.Equal($"@{partner} checked the urea terms", thread.Comment.PlainText);
            Assert.Equal(partner, Assert.Single(thread.Comment.Mentions).Id);
            Assert.Equal("Urea cargo", Assert.Single(thread.RelatedMessageList).Title);
            var reply = Assert.Single(thread.Replies);
            Assert.Equal(partner, reply.Comment.WriterId);
            // The reply was written by the partner, so the owner cannot edit it.
            Assert.False(reply.CanEdit);

            // A reply to a reply goes under it, and the searches find it there.
            var answer = await ProjectAPIHelper.CreateProjectCommentAsync(project, new ProjectComment { CommentText = "Noted", ParentId = reply.Id }, null);
            // The answer is attached under the reply in memory as the same object.
            Assert.Same(answer, Assert.Single(reply.Replies));
            project.ProjectWorkCommentVM.SearchKeyword = "noted";
            // The comment search matches "noted" against "Noted", so case does not matter.
            await project.SearchComments();
            Assert.Equal(answer.Id, Assert.Single(project.SearchedCommentVMs).Id);
            // The tab-wide search with a comment filter finds the same answer.
            await vm.Search.SearchAsync(new[] { new ProjectFilter { FilterType = ProjectFilterType.Comment, Keyword = "noted" } });
            Assert.Equal(answer.Id, Assert.Single(vm.Search.SearchCommentList).Id);
        }

        [Fact]
        public async Task LabelsOfProjectMails_AreKeptInTheStore()
        {
            var (_, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Sugar");
            await vm.AddMailsAsync(project, new[] { Mail(5, "Sugar Santos") });
            var label = new Types.Mail.MailLabel { Id = "urgent", Name = "Urgent" };
            Types.Mail.MailStore.Active.Labels.Add(label);

            // The label was added to the mail store first and is then set on the project's mail.
            MessageLabels.Set(project.MessageList[0], label, true);

            var reloaded = new ProjectVM();
            await reloaded.LoadAsync();
            // A new ProjectVM reads the label back and shows it by name.
            Assert.Equal("Urgent", Assert.Single(Assert.Single(reloaded.ProjectItemVMs).MessageList[0].Labels).Name);
        }

        [Fact]
        public async Task SharedProject_IsSeenAcceptedAndUnsharedByTheSecondUser()
        {
            var (owner, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Bauxite Kamsar");
            await vm.AddMailsAsync(project, new[] { Mail(1, "Bauxite stem"), Mail(2, "Laycan" ) });
            var share = vm.ProjectShareVM;
            share.Initialize(project);
            await share.ShareStart();
            var (partner, partnerVM) = await SignInAsNewUser();
            // The partner has not been invited yet and sees no projects.
            Assert.Empty(partnerVM.ProjectItemVMs);

            await SignInAs(owner);
            await share.Invite(new() { partner });
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            var offered = Assert.Single(partnerVM.ProjectItemVMs);
            Assert.Equal(SharingStatus.Invited, offered.Item.Sharing);
            // Before acceptance, an invited project shows no mails, and the server refuses its
            // comments.
            Assert.Empty(offered.MessageList);
            await Assert.ThrowsAsync<WebClientException>(() => ProjectAPIHelper.GetProjectCommentsAsync(offered));
            await partnerVM.ShareAgent.AcceptShare(offered);
            Assert.Equal(SharingStatus.Receiver, offered.Item.Sharing);
            Assert.Equal(new[] { "Bauxite stem", "Laycan" }, offered.MessageList.Select(m => m.Title));
            // The partner marks a mail seen, which records the activity the owner reads below.
            await offered.MessageList[1].SetSeenAsync(true);

            await SignInAs(owner);
            // Sharing started by the owner leaves his project in the Sender state.
            Assert.Equal(SharingStatus.Sender, project.Item.Sharing);
            await share.Refresh();
            Assert.Equal(ProjectSharedUser.State.Active, share.SharedUsers.Single(u => u.Id == partner).UserState);
            var activity = Assert.Single(await project.MessageList[1].GetProjectMessageActivitiesAsync());
            // The activity holds the partner's id and the action Read.
            Assert.Equal((partner, "Read"), (activity.UserId, activity.Action));
            project.Item.Name = "Bauxite Boke";
            // Setting an actual end time makes the project count as completed, which its tag
            // shows.
            project.Item.RealEndDateTime = DateTime.Now;
            await project.OwnerUpdateAsync(project.Item);
            Assert.Equal(ProjectItemVM.CompletedTag, project.Tag);
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            // The partner sees the rename once the shared projects are reloaded.
            Assert.Equal("Bauxite Boke", Assert.Single(partnerVM.ProjectItemVMs).Name);

            await SignInAs(owner);
            // UnshareRange with true sets ShareEndMessage for the removed user, whose state
            // becomes Cancel.
            await share.UnshareRange(new() { partner }, true);
            Assert.Equal((true, ProjectSharedUser.State.Cancel), share.SharedUsers.Where(u => u.Id == partner).Select(u => (u.ShareEndMessage, u.UserState)).Single());

            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            // Once unshared, the project is gone from the partner's list.
            Assert.Empty(partnerVM.ProjectItemVMs);
        }

        /// <summary>Only the invited user accepts or refuses a shared project, and only a user it is shared with leaves it: its owner is refused and keeps it.</summary>
        [Fact]
        public async Task ShareAnswers_AreTheInvitedUsersOnly()
        {
            var (owner, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Clinker");
            var share = vm.ProjectShareVM;
            share.Initialize(project);
            // The owner cannot accept his own project, neither before nor after sharing starts.
            await Assert.ThrowsAsync<WebClientException>(() => share.AcceptShare(project));
            await share.ShareStart();
            await Assert.ThrowsAsync<WebClientException>(() => share.AcceptShare(project));
            await Assert.ThrowsAsync<WebClientException>(() => share.RejectShare());
            await Assert.ThrowsAsync<WebClientException>(() => share.LeaveShare());
            // After these refusals the owner's project is unchanged: it is still Sender and still
            // the only item in the tab.
            Assert.Equal((SharingStatus.Sender, project), (project.Item.Sharing, Assert.Single(vm.ProjectItemVMs)));
            await share.Refresh();
            // Before anyone is invited, the only shared user is the owner himself.
            Assert.Equal(owner, Assert.Single(share.SharedUsers).Id);

            var (partner, partnerVM) = await SignInAsNewUser();
            await SignInAs(owner);
            await share.Invite(new() { partner });
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            var offered = Assert.Single(partnerVM.ProjectItemVMs);
            // Accepting the share swaps IsInvited and IsReceived.
            Assert.Equal((true, false), (offered.IsInvited, offered.IsReceived));
            await partnerVM.ShareAgent.AcceptShare(offered);
            Assert.Equal((false, true), (offered.IsInvited, offered.IsReceived));
            partnerVM.ShareAgent.Initialize(offered);
            // Once accepted, the share can no longer be rejected.
            await Assert.ThrowsAsync<WebClientException>(() => partnerVM.ShareAgent.RejectShare());
        }

        /// <summary>A project shared with the user is not his to rename; deleting one, accepted or only offered, lasts past the next load.</summary>
        [Fact]
        public async Task ProjectsSharedWithTheUser_AreNotRenamed_AndStayDeleted()
        {
            var (owner, vm) = await SignInAsNewUser();
            var (partner, partnerVM) = await SignInAsNewUser();
            await SignInAs(owner);
            foreach (var name in new[] { "Accepted", "Offered" })
            {
                // ProjectShareVM is initialised on each new project before it is shared, and both
                // projects are offered to the same partner.
                vm.ProjectShareVM.Initialize(await NewProject(vm, name));
                await vm.ProjectShareVM.ShareStart();
                await vm.ProjectShareVM.Invite(new() { partner });
            }
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            var accepted = partnerVM.ProjectItemVMs.Single(p => p.Name == "Accepted");
            // Only one of the two is accepted; the other stays an offer.
            await partnerVM.ShareAgent.AcceptShare(accepted);

            // The receiver of an accepted shared project cannot rename it.
            await Assert.ThrowsAsync<InputInvalidException>(() => partnerVM.RenameAsync(accepted, "Mine"));
            // ToList takes a copy first, so the loop does not walk a collection that each deletion
            // changes.
            foreach (var project in partnerVM.ProjectItemVMs.ToList())
                await partnerVM.DeleteAsync(project);
            await partnerVM.LoadSharedAsync();

            // Neither the accepted nor the offered project comes back after the reload.
            Assert.Empty(partnerVM.ProjectItemVMs);
        }

        [Fact]
        public async Task SharedProject_HandedOverToAnActiveUser_IsHisOwn()
        {
            var (owner, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Coal Richards Bay");
            var share = vm.ProjectShareVM;
            share.Initialize(project);
            await share.ShareStart();
            var (partner, partnerVM) = await SignInAsNewUser();
            await SignInAs(owner);
            await share.Invite(new() { partner });
            await share.Refresh();
            // Handing the project over to a user who has only been invited is refused.
            await Assert.ThrowsAsync<WebClientException>(() => share.ChangeSharedUserState(share.SharedUsers.Single(u => u.Id == partner)));
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            await partnerVM.ShareAgent.AcceptShare(Assert.Single(partnerVM.ProjectItemVMs));

            await SignInAs(owner);
            await share.Refresh();
            // After the partner accepts, the hand-over goes through, but only as an offer: the
            // owner still keeps the project in his store.
            await share.ChangeSharedUserState(share.SharedUsers.Single(u => u.Id == partner));
            Assert.Single(vm.Store.Projects);

            // The owner's offer, shown to the heir: he refuses it once (it is then gone), then accepts a new one.
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            var heirShare = partnerVM.ShareAgent;
            heirShare.Initialize(Assert.Single(partnerVM.ProjectItemVMs));
            Assert.True(heirShare.ProjectItemVM.IsOwnerOffered);
            // Rejecting clears IsOwnerOffered, and the offer is gone, so accepting it right after
            // is refused.
            await heirShare.AutoRejectChangingProjectOwner();
            Assert.False(heirShare.ProjectItemVM.IsOwnerOffered);
            await Assert.ThrowsAsync<WebClientException>(() => heirShare.AutoAcceptChangingProjectOwner());
            await SignInAs(owner);
            // The owner makes the offer again, and this time the heir accepts it.
            await share.ChangeSharedUserState(share.SharedUsers.Single(u => u.Id == partner));
            await SignInAs(partner);
            await heirShare.AutoAcceptChangingProjectOwner();
            var own = Assert.Single(partnerVM.ProjectItemVMs);
            // The heir can now edit the project and keeps it in his own store under its original
            // name.
            Assert.True(own.CanEdit);
            Assert.Equal("Coal Richards Bay", Assert.Single(partnerVM.Store.Projects).Name);

            await SignInAs(owner);
            await vm.LoadSharedAsync();
            var received = Assert.Single(vm.ProjectItemVMs);
            // The former owner now holds the project as a receiver, with the heir as its owner,
            // and no longer has it in his store.
            Assert.Equal((partner, SharingStatus.Receiver), (received.Item.OwnerId, received.Item.Sharing));
            Assert.Empty(vm.Store.Projects);
        }

        [Fact]
        public async Task Search_FindsProjectsByNameMailAndComment()
        {
            var (_, vm) = await SignInAsNewUser();
            var grain = await NewProject(vm, "Grain Santos");
            var coal = await NewProject(vm, "Coal");
            // The second project can be matched only through its mail's sender, not through its
            // name.
            await vm.AddMailsAsync(coal, new[] { Mail(3, "Panamax open", "chartering@santos.example") });
            await ProjectAPIHelper.CreateProjectCommentAsync(grain, new ProjectComment { CommentText = "<b>Demurrage</b> agreed" }, null);

            await vm.Search.SearchAsync("SANTOS");
            // A plain keyword search ignores case and matches both project names and mail senders,
            // here in the order the projects were created.
            Assert.Equal(new[] { grain, coal }, vm.Search.SearchResultList);
            Assert.Equal("Panamax open", Assert.Single(vm.Search.SearchMailList).Title);
            await vm.Search.SearchAsync(new[] { new ProjectFilter { FilterType = ProjectFilterType.ProjectName, Keyword = "santos" } });
            // A project-name filter leaves out the project that matched only through its mail.
            Assert.Equal(grain, Assert.Single(vm.Search.SearchResultList));
            await vm.Search.SearchAsync("demurrage");
            // A word found only in a comment returns no projects, only a comment result that
            // points to its project. The bold tag inside the comment does not stop the match.
            Assert.Empty(vm.Search.SearchResultList);
            Assert.Equal(grain, Assert.Single(vm.Search.SearchCommentList).ItemVM);
            await vm.Search.SearchAsync(" ");
            // A blank keyword leaves search mode off.
            Assert.False(vm.Search.IsSearch);
        }

        [Fact]
        public async Task Backup_OfAReceivedProject_KeepsItAsTheUsersOwn()
        {
            var (owner, vm) = await SignInAsNewUser();
            var project = await NewProject(vm, "Steel coils");
            await vm.AddMailsAsync(project, new[] { Mail(4, "Coils Antwerp") });
            await ProjectAPIHelper.CreateProjectCommentAsync(project, new ProjectComment { CommentText = "Owners' terms" }, null);
            vm.ProjectShareVM.Initialize(project);
            await vm.ProjectShareVM.ShareStart();
            var (partner, partnerVM) = await SignInAsNewUser();
            await SignInAs(owner);
            await vm.ProjectShareVM.Invite(new() { partner });
            await SignInAs(partner);
            await partnerVM.LoadSharedAsync();
            var received = Assert.Single(partnerVM.ProjectItemVMs);
            await partnerVM.ShareAgent.AcceptShare(received);
            // The received project is made the selected one, so the check below can show that the
            // backup clears the selection.
            partnerVM.ProjectItemVM = received;

            var backup = new ProjectBackupVM(received);
            // The backup runs to the end before the assertions read its progress and file.
            await backup.ExecuteAsync();

            // A finished backup reports 100 and is no longer executing.
            Assert.Equal(100, backup.Progress);
            Assert.False(backup.Executing);
            Assert.Contains("Owners' terms", File.ReadAllText(backup.BackupPath));
            // The backup turns the received item Personal and adds a separate item, the user's own
            // copy, with the same name and mail.
            Assert.Equal(SharingStatus.Personal, received.Item.Sharing);
            Assert.Null(partnerVM.ProjectItemVM);
            var own = Assert.Single(partnerVM.ProjectItemVMs);
            Assert.NotSame(received, own);
            Assert.Equal(("Steel coils", "Coils Antwerp"), (own.Name, Assert.Single(own.MessageList).Title));
            await partnerVM.LoadSharedAsync();
            // Reloading the shared projects still lists only the user's own copy.
            Assert.Single(partnerVM.ProjectItemVMs);
        }

        /// <summary>The copy window: project mails copied (they stay where they were too) or moved, a circulation's mails kept one per member.</summary>
        [Fact]
        public async Task CopyToProject_CopiesOrMovesMailsAndKeepsCirculationMails()
        {
            var (_, vm) = await SignInAsNewUser();
            var source = await NewProject(vm, "Cape Iron Ore");
            var target = await NewProject(vm, "Grain");
            await vm.AddMailsAsync(source, new[] { Mail(1, "Capesize open Qingdao"), Mail(2, "Firm offer") });

            // The third argument true copies the first mail and false moves the second; the
            // fourth, false, leaves the attachments out.
            await vm.MoveMessagesToFolderAsync(target, source.MessageList.Take(1).ToList(), true, false);
            await vm.MoveMessagesToFolderAsync(target, source.MessageList.Skip(1).ToList(), false, false);
            var circulation = new Types.Circulation.Circulation { Id = 7, From = "broker@example", Subject = "Open tonnage" };
            // Each recipient's send data yields its own message, so the circulation's subject
            // appears once for each of the two members.
            await vm.AddCirculationMessagesAsync(target, new[] { "a@owners.example", "b@owners.example" }
                .Select(to => new ViewModel.Circulation.CirculationMessageVM(circulation, new Types.Circulation.CirculationSendData { Email = to, Round = 1 })), false);

            Assert.Equal(new[] { "Capesize open Qingdao" }, source.MessageList.Select(m => m.Title));
            // The target holds the copied mail, then the moved one, then one circulation mail per
            // member; the source keeps only the copied one.
            Assert.Equal(new[] { "Capesize open Qingdao", "Firm offer", "Open tonnage", "Open tonnage" }, target.MessageList.Select(m => m.Title));
        }
    }
}

namespace LanvaNo.Tests
{
    using LanvaNo.Core;
    using LanvaNo.ViewModel.Mail;
    using MimeKit;
    using System.Collections.Generic;

    /// <summary>Mails of an account put into a project as the new project and copy windows do.</summary>
    public class ProjectMailTests : IClassFixture<MailServersFixture>, IClassFixture<ServerFixture>
    {
        private readonly MailServersFixture servers;
        private readonly ServerFixture server;

        /// <summary>
        /// Each test starts on a new profile from the mail fixture.
        /// </summary>
        public ProjectMailTests(MailServersFixture servers, ServerFixture server)
        {
            this.servers = servers;
            this.server = server;
            servers.NewProfile();
            // The mail fixture makes the profile, so its server host is pointed at the project
            // server's fixture.
            UserProfile.Active.ServerHost = server.Host;
        }

        /// <summary>A new folder of a new account on Dovecot with the mails (each with a Q88 attached), and a signed-in user's project tab.</summary>
        private async Task<(Types.Mail.MailAccount Account, MailFolderVM Folder, ProjectVM VM)> FolderWithMails(params string[] subjects)
        {
            var account = new Types.Mail.MailAccount();
            servers.FillIn(account);
            // The account's details come from the fixture, and it is registered through the mail
            // view model on the new profile.
            var accountVM = await new MailVM().AddAccountAndApplyMmaAsync(account);
            // A random folder name keeps runs apart on the shared mail server.
            var folder = await accountVM.CreateFolderAsync("P" + Guid.NewGuid().ToString("N"));
            foreach (var subject in subjects)
            {
                var body = new BodyBuilder { TextBody = "Open 20 Dec" };
                // Each mail carries a three-byte attachment, which the tests count to see whether
                // attachments were kept.
                body.Attachments.Add("q88.pdf", new byte[] { 1, 2, 3 });
                var mail = new MimeMessage { Subject = subject, Body = body.ToMessageBody() };
                mail.From.Add(MailboxAddress.Parse("owner@ship.test"));
                // The mails are appended unread, so the tests start from mails that no one has
                // opened.
                await MailService.Instance.AppendAsync(account, folder.FullName, mail, read: false);
            }
            // A new random user signs in after the mails are in place, and the returned project
            // tab is his.
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            var vm = new ProjectVM();
            await vm.LoadAsync();
            return (account, folder, vm);
        }

        [Fact]
        public async Task MailsOfAFolder_AddedToAProject_FindTheirMessagesAgain()
        {
            var (account, folder, vm) = await FolderWithMails("Capesize open Qingdao", "Firm offer");
            var messages = await folder.GetMessagesAsync();
            var project = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Cape Iron Ore", null));

            // With both flags false, the mails are copied without attachments. Adding the first
            // mail again still leaves two, not three.
            await MailMessageSaveHelper.MoveOrCopyToProject(null, project, messages, false, false);
            await MailMessageSaveHelper.MoveOrCopyToProject(null, project, messages.Take(1), false, false);

            Assert.Equal(2, project.MessageList.Count);
            foreach (var kept in project.MessageList.Select(m => m.Model))
            {
                // Each project mail's Uid is matched to the folder message whose Sid is the same
                // number written as text.
                var message = messages.Single(m => m.Sid == kept.Uid.ToString());
                Assert.Equal((account.Sid, folder.FullName, message.Subject, "owner@ship.test"), (kept.AccountId, kept.FolderName, kept.Subject, kept.Sender));
            }
            // Copying leaves both mails in the folder.
            Assert.Equal(2, (await folder.GetMessagesAsync()).Count);
            var projectMail = project.MessageList.First();
            await projectMail.LoadMailBody(false);
            // The body loaded for the project mail is the mail's text body, read back through
            // Html.
            Assert.Equal((projectMail.Model.Subject, "Open 20 Dec"), (projectMail.MailBody.Subject, projectMail.MailBody.Html.Trim()));
        }

        /// <summary>The project keeps its copy of the mail, with its attachments or without; a move takes the mail out of its folder.</summary>
        [Fact]
        public async Task MailsMovedIntoAProject_LeaveTheirFolder_AndKeepTheAttachmentsAsChosen()
        {
            var (_, folder, vm) = await FolderWithMails("Q88 Ocean Star");
            var withFiles = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Copied", null));
            var withoutFiles = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Moved", null));

            // The fourth argument chooses move and the fifth keeps attachments. The first call
            // copies with the file and the second moves without it, which empties the folder.
            await MailMessageSaveHelper.MoveOrCopyToProject(null, withFiles, await folder.GetMessagesAsync(), false, true);
            await MailMessageSaveHelper.MoveOrCopyToProject(null, withoutFiles, await folder.GetMessagesAsync(), true, false);

            Assert.Empty(await folder.GetMessagesAsync());
            foreach (var (project, files) in new[] { (withFiles, 1), (withoutFiles, 0) })
            {
                var kept = Assert.Single(project.MessageList);
                await kept.LoadMailBody(false);
                Assert.Equal(("Open 20 Dec", files), (kept.MailBody.Html.Trim(), kept.MailBody.Attachments.Count));
            }
        }

        /// <summary>The copy window between projects: the target keeps the mail's attachments or not, as chosen; the source keeps its own.</summary>
        [Fact]
        public async Task ProjectMailsCopiedToAnotherProject_KeepTheAttachmentsAsChosen()
        {
            var (_, folder, vm) = await FolderWithMails("Q88 Ocean Star");
            var source = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Ocean Star", null));
            var withFiles = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Copied", null));
            var withoutFiles = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Without files", null));
            await MailMessageSaveHelper.MoveOrCopyToProject(null, source, await folder.GetMessagesAsync(), false, true);

            // Both copies come from the same source mail, and the source keeps its attachment
            // either way.
            await vm.MoveMessagesToFolderAsync(withFiles, source.MessageList.ToList(), true, true);
            await vm.MoveMessagesToFolderAsync(withoutFiles, source.MessageList.ToList(), true, false);

            foreach (var (project, files) in new[] { (source, 1), (withFiles, 1), (withoutFiles, 0) })
            {
                var kept = Assert.Single(project.MessageList);
                await kept.LoadMailBody(false);
                Assert.Equal(("Open 20 Dec", files), (kept.MailBody.Html.Trim(), kept.MailBody.Attachments.Count));
            }
        }

        /// <summary>A folder's mail in a shared project, accepted by a user of a new profile, with no account of the mail's, who has not opened it.</summary>
        private async Task<(ProjectVM VM, ProjectItemVM Received)> ReceivedByPartner()
        {
            var (_, folder, vm) = await FolderWithMails("Q88 Ocean Star");
            var project = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Ocean Star", null));
            await MailMessageSaveHelper.MoveOrCopyToProject(null, project, await folder.GetMessagesAsync(), false, true);
            vm.ProjectShareVM.Initialize(project);
            await vm.ProjectShareVM.ShareStart();
            await ProjectTask.PostSyncAdd(project, ProjectTask.ProjectSyncType.Share);
            var partner = "broker-" + Guid.NewGuid().ToString("N");
            await vm.ProjectShareVM.Invite(new() { partner });
            // The partner gets a new profile, so he has no account of the mail's and has never
            // opened it.
            server.NewProfile();
            await server.AuthManager.SignInAsync(partner, "secret");
            var partnerVM = new ProjectVM();
            await partnerVM.LoadAsync();
            // LoadAsync alone already lists the invited project for him, and it is accepted at
            // once.
            await partnerVM.ShareAgent.AcceptShare(Assert.Single(partnerVM.ProjectItemVMs));
            return (partnerVM, Assert.Single(partnerVM.ProjectItemVMs));
        }

        /// <summary>A user of a shared project, with no account of the mail's, reads it (its Q88 too), replies to it and forwards it.</summary>
        [Fact]
        public async Task MailOfASharedProject_IsReadRepliedToAndForwardedByItsUser()
        {
            var (_, received) = await ReceivedByPartner();

            var mail = Assert.Single(received.MessageList);
            await mail.LoadMailBody(false);
            // With no mail accounts given, the reply and the forward are built from the project's
            // copy of the mail alone.
            var reply = new MailSendVM(new List<MailAccountVM>(), null);
            await reply.Reply(mail, true);
            var forward = new MailSendVM(new List<MailAccountVM>(), null);
            await forward.Forward(mail);

            Assert.Equal(("Open 20 Dec", "q88.pdf"), (mail.MailBody.Html.Trim(), Assert.Single(mail.MailBody.Attachments).Name));
            // The reply goes to the mail's sender with RE: before the subject. The forward takes
            // FW: and carries the attachment.
            Assert.Equal(("owner@ship.test", "RE: Q88 Ocean Star"), (Assert.Single(reply.MailTo).Email, reply.Subject));
            Assert.Contains("Open 20 Dec", reply.ReferenceHtml);
            Assert.Equal(("FW: Q88 Ocean Star", "q88.pdf"), (forward.Subject, Path.GetFileName(Assert.Single(forward.Attachments))));
        }

        /// <summary>The unopened mail of a received project, copied into the user's own project, keeps its body.</summary>
        [Fact]
        public async Task UnopenedMailOfAReceivedProject_CopiedToOwnProject_KeepsItsBody()
        {
            var (partnerVM, received) = await ReceivedByPartner();
            var own = await partnerVM.ProjectFolderVM.CreateNewItem(new ProjectItem("Mine", null));

            // The mail is copied without attachments, and its body must still come across although
            // the partner never loaded it.
            await partnerVM.MoveMessagesToFolderAsync(own, received.MessageList.ToList(), true, false);

            var mail = Assert.Single(own.MessageList);
            await mail.LoadMailBody(false);
            Assert.Equal("Open 20 Dec", mail.MailBody.Html.Trim());
        }

        /// <summary>A backup of a received project keeps its unopened mail's body in the user's own copy.</summary>
        [Fact]
        public async Task BackupOfAReceivedProject_KeepsItsUnopenedMailsBody()
        {
            var (partnerVM, received) = await ReceivedByPartner();

            // The backup's copy of the project has to keep the body of a mail the partner never
            // opened.
            await new ProjectBackupVM(received).ExecuteAsync();

            var mail = Assert.Single(Assert.Single(partnerVM.ProjectItemVMs).MessageList);
            await mail.LoadMailBody(false);
            Assert.Equal("Open 20 Dec", mail.MailBody.Html.Trim());
        }
    }
}
