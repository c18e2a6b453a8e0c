using LanvaNo.Business.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The account page: the mail layer's accounts, each with the page's own values of it. An
    /// account's name, password and servers are kept in the mail store, the rest in the option
    /// store by the account's id.
    /// </summary>
    public partial class OptionVM
    {
        private const string AccountsOptionName = "MailAccounts";
        private ObservableCollection<OptionAccountViewItem> accounts = new ObservableCollection<OptionAccountViewItem>();
        private OptionAccountViewItem selectedAccount;

        public ObservableCollection<OptionAccountViewItem> Accounts { get => accounts; private set => SetProperty(ref accounts, value); }

        public OptionAccountViewItem SelectedAccount { get => selectedAccount; set => SetProperty(ref selectedAccount, value); }

        public async Task LoadMailAccountOption()
        {
            var options = await Read<Dictionary<string, MailAccountOption>>(AccountsOptionName);
            Accounts = new ObservableCollection<OptionAccountViewItem>(MailVM.MailAccounts.Select(accountVM =>
                new OptionAccountViewItem(accountVM, options.TryGetValue(accountVM.MailAccount.Sid, out var option) ? option : new MailAccountOption())));
            SelectedAccount = Accounts.FirstOrDefault(item => item.AccountVM == accountVM) ?? Accounts.FirstOrDefault();
        }

        /// <summary>Saves every account's values: the page's own ones and the mail store's accounts.</summary>
        public async Task SaveMailAccountOption()
        {
            await Write(AccountsOptionName, Accounts.ToDictionary(item => item.Sid, item => item.Option));
            await Task.Run(MailStore.Active.Save);
        }

        /// <summary>
        /// Runs on a worker thread so the window stays responsive. A new MailExtender is created
        /// and disposed for each test. Exceptions come back as their description text instead of
        /// being thrown, so the caller always gets a string to display.
        /// </summary>
        public static async Task<string> TestConnectionAsync(MailAccount account, string param)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var _bll = new MailExtender(account, CurrentUser.Instance))
                    {
                        return _bll.ExecuteImapCommand(param);
                    }
                }
                catch (Exception exc)
                {
                    return exc.Describe();
                }
            });
        }

        /// <summary>A polling interval is a whole number of minutes, at least one.</summary>
        public bool ValidatePollingInterval(uint minutes) => minutes >= 1;

        /// <summary>Takes the account out of the program and its values off the page.</summary>
        public async Task DeleteAccountAsync(OptionAccountViewItem item)
        {
            MailVM.RemoveAccount(item.AccountVM);
            Accounts.Remove(item);
            if (SelectedAccount == item)
                SelectedAccount = Accounts.FirstOrDefault();
            await SaveMailAccountOption();
        }

        /// <summary>
        /// Takes the sign-in that the register window gave for an account (the same id) into the
        /// account, keeps it and reads its folders again.
        /// </summary>
        public async Task ReauthenticateMailAccount(MailAccount account)
        {
            var accountVM = MailVM.MailAccounts.FirstOrDefault(vm => vm.MailAccount.Sid == account.Sid);
            if (accountVM == null)
                return;
            var target = accountVM.MailAccount;
            target.Type = account.Type;
            target.Password = account.Password;
            target.IncomingServer = account.IncomingServer;
            target.OutgoingServer = account.OutgoingServer;
            await Task.Run(MailStore.Active.Save);
            await accountVM.LoadFoldersAsync();
            RefreshAccount(accountVM);
        }

        /// <summary>Shows the account anew on the page (after a migration or a new sign-in), keeping its values and the selection.</summary>
        public void RefreshAccount(MailAccountVM accountVM)
        {
            var index = Accounts.ToList().FindIndex(item => item.AccountVM == accountVM);
            if (index < 0)
                return;
            var wasSelected = SelectedAccount == Accounts[index];
            Accounts[index] = new OptionAccountViewItem(accountVM, Accounts[index].Option);
            if (wasSelected)
                SelectedAccount = Accounts[index];
        }
    }
}
