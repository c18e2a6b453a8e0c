/*
 * Plain data shapes for mail messages and their partial updates, with no behaviour of their own.
 * MessageResponseObj is the full record: header strings, boolean state flags, a memo, and nested
 * objects for sender detail, attachments, schedule and card. The smaller types pair a message Id
 * with a subset of those fields, such as flags, sender detail, memo, card items or junk state.
 * ThreadMessageInsertResponseObj instead carries whole MessageResponseObj entries.
 */
using System.Collections.Generic;

namespace LanvaNo.Controls.Mail {
    internal class MessageResponseObj {
        public string Id { get; set; }

        public string MessageType { get; set; }

        public string Subject { get; set; }

        public string From { get; set; }
        /// <summary>
        /// The sender is held twice, as the From string and as separate name and email parts;
        /// nothing here keeps the two in step.
        /// </summary>
        public MessageFromResponseObj FromDetail { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }

        /// <summary>
        /// Date is a string, so this type does no parsing or time zone handling.
        /// </summary>
        public string Date { get; set; }

        public bool Starred { get; set; }
        public bool HasAttachments { get; set; }
        public bool HasMemo { get; set; }
        public bool HasCards { get; set; }
        public bool HasComments { get; set; }
        public bool HasRead { get; set; }
        public bool HasSchedule { get; set; }
        public bool HighPriority { get; set; }

        public bool IsSentMail { get; set; }
        public bool IsJunkMail { get; set; }
        public bool Expanded { get; set; }
        public string Memo { get; set; }

        public string MenuMode { get; set; }

        /// <summary>
        /// Attachments, Schedule and Card stay null unless assigned, and nothing ties them to
        /// HasAttachments, HasSchedule or HasCards, so a true flag does not guarantee the object is
        /// present.
        /// </summary>
        public List<MessageAttachmentResponseObj> Attachments { get; set; }
        public MessageScheduleResponseObj Schedule { get; set; }
        public MessageCardResponseObj Card { get; set; }
    }

    internal class MessageFromResponseObj {
        public string DisplayName { get; set; }
        public string OriginalName { get; set; }
        public string Email { get; set; }
    }

    internal class MessageAttachmentResponseObj {
        public string Name { get; set; }
        /// <summary>
        /// Size is a long, so values above the int limit of about 2.1 billion still fit.
        /// </summary>
        public long Size { get; set; }
    }

    internal class MessageScheduleResponseObj {
        public string Time { get; set; }
        public string Address { get; set; }
        public MessageScheduleEventResponseObj Event { get; set; }
    }

    internal class MessageScheduleEventResponseObj {
        public bool CanReply { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Expired is nullable, which gives three states (true, false, or null when unknown),
        /// unlike the plain bool CanReply.
        /// </summary>
        public bool? Expired { get; set; }
    }

    internal class MessageCardResponseObj {
        public bool IsEmbedded { get; set; }
        public List<MessageCardItemResponseObj> Items { get; set; }
    }

    internal class MessageCardItemResponseObj {
        public string Type { get; set; }
        public string VesselName { get; set; }
        public string Dwt { get; set; }
        /// <summary>
        /// Built is typed object, so it can hold a number, a string or anything else, and readers
        /// must check its runtime type.
        /// </summary>
        public object Built { get; set; }
        public string OpenArea { get; set; }
        public string OpenDate { get; set; }
        public string CargoName { get; set; }
        public string Account { get; set; }
        /// <summary>
        /// Min and max values are string pairs, so no numeric ordering between them is enforced.
        /// </summary>
        public string QuantityMin { get; set; }
        public string QuantityMax { get; set; }
        public string LoadingPort { get; set; }
        public string DischargingPort { get; set; }
        public string DeliveryArea { get; set; }
        public string RedeliveryArea { get; set; }
        public string Laycan { get; set; }
        public string DurationMin { get; set; }
        public string DurationMax { get; set; }
        public string Details { get; set; }
    }

    /// <summary>
    /// Repeats five of the full record's flags under the same names, but leaves out HasAttachments,
    /// HasSchedule and HighPriority.
    /// </summary>
    internal class MessageFlagsResponseObj {
        public string Id { get; set; }

        public bool HasRead { get; set; }
        public bool Starred { get; set; }
        public bool HasMemo { get; set; }
        public bool HasCards { get; set; }
        public bool HasComments { get; set; }
    }

    internal class MessageFromUpdateResponseObj {
        public string Id { get; set; }
        public MessageFromResponseObj FromDetail { get; set; }
    }

    internal class MessageMemoResponseObj {
        public string Id { get; set; }

        public string Memo { get; set; }
    }

    internal class MessageCardItemsUpdateResponseObj {
        public string Id { get; set; }

        /// <summary>
        /// Action is free text, so the code that reads it decides which operations exist and how
        /// Index and Count apply to Items.
        /// </summary>
        public string Action { get; set; }

        public int Index { get; set; }

        public int Count { get; set; }

        public List<MessageCardItemResponseObj> Items { get; set; }
    }

    internal class ThreadMessageInsertResponseObj {
        /// <summary>
        /// ThreadMessageCount is separate from ThreadMessageList, so it need not equal the list's
        /// length, and nothing here checks either value against the list.
        /// </summary>
        public int Index { get; set; }

        public List<MessageResponseObj> ThreadMessageList { get; set; }

        public int ThreadMessageCount { get; set; }
    }

    /// <summary>
    /// Carries only the Id and junk state, under the same names as on the full record.
    /// </summary>
    internal class MessageContentResponseObj {
        public string Id { get; set; }
        public bool IsJunkMail { get; set; }
    }
}
