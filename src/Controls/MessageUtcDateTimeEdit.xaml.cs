/*
 * A popup date-time editor that adds UTC offset handling and display options on top of
 * MessageDateTimePopupEdit. When the popup's picker opens, InitializeDateTimePicker seeds it with
 * the current edit value or a default, and with EditUtcOffset. When the user commits a change,
 * ApplyDateTimeChange records the picked value with its offset in ValueWithOffset and copies the
 * picker's offset back into EditUtcOffset, so the next opening starts at that offset. Four
 * display-related properties rebuild the shown text through one shared change callback, and the
 * remaining flags have no callback here.
 */
using Jaldevo.App.Controls;
using System;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>
    /// MessageUtcDateTimeEdit.xaml 的交互逻辑
    /// </summary>
    public partial class MessageUtcDateTimeEdit : MessageDateTimePopupEdit
    {
        /// <summary>
        /// Defaults to null, which InitializeDateTimePicker treats as a zero offset, so a fresh
        /// control opens its picker in UTC.
        /// </summary>
        public static readonly DependencyProperty EditUtcOffsetProperty = DependencyProperty.Register(nameof(EditUtcOffset),
            typeof(TimeSpan?),
            typeof(MessageUtcDateTimeEdit));

        public static readonly DependencyProperty DisplayUtcOffsetProperty = DependencyProperty.Register(nameof(DisplayUtcOffset),
            typeof(TimeSpan?),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(null,
                DisplayPropertyChanged));

        public static readonly DependencyProperty BtnClearIsEnabledProperty = DependencyProperty.Register(nameof(BtnClearIsEnabled),
            typeof(bool?),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsShowOffsetProperty = DependencyProperty.Register(nameof(IsShowOffset),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(false,
                DisplayPropertyChanged));

        public static readonly DependencyProperty UseLastTimeAsDefaultProperty = DependencyProperty.Register(nameof(UseLastTimeAsDefault),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(false,
                DisplayPropertyChanged));

        public static readonly DependencyProperty DefaultDateTimeProperty = DependencyProperty.Register(nameof(DefaultDateTime),
            typeof(DateTime?),
            typeof(MessageUtcDateTimeEdit));

        public static readonly DependencyProperty IsTimeZoneComboBoxVisibleProperty = DependencyProperty.Register(nameof(IsTimeZoneComboBoxVisible),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsNowButtonVisibleProperty = DependencyProperty.Register(nameof(IsNowButtonVisible),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(true));

        public static readonly DependencyProperty AllowMidnightProperty = DependencyProperty.Register(nameof(AllowMidnight),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsShowTimeProperty = DependencyProperty.Register(nameof(IsShowTime),
            typeof(bool),
            typeof(MessageUtcDateTimeEdit),
            new PropertyMetadata(true,
                DisplayPropertyChanged));

        /// <summary>
        /// Written only by ApplyDateTimeChange in this class, so it stays null until the user
        /// commits a value from the picker.
        /// </summary>
        public static readonly DependencyProperty ValueWithOffsetProperty = DependencyProperty.Register(nameof(ValueWithOffset),
            typeof(DateTimeOffset?),
            typeof(MessageUtcDateTimeEdit));

        /// <summary>
        /// The value last picked in the popup, with its UTC offset.
        /// </summary>
        public DateTimeOffset? ValueWithOffset
        {
            get => (DateTimeOffset?)this.GetValue(ValueWithOffsetProperty);
            set => this.SetValue(ValueWithOffsetProperty, value);
        }

        public TimeSpan? DisplayUtcOffset
        {
            get => (TimeSpan?)this.GetValue(DisplayUtcOffsetProperty);
            set => this.SetValue(DisplayUtcOffsetProperty, value);
        }

        public TimeSpan? EditUtcOffset
        {
            get => (TimeSpan?)this.GetValue(EditUtcOffsetProperty);
            set => this.SetValue(EditUtcOffsetProperty, value);
        }
        public bool BtnClearIsEnabled
        {
            get => (bool)this.GetValue(BtnClearIsEnabledProperty);
            set => this.SetValue(BtnClearIsEnabledProperty, value);
        }
        public bool IsShowOffset
        {
            get => (bool)this.GetValue(IsShowOffsetProperty);
            set => this.SetValue(IsShowOffsetProperty, value);
        }
        /// <summary>
        /// 上次保存的时间作为默认值
        /// </summary>
        public bool UseLastTimeAsDefault
        {
            get => (bool)this.GetValue(UseLastTimeAsDefaultProperty);
            set => this.SetValue(UseLastTimeAsDefaultProperty, value);
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public DateTime? DefaultDateTime
        {
            get => (DateTime?)this.GetValue(DefaultDateTimeProperty);
            set => this.SetValue(DefaultDateTimeProperty, value);
        }
        /// <summary>
        /// 是否显示时区选择框
        /// </summary>
        public bool IsTimeZoneComboBoxVisible
        {
            get => (bool)this.GetValue(IsTimeZoneComboBoxVisibleProperty);
            set => this.SetValue(IsTimeZoneComboBoxVisibleProperty, value);
        }
        /// <summary>
        /// 是否显示Now按钮
        /// </summary>
        public bool IsNowButtonVisible
        {
            get => (bool)this.GetValue(IsNowButtonVisibleProperty);
            set => this.SetValue(IsNowButtonVisibleProperty, value);
        }

        public bool AllowMidnight
        {
            get => (bool)this.GetValue(AllowMidnightProperty);
            set => this.SetValue(AllowMidnightProperty, value);
        }
        /// <summary>
        /// 是显示时间部分
        /// </summary>
        public bool IsShowTime
        {
            get => (bool)this.GetValue(IsShowTimeProperty);
            set => this.SetValue(IsShowTimeProperty, value);
        }


        /// <summary>
        /// BaseUtcOffset is the zone's standard offset and ignores daylight saving, so a zone at
        /// +01:00 in winter still reports +01:00 while its clocks run at +02:00 in summer.
        /// </summary>
        public static TimeSpan LocalUtcOffset => TimeZoneInfo.Local.BaseUtcOffset;

        /// <summary>
        /// Shared by DisplayUtcOffset, IsShowOffset, UseLastTimeAsDefault and IsShowTime, so
        /// changing any one of these four rebuilds the display text.
        /// </summary>
        private static void DisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MessageUtcDateTimeEdit c)
            {
                c.Refresh();
            }
        }

        /// <summary>
        /// 组件初始化
        /// </summary>
        public MessageUtcDateTimeEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only delegates to the inherited UpdateDisplayText, giving the change callback a single
        /// entry point.
        /// </summary>
        private void Refresh() => UpdateDisplayText();


        /// <summary>
        /// 用来初始化类似DateTimePicker的显示控件
        /// </summary>
        protected override void InitializeDateTimePicker(Jaldevo.App.Controls.DateTimePicker dateTimePicker)
        {
            DateTime value;
            // Without a time part, the picker opens at DefaultDateTime as given, or at today 00:00
            // from DateTime.Now.Date when that is null. With the time part shown, the same case
            // opens at the current clock time instead.
            if (!IsShowTime)
            {
                // The as-cast gives null for anything that is not a boxed DateTime, such as null
                // or a DateTimeOffset, so those cases fall back to the default.
                value = EditValue as DateTime? ?? GetDefaultDateTime();
            }
            else
            {
                value = GetValueDateTime();
            }
            dateTimePicker.Value = value;
            // Without a stored offset, the picker starts at UTC rather than at the local offset.
            dateTimePicker.UtcOffset = EditUtcOffset ?? TimeSpan.Zero;
        }

        /// <summary>
        /// 获取默认的日期
        /// </summary>
        private DateTime GetDefaultDateTime() => DefaultDateTime ?? DateTime.Now.Date;
        /// <summary>
        /// The value the picker opens at when the time is shown: the edit value, else the default
        /// date-time, else the current time.
        /// </summary>
        private DateTime GetValueDateTime() => EditValue as DateTime? ?? DefaultDateTime ?? DateTime.Now;
        /// <summary>
        /// ValueWithOffset is set before the base call, so it already holds the new value while the
        /// base applies the change. EditUtcOffset is read from the picker afterwards, so the next
        /// InitializeDateTimePicker reopens at the offset the user last chose.
        /// </summary>
        protected override void ApplyDateTimeChange(DateTimeChangeEventArgs args, DateTimePicker dateTimePicker)
        {
            ValueWithOffset = args.DateTimeOffset;
            base.ApplyDateTimeChange(args, dateTimePicker);
            EditUtcOffset = dateTimePicker.UtcOffset;
        }
    }


}
