/*
 * Date-time popup editor whose picker works with values marked as UTC and also shows a local time
 * of day. Opening the popup seeds the picker from the edit value, else DefaultUtcDateTime, else
 * the current UTC time, and attaches a click handler for the Now button. That handler is detached
 * again on closing. When the popup commits, the picker's date and time of day are merged back into
 * one UTC value for the change event.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Controls;
using Jaldevo.App.Converter;

namespace LanvaNo.Controls
{
    public partial class MessageDateTimeEdit : MessageDateTimePopupEdit
    {
		#region IsNowButtonVisible

		/// <summary>
		/// Defaults to true.
		/// </summary>
		public static readonly DependencyProperty IsNowButtonVisibleProperty =
			DependencyProperty.Register(nameof(IsNowButtonVisible), typeof(bool), typeof(MessageDateTimeEdit), new FrameworkPropertyMetadata(true));

		public bool IsNowButtonVisible
		{
			get => (bool)base.GetValue(IsNowButtonVisibleProperty);
			set => base.SetValue(IsNowButtonVisibleProperty, value);
		}

		#endregion

		#region IsClearButtonVisible

		/// <summary>
		/// Defaults to true; registered and exposed under the name IsClearButtonEnabled.
		/// </summary>
		public static readonly DependencyProperty IsClearButtonEnabledProperty =
			DependencyProperty.Register(nameof(IsClearButtonEnabled), typeof(bool), typeof(MessageDateTimeEdit), new FrameworkPropertyMetadata(true));

		public bool IsClearButtonEnabled
		{
			get => (bool)base.GetValue(IsClearButtonEnabledProperty);
			set => base.SetValue(IsClearButtonEnabledProperty, value);
		}

		#endregion

		#region DefaultUtcDateTime

		public static readonly DependencyProperty DefaultUtcDateTimeProperty =
			DependencyProperty.Register(nameof(DefaultUtcDateTime), typeof(DateTime?), typeof(MessageDateTimeEdit));

		public DateTime? DefaultUtcDateTime
		{
			get => (DateTime?)base.GetValue(DefaultUtcDateTimeProperty);
			set => base.SetValue(DefaultUtcDateTimeProperty, value);
		}

		#endregion

		#region Constructor

		public MessageDateTimeEdit()
		{
			InitializeComponent();
		}

		#endregion

		#region DateEdit

		#region Methods

		/// <summary>
		/// Runs on each seeding of the picker; the order of preference is edit value, then default,
		/// then now.
		/// </summary>
		protected override void InitializeDateTimePicker(DateTimePicker dateTimePicker)
		{
			DateTime? editValue = EditValue as DateTime?;
			DateTime dateTime;
			if (editValue.HasValue)
				dateTime = editValue.Value;
            else if (DefaultUtcDateTime is DateTime defaultUtcDate)
                dateTime = defaultUtcDate;
            else
                dateTime = System.DateTime.UtcNow;
			// The picker's value is always marked UTC, as are the edit value and the default.
			dateTimePicker.Value = System.DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			// The time part is computed from the chosen instant through the ToLocalTimeOfDay
			// extension with the local time zone.
			dateTimePicker.TimeOfDay = dateTime.ToLocalTimeOfDay(TimeZoneInfo.Local);
			// Passing true also delivers Click events that the picker's own buttons already marked
			// handled.
			dateTimePicker.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(DateTimePicker_Click), true);
		}

		private void DateTimePicker_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement src = e.OriginalSource as FrameworkElement;
			// Only the button whose element name is PART_NowButton is acted on; other clicks pass
			// through.
			if (src != null && src.Name == "PART_NowButton")
			{
				DateTimePicker dateTimePicker = (DateTimePicker)sender;
				DateTime dateTime = System.DateTime.Now;
				dateTimePicker.TimeOfDay = dateTime.ToLocalTimeOfDay(TimeZoneInfo.Local);
				// Uses local DateTime.Now, unlike the UTC seeding done when the picker is
				// initialized.
				dateTimePicker.Value = new DateTime?(dateTime);
			}
		}

		/// <summary>
		/// Removing with a new delegate still matches the one added earlier, because handlers
		/// compare by target and method.
		/// </summary>
		protected override bool RaisePopupClosing(PopupCloseMode mode, object value)
		{
            (PopupContent as UIElement)?.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(DateTimePicker_Click));
			return base.RaisePopupClosing(mode, value);
		}

		protected override DateTimeChangeEventArgs CreateDateTimeChange(DateTimePicker dateTimePicker)
		{
			// The picker's date and local time of day are combined into one UTC value through the
			// ToUtcDateTime extension.
			DateTime? utcDateTime = dateTimePicker.Value.ToUtcDateTime(dateTimePicker.TimeOfDay, TimeZoneInfo.Local);
			// With a UTC result, the time is computed again from it; with no result, the picker's
			// own time of day is kept.
			TimeSpan timeSpan = utcDateTime.HasValue
				? utcDateTime.Value.ToLocalTimeOfDay(TimeZoneInfo.Local)
				: dateTimePicker.TimeOfDay;
			// The event carries the previous edit value, the new UTC value and the time of day.
			return new DateTimeChangeEventArgs(EditValue as DateTime?, utcDateTime, new TimeSpan?(timeSpan));
		}

		#endregion

		#endregion
	}
}
