/*
 * Checks ProjectVM.SelectProject, which takes a project id as text. An unknown id returns false
 * and leaves the search showing. A known id, even for a project inside a folder, becomes
 * ProjectItemVM and swaps the search view for the project view.
 */
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The projects tab's view: what the main window's OpenProjectAsync asks of ProjectVM.</summary>
    public class ProjectTabTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ProjectTabTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task SelectProject_ById_ShowsItInPlaceOfTheSearch()
        {
            server.NewProfile();
            await server.AuthManager.SignInAsync("broker-" + System.Guid.NewGuid().ToString("N"), "secret");
            var vm = new ProjectVM();
            await vm.LoadAsync();
            // The project sits in a folder and has the id 42, so the lookup has to reach below the
            // top level.
            var project = await vm.ProjectFolderVM.CreateFolder("Coal").CreateNewItem(new ProjectItem("Cape Iron Ore", null) { ProjectItemId = "42" });
            // Starting on the search menu makes the swap of views visible.
            vm.SelectedMenu = vm.Search;

            Assert.False(vm.SelectProject(7.ToString()));
            Assert.True(vm.IsSearchShown);
            Assert.True(vm.SelectProject(42.ToString()));
            Assert.Same(project, vm.ProjectItemVM);
            Assert.True(vm.IsProjectShown);
            Assert.False(vm.IsSearchShown);
        }
    }
}
