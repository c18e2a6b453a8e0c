/*
 * A WPF control for editing a start and an end moment, each made of a date picker, a half-hour
 * time list and a time-zone picker, and backed by a UTC dependency property plus a TimeZoneInfo.
 * Property changes go through TimePropertyChanged into ApplyTimeToControls, which converts each
 * UTC value to its zone's wall-clock time and fills the editors while their change handlers are
 * detached. User edits go the other way: DeDate_EditValueChanged runs ApplyEditValuesToProperties,
 * which rebuilds both UTC values from the editors while isTimeChanging blocks the echo back. It
 * then moves the end up to the start when needed and re-renders. DateOnlyMode and
 * AllowEditTimeZone only control which pickers are visible.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LanvaNo.Controls
{
    public partial class ExtendedDateEdit : UserControl
    {
        /// <summary>
        /// "t" is the culture's short-time pattern. The lists, the displayed time and ParseExact
        /// all use it with CurrentCulture, so they must stay in step or parsing the combo text
        /// fails.
        /// </summary>
        private const string TimeFormat = "t";

        public bool AllowEditTimeZone
        {
            get { return (bool)GetValue(AllowEditTimeZoneProperty); }
            set { SetValue(AllowEditTimeZoneProperty, value); }
        }
        public bool DateOnlyMode
        {
            get { return (bool)GetValue(DateOnlyModeProperty); }
            set { SetValue(DateOnlyModeProperty, value); }
        }

        public DateTime StartTimeUtc
        {
            get { return (DateTime)GetValue(StartTimeUtcProperty); }
            set { SetValue(StartTimeUtcProperty, value); }
        }
        public TimeZoneInfo StartTimeZoneInfo
        {
            get { return (TimeZoneInfo)GetValue(StartTimeZoneInfoProperty); }
            set { SetValue(StartTimeZoneInfoProperty, value); }
        }
        public DateTime EndTimeUtc
        {
            get { return (DateTime)GetValue(EndTimeUtcProperty); }
            set { SetValue(EndTimeUtcProperty, value); }
        }
        public TimeZoneInfo EndTimeZoneInfo
        {
            get { return (TimeZoneInfo)GetValue(EndTimeZoneInfoProperty); }
            set { SetValue(EndTimeZoneInfoProperty, value); }
        }
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// The UtcNow default is evaluated once, when the class registers the property, so every
        /// instance starts from that same moment rather than its own creation time.
        /// </summary>
        public static readonly DependencyProperty StartTimeUtcProperty =
            DependencyProperty.Register("StartTimeUtc", typeof(DateTime), typeof(ExtendedDateEdit), new PropertyMetadata(DateTime.UtcNow, TimePropertyChanged));
        /// <summary>
        /// All four time properties share TimePropertyChanged, so changing any one of them
        /// re-renders every editor.
        /// </summary>
        public static readonly DependencyProperty StartTimeZoneInfoProperty =
            DependencyProperty.Register("StartTimeZoneInfo", typeof(TimeZoneInfo), typeof(ExtendedDateEdit), new PropertyMetadata(TimeZoneInfo.Local, TimePropertyChanged));
        public static readonly DependencyProperty EndTimeUtcProperty =
            DependencyProperty.Register("EndTimeUtc", typeof(DateTime), typeof(ExtendedDateEdit), new PropertyMetadata(DateTime.UtcNow, TimePropertyChanged));
        public static readonly DependencyProperty EndTimeZoneInfoProperty =
            DependencyProperty.Register("EndTimeZoneInfo", typeof(TimeZoneInfo), typeof(ExtendedDateEdit), new PropertyMetadata(TimeZoneInfo.Local, TimePropertyChanged));
        public static readonly DependencyProperty DateOnlyModeProperty =
            DependencyProperty.Register("DateOnlyMode", typeof(Boolean), typeof(ExtendedDateEdit), new PropertyMetadata(false, DateOnlyModePropertyChanged));
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(ExtendedDateEdit));
        public static readonly DependencyProperty AllowEditTimeZoneProperty =
            DependencyProperty.Register("AllowEditTimeZone", typeof(Boolean), typeof(ExtendedDateEdit), new PropertyMetadata(false, AllowEditTimeZonePropertyChanged));
        
        private static void TimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ExtendedDateEdit;
            control?.ApplyTimeToControls();
        }

        /// <summary>
        /// Turning the option off resets both zones to the machine's zone. Each reset fires
        /// TimePropertyChanged, so the same UTC instants are then shown in local time. Turning it
        /// on keeps the current zones.
        /// </summary>
        private static void AllowEditTimeZonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ExtendedDateEdit;
            if (control == null || !(e.NewValue is bool)) { return; }
            var value=(bool)e.NewValue;
            if (!value)
            {
                control.StartTimeZoneInfo = TimeZoneInfo.Local;
                control.EndTimeZoneInfo = TimeZoneInfo.Local;
            }
            control.UpdateEditorsState();
        }

        private static void DateOnlyModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ExtendedDateEdit;
            control?.UpdateEditorsState();
        }

        public ExtendedDateEdit()
        {
            InitializeComponent();

            // Build the half-hour time intervals.
            List<string> timeComboBoxItems = BuildTimeComboBoxItems(DateTime.MinValue);
            // Building from DateTime.MinValue (midnight) gives one shared list of 48 entries,
            // 00:00 through 23:30.
            cbeStartTime.ItemsSource = timeComboBoxItems;
            cbeEndTime.ItemsSource = timeComboBoxItems;
            deStartDate.MaskCulture = CultureInfo.CurrentCulture;
            deEndDate.MaskCulture = CultureInfo.CurrentCulture;
            UpdateEditorsState();
        }

        /// <summary>
        /// Rounds startTime up to the next half hour and lists half-hour steps up to the following
        /// midnight. For example, 14:10 becomes 14:00, then 14:30, giving 19 items from 14:30 to
        /// 23:30. For 23:45 the rounding reaches 00:00 of the next day, so that whole day's 48
        /// items are listed.
        /// </summary>
        private List<string> BuildTimeComboBoxItems(DateTime startTime)
        {
            List<string> result = new List<string>();
            // Only whole minutes are rounded. At 14:00:30 nothing is subtracted, the value is not
            // below startTime, and the list starts there, showing "14:00".
            var startDateAndTime = startTime.AddMinutes(-1 * (startTime.Minute % 30));
            if (startDateAndTime < startTime)
            {
                startDateAndTime = startDateAndTime + TimeSpan.FromMinutes(30);
            }
            // Midnight after the rounded start, which ends the loop.
            var endTime = startDateAndTime.AddDays(1).Date;
            var currentTime = startDateAndTime;
            while (currentTime < endTime)
            {
                result.Add(currentTime.ToString(TimeFormat, CultureInfo.CurrentCulture));
                currentTime = currentTime + TimeSpan.FromMinutes(30);
            }

            return result;
        }

        private void UcControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both zones are set before the control loads, so a non-local zone makes the zone
            // pickers visible. This handler never hides them.
            if (TimeZoneInfo.Local.Id != StartTimeZoneInfo.Id || TimeZoneInfo.Local.Id != EndTimeZoneInfo.Id)
            {
                AllowEditTimeZone = true;
            }
        }

        private void ApplyTimeToControls()
        {
            // Skipped while ApplyEditValuesToProperties writes the properties; otherwise its first
            // property write would overwrite editors it has not yet read.
            if (isTimeChanging) { return; }
            var localStartTime = TimeZoneInfo.ConvertTimeFromUtc(StartTimeUtc, StartTimeZoneInfo);
            var localEndTime = TimeZoneInfo.ConvertTimeFromUtc(EndTimeUtc, EndTimeZoneInfo);

            // avoid programmatically-applied control values from setting properties
            UpdateEditValueHandlers(false);
            try
            {
                deStartDate.EditValue = localStartTime;
                // The time is written as the same short-time string the list holds, and
                // GetTimeFromComboBox reads it back as text.
                cbeStartTime.EditValue = localStartTime.ToString(TimeFormat, CultureInfo.CurrentCulture);
                cbStartTimeZoneInfo.EditValue = StartTimeZoneInfo;
                deEndDate.EditValue = localEndTime;

                cbeEndTime.EditValue = localEndTime.ToString(TimeFormat, CultureInfo.CurrentCulture);
                cbEndTimeZoneInfo.EditValue = EndTimeZoneInfo;
                UpdateEditorsState();
            }
            finally
            {
                // In finally, so an exception while filling the editors cannot leave them
                // disconnected from the properties.
                UpdateEditValueHandlers(true);
            }
        }

        /// <summary>
        /// All six editors share this handler, so any single change recomputes both ends.
        /// </summary>
        private void DeDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ApplyEditValuesToProperties();
        }
        /// <summary>
        /// Set only for the span of ApplyEditValuesToProperties, and cleared in its finally block.
        /// </summary>
        private bool isTimeChanging = false;

        private void ApplyEditValuesToProperties()
        {
            isTimeChanging = true;
            try
            {
                ApplyStartEditValues();
                ApplyEndEditValues();
                UpdateEditorsState();
            }
            finally
            {
                isTimeChanging = false;
            }
            // Runs after the flag is cleared, so this assignment re-renders the editors. For
            // example, start 10:00 UTC and end 09:00 UTC makes the end 10:00 UTC.
            if (StartTimeUtc != EndTimeUtc && StartTimeUtc > EndTimeUtc)
            {
                EndTimeUtc = StartTimeUtc;
            }
            // A final refresh shows the stored values, including any time moved out of a DST gap
            // or seconds dropped.
            ApplyTimeToControls();
        }

        /// <summary>
        /// Unspecified kind makes ConvertTimeToUtc treat the value as wall-clock time in timeZone.
        /// The loop steps minute by minute out of a skipped DST hour, so 02:30 in a 02:00→03:00
        /// jump becomes 03:00. Ambiguous times are valid and pass straight through;
        /// ConvertTimeToUtc reads them as standard time.
        /// </summary>
        private DateTime ConvertValidTimeToUtc(DateTime localTime, TimeZoneInfo timeZone)
        {
            localTime = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);
            while (timeZone.IsInvalidTime(localTime))
                localTime = localTime.AddMinutes(1);
            
            return TimeZoneInfo.ConvertTimeToUtc(localTime, timeZone);
        }

        private DateTime GetTimeFromComboBox(ComboBoxEdit comboBox)
        {
            // Only the hour and minute of the parsed value are used by the callers. Text that does
            // not match "t" throws FormatException.
            if (!string.IsNullOrEmpty(comboBox.Text))
                return DateTime.ParseExact(comboBox.Text, TimeFormat, CultureInfo.CurrentCulture);

            // Empty text means midnight, because MinValue has hour and minute 0.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Narrows the end-time list when the end falls on the start's day. minTime is the UTC
        /// instant of midnight on the end date in the end zone. A start before that instant means
        /// the end lies on a later day, so the full 48-item list is used.
        /// </summary>
        private void CbeEndTime_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            DateTime datePart;
            var dateTime = deEndDate.DateTime;
            var minTime = ConvertValidTimeToUtc(dateTime.Date, EndTimeZoneInfo);
            
            if (StartTimeUtc < minTime)
            {
                cbeEndTime.ItemsSource = BuildTimeComboBoxItems(DateTime.MinValue);
            }
            else
            {
                // ConvertTimeFromUtc treats an Unspecified value as UTC. The start is expressed in
                // the end zone, and the list begins at the next half hour, e.g. 14:10 gives 14:30.
                datePart = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(StartTimeUtc, DateTimeKind.Unspecified), EndTimeZoneInfo);
                cbeEndTime.ItemsSource = BuildTimeComboBoxItems(datePart);
            }
        }

        private void DeEndDate_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // Set only when the popup opens, from the start editor's date in the start zone's
            // wall-clock time.
            deEndDate.MinValue = deStartDate.DateTime.Date;
        }


        /// <summary>
        /// Handlers are always removed first, so repeated calls with true never subscribe twice. A
        /// call with false leaves all six detached.
        /// </summary>
        private void UpdateEditValueHandlers(bool attach)
        {
            deStartDate.EditValueChanged -= DeDate_EditValueChanged;
            cbeStartTime.EditValueChanged -= DeDate_EditValueChanged;
            cbeEndTime.EditValueChanged -= DeDate_EditValueChanged;
            deEndDate.EditValueChanged -= DeDate_EditValueChanged;
            cbEndTimeZoneInfo.EditValueChanged -= DeDate_EditValueChanged;
            cbStartTimeZoneInfo.EditValueChanged -= DeDate_EditValueChanged;
            if (attach)
            {
                deStartDate.EditValueChanged += DeDate_EditValueChanged;
                cbeEndTime.EditValueChanged += DeDate_EditValueChanged;
                cbStartTimeZoneInfo.EditValueChanged += DeDate_EditValueChanged;
                deEndDate.EditValueChanged += DeDate_EditValueChanged;
                cbEndTimeZoneInfo.EditValueChanged += DeDate_EditValueChanged;
                cbeStartTime.EditValueChanged += DeDate_EditValueChanged;
            }
        }

        /// <summary>
        /// Shows the time pickers unless DateOnlyMode is on, and the time-zone pickers only while
        /// AllowEditTimeZone is on.
        /// </summary>
        private void UpdateEditorsState()
        {
            // The date pickers stay visible either way.
            var timeVisibility = DateOnlyMode ? Visibility.Collapsed : Visibility.Visible;
            cbeStartTime.Visibility = timeVisibility;
            cbeEndTime.Visibility = timeVisibility;

            var timeZoneVisibility = AllowEditTimeZone ? Visibility.Visible : Visibility.Collapsed;
            cbStartTimeZoneInfo.Visibility = timeZoneVisibility;
            cbEndTimeZoneInfo.Visibility = timeZoneVisibility;
        }

        /// <summary>
        /// Combines the date editor's date with the hour and minute parsed from the time text,
        /// dropping seconds, then converts the result using the selected zone.
        /// </summary>
        private void ApplyStartEditValues()
        {
            var startTime = GetTimeFromComboBox(cbeStartTime);
            TimeZoneInfo startTimeZone;
            var startInLocalTime = deStartDate.DateTime;

            startInLocalTime = startInLocalTime.Date;
            startInLocalTime = startInLocalTime.AddHours(startTime.Hour);
            var startDateAndTime = startInLocalTime.AddMinutes(startTime.Minute);

            startTimeZone = (TimeZoneInfo)cbStartTimeZoneInfo.EditValue;
            var startTimeUtc = ConvertValidTimeToUtc(startDateAndTime, startTimeZone);

            // Each set fires TimePropertyChanged, but ApplyTimeToControls returns at once because
            // isTimeChanging is set.
            StartTimeZoneInfo = startTimeZone;
            StartTimeUtc = startTimeUtc;
        }

        /// <summary>
        /// Mirrors the start path. It runs after ApplyStartEditValues while the flag is still set,
        /// so both ends are read from the editors before either is re-rendered.
        /// </summary>
        private void ApplyEndEditValues()
        {
            var endTime = GetTimeFromComboBox(cbeEndTime);
            TimeZoneInfo endTimeZone;
            var endInLocalTime = deEndDate.DateTime;

            endInLocalTime = endInLocalTime.Date;
            endInLocalTime = endInLocalTime.AddHours(endTime.Hour);
            var endDateAndTime = endInLocalTime.AddMinutes(endTime.Minute);

            endTimeZone = (TimeZoneInfo)cbEndTimeZoneInfo.EditValue;
            var endTimeUtc = ConvertValidTimeToUtc(endDateAndTime, endTimeZone);

            EndTimeZoneInfo = endTimeZone;
            EndTimeUtc = endTimeUtc;
        }
    }
}
