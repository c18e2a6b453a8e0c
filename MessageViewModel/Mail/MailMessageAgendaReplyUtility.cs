using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using LanvaNo.Types.Mail;
using MimeKit;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>How the user answers an invitation.</summary>
    public enum ScheduleReplyStatus
    {
        None,
        Accepted,
        Tentative,
        Declined,
    }

    /// <summary>
    /// Answering an invitation that a message carries: its calendar read, the answer sent to the
    /// organizer (an iCalendar REPLY), recorded on the message, and an accepted event put in the
    /// user's schedule.
    /// </summary>
    public static class MailMessageAgendaReplyUtility
    {
        public static Ical.Net.Calendar ParseSchedule(MailMessageBody body)
            => string.IsNullOrEmpty(body?.CalendarText) ? null : Ical.Net.Calendar.Load(body.CalendarText);

        public static ScheduleReplyStatus GetReplyStatus(MailMessageBody body)
            => Enum.TryParse(body?.ReplyStatus, out ScheduleReplyStatus status) ? status : ScheduleReplyStatus.None;

        public static bool HasOrganizer(Ical.Net.Calendar schedule) => schedule?.Events.FirstOrDefault()?.Organizer?.Value != null;

        public static Task ReplyAgendaResponse(MailMessageVM message, ScheduleReplyStatus status)
        {
            var store = MailStore.Active;
            store.ScheduleReplies[message.GetHappenNo()] = status.ToString();
            store.Save();
            return Task.CompletedTask;
        }

        /// <summary>Sends the answer from the account to the invitation's organizer.</summary>
        public static async Task<bool> SendReplyAsync(MailAccount account, Ical.Net.Calendar schedule, ScheduleReplyStatus status)
        {
            var invitation = schedule.Events.First();
            var reply = new Ical.Net.Calendar { Method = "REPLY" };
            var answer = new CalendarEvent
            {
                Uid = invitation.Uid,
                Summary = invitation.Summary,
                DtStart = invitation.DtStart,
                DtEnd = invitation.DtEnd,
                Organizer = invitation.Organizer,
            };
            answer.Attendees.Add(new Attendee("mailto:" + account.EmailAddress)
            {
                ParticipationStatus = status == ScheduleReplyStatus.Accepted ? "ACCEPTED" : status == ScheduleReplyStatus.Tentative ? "TENTATIVE" : "DECLINED",
            });
            reply.Events.Add(answer);
            var message = new MimeMessage { Subject = status + ": " + invitation.Summary };
            message.From.Add(MailboxAddress.Parse(account.EmailAddress));
            message.To.Add(MailboxAddress.Parse(invitation.Organizer.Value.AbsoluteUri.Replace("mailto:", "")));
            var part = new TextPart("calendar") { Text = new CalendarSerializer().SerializeToString(reply) };
            part.ContentType.Parameters.Add("method", "REPLY");
            message.Body = part;
            await MailService.Instance.SendAsync(account, message);
            return true;
        }

        /// <summary>Puts the accepted event in the default calendar of the schedule that the tab shows.</summary>
        public static Task CommitToScheduleAsync(Ical.Net.Calendar schedule)
        {
            VMLocator.ScheduleManager.AddInvitation(schedule.Events.First());
            return Task.CompletedTask;
        }
    }
}
