using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Label;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// What the schedule tab follows and calls: the tree of groups and calendars, the labels (the
    /// mail labels, one store for mail and schedule), the view options, the loading status and the
    /// tab's own jobs.
    /// </summary>
    public partial class ScheduleManagerVM
    {
        private LabelVM labelList;
        private string treeShown;

        private LabelVM LabelList => labelList ??= new LabelVM();

        /// <summary>The labels, as the mail layer keeps them.</summary>
        public IEnumerable<MailLabel> Labels => MailStore.Active.Labels;

        /// <summary>The labels that the tab follows; a label made here is added to it.</summary>
        public ObservableCollection<LabelItemVM> Root => LabelList.Labels;

        /// <summary>The groups with their calendars, rebuilt when they change.</summary>
        public ObservableCollection<ScheduleTreeGroupVM> Tree { get; } = new ObservableCollection<ScheduleTreeGroupVM>();

        /// <summary>The labels whose events the page shows last asked for; null for every label.</summary>
        public IReadOnlyList<string> SelectedLabels { get; private set; }

        /// <summary>Tells of a change of the view settings.</summary>
        public ViewOptionsVM ViewOptions { get; } = new ViewOptionsVM();

        /// <summary>
        /// A subscription's address handed to the tab (a webcal: start argument), for the page's
        /// subscription form until a subscription is saved.
        /// </summary>
        public string SubscriptionRequestLink { get; private set; }

        /// <summary>The store, with the subscription interval.</summary>
        public Calendar.ScheduleManager ScheduleManager => store;

        public event EventHandler<LoadingStatus> ScheduleLoadingStatusChanged;

        private void SetLoading(bool loading)
        {
            IsLoading = loading;
            ScheduleLoadingStatusChanged?.Invoke(this, loading ? LoadingStatus.Loading : LoadingStatus.Loaded);
        }

        private void RefreshTree()
        {
            var tree = LoadTreeObjects();
            var shown = JsonConvert.SerializeObject(tree);
            if (shown == treeShown)
                return;
            treeShown = shown;
            Tree.Clear();
            foreach (var (group, calendars) in tree)
                Tree.Add(new ScheduleTreeGroupVM(group, calendars));
        }

        public void OpenSubscriptionRequestWindow(string link) => SubscriptionRequestLink = link;

        /// <summary>The page marks the chosen occurrence; nothing here keeps it.</summary>
        public Task SelectEventOccurrence(EventTarget target, bool allSeries) => Task.CompletedTask;

        /// <summary>Makes a label and gives it to the event.</summary>
        public Task NewScheduleEventLabel(EventTarget target, Color color, string name)
            => SaveEventLabelAsync(target, true, AddLabel(name, color).Id);

        /// <summary>
        /// The connected (cloud) groups' calendars would be fetched from their providers, which
        /// can't be reached here (README: cloud calendars); their groups keep what they hold.
        /// </summary>
        public Task SynchronizeGroupData() => Task.CompletedTask;

        public class ViewOptionsVM : ViewModelBase
        {
            internal void Changed() => RaisePropertyChanged(nameof(ViewSettings));
        }
    }

    /// <summary>A group of the schedule's tree with its calendars.</summary>
    public class ScheduleTreeGroupVM : ViewModelBase
    {
        public ScheduleTreeGroupVM(ScheduleGroup model, IEnumerable<ScheduleCalendar> calendars)
        {
            Model = model;
            Items = new ObservableCollection<ScheduleTreeCalendarVM>(calendars.Select(c => new ScheduleTreeCalendarVM(c)));
        }

        public ScheduleGroup Model { get; }

        public ObservableCollection<ScheduleTreeCalendarVM> Items { get; }
    }

    public class ScheduleTreeCalendarVM : ViewModelBase
    {
        public ScheduleTreeCalendarVM(ScheduleCalendar model)
        {
            Model = model;
        }

        public ScheduleCalendar Model { get; }
    }
}
