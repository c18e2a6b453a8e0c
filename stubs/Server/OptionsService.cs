// Stand-in for the back-end server's user services of the options area: it keeps the feedback
// that users send, gives the signed-in user's account page, feeds the program's settings and the
// notices published to it (none at start).
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Net;

namespace LanvaNo.StubServer
{
    /// <summary>A feedback as the server received it.</summary>
    public sealed record FeedbackEntry(string UserId, string EmailAddress, string Content, DateTime Received);

    /// <summary>A notice that the server gives every user.</summary>
    public sealed record NoticeEntry(int Id, string Title, string Content);

    public sealed partial class StubServer
    {
        /// <summary>The notices that the server gives the program, oldest first.</summary>
        public ConcurrentQueue<NoticeEntry> Notices { get; } = new ConcurrentQueue<NoticeEntry>();

        /// <summary>The settings that the server gives the program (its settings feed).</summary>
        public ConcurrentDictionary<string, string> ClientSettings { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>The feedback received, oldest first.</summary>
        public ConcurrentQueue<FeedbackEntry> Feedbacks { get; } = new ConcurrentQueue<FeedbackEntry>();

        partial void ServeOptions(HttpListenerContext context, string route, JObject body, ref bool handled)
        {
            switch (route)
            {
                case "POST /api/feedback":
                    if (string.IsNullOrWhiteSpace((string)body["content"]))
                        Reply(context, 400, new { error = "The feedback is empty." });
                    else
                    {
                        Feedbacks.Enqueue(new FeedbackEntry(SessionUser(context) ?? (string)body["userId"], (string)body["emailAddress"], (string)body["content"], DateTime.Now));
                        Reply(context, 200, new { received = true });
                    }
                    break;
                case "GET /api/notices":
                    Reply(context, 200, Notices.ToArray());
                    break;
                case "GET /api/settings":
                    Reply(context, 200, new { values = ClientSettings });
                    break;
                case "GET /api/user/member":
                    var user = SessionUser(context);
                    if (user == null)
                        Reply(context, 401, new { error = "Sign in first." });
                    else
                        Reply(context, 200, prefix + "member?user=" + Uri.EscapeDataString(user));
                    break;
                case "GET /member":
                    ReplyText(context, 200, "text/html", "<html><body><p>Account of " + WebUtility.HtmlEncode(context.Request.QueryString["user"]) + "</p></body></html>");
                    break;
                default:
                    return;
            }
            handled = true;
        }
    }
}
