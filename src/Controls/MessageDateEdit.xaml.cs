/*
 * Date editor that keeps its popup closed while read-only and stores every changed date with
 * Unspecified kind, keeping the same ticks. When the popup opens on an empty value, it moves the
 * popup's date navigator to the day of DefaultDate. That lookup runs before the base popup-opened
 * handling, and it only changes which day the navigator shows; the edit value stays null.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.DateNavigator;
using DevExpress.Xpf.Editors.Popups;

namespace LanvaNo.Controls
{
    public partial class MessageDateEdit : DateEdit
    {
        #region DefaultDateTime

        public static readonly DependencyProperty DefaultDateTimeProperty =
            DependencyProperty.Register(nameof(DefaultDate), typeof(DateTime?), typeof(MessageDateEdit));

        public DateTime? DefaultDate
        {
            get => (DateTime?)base.GetValue(DefaultDateTimeProperty);
			set => base.SetValue(DefaultDateTimeProperty, value);
        }

		#endregion

		#region Methods

		public MessageDateEdit()
		{
			InitializeComponent();
		}

		protected override bool RaisePopupOpening()
		{
			// Returning false blocks the popup, so a read-only editor can't be changed through the
			// calendar.
			return IsReadOnly ? false : base.RaisePopupOpening();
		}

		protected override void OnPopupOpened()
		{
            InitializeDefaults();
			base.OnPopupOpened();
        }

		protected override void OnDateTimeChanged(DateTime oldDateTime, DateTime dateTime)
		{
            // Only the kind label is replaced and the ticks are not converted, so a UTC 09:00
            // arrives as an Unspecified 09:00.
            if (dateTime.Kind != DateTimeKind.Unspecified)
                dateTime = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);
            base.OnDateTimeChanged(oldDateTime, dateTime);
        }

        #endregion

        #region InitializeDefaults

        private void InitializeDefaults()
        {
			if (EditValue != null)
				return;
			DateTime? defaultDateValue = DefaultDate;
			if (!defaultDateValue.HasValue)
				return;
            // Time of day is dropped; a default at 15:30 shows the navigator on that day at
            // midnight.
            DateTime defaultDate = defaultDateValue.Value.Date;
			EditorPopupBase popup = Popup;
			// Takes the first DateNavigator among the popup child's visual children; with no popup
			// or no navigator, nothing is set.
			DateNavigator dateNavigator = LayoutTreeHelper.GetVisualChildren(popup?.Child as DependencyObject)
				.Where(c => c is DateNavigator)
				.FirstOrDefault() as DateNavigator;
			if (dateNavigator != null)
                dateNavigator.SetCurrentDateTime(defaultDate);
		}

		#endregion
	}
}
