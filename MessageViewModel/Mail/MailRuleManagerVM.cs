/*
 * Manages one account's rules at a time: InitMailRuleAsync rebuilds the rule view models from the
 * selected account, and deleting or moving a rule changes the store, saves it, then rebuilds the
 * list. Because the list is rebuilt from new view model instances, a move looks the selection up
 * again by rule id. Deleting a rule also removes its recorded failures.
 */
using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The rule manager: the accounts, the selected account's rules in their order, deleting and
    /// reordering them.
    /// </summary>
    public class MailRuleManagerVM : ViewModelBase
    {
        private MailAccountVM selectedMailAccountVM;
        private MailRuleVM selectedMailRuleVM;

        public MailRuleManagerVM(List<MailAccountVM> mailAccountVMList)
        {
            MailAccountVMList = mailAccountVMList;
        }

        public List<MailAccountVM> MailAccountVMList { get; }

        public MailAccountVM SelectedMailAccountVM { get => selectedMailAccountVM; set => SetProperty(ref selectedMailAccountVM, value); }

        public ObservableCollection<MailRuleVM> MailRuleVMList { get; } = new ObservableCollection<MailRuleVM>();

        public MailRuleVM SelectedMailRuleVM { get => selectedMailRuleVM; set => SetProperty(ref selectedMailRuleVM, value); }

        /// <summary>Reads the selected account's rules.</summary>
        public Task InitMailRuleAsync()
        {
            // Rebuilt from scratch each time; with no account selected the list stays empty.
            MailRuleVMList.Clear();
            if (SelectedMailAccountVM != null)
                foreach (var rule in SelectedMailAccountVM.Rules)
                    MailRuleVMList.Add(new MailRuleVM(SelectedMailAccountVM.PortalVM, rule, SelectedMailAccountVM));
            return Task.CompletedTask;
        }

        public Task DeleteRule(List<MailRuleVM> mailRuleList)
        {
            var ids = mailRuleList.Select(rule => rule.MailRule.Id).ToList();
            var store = MailStore.Active;
            store.Rules.RemoveAll(rule => ids.Contains(rule.Id));
            // The deleted rules' failures go too, so none is left pointing at a missing rule.
            store.FailureRules.RemoveAll(failure => ids.Contains(failure.RuleId));
            store.Save();
            return InitMailRuleAsync();
        }

        public Task MailRuleMoveUp() => MoveSelected(-1);

        public Task MailRuleMoveDown() => MoveSelected(1);

        private async Task MoveSelected(int step)
        {
            if (SelectedMailRuleVM == null)
                return;
            var rules = SelectedMailAccountVM.Rules;
            // Found by id because the view models are new instances after each rebuild.
            var index = rules.FindIndex(rule => rule.Id == SelectedMailRuleVM.MailRule.Id);
            var target = index + step;
            // Example: with three rules and the first selected, moving up aims at -1 and does
            // nothing; moving down swaps positions 0 and 1.
            if (index < 0 || target < 0 || target >= rules.Count)
                return;
            (rules[index], rules[target]) = (rules[target], rules[index]);
            // Renumbers Order to the list position, so the orders stay 0 to n-1 with no gaps or
            // repeats.
            for (var order = 0; order < rules.Count; order++)
                rules[order].Order = order;
            MailStore.Active.Save();
            // Captured before the rebuild replaces the view models.
            var id = SelectedMailRuleVM.MailRule.Id;
            await InitMailRuleAsync();
            // Selects the moved rule's new view model, so repeated moves keep following it.
            SelectedMailRuleVM = MailRuleVMList.FirstOrDefault(rule => rule.MailRule.Id == id);
        }
    }

    public static class MailRuleViewModelFactoryExtensions
    {
        /// <summary>The rule manager's view model for the given accounts.</summary>
        public static MailRuleManagerVM CreateMailRuleManagerVM(this IViewModelFactory factory, List<MailAccountVM> mailAccountVMList) => new MailRuleManagerVM(mailAccountVMList);
    }
}
