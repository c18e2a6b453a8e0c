/*
 * Lists the stored failures of one rule and either retries them or drops them. Both paths go
 * through Forget, which removes the entries from the store, saves, and reloads the list, so
 * retrying never leaves the old entries behind: whatever fails again is recorded anew by
 * MailRuleEngine.ApplyAsync and appears after the final reload.
 */
using LanvaNo.Types.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The messages a rule failed on: retrying the rule on them, or ignoring the failure.
    /// </summary>
    public class MailFailureRuleListVM : ViewModelBase
    {
        private readonly MailRuleVM ruleVM;
        private MailFailureRule selectedMailFailureRule;

        public MailFailureRuleListVM(MailRuleVM ruleVM)
        {
            this.ruleVM = ruleVM;
        }

        public ObservableCollection<MailFailureRule> MailFailureRules { get; } = new ObservableCollection<MailFailureRule>();

        public MailFailureRule SelectedMailFailureRule { get => selectedMailFailureRule; set => SetProperty(ref selectedMailFailureRule, value); }

        public Task LoadFailureRuleListAsync()
        {
            MailFailureRules.Clear();
            // Matches on the rule id alone.
            foreach (var failure in MailStore.Active.FailureRules.Where(failure => failure.RuleId == ruleVM.MailRule.Id))
                MailFailureRules.Add(failure);
            // The work is synchronous; the task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// With nothing selected, nothing happens.
        /// </summary>
        public Task ApplyButtonPressed() => SelectedMailFailureRule == null ? Task.CompletedTask : RetryAsync(new[] { SelectedMailFailureRule });

        public Task ApplyAllButtonPressed() => RetryAsync(MailFailureRules.ToList());

        public Task IgnoreButtonPressed() => SelectedMailFailureRule == null ? Task.CompletedTask : Forget(new[] { SelectedMailFailureRule });

        public Task IgnoreAllButtonPressed() => Forget(MailFailureRules.ToList());

        private Task Forget(IEnumerable<MailFailureRule> failures)
        {
            var store = MailStore.Active;
            // Copies first so the loop does not run over a list that changes while it removes.
            foreach (var failure in failures.ToList())
                store.FailureRules.Remove(failure);
            store.Save();
            return LoadFailureRuleListAsync();
        }

        /// <summary>Runs the rule again on the failed messages; what fails again is listed again.</summary>
        private async Task RetryAsync(IEnumerable<MailFailureRule> failures)
        {
            // The rule is looked up in the store again; if it is gone, the failures are still
            // dropped below and nothing is retried.
            var rule = MailStore.Active.Rules.FirstOrDefault(item => item.Id == ruleVM.MailRule.Id);
            var account = ruleVM.MailAccountVM;
            var retried = failures.ToList();
            // Forgetting before retrying means the entries left afterwards are only the new
            // failures.
            await Forget(retried);
            if (rule == null)
                return;
            // One fetch per folder instead of one per failure.
            foreach (var group in retried.GroupBy(failure => failure.FolderFullName))
            {
                var folder = account.GetMailFolderByPath(group.Key);
                // Failures of a folder that no longer exists are dropped without a retry.
                if (folder == null)
                    continue;
                var sids = group.Select(failure => failure.MessageSid).ToList();
                // Messages no longer in the folder simply drop out of the retry.
                var messages = (await folder.GetMessagesAsync()).Where(message => sids.Contains(message.Sid)).ToList();
                await MailRuleEngine.ApplyAsync(account, rule, folder, messages);
            }
            await LoadFailureRuleListAsync();
        }
    }
}
