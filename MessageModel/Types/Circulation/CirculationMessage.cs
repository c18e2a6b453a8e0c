using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace LanvaNo.Types.Circulation
{
    /// <summary>
    /// A circulation's mail as the send window writes it: its ids, sender, recipients, subject,
    /// text and files, kept as a JSON file (MessageFilePath).
    /// </summary>
    public partial class CirculationMessage
    {
        public Guid CirculationMessageId { get; set; }
        public Guid CommunicationId { get; set; }
        public Guid CommunicationGroupId { get; set; }
        public string From { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> Attachments { get; set; } = new List<string>();

        /// <summary>The draft's last save in its account's Drafts folder (its IMAP id), for a circulation draft opened again.</summary>
        public string DraftUid { get; set; }

        /// <summary>Whether it is a draft or was sent (CirculationSubject's names).</summary>
        public string CirculationSubject { get; set; }

        /// <summary>The project the circulation's card belongs to.</summary>
        public object ProjectInfo { get; set; }

        [JsonIgnore]
        public string MessageFilePath { get; set; }

        /// <summary>Reads the message kept in the file; a missing file gives an empty message kept there.</summary>
        public static CirculationMessage FromFile(string path)
        {
            var message = path != null && File.Exists(path) ? JsonConvert.DeserializeObject<CirculationMessage>(File.ReadAllText(path)) : new CirculationMessage();
            message.MessageFilePath = path;
            return message;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MessageFilePath));
            File.WriteAllText(MessageFilePath, JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>Whether a circulation's mail is a draft or is sent.</summary>
    public enum CirculationSubject { DRAFT, SEND }

    /// <summary>The flag a circulation's mail carries.</summary>
    public enum MessageFlag { EMPTY }

    /// <summary>A meeting that a circulation's mail proposes.</summary>
    public class CirculationMeeting
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public string Location { get; set; }
    }

    public static class CirculationSubjectExtensions
    {
        public static CirculationSubject AsCirculationSubject(this string subject)
            => Enum.TryParse(subject, out CirculationSubject value) ? value : CirculationSubject.DRAFT;
    }
}
