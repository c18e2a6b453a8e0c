// Stand-in for DevExpress WPF: a date editor whose popup is a calendar (DateNavigator). DateTime
// and EditValue follow each other; the text shows the date in MaskCulture's short date format.
using System;
using System.Globalization;
using System.Windows;

namespace DevExpress.Xpf.Editors.DateNavigator
{
    public class DateNavigator : System.Windows.Controls.Calendar
    {
        /// <summary>Shows the month of <paramref name="dateTime"/> without selecting it.</summary>
        public void SetCurrentDateTime(DateTime dateTime) => DisplayDate = dateTime;
    }
}

namespace DevExpress.Xpf.Editors
{
    public class DateEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            nameof(DateTime), typeof(DateTime), typeof(DateEdit),
            new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateEdit)d).OnDateTimeChanged((DateTime)e.OldValue, (DateTime)e.NewValue)));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(DateTime?), typeof(DateEdit));

        public static readonly DependencyProperty MaskCultureProperty = DependencyProperty.Register(
            nameof(MaskCulture), typeof(CultureInfo), typeof(DateEdit),
            new PropertyMetadata(null, (d, e) => ((DateEdit)d).UpdateDisplayText()));

        private DateNavigator.DateNavigator navigator;
        private bool syncing;

        public DateTime DateTime
        {
            get => (DateTime)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        /// <summary>The earliest date the calendar offers.</summary>
        public DateTime? MinValue
        {
            get => (DateTime?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public CultureInfo MaskCulture
        {
            get => (CultureInfo)GetValue(MaskCultureProperty);
            set => SetValue(MaskCultureProperty, value);
        }

        private CultureInfo Culture => MaskCulture ?? CultureInfo.CurrentCulture;

        /// <summary>Called when DateTime changes; the value it is given becomes the EditValue.</summary>
        protected virtual void OnDateTimeChanged(DateTime oldDateTime, DateTime dateTime)
        {
            if (syncing)
                return;
            syncing = true;
            try
            {
                EditValue = dateTime;
            }
            finally
            {
                syncing = false;
            }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing && newValue is DateTime dateTime)
            {
                syncing = true;
                try
                {
                    DateTime = dateTime;
                }
                finally
                {
                    syncing = false;
                }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        private protected override string FormatDisplayText(object editValue) =>
            editValue is DateTime dateTime ? dateTime.ToString("d", Culture) : base.FormatDisplayText(editValue);

        protected override void OnDisplayTextChanged(string displayText)
        {
            if (string.IsNullOrWhiteSpace(displayText))
                EditValue = null;
            else if (DateTime.TryParse(displayText, Culture, DateTimeStyles.None, out var parsed))
                DateTime = parsed.Date + DateTime.TimeOfDay;
        }

        private protected override object CreatePopupContent()
        {
            if (navigator == null)
            {
                navigator = new DateNavigator.DateNavigator();
                navigator.SelectedDatesChanged += (s, e) =>
                {
                    if (IsPopupOpen && navigator.SelectedDate.HasValue)
                        ClosePopup(PopupCloseMode.Normal);
                };
            }
            // MinValue only limits the first date the calendar offers, and typed text or a
            // DateTime set below it is kept as it is, unlike the DevExpress DateEdit, which keeps
            // its value within MinValue.
            navigator.DisplayDateStart = MinValue;
            var current = EditValue as DateTime?;
            navigator.SelectedDate = current?.Date;
            navigator.DisplayDate = current ?? DateTime.Today;
            return navigator;
        }

        private protected override void AcceptPopupValue(PopupCloseMode mode)
        {
            if (mode == PopupCloseMode.Normal && navigator?.SelectedDate is DateTime picked && picked.Date != (EditValue as DateTime?)?.Date)
                DateTime = picked.Date + DateTime.TimeOfDay;
        }
    }
}
