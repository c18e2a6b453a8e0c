/*
 * Drives the account tree's folder jobs against the local mail server. The jobs are: dropping a
 * folder with its subfolder under another, renaming it in place, keeping favourites and rule
 * targets on a moved or renamed folder, and dropping the selection when the shown folder is
 * deleted. It also checks how folders are created and ordered. Every test works on top-level
 * folders with a random suffix so runs do not collide. Paths are joined with '/' as the assertions
 * expect.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using System;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The account tree's folder jobs through the view models it calls, against the mail servers of this machine.</summary>
    public class MailTreeTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailTreeTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        [Fact]
        public async Task FolderDroppedOnAnotherMovesUnderItAndRenamesInPlace()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            var accountVM = await new MailVM().AddAccountAndApplyMmaAsync(account);
            // Six characters of a GUID keep the folder names short but distinct per run.
            var name = "Tree" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var target = await accountVM.CreateFolderAsync(name + "A");
            var dragged = await accountVM.CreateFolderAsync(name + "B");
            await dragged.CreateFolderAsync("Sub");

            // Both folders are fetched by path and moved through the view model, as a drop on the
            // tree would do.
            await accountVM.GetMailFolderByPath(name + "B").MoveToAsync(accountVM.GetMailFolderByPath(name + "A"));

            // The old top-level path is gone, and the folder now sits under A with its Sub still
            // below it.
            Assert.Null(accountVM.GetMailFolderByPath(name + "B"));
            var moved = accountVM.GetMailFolderByPath(name + "A/" + name + "B");
            Assert.NotNull(accountVM.GetMailFolderByPath(name + "A/" + name + "B/Sub"));

            // The in-place rename of a folder under another: the tree compares the folder's own name.
            moved.SetName(name + "C");
            Assert.NotEqual(moved.Folder.Name, moved.GetName());
            await moved.RenameMailFolderAsync(moved.GetName());
            Assert.Equal(name + "A/" + name + "C", moved.FullName);
            // After the rename, the full path has changed and the shown and stored names agree
            // again.
            Assert.Equal(moved.Folder.Name, moved.GetName());
        }

        [Fact]
        public async Task FavouritesAndRulesFollowAFolderThatIsMovedOrRenamed()
        {
            var account = await servers.RegisterAsync();
            var name = "Keys" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var target = await account.CreateFolderAsync(name + "A");
            var dragged = await account.CreateFolderAsync(name + "B");
            await dragged.AddToFavoritesAsync();
            // The rule's action is expected to target the dragged folder through SelectedFolder.
            var rule = new MailRuleVM(null, new MailRule(), account);
            rule.MailFilterList.Add(new MailFilter { FilterType = MailFilterType.Subject, Text = "fixture" });
            rule.SelectedFolder = dragged.Folder;
            Assert.True(await rule.SaveAsync());

            await dragged.MoveToAsync(target);

            var moved = account.GetMailFolderByPath(name + "A/" + name + "B");
            Assert.True(moved.IsFavorite);
            // The rule's single action stores the folder's full path in Value, and that value
            // follows the move.
            Assert.Equal(moved.FullName, Assert.Single(Assert.Single(account.Rules).Actions).Value);

            await moved.RenameFolderAsync(name + "C");
            Assert.Equal(name + "A/" + name + "C", Assert.Single(Assert.Single(account.Rules).Actions).Value);
        }

        [Fact]
        public async Task ShownFolderDraggedAwayOrDeletedWithItsSubfoldersLeavesTheAccountReceiving()
        {
            var account = await servers.RegisterAsync();
            var name = "Shown" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var target = await account.CreateFolderAsync(name + "A");
            var shown = await account.CreateFolderAsync(name + "B");
            await shown.CreateFolderAsync("Sub");
            // The folder being shown is the one that gets moved.
            account.SelectedFolder = shown;

            await shown.MoveToAsync(target);

            // The selection follows the folder to its new path, and receiving still succeeds
            // afterwards.
            Assert.Equal(name + "A/" + name + "B", account.SelectedFolder.FullName);
            Assert.True(await account.ReceiveAsync());

            // Deleting A removes B and its Sub along with it.
            await account.GetMailFolderByPath(name + "A").DeleteAsync();

            Assert.Null(account.SelectedFolder);
            Assert.True(await account.ReceiveAsync());
            // The folders are reloaded from the server, so the check covers the server and not
            // only the in-memory tree.
            await account.LoadFoldersAsync();
            Assert.DoesNotContain(account.Descendants(), folder => folder.FullName.StartsWith(name));
        }

        [Fact]
        public async Task InboxIsListedFirstAndAnExistingNameGivesNoSecondFolder()
        {
            var account = await servers.RegisterAsync();

            // The Inbox is listed first among the account's top-level folders.
            Assert.Equal(MailFolderType.Inbox, account.SubFolders[0].FolderType);

            var name = "Twice" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var first = await account.CreateFolderAsync(name);
            // Creating a name that already exists returns the same view model instead of a second
            // folder.
            Assert.Same(first, await account.CreateFolderAsync(name));
            Assert.Single(account.SubFolders, folder => folder.FullName == name);
        }
    }
}
