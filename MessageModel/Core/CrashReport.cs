using Jaldevo.App.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace LanvaNo.Core
{
    /// <summary>
    /// A report of an error that stopped the program: the error, when it happened, the user's mail
    /// address and description, and attached files. It is sent to the back-end server or kept as text.
    /// </summary>
    public class CrashReport
    {
        private readonly List<KeyValuePair<string, byte[]>> attachments = new List<KeyValuePair<string, byte[]>>();

        public Exception CrashException { get; set; }

        public DateTime CrashReportTime { get; set; }

        public string UserMailAddress { get; set; }

        public string UserDescription { get; set; }

        public void AddAttachment(string fileName, byte[] content)
        {
            attachments.Add(new KeyValuePair<string, byte[]>(fileName, content));
        }

        /// <summary>The report as text: the program, the time, the user's words, the error and the names of the attachments.</summary>
        public string GetContent()
        {
            var program = Assembly.GetEntryAssembly()?.GetName();
            var text = new StringBuilder();
            text.AppendLine("Application: " + program?.Name + " " + program?.Version);
            text.AppendLine("Time: " + CrashReportTime.ToString("dd.MM.yyyy HH:mm:ss"));
            text.AppendLine("E-mail: " + UserMailAddress);
            text.AppendLine("Description: " + UserDescription);
            text.AppendLine("Exception: " + CrashException);
            text.AppendLine("Attachments: " + string.Join(", ", attachments.Select(a => a.Key)));
            return text.ToString();
        }

        /// <summary>Sends the report with its attachments to the back-end server.</summary>
        public Task SendAsync()
        {
            return WebClient.GetInstance().PostAsync<JObject>("api/crashreport", new
            {
                time = CrashReportTime,
                userMailAddress = UserMailAddress,
                userDescription = UserDescription,
                content = GetContent(),
                attachments = attachments.Select(a => new { name = a.Key, data = Convert.ToBase64String(a.Value) }).ToList()
            });
        }
    }
}
