using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mma;
using LanvaNo.ViewModel.Project;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// One mail rule of an account as the rule windows edit it: its conditions, its actions (the
    /// folder it moves to, the label it gives, the project it keeps mails in and the custom mail
    /// menu it runs stand as actions), the messages of the inbox that it finds, and saving it.
    /// </summary>
    public class MailRuleVM : ViewModelBase
    {
        private MailLabel selectedMailLabel;
        private MailFolder selectedFolder;
        private ProjectItemVM selectedProjectVM;
        private CustomMailMenu customMailMenu;
        private bool applyImmediately;

        public MailRuleVM(PortalVM appContext, MailRule mailRule, MailAccountVM mailAccountVM)
        {
            AppContext = appContext;
            MailAccountVM = mailAccountVM;
            // The windows edit copies of the conditions and actions; the store's rule changes only
            // on saving. MailRule keeps the rule as it was, so a window can open it again.
            MailRule = new MailRule { Id = mailRule.Id, AccountSid = mailRule.AccountSid ?? mailAccountVM.MailAccount.Sid, Order = mailRule.Order, Filters = mailRule.Filters, Actions = mailRule.Actions };
            MailFilterList = new ObservableCollection<MailFilter>(mailRule.Filters.Select(filter => new MailFilter { FilterType = filter.FilterType, Text = filter.Text }));
            Actions = new ObservableCollection<RuleAction>(mailRule.Actions.Select(action => new RuleAction { ActionType = action.ActionType, Value = action.Value }));
            var move = Actions.FirstOrDefault(action => action.ActionType == RuleActionType.MoveMessageToFolder);
            if (move != null)
                selectedFolder = mailAccountVM.GetMailFolderByPath(move.Value)?.Folder ?? new MailFolder { FullName = move.Value, Name = move.Value };
            var label = Actions.FirstOrDefault(action => action.ActionType == RuleActionType.ApplyCategory);
            if (label != null)
                selectedMailLabel = MailStore.Active.Labels.FirstOrDefault(item => item.Id == label.Value);
            var project = Actions.FirstOrDefault(action => action.ActionType == RuleActionType.CopyMessageToProject);
            if (project != null)
                selectedProjectVM = ViewModelSource.GetMasterViewModel<ProjectVM>()?.ProjectItemVMs.FirstOrDefault(item => item.Item.ProjectItemId == project.Value);
            var menu = Actions.FirstOrDefault(action => action.ActionType == RuleActionType.RunCustomMailMenu);
            if (menu != null)
                customMailMenu = MailMenuCache.DeepCloneCustomMailMenu(ProjectManager.CurrentProject).FirstOrDefault(item => item.Id.ToString() == menu.Value);
            foreach (var filter in MailFilterList)
                FilterCheckedMap[filter.FilterType] = true;
            foreach (var action in Actions)
                ActionCheckedMap[action.ActionType] = true;
        }

        public PortalVM AppContext { get; }

        public MailAccountVM MailAccountVM { get; }

        public MailRule MailRule { get; }

        public ObservableCollection<MailFilter> MailFilterList { get; set; }

        /// <summary>The edit window's condition boxes: a condition whose box is unchecked is left out.</summary>
        public Dictionary<MailFilterType, bool> FilterCheckedMap { get; set; } = new Dictionary<MailFilterType, bool>();

        /// <summary>
        /// The edit window's action boxes: an action whose box is unchecked is left out; marking
        /// read, starring, moving to Junk and deleting, which need no value, stand by their box alone.
        /// </summary>
        public Dictionary<RuleActionType, bool> ActionCheckedMap { get; set; } = new Dictionary<RuleActionType, bool>();

        /// <summary>The addresses the rule forwards messages to, one forward action each.</summary>
        public ObservableCollection<MailAddress> FilterForwardMailAddressList
        {
            get => new ObservableCollection<MailAddress>(Actions.Where(action => action.ActionType == RuleActionType.ForwardMessageToMail).Select(action => new MailAddress { Email = action.Value }));
            set
            {
                foreach (var action in Actions.Where(action => action.ActionType == RuleActionType.ForwardMessageToMail).ToList())
                    Actions.Remove(action);
                foreach (var address in value ?? new ObservableCollection<MailAddress>())
                    Actions.Add(new RuleAction { ActionType = RuleActionType.ForwardMessageToMail, Value = address.Email });
                RaisePropertyChanged();
            }
        }

        /// <summary>The project the rule keeps the messages in.</summary>
        public ProjectItemVM SelectedProjectVM
        {
            get => selectedProjectVM;
            set
            {
                if (SetProperty(ref selectedProjectVM, value))
                    SetAction(RuleActionType.CopyMessageToProject, value?.Item.ProjectItemId);
            }
        }

        /// <summary>The custom mail menu the rule runs on the messages.</summary>
        public CustomMailMenu CustomMailMenu
        {
            get => customMailMenu;
            set
            {
                if (SetProperty(ref customMailMenu, value))
                    SetAction(RuleActionType.RunCustomMailMenu, value?.Id.ToString());
            }
        }

        public IEnumerable<MailFilter> MailFilter => MailFilterList;

        public ObservableCollection<RuleAction> Actions { get; }

        /// <summary>The inbox messages that the rule's conditions found.</summary>
        public ObservableCollection<MailMessageVM> MailMessageList { get; } = new ObservableCollection<MailMessageVM>();

        /// <summary>Whether saving also runs the rule on the messages found.</summary>
        public bool ApplyImmediately { get => applyImmediately; set => SetProperty(ref applyImmediately, value); }

        /// <summary>The folder the rule moves messages to.</summary>
        public MailFolder SelectedFolder
        {
            get => selectedFolder;
            set
            {
                if (SetProperty(ref selectedFolder, value))
                    SetAction(RuleActionType.MoveMessageToFolder, value?.FullName);
            }
        }

        /// <summary>The label the rule gives messages.</summary>
        public MailLabel SelectedMailLabel
        {
            get => selectedMailLabel;
            set
            {
                if (SetProperty(ref selectedMailLabel, value))
                    SetAction(RuleActionType.ApplyCategory, value?.Id);
            }
        }

        /// <summary>Adds the action with the value, replaces its value, or takes it away for a null value.</summary>
        public void SetAction(RuleActionType actionType, string value)
        {
            var action = Actions.FirstOrDefault(item => item.ActionType == actionType);
            if (action != null)
                Actions.Remove(action);
            if (value != null)
                Actions.Add(new RuleAction { ActionType = actionType, Value = value });
        }

        /// <summary>Sets the conditions that the window hands in (from a message), checked as it says, unless the rule has its own.</summary>
        public Task LoadExtraVMAsync(List<(MailFilter Filter, bool IsChecked)> filterList)
        {
            if (MailFilterList.Count == 0)
                foreach (var (filter, isChecked) in filterList.Where(item => !string.IsNullOrEmpty(item.Filter.Text)))
                {
                    MailFilterList.Add(filter);
                    FilterCheckedMap[filter.FilterType] = isChecked;
                }
            // The window's boxes and texts are bound to the list and the map, not to their items.
            RaisePropertyChanged(nameof(MailFilterList));
            RaisePropertyChanged(nameof(FilterCheckedMap));
            return Task.CompletedTask;
        }

        /// <summary>Finds the inbox messages that meet the rule's conditions.</summary>
        public async Task SearchAsync()
        {
            MailMessageList.Clear();
            var inbox = MailAccountVM.GetFolder(MailFolderType.Inbox);
            if (inbox == null)
                return;
            var rule = new MailRule { Filters = CheckedFilters() };
            foreach (var message in await MailRuleEngine.MatchAsync(MailAccountVM, rule, inbox, await inbox.GetMessagesAsync()))
                MailMessageList.Add(message);
        }

        public void EmptyMailMessageList() => MailMessageList.Clear();

        private List<MailFilter> CheckedFilters()
            => MailFilterList.Where(filter => !string.IsNullOrEmpty(filter.Text) && FilterCheckedMap.GetValueOrDefault(filter.FilterType, true)).ToList();

        /// <summary>
        /// Keeps the rule in the store (a new rule goes last) and, when asked, runs it on the
        /// messages found. A rule needs a condition and an action; without them nothing is saved.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            foreach (var flag in new[] { RuleActionType.MarkAsRead, RuleActionType.FlagMessage, RuleActionType.MoveMessageToJunk, RuleActionType.DeleteMessage })
                if (ActionCheckedMap.TryGetValue(flag, out var isChecked))
                    SetAction(flag, isChecked ? flag.ToString() : null);
            var filters = CheckedFilters();
            var actions = Actions.Where(action => ActionCheckedMap.GetValueOrDefault(action.ActionType, true)).ToList();
            if (filters.Count == 0 || actions.Count == 0)
                return false;
            var store = MailStore.Active;
            var stored = store.Rules.FirstOrDefault(rule => rule.Id == MailRule.Id);
            if (stored == null)
            {
                stored = new MailRule { Id = MailRule.Id, AccountSid = MailRule.AccountSid, Order = store.Rules.Where(rule => rule.AccountSid == MailRule.AccountSid).Select(rule => rule.Order + 1).DefaultIfEmpty(0).Max() };
                store.Rules.Add(stored);
            }
            stored.Filters = filters;
            stored.Actions = actions;
            store.Save();
            if (ApplyImmediately && MailMessageList.Count > 0)
                await MailRuleEngine.ApplyAsync(MailAccountVM, stored, MailMessageList[0].Folder, MailMessageList.ToList());
            return true;
        }
    }
}
