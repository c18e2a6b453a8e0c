using System.Collections.ObjectModel;

namespace LanvaNo.Types.Schedule
{
    /// <summary>
    /// Which events the schedule shows by label: those with one of the listed labels, and with
    /// IncludeNoLabel also those without a label.
    /// </summary>
    public class ScheduleEventLabelFilter
    {
        public ObservableCollection<string> IdList { get; set; } = new ObservableCollection<string>();

        public bool IncludeNoLabel { get; set; }
    }
}
