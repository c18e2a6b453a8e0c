namespace LanvaNo.Mma.Records.Tc
{
    /// <summary>
    /// A time-charter card of mail analysis read together with its mail: where the mail is kept
    /// and who sent it.
    /// </summary>
    public class MmaTcRecordWithMail : MmaTcRecord
    {
    }
}
