using LanvaNo.Types;
using LanvaNo.Types.Mma;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    public partial class MmaManagerVM
    {
        /// <summary>Sets the cargo card starred or not (the card database's procedure).</summary>
        public Task CargoCardStarredUpdate(int cardId, bool starred)
            => JaldevoDb.ExecProcAsync(new CallSetCargoCardStarredProcObj { UID_CGC = cardId, FG_STARRED = starred });

        /// <summary>The text of a mail that waits for the analysis (not yet read into cards); null when none waits under the id.</summary>
        public Task<string> GetUnanalyzedMailContent(string accountSid, string mailSid)
            => Task.FromResult(Manager.FindPendingMail(accountSid, mailSid)?.Body);
    }
}
