using LanvaNo.Types.Mail;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The mail part's view model: the accounts in their order (the tree's top nodes), the one
    /// selected, and the account jobs. The accounts are kept in the mail store; the running
    /// program's mail client shares them.
    /// </summary>
    public partial class MailVM : ViewModelBase
    {
        private readonly MessageClientVM client = new MessageClientVM();
        private MailAccountVM selectedAccount;

        public MailVM()
        {
            foreach (var account in MailStore.Active.Accounts)
                MailAccounts.Add(new MailAccountVM(account));
            if (MailAccounts.Count > 0)
                MailAccounts[0].IsDefault = true;
            MessageClientVM.Current = client;
            FollowAccounts();
        }

        public ObservableCollection<MailAccountVM> MailAccounts => client.MailAccounts;

        public MailAccountVM SelectedAccount { get => selectedAccount; set => SetProperty(ref selectedAccount, value); }

        /// <summary>Reads every account's folders from its server; an analysis account's mail then goes to the analysis.</summary>
        public Task LoadAsync() => Task.WhenAll(MailAccounts.Select(async account =>
        {
            if (await account.LoadFoldersAsync())
                await account.HandNewMailToMmaAsync();
        }));

        /// <summary>
        /// Keeps a registered account in the store, adds it to the tree and reads its folders
        /// (Status says what went wrong when they can't be read).
        /// </summary>
        public async Task<MailAccountVM> AddAccountAndApplyMmaAsync(MailAccount account, bool detectProtocol = false)
        {
            var store = MailStore.Active;
            store.Accounts.Add(account);
            store.Save();
            account.IsNew = false;
            var accountVM = new MailAccountVM(account) { IsDefault = MailAccounts.Count == 0 };
            MailAccounts.Add(accountVM);
            await accountVM.LoadFoldersAsync();
            SelectedAccount = accountVM;
            return accountVM;
        }

        /// <summary>Takes the account out of the program, with its favourites and rules; its mail stays on its server.</summary>
        public void RemoveAccount(MailAccountVM accountVM)
        {
            var store = MailStore.Active;
            var sid = accountVM.MailAccount.Sid;
            store.Accounts.RemoveAll(account => account.Sid == sid);
            store.Favorites.RemoveAll(favorite => favorite.StartsWith(sid + "/"));
            store.Rules.RemoveAll(rule => rule.AccountSid == sid);
            store.FailureRules.RemoveAll(failure => failure.AccountSid == sid);
            store.Save();
            MailAccounts.Remove(accountVM);
            if (accountVM.IsDefault && MailAccounts.Count > 0)
                MailAccounts[0].IsDefault = true;
            if (SelectedAccount == accountVM)
                SelectedAccount = MailAccounts.FirstOrDefault();
        }

        public void MoveUpAccount(MailAccountVM accountVM) => MoveAccount(accountVM, -1);

        public void MoveDownAccount(MailAccountVM accountVM) => MoveAccount(accountVM, 1);

        private void MoveAccount(MailAccountVM accountVM, int step)
        {
            var index = MailAccounts.IndexOf(accountVM);
            var target = index + step;
            if (index < 0 || target < 0 || target >= MailAccounts.Count)
                return;
            MailAccounts.Move(index, target);
            var store = MailStore.Active;
            store.Accounts = MailAccounts.Select(account => account.MailAccount).ToList();
            store.Save();
        }
    }
}
