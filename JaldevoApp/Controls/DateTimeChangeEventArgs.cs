using System;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// A date-time picked in a <see cref="DateTimePicker"/> and confirmed: the editor's value
    /// before, the picked value and the picked time of day.
    /// </summary>
    public class DateTimeChangeEventArgs : EventArgs
    {
        public DateTimeChangeEventArgs(DateTime? oldValue, DateTime? newValue, TimeSpan? time)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Time = time;
        }

        public DateTime? OldValue { get; }
        public DateTime? NewValue { get; }
        public TimeSpan? Time { get; }

        /// <summary>
        /// The picked value with its UTC offset: zero for a UTC value, otherwise the local zone's
        /// offset at that time; null when nothing was picked.
        /// </summary>
        public DateTimeOffset? DateTimeOffset
        {
            get
            {
                if (!NewValue.HasValue)
                    return null;

                var value = NewValue.Value;
                var offset = value.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(value);
                return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), offset);
            }
        }
    }

    public delegate void DateTimeChangeEventHandler(object sender, DateTimeChangeEventArgs e);
}
