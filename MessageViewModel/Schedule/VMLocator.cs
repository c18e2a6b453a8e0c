using LanvaNo.ViewModel.Schedule;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The view models that the page handlers reach without a control to hand them on; the
    /// program's composition root sets them.
    /// </summary>
    public static class VMLocator
    {
        public static ScheduleManagerVM ScheduleManager { get; set; }
    }
}
