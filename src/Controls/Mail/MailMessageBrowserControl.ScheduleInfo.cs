/*
 * Builds the response objects that describe a mail message's attachments and embedded calendar
 * schedule, and formats the schedule's time, alarm and status text. GetAttachmentInfos and
 * GetScheduleInfo both read the body from o.messageVM and return null when there is no body or
 * nothing was found. GetScheduleInfo converts the schedule to an event for its summary and
 * location, then hands the body's schedule status to GetScheduleEvents. Card conversions all defer
 * to mailMessageBrowserContentObjects.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using LanvaNo.Converters.Project;
using LanvaNo.Properties;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Calendar;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        private List<MessageAttachmentResponseObj> GetAttachmentInfos( ref BrowserState o )
		{
			var body = o.messageVM.GetBody();
			var atts = body is null ? null : MailMessageV4BodyConverter.GetAttachments( body );
			// The null-conditional comparison covers both a null result and an empty sequence, so
			// callers get null rather than an empty list.
			if ( atts?.Any() != true )
				return null;

			return atts.Select( x => new MessageAttachmentResponseObj
			{
				AttachmentTag = MailAttachmentConverter.AsAttachmentTag( x ),
				Visibility = MailAttachmentConverter.AsVisibility( x ),
			} ).ToList();
		}

        private MessageScheduleResponseObj GetScheduleInfo( ref BrowserState o )
		{
			var body = o.messageVM.GetBody();

			if ( body is null )
				return null;

			var sche = MailMessageV4BodyConverter.GetSchedule( body );
			if ( sche is null )
				return null;

			var ev = CalendarConverter.AsEvent( sche );

			return new MessageScheduleResponseObj
			{
				Summary = CalendarEventConverter.AsSummary( ev ),
				Location = CalendarEventConverter.AsLocation( ev ),
				Events = GetScheduleEvents( MailScheduleV4BodyConverter.ScheduleStatus( body ), sche, ref o ),
			};
		}
        internal static string AsScheduleTime( CalendarEvent calendarEvent )
		{
			// A missing event, start or end yields an empty string instead of a partial range.
			if ( calendarEvent?.DtStart is null || calendarEvent.DtEnd is null )
				return "";

			// Both ends are converted to local time before comparing dates, so the same-day test
			// uses the local calendar day; start 09:00 and end 21:00 on one day print as "yyyy.
			// MM. dd 09:00 ~ 21:00" plus the zone name.
			var start = calendarEvent.DtStart.Value.ToLocalTime();
			var end = calendarEvent.DtEnd.Value.ToLocalTime();

			// The HH format is the 24-hour clock, so 09:00 and 21:00 print as different
			// times.
			return start.Date == end.Date
				? string.Format( "{0:yyyy. MM. dd} {1:HH:mm} ~ {2:HH:mm} {3}", start.Date, start, end, TimeZoneInfo.Local.DisplayName )
				: string.Format( "{0:yyyy. MM. dd} {1:HH:mm} ~ {2:yyyy. MM. dd} {3:HH:mm} {4}", start.Date, start, end.Date, end, TimeZoneInfo.Local.DisplayName );
		}
		internal static string AsScheduleAlarm( CalendarEvent calendarEvent )
		{
			// The empty property pattern matches any non-null alarm collection; a null event or
			// null Alarms gives an empty string.
			return calendarEvent?.Alarms is { } alarms
				? CalendarEventAlarmConverter.AsMessage( alarms )
				: "";
		}
        private MessageScheduleEventResponseObj GetScheduleEvents( MailScheduleStatus status, Calendar schedule, ref BrowserState o )
		{
			// A draft for which Proceed returns true gets no event block at all.
			if ( o.messageVM.IsDraft && MailScheduleV4BodyConverter.Proceed( this, o.messageVM ) )
				return null;

			// When V4Senders is true the block is made visible with organizer and status text;
			// otherwise only the schedule's JSON description is filled in.
			var v4Senders = MailScheduleV4BodyConverter.V4Senders( this, o.messageVM, schedule );
			return v4Senders 
				? new MessageScheduleEventResponseObj
				{
					Visibility = true,
					IsOrganizer = CalendarConverter.IsOrganizer( schedule ),
					Status = AsDescription( status ),
				}
				: new MessageScheduleEventResponseObj
				{
					Description = CalendarConverter.AsJsonDescription( schedule ),
				};
		}
		internal static string AsDescription( MailScheduleStatus status )
		{
			// Any status other than the three listed falls through to an empty string.
			return status switch
			{
				MailScheduleStatus.Accept => LocalizedResources.Mail_Schedule_Accept_Message,
				MailScheduleStatus.Refuse => LocalizedResources.Mail_Schedule_Refuse_Messsage,
				MailScheduleStatus.Tentative => LocalizedResources.Mail_Schedule_Tentative_Message,
				_ => ""
			};
		}
        internal static string AsDescription( RefreshDataMenuMode mode )
		{
			return mode switch
			{
				RefreshDataMenuMode.None => LocalizedResources.Mail_RefreshData_Mode_None,
				RefreshDataMenuMode.OnlyMemoAndCard => LocalizedResources.Mail_RefreshData_Mode_OnlyMemoAndCard,
				RefreshDataMenuMode.All => LocalizedResources.Mail_RefreshData_Mode_All,
				_ => "",
			};
		}
        /// <summary>
        /// All three card helpers make the identical call, so they return the same result for the
        /// same item.
        /// </summary>
        private MessageCardItemResponseObj ToCardInfo( Types.Card.ICardItem x )
		{
			return mailMessageBrowserContentObjects.ToCardInfo( this, x );
		}
        private MessageCardItemResponseObj ToCardItem( Types.Card.ICardItem x )
		{
			return mailMessageBrowserContentObjects.ToCardInfo( this, x );
		}
        private MessageCardItemResponseObj ToRelateCardInfo( Types.Card.ICardItem x )
		{
			return mailMessageBrowserContentObjects.ToCardInfo( this, x );
		}
        internal static void ValidateMessageVM( ref MessageHolder o )
		{
			// Only project messages get their editor selection applied; other message types are
			// left untouched.
			if ( o.message is ProjectMessageVM v )
				v.EditorSelectRange();
		}
    }
}
