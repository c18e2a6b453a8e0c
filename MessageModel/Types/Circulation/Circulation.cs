using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Circulation
{
    /// <summary>
    /// A serial mailing: one message sent to each of its members, one mail a member, in the
    /// members' order. ProjectId links it to a project (null for none).
    /// </summary>
    public class Circulation
    {
        public int Id { get; set; }

        public int FolderId { get; set; }

        public string From { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> Attachments { get; set; } = new List<string>();

        public List<CirculationMember> Members { get; set; } = new List<CirculationMember>();

        public string ProjectId { get; set; }

        public string ProjectName { get; set; }

        public bool IsAutoReceiveMail { get; set; }

        public DateTime Created { get; set; }

        /// <summary>Each member's result of every sending, the latest last.</summary>
        public List<CirculationSendData> History { get; set; } = new List<CirculationSendData>();
    }

    /// <summary>A member of a circulation: an address of the address book.</summary>
    public class CirculationMember
    {
        public string Email { get; set; }

        public string Name { get; set; }

        /// <summary>Set once a mail went out to the member.</summary>
        public bool IsApproved { get; set; }
    }

    /// <summary>One member's result of one sending.</summary>
    public class CirculationSendData
    {
        public int Round { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public DateTime SentAt { get; set; }

        public bool Succeeded { get; set; }

        public string Error { get; set; }
    }

    /// <summary>The project that a circulation is linked to, as the information card shows it.</summary>
    public class CirculationProjectData
    {
        public string ProjectId { get; set; }

        public string ProjectName { get; set; }
    }

    /// <summary>
    /// One member's mail of a circulation, as it is handed to the mail send path.
    /// </summary>
    public class CirculationMail
    {
        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public IReadOnlyList<string> Attachments { get; set; }
    }
}
