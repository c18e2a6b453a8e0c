/*
 * Builds the response objects that describe one mail message for the browser view: its attachment
 * list, its schedule block, and wrappers for card, memo and zoom items. GetSchedule takes the
 * calendar attached to the message body and fills three parts from it. The first is a date/time
 * text from EventData. The second is the event body from Information. The third is a per-viewer
 * block from MyEvent, which uses MyEventStatus to turn the reply status into a localized label.
 * MailScheduleMenuLabel maps menu modes to labels. The nested RefreshData carries the view flags,
 * change events and cancellation token that these methods read through the ref parameter.
 */
namespace LanvaNo.Controls.Mail {
    using Ical.Net;
    using Ical.Net.CalendarComponents;
    using LanvaNo.Controls;
    using LanvaNo.Types.Card;
    using LanvaNo.Types.Mail;
    using LanvaNo.ViewModel;
    using LanvaNo.ViewModel.Project;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// メールメッセージブラウザコントロール
    /// </summary>
    public partial class MailMessageBrowserControl : LanvaNo.Controls.MessageBrowserControl {
        /// <summary>
        /// Gets attachments.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>A List<MessageAttachmentResponseObj>? .</returns>
        private List<MessageAttachmentResponseObj>? GetAttachments(ref RefreshData param)
        {
            var messageBody = param.messageVM.MessageBody();
            // A message without a body has no attachments to report, so the caller gets null
            // rather than an empty list.
            if (messageBody is null) {
                return null;
            }
            var attachments = messageBody.Attachments();
            // The null-conditional makes a null collection and an empty one fall through to the
            // same null result.
            if (attachments?.Any() == true) {
                // Each attachment becomes a response entry carrying only its name and delivery
                // URL, in the collection's order.
                return attachments.Select(x => {
                    var obj = new MessageAttachmentResponseObj();
                    obj.file_name(x.AttachmentName());
                    obj.delivery_url(x.DeliveryUrl());
                    return obj;
                }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Gets schedule.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>A MessageScheduleResponseObj? .</returns>
        private MessageScheduleResponseObj? GetSchedule(ref RefreshData param)
        {
            // Returns null when there is no body or the body carries no calendar, so only messages
            // with a schedule get a schedule block.
            var messageBody = param.messageVM.MessageBody();
            if (messageBody is not null) {
                var calendar = messageBody.MailSchedule();
                if (calendar is not null) {
                    // The event may be null here. EventData and Information then return empty
                    // strings, but MyEvent still runs on the calendar.
                    var calendarEvent = calendar.MailCalendarEvent();
                    var obj = new MessageScheduleResponseObj();
                    obj.event_data(EventData(calendarEvent));
                    obj.schedule_summary(Information(calendarEvent));
                    obj.my_event(MyEvent(messageBody.ScheduleStatus(), calendar, ref param));
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// EventData.
        /// </summary>
        /// <param name="calendarEvent">The calendarEvent.</param>
        /// <returns>A string.</returns>
        internal static string EventData(CalendarEvent? calendarEvent)
        {
            // Any of a null event, a missing start or a missing end yields an empty string.
            if (calendarEvent is not null) {
                if (calendarEvent.Start is not null) {
                    if (calendarEvent.End is not null) {
                        // Both ends are converted to UTC and then to the machine's local zone, so
                        // the day comparison below uses local calendar dates.
                        var startTime = calendarEvent.Start.AsUtc.ToLocalTime();
                        var endTime = calendarEvent.End.AsUtc.ToLocalTime();
                        // Example: 09:00–10:00 on the same local day takes the single-day format,
                        // with arguments {0} date, {1} start, {2} end and {3} newline.
                        if (startTime.Date == endTime.Date) {
                            return string.Format(IPWorks.CalendarEventDataString(), startTime.Date, startTime, endTime, Environment.NewLine);
                        }
                        // Example: 23:00 to 00:30 the next day takes the cross-day format, with
                        // arguments {0} start date, {1} start, {2} end date, {3} end and {4}
                        // newline.
                        return string.Format(IPWorks.CalendarEventDataCrossDayString(), startTime.Date, startTime, endTime.Date, endTime, Environment.NewLine);
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Information.
        /// </summary>
        /// <param name="calendarEvent">The calendarEvent.</param>
        /// <returns>A string.</returns>
        internal static string Information(CalendarEvent? calendarEvent)
        {
            if (calendarEvent is not null) {
                return calendarEvent.Body();
            }
            return "";
        }

        /// <summary>
        /// MyEvent.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="schedule">The schedule.</param>
        /// <param name="param">The param.</param>
        /// <returns>A MessageScheduleEventResponseObj? .</returns>
        private MessageScheduleEventResponseObj? MyEvent(MailScheduleStatus status, Calendar schedule, ref RefreshData param)
        {
            // A message this user sent and owns gets no personal block, so the view shows no reply
            // controls for it.
            if (param.messageVM.IsSentMessage() && IsOwnMessage(param.messageVM)) {
                return null;
            }
            // A viewer who is not an attendee only sees who organized the event, with no RSVP or
            // status fields.
            if (!IsAttendee(param.messageVM, schedule)) {
                var organizerEvent = new MessageScheduleEventResponseObj();
                organizerEvent.organizer(schedule.OrganizerName());
                return organizerEvent;
            }
            // Attendees get the RSVP flag from the calendar and a localized label for their
            // current reply.
            var obj = new MessageScheduleEventResponseObj();
            obj.is_attendee(true);
            obj.rsvp(schedule.IsResponseRequested());
            obj.status(MyEventStatus(status));
            return obj;
        }

        /// <summary>
        /// MyEventStatus.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>A string.</returns>
        internal static string MyEventStatus(MailScheduleStatus status)
        {
            // Accept, refuse and tentative each map to their own label; any other status falls
            // through to an empty string.
            switch (status) {
                case MailScheduleStatus.accept:
                    return IPWorks.MailScheduleStatus_Accept();
                case MailScheduleStatus.refuse:
                    return IPWorks.MailScheduleStatus_Reject();
                case MailScheduleStatus.tentative:
                    return IPWorks.MailScheduleStatus_Tentative();
            }
            return "";
        }

        /// <summary>
        /// MailScheduleMenuLabel.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns>A string.</returns>
        internal static string MailScheduleMenuLabel(RefreshDataMenuMode mode)
        {
            // Each of the three menu modes has its own label; any other value gives an empty
            // string.
            switch (mode) {
                case RefreshDataMenuMode.None:
                    return IPWorks.MailScheduleNoneMenuLabel();
                case RefreshDataMenuMode.OnlyMemoAndCard:
                    return IPWorks.MailScheduleOnlyMemoAndCardMenuLabel();
                case RefreshDataMenuMode.All:
                    return IPWorks.MailScheduleAllMenuLabel();
            }
            return "";
        }

        /// <summary>
        /// Gets card.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>A MessageCardItemResponseObj.</returns>
        private MessageCardItemResponseObj? GetCard(ICardItem x)
        {
            // GetMemo and GetZoom delegate to the same GetCardItem call, so all three give the
            // same result for the same item.
            return GetCardItem(x);
        }

        /// <summary>
        /// Gets memo.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>A MessageCardItemResponseObj.</returns>
        private MessageCardItemResponseObj? GetMemo(ICardItem x)
        {
            return GetCardItem(x);
        }

        /// <summary>
        /// Gets zoom.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>A MessageCardItemResponseObj.</returns>
        private MessageCardItemResponseObj? GetZoom(ICardItem x)
        {
            return GetCardItem(x);
        }

        /// <summary>
        /// Defines the <see cref="RefreshData" />.
        /// </summary>
        public abstract partial class RefreshData : IDisposable {
            /// <summary>
            /// Gets or sets a value indicating whether EnableThreadView.
            /// </summary>
            public bool EnableThreadView { get; set; }
            /// <summary>
            /// Gets or sets the MenuMode.
            /// </summary>
            public RefreshDataMenuMode MenuMode { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether IsPrintMode.
            /// </summary>
            public bool IsPrintMode { get; set; }
            /// <summary>
            /// Defines the MessagePropertyChanged.
            /// </summary>
            public event Action<MessageBaseVM, PropertyChangedEventArgs>? MessagePropertyChanged;
            /// <summary>
            /// Defines the MessageCardItemChanged.
            /// </summary>
            public event Action<MessageBaseVM, NotifyCollectionChangedEventArgs>? MessageCardItemChanged;
            /// <summary>
            /// Gets the CancelToken.
            /// </summary>
            public CancellationToken CancelToken { get {
                // Each read returns the token of tokenSource at that moment, so work holding it
                // sees cancellation of that source.
                return tokenSource.Token;
            }
}
        }
        /// <summary>
        /// MessagePropertyChangedProject.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>A void.</returns>
        internal static void MessagePropertyChangedProject(ref RefreshData param)
        {
            // Only project messages have balloon attachments to refresh; other message kinds are
            // ignored here.
            if (param.message is ProjectMessageVM vm) {
                vm.IsBalloonAttachedRefresh();
            }
        }
    }
}
