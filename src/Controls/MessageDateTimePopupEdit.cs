using DevExpress.Xpf.Editors;
using Jaldevo.App.Controls;
using System;
using System.Windows;
using System.Linq;
using DevExpress.Xpf.Editors.Popups;

namespace LanvaNo.Controls
{
    /// <summary>
    /// Text box with dynamically created popup content
    /// </summary>
    public class MessageDateTimePopupEdit : PopupBaseEdit
    {
        /// <summary>
        /// Handles value change of date time picker session
        /// </summary>
        public event DateTimeChangeEventHandler DateTimeChange;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageDateTimePopupEdit()
        {
            // popup can be closed for canceling
            CancelMode = true;
            CommitMode = false;
            // the picker stands inside the popup content, where GetDateTimePicker looks for it
            PopupContent = new System.Windows.Controls.Border { Child = new DateTimePicker() };
        }

        /// <summary>
        /// Raise before popup opening 
        /// </summary>
        /// <returns>If false, popup will not open</returns>
        protected override bool RaisePopupOpening()
        {
            // Read-only editors never open the popup, so no picker session starts for them.
            return ReadOnly ? false : base.RaisePopupOpening();
        }

        /// <summary>
        /// Raised after popup opening
        /// </summary>
        protected override void RaisePopupOpened()
        {
            base.RaisePopupOpened();

            var dateTimePicker = GetDateTimePicker();
            InitializeDateTimePicker(dateTimePicker);
            // Handlers are attached on every opening and detached in RaisePopupClosing, so each
            // open session has exactly one subscription per button.
            dateTimePicker.OKClick += OnDatePickOK;
            dateTimePicker.CancelClick += OnDatePickCancel;
        }

        /// <summary>
        /// Get DateTimePicker from popup control
        /// </summary>
        /// <returns>DateTimePicker</returns>
        /// <exception cref="InvalidOperationException">No DateTimePicker in popup content</exception>
        protected DateTimePicker GetDateTimePicker()
        {
            EditorPopupControl popupControl = PopupContentControl as EditorPopupControl;
            object dateControl = popupControl != null ? popupControl.Content : null;

            DependencyObject temp = dateControl as DependencyObject;
            if (temp == null)
                throw new InvalidOperationException();

            // Only direct logical children of the popup content are searched, and the first picker
            // found is used.
            var rw = LogicalTreeHelper.GetChildren(temp).OfType<DateTimePicker>().FirstOrDefault();
            if (rw == null)
                throw new InvalidOperationException();

            return rw;
        }

        /// <summary>
        /// Initialize DateTimePicker 
        /// </summary>
        /// <param name="dateTimePicker">DateTimePicker</param>
        protected virtual void InitializeDateTimePicker(DateTimePicker dateTimePicker)
        {
            // An edit value that is not a DateTime, including null, falls back to the current
            // local time, so the picker never opens empty.
            dateTimePicker.Value = EditValue as DateTime? ?? DateTime.Now;
            // Runs after Value is set, so the time part always starts at zero whatever the current
            // value holds.
            dateTimePicker.Time = TimeSpan.Zero;
        }

        /// <summary>
        /// Raises before popup closing.
        /// If return false, popup never closed.
        /// </summary>
        /// <param name="mode">Popup closing mode</param>
        /// <param name="value">Value</param>
        protected override bool RaisePopupClosing(PopupCloseMode mode, object value)
        {
            // Throws InvalidOperationException if the popup content holds no DateTimePicker at
            // this point.
            var dateTimePicker = GetDateTimePicker();
            dateTimePicker.OKClick -= OnDatePickOK;
            dateTimePicker.CancelClick -= OnDatePickCancel;
            // Closing is never vetoed, so any close mode ends the session after the handlers are
            // removed.
            return true;
        }

        private void OnDatePickOK(object sender, EventArgs e)
        {
            var dateTimePicker = GetDateTimePicker();
            var args = CreateDateTimeChange(dateTimePicker);

            // Listeners are raised before EditValue changes, so they still see the old value
            // through EditValue and get both values in args.
            var handler = DateTimeChange;
            if (handler != null)
                handler(this, args);

            ApplyDateTimeChange(args, dateTimePicker);

            // Normal mode closes the popup as confirmed, unlike the Cancel mode used by the cancel
            // button.
            ClosePopup(PopupCloseMode.Normal);
        }

        /// <summary>
        /// Create date time change event args
        /// </summary>
        /// <param name="dateTimePicker">Date time picker</param>
        /// <returns>Date time change event args</returns>
        protected virtual DateTimeChangeEventArgs CreateDateTimeChange(DateTimePicker dateTimePicker)
        {
            return new DateTimeChangeEventArgs(EditValue as DateTime?, dateTimePicker.Value, dateTimePicker.Time);
        }

        /// <summary>
        /// Apply date time change
        /// </summary>
        /// <param name="args">Date time change event args</param>
        /// <param name="dateTimePicker">Date time picker</param>
        protected virtual void ApplyDateTimeChange(DateTimeChangeEventArgs args, DateTimePicker dateTimePicker)
        {
            EditValue = args.NewValue;
        }

        private void OnDatePickCancel(object sender, EventArgs e)
        {
            ClosePopup(PopupCloseMode.Cancel);
        }
    }
}
