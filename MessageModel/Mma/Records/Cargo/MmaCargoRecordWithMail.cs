namespace LanvaNo.Mma.Records.Cargo
{
    /// <summary>
    /// A cargo card of mail analysis read together with its mail: where the mail is kept and who
    /// sent it.
    /// </summary>
    public class MmaCargoRecordWithMail : MmaCargoRecord
    {
    }
}
