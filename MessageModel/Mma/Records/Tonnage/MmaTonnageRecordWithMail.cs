using LanvaNo.Types.Mma;

namespace LanvaNo.Mma.Records.Tonnage
{
    /// <summary>
    /// A tonnage card of mail analysis read together with its mail: where the mail is kept, who
    /// sent it, and the criteria its thread was formed by.
    /// </summary>
    public class MmaTonnageRecordWithMail : MmaTonnageRecord
    {
        public TonnageThreadCriteria? ThreadCriteria { get; set; }
    }
}
