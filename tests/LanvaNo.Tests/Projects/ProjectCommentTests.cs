/*
 * Checks that a reply written on the comment page keeps its attached file on the server and hangs
 * under its parent comment. A broker with a unique name signs in on the shared server, makes a
 * project through ProjectVM and posts one top-level comment. CommentBrowserVM is then driven in
 * the page's order: make a draft, attach, build the reply, save it, clear the draft. The result is
 * read back both from the server and from the project's own list.
 */
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.CommentBrowserVM;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The comment page's jobs, through its view model as CommentBrowserControl calls it.</summary>
    public class ProjectCommentTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test in this class through xUnit's IClassFixture, so each test starts
        /// its own profile on it.
        /// </summary>
        private readonly ServerFixture server;

        public ProjectCommentTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task Reply_WithAFile_IsKeptWithItsAttachment()
        {
            // A new profile and a sign-in name made unique by a GUID keep this test's projects
            // apart from other tests on the same server.
            server.NewProfile();
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            var vm = new ProjectVM();
            await vm.LoadAsync();
            var project = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Sugar Santos", null));
            var first = await ProjectAPIHelper.CreateProjectCommentAsync(project, new ProjectComment { CommentText = "Laycan?" }, null);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "Laycan 10-15 Jan");

            var page = new CommentBrowserVM { CommentVM = first };
            // The draft's DraftID links the attachment, the reply and the clearing, so every later
            // call must pass it.
            var draft = (await page.CreateReplyDraftAsync(first)).Value;
            page.AddAttachment(draft, new[] { file });
            var reply = page.CreateReply(draft.DraftID, "<p>See the file</p>").Value;
            await page.SaveReplyAsync(draft.DraftID, reply);
            page.ClearDraft(draft.DraftID);

            // Single both finds the reply by its ParentId and proves only one reply was stored.
            var kept = (await ProjectAPIHelper.GetProjectCommentsAsync(project)).Single(c => c.ParentId == first.Id);
            var attachment = Assert.Single(kept.Attachments);
            Assert.Equal((Path.GetFileName(file), "Laycan 10-15 Jan"), (attachment.Name, System.Text.Encoding.UTF8.GetString(attachment.Data)));
            // The project's local CommentList must show the reply nested under its one top-level
            // comment as well.
            Assert.Equal(first.Id, Assert.Single(Assert.Single(project.CommentList).Replies).ParentId);
            Assert.Null(page.Draft);
        }
    }
}
