using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    /// <summary>
    /// The calendar subscription page's "Update now": fetches the subscribed calendars through the
    /// program's schedule view model.
    /// </summary>
    public class ScheduleTask
    {
        private readonly ScheduleManagerVM schedule;

        private ScheduleTask(ScheduleManagerVM schedule) => this.schedule = schedule;

        /// <summary>Null while the program holds no schedule.</summary>
        public static ScheduleTask CreateForCalendarAccount()
            => VMLocator.ScheduleManager == null ? null : new ScheduleTask(VMLocator.ScheduleManager);

        public Task SyncScheduleAsync() => schedule.ScheduleSubscribeSynchronize();
    }
}
