/*
 * A dispatcher timer raises DateChangedHandler about 30 seconds after each local midnight;
 * StartDateUpdateTimer must run before StopDateUpdateTimer, which uses the timer it sets.
 */
using System;
using System.Windows.Threading;

namespace LanvaNo.Windows
{
    /// <summary>The day change: a timer that fires just after each midnight (moved from MainWindow.Lifecycle).</summary>
    public partial class MainWindow
    {
        private void StartDateUpdateTimer()
        {
            dateUpdateTimer = new DispatcherTimer();
            dateUpdateTimer.Tick += DateUpdateTimer_Tick;

            dateUpdateTimer.Interval = GetDateUpdateTimerInterval();

            dateUpdateTimer.Start();
        }

        private TimeSpan GetDateUpdateTimerInterval()
        {
            DateTime date = DateTime.Now;
            var nextDay = date.AddDays(1).Date;

            // At 23:59:50 this gives 10s plus 30s, so the tick lands at 00:00:30, safely in the
            // new day.
            return (nextDay - date) + TimeSpan.FromSeconds(30);
        }

        private void DateUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Re-arms the timer for the following midnight before the listeners run.
            dateUpdateTimer.Interval = GetDateUpdateTimerInterval();

            var dateChanged = DateChangedHandler;
            if (dateChanged != null)
            {
                dateChanged();
            }
        }

        private void StopDateUpdateTimer()
        {
            dateUpdateTimer.Stop();
        }
    }
}
