/*
 * Fills the calendar view options' combo boxes with the days of the week, a fixed list of time
 * scales, and working times as (text, time) pairs at 15-minute steps. When the end-time list
 * opens, it is rebuilt to begin at the chosen start time. When the start-time list closes, the end
 * time is moved up to the start if it is not later than it. The converter maps the option's
 * TimeSpan values to the same pairs and back.
 */
using DevExpress.Xpf.Editors;
using LanvaNo.Types.Option;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace LanvaNo.Controls.Option;

/// <summary>
/// CalendarViewOptionControl.xaml 的交互逻辑
/// </summary>
public partial class CalendarViewOptionControl : UserControl
{
    /// <summary>
    /// A 12-hour clock format with the culture's AM/PM designator, used by both the list and the
    /// converter so their labels match.
    /// </summary>
    internal const string WorkingTimeFormat = "hh:mm tt";

    CalendarViewOption? CalendarViewOption => DataContext as CalendarViewOption;

    public CalendarViewOptionControl ()
    {
        InitializeComponent ();

        cbeFirstDayOfTheWeek.ItemsSource = Enum.GetValues ( typeof ( DayOfWeek ) ).Cast<DayOfWeek> ();
        
        cbeCalendarTimeScale.ItemsSource = BuildCalendarTimeScaleItemsSource ();

        // Both time boxes begin with the same full-day list, and the end box's list is replaced
        // each time its popup opens.
        var wokTimeStampItemsSource = BuildWorkingTimeItemsSource ( new ( 0, 0, 0 ) );
        cbeWorkingStartTime.ItemsSource = wokTimeStampItemsSource;
        cbeWorkingEndTime.ItemsSource = wokTimeStampItemsSource;
    }

    /// <summary>
    /// Steps from the given time by 15 minutes up to and including 23:45, so a start of 09:00 gives
    /// 09:00, 09:15 and so on to 23:45, which is 60 items.
    /// </summary>
    private List<Tuple<string, TimeSpan>> BuildWorkingTimeItemsSource ( TimeSpan timeSpan )
    {
        List<Tuple<string, TimeSpan>> items = [];
        while ( timeSpan <= new TimeSpan ( 23, 45, 0 ) )
        {
            var dateTime = DateTime.Now.Date + timeSpan;
            items.Add ( Tuple.Create ( dateTime.ToString ( WorkingTimeFormat ), timeSpan ) );
            timeSpan += TimeSpan.FromMinutes ( 15 );
        }
        return items;
    }

    private void CbeWorkingStartTime_PopupClosed ( object sender, ClosePopupEventArgs e )
        {
        // If the start is at or after the end, for example start 17:00 and end 09:00, the end time
        // is set equal to the start.
        if ( cbeWorkingStartTime.EditValue is Tuple<string, TimeSpan> startValue && cbeWorkingEndTime.EditValue is Tuple<string, TimeSpan> endValue &&
            startValue.Item2 >= endValue.Item2 )
        {
            CalendarViewOption.WorkingEndTime = startValue.Item2;
        }
    }

    private void CbeWorkingEndTime_PopupOpening ( object sender, OpenPopupEventArgs e )
    {
        // The end choices begin at the selected start, so an end earlier than the start cannot be
        // picked.
        if ( cbeWorkingStartTime.EditValue is Tuple<string, TimeSpan> item )
            cbeWorkingEndTime.ItemsSource = BuildWorkingTimeItemsSource ( item.Item2 );
    }

    internal static List<Tuple<string, TimeSpan>> BuildCalendarTimeScaleItemsSource ()
    {
        List<Tuple<string, TimeSpan>> items = [];
        items.Add ( Tuple.Create ( "Half an hour", TimeSpan.FromMinutes ( 30 ) ) );
        items.Add ( Tuple.Create ( "20 minutes", TimeSpan.FromMinutes ( 20 ) ) );
        items.Add ( Tuple.Create ( "15 minutes", TimeSpan.FromMinutes ( 15 ) ) );
        items.Add ( Tuple.Create ( "6 minutes", TimeSpan.FromMinutes ( 6 ) ) );
        items.Add ( Tuple.Create ( "4 minutes", TimeSpan.FromMinutes ( 4 ) ) );
        items.Add ( Tuple.Create ( "3 minutes", TimeSpan.FromMinutes ( 3 ) ) );
        return items;
    }
}

/// <summary>
/// A time of the option shown as the combo's (text, time) item, as the lists build it (the time
/// scale's list with the parameter "Scale", else a working time); a picked item gives its time.
/// </summary>
public class CalendarTimeItemConverter : IValueConverter
{
    /// <summary>
    /// With the parameter "Scale", a time that is not in the scale list gives null. Any other time
    /// becomes a newly formatted pair, so a value off the 15-minute grid is still shown.
    /// </summary>
    public object? Convert ( object value, Type targetType, object parameter, CultureInfo culture ) => value is not TimeSpan time ? null
        : parameter as string == "Scale" ? CalendarViewOptionControl.BuildCalendarTimeScaleItemsSource ().FirstOrDefault ( item => item.Item2 == time )
        : Tuple.Create ( ( DateTime.Now.Date + time ).ToString ( CalendarViewOptionControl.WorkingTimeFormat ), time );

    /// <summary>
    /// A value that is not a pair leaves the source unchanged.
    /// </summary>
    public object ConvertBack ( object value, Type targetType, object parameter, CultureInfo culture ) =>
        value is Tuple<string, TimeSpan> item ? item.Item2 : Binding.DoNothing;
}
