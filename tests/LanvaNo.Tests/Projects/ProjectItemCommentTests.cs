/*
 * Drives the project screen's quick comment through ProjectVM. An empty box posts nothing, typed
 * text is posted and the box is cleared, and a keyword search finds one comment. Deleting that
 * comment removes it from the search results and from the list reloaded from the server.
 */
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using System;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests.Projects
{
    /// <summary>The project screen's quick comment and comment search, through the project's view model as the control calls it.</summary>
    public class ProjectItemCommentTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ProjectItemCommentTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task QuickComment_IsWrittenFoundByItsTextAndDeleted()
        {
            server.NewProfile();
            await server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret");
            var vm = new ProjectVM();
            await vm.LoadAsync();
            var project = await vm.ProjectFolderVM.CreateNewItem(new ProjectItem("Grain", null));

            // SimpleContent has not been set yet, so nothing is posted and false comes back.
            Assert.False(await project.CreateSimpleComment());
            // The spaces around this text are expected to be trimmed, while the angle brackets are
            // kept as written.
            project.ProjectWorkCommentVM.SimpleContent = " Laycan 5-10 Jan <firm> ";
            Assert.True(await project.CreateSimpleComment());
            project.ProjectWorkCommentVM.SimpleContent = "Owners want 2.5% address";
            await project.CreateSimpleComment();
            // An upper-case keyword against mixed-case text: the single hit shows the search
            // ignores case and skips the other comment.
            project.ProjectWorkCommentVM.SearchKeyword = "LAYCAN";
            await project.SearchComments();

            // Each successful post empties the box.
            Assert.Null(project.ProjectWorkCommentVM.SimpleContent);
            var found = Assert.Single(project.SearchedCommentVMs);
            Assert.Equal("Laycan 5-10 Jan <firm>", found.Comment.PlainText);
            await project.DeleteComment(found);
            Assert.Empty(project.SearchedCommentVMs);
            // Reloading from the server makes the check cover the store, not only the view model's
            // list.
            await project.LoadCommentsAsync();
            Assert.Equal("Owners want 2.5% address", Assert.Single(project.CommentList).Comment.PlainText);
        }
    }
}
