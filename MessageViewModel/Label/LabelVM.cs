using LanvaNo.Types.Mail;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Label
{
    /// <summary>
    /// The labels that the user gives mails: listing, adding, changing and deleting them. They are
    /// kept in the mail store; a message carries a label as its id (an IMAP keyword).
    /// </summary>
    public class LabelVM : ViewModelBase
    {
        public LabelVM()
        {
            foreach (var label in MailStore.Active.Labels)
                Labels.Add(new LabelItemVM(label));
        }

        public ObservableCollection<LabelItemVM> Labels { get; } = new ObservableCollection<LabelItemVM>();

        public Task<LabelItemVM> AddAsync(Color color, string name)
        {
            var label = new MailLabel { Id = "label" + Guid.NewGuid().ToString("N"), Name = name, Color = color };
            var store = MailStore.Active;
            store.Labels.Add(label);
            store.Save();
            var item = new LabelItemVM(label);
            Labels.Add(item);
            return Task.FromResult(item);
        }

        public Task UpdateAsync(LabelItemVM item, MailLabel changed)
        {
            item.Label.Name = changed.Name;
            item.Label.Color = changed.Color;
            MailStore.Active.Save();
            item.Refresh();
            return Task.CompletedTask;
        }

        /// <summary>Deletes the label and the rule actions that give it.</summary>
        public Task DeleteAsync(LabelItemVM item)
        {
            var store = MailStore.Active;
            store.Labels.RemoveAll(label => label.Id == item.Id);
            foreach (var rule in store.Rules)
                rule.Actions.RemoveAll(action => action.ActionType == RuleActionType.ApplyCategory && action.Value == item.Id);
            store.Save();
            Labels.Remove(item);
            return Task.CompletedTask;
        }
    }

    /// <summary>One label in the label lists.</summary>
    public class LabelItemVM : ViewModelBase
    {
        public LabelItemVM(MailLabel label)
        {
            Label = label;
        }

        public MailLabel Label { get; }

        public string Id => Label.Id;

        public string Name => Label.Name;

        public Color Color => Label.Color;

        /// <summary>A copy of the label to edit.</summary>
        public MailLabel ToData() => new MailLabel { Id = Label.Id, Name = Label.Name, Color = Label.Color };

        internal void Refresh()
        {
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Color));
        }
    }
}
