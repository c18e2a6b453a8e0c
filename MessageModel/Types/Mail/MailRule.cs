using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A mail rule of one account: the conditions a message must all meet and the actions done to
    /// it. Rules run in their order.
    /// </summary>
    public class MailRule
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public string AccountSid { get; set; }

        public int Order { get; set; }

        public List<MailFilter> Filters { get; set; } = new List<MailFilter>();

        public List<RuleAction> Actions { get; set; } = new List<RuleAction>();
    }

    /// <summary>One action of a rule; Value is the folder, label id, address, project id or custom mail menu id it needs.</summary>
    public class RuleAction
    {
        public RuleActionType ActionType { get; set; }

        public string Value { get; set; }
    }

    public enum RuleActionType
    {
        MarkAsRead,
        MarkAsUnread,
        MoveMessageToFolder,
        CopyMessageToFolder,
        ForwardMessageToMail,
        RedirectMessageToMail,
        DeleteMessage,
        ReplyMessage,
        ApplyCategory,
        // The rule window's other actions: the mail kept in a project, a custom mail menu run on
        // it, a star (IMAP \Flagged), a move to the account's Junk folder.
        CopyMessageToProject,
        RunCustomMailMenu,
        FlagMessage,
        MoveMessageToJunk,
    }

    /// <summary>A rule that failed on a message, kept until the user applies or ignores it again.</summary>
    public class MailFailureRule
    {
        public string RuleId { get; set; }

        public string AccountSid { get; set; }

        public string FolderFullName { get; set; }

        public string MessageSid { get; set; }

        public string ErrorMessage { get; set; }
    }
}
