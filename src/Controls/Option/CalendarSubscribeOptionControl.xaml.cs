/*
 * Runs a schedule sync for the calendar account when the update-now button is clicked, and keeps
 * the button disabled while that sync is running.
 */
using DevExpress.Xpf.Core;
using LanvaNo.ViewModel.Schedule;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option;

/// <summary>
/// CalendarSubscribeOptionControl.xaml 的交互逻辑
/// </summary>
public partial class CalendarSubscribeOptionControl : UserControl
{
    public CalendarSubscribeOptionControl ()
    {
        InitializeComponent ();
    }

    private async void SbUpdateNow_Click ( object sender, RoutedEventArgs e )
    {
        var vm = ScheduleTask.CreateForCalendarAccount ();
        if ( vm == null )
            throw new ArgumentNullException ( nameof ( vm ) );

        // The button stays disabled until the awaited sync finishes, and the finally block turns
        // it back on even if the sync throws.
        sbUpdateNow.IsEnabled = false;
        try
        {
            await vm.SyncScheduleAsync ();
        }
        finally
        {
            sbUpdateNow.IsEnabled = true;
        }
    }
}
