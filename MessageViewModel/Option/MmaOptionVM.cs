using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The mail analysis account page: which of the mail accounts the analysis reads, kept by their
    /// ids in <see cref="MmaAccountOption"/>. The options window's view model is one.
    /// </summary>
    public abstract class MmaOptionVM : ViewModelBase
    {
        private MmaAccountOption mmaAccountOption;

        public MmaAccountOption MmaAccountOption
        {
            get => mmaAccountOption;
            protected set
            {
                SetProperty(ref mmaAccountOption, value);
                AnalyzerAccounts = new ObservableCollection<AnalyzerSettingAccountViewItem>(AnalyzableAccounts.Select(accountVM =>
                    new AnalyzerSettingAccountViewItem(accountVM) { IsChecked = value.AnalyzedAccounts.Contains(accountVM.MailAccount.Sid) }));
                RaisePropertyChanged(nameof(AnalyzerAccounts));
            }
        }

        /// <summary>The accounts with their check as the page lists them.</summary>
        public ObservableCollection<AnalyzerSettingAccountViewItem> AnalyzerAccounts { get; private set; } = new ObservableCollection<AnalyzerSettingAccountViewItem>();

        protected abstract IEnumerable<MailAccountVM> AnalyzableAccounts { get; }

        /// <summary>The page's check box of an account was clicked: the account is analysed while it is checked.</summary>
        public void SelectionChecked_Click(AnalyzerSettingAccountViewItem item)
        {
            var analyzed = MmaAccountOption.AnalyzedAccounts;
            analyzed.Remove(item.Sid);
            if (item.IsChecked)
                analyzed.Add(item.Sid);
        }
    }

    /// <summary>A mail account on the mail analysis account page, checked when the analysis reads it.</summary>
    public class AnalyzerSettingAccountViewItem : ViewModelBase
    {
        private bool isChecked;

        public AnalyzerSettingAccountViewItem(MailAccountVM accountVM) => AccountVM = accountVM;

        public MailAccountVM AccountVM { get; }

        public string Sid => AccountVM.MailAccount.Sid;

        public string Name => AccountVM.Name;

        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }
    }
}
