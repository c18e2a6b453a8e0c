// Stand-in for the program's back-end server. It keeps its state in memory: sign-in is a plain
// stand-in that opens a session for any ID with a password; single sign-on hands out one-time
// tokens; the update service offers what was published to it (nothing at start); crash reports
// are kept as they come in.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> singleSignOnTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<int, CrashReportEntry> crashReports = new ConcurrentDictionary<int, CrashReportEntry>();
        private int lastCrashReportId;

        public StubServer(string prefix)
        {
            this.prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        /// <summary>The newest setup that the update service offers, if any.</summary>
        public string LatestVersion { get; set; }
        public string LatestSetupUrl { get; set; }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Dispose() => listener.Close();

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                var body = request.HasEntityBody ? JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()) : new JObject();
                switch (route)
                {
                    case "GET /api/account":
                        Reply(context, 200, new { service = "account" });
                        break;
                    case "POST /api/auth/signin":
                        var userId = (string)body["userId"];
                        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrEmpty((string)body["password"]))
                            Reply(context, 401, new { error = "The ID or password is wrong." });
                        else
                            Reply(context, 200, OpenSession(userId));
                        break;
                    case "POST /api/auth/token":
                        if (singleSignOnTokens.TryRemove((string)body["token"] ?? string.Empty, out var ssoUser))
                            Reply(context, 200, OpenSession(ssoUser));
                        else
                            Reply(context, 401, new { error = "The sign-in token is not valid." });
                        break;
                    case "GET /api/auth/sso":
                        Reply(context, 200, prefix + "sso?domain=" + Uri.EscapeDataString(request.QueryString["domain"] ?? string.Empty));
                        break;
                    case "GET /sso":
                        var token = Guid.NewGuid().ToString("N");
                        singleSignOnTokens[token] = "user@" + request.QueryString["domain"];
                        ReplyText(context, 200, "text/html", "<html><body><p>Start the program with this argument to sign in:</p><pre>sso:" + token + "</pre></body></html>");
                        break;
                    case "GET /api/update":
                        Reply(context, 200, new { version = LatestVersion, setupUrl = LatestSetupUrl });
                        break;
                    case "POST /api/crashreport":
                        if (string.IsNullOrWhiteSpace((string)body["content"]))
                            Reply(context, 400, new { error = "The crash report is empty." });
                        else
                            Reply(context, 200, new { id = KeepCrashReport(body) });
                        break;
                    default:
                        if (!ServeArea(context, route, body))
                            Reply(context, 404, new { error = "Unknown request: " + route });
                        break;
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, new { error = ex.Message });
            }
        }

        /// <summary>The areas' services, each in its own file: the first that knows the route answers it.</summary>
        private bool ServeArea(HttpListenerContext context, string route, JObject body)
        {
            var handled = false;
            ServeMail(context, route, body, ref handled);
            if (!handled) ServeContacts(context, route, body, ref handled);
            if (!handled) ServeVessels(context, route, body, ref handled);
            if (!handled) ServeSchedule(context, route, body, ref handled);
            if (!handled) ServeOptions(context, route, body, ref handled);
            if (!handled) ServeProjects(context, route, body, ref handled);
            if (!handled) ServeAnalysis(context, route, body, ref handled);
            return handled;
        }

        partial void ServeMail(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeContacts(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeVessels(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeSchedule(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeOptions(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeProjects(HttpListenerContext context, string route, JObject body, ref bool handled);
        partial void ServeAnalysis(HttpListenerContext context, string route, JObject body, ref bool handled);

        /// <summary>The user that the request's session token names, or null.</summary>
        private string SessionUser(HttpListenerContext context)
        {
            var token = context.Request.Headers["X-Session-Token"] ?? string.Empty;
            return sessions.TryGetValue(token, out var user) ? user : null;
        }

        private object OpenSession(string userId)
        {
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = userId;
            return new { token, userId, userName = userId };
        }

        /// <summary>Keeps a crash report with its attachments (sent as base64) and gives its number.</summary>
        private int KeepCrashReport(JObject body)
        {
            var attachments = new Dictionary<string, byte[]>();
            foreach (var attachment in body["attachments"] as JArray ?? new JArray())
                attachments[(string)attachment["name"]] = Convert.FromBase64String((string)attachment["data"] ?? string.Empty);

            var id = System.Threading.Interlocked.Increment(ref lastCrashReportId);
            crashReports[id] = new CrashReportEntry(id, DateTime.Now, (string)body["userMailAddress"], (string)body["userDescription"], (string)body["content"], attachments);
            return id;
        }

        private static void Reply(HttpListenerContext context, int status, object value)
            => ReplyText(context, status, "application/json", JsonConvert.SerializeObject(value));

        private static void ReplyText(HttpListenerContext context, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
