using LanvaNo.Types;
using LanvaNo.Types.Mma;
using LanvaNo.Mma.Records.Cargo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    public partial class MmaManagerVM
    {
        /// <summary>Sets the cargo card starred or not (the card database's procedure).</summary>
        public Task CargoCardStarredUpdate(int cardId, bool starred)
            => JaldevoDb.ExecProcAsync(new CallSetCargoCardStarredProcObj { UID_CGC = cardId, FG_STARRED = starred });

        /// <summary>Sets the cargo cards deleted, or not deleted (restored).</summary>
        public Task CargoCardDelete(List<int> cardIds, bool deleted)
            => JaldevoDb.ExecProcAsync(new CallSetCargoCardsDeletedProcObj { UID_CGCS = cardIds, FG_DELETED = deleted });

        /// <summary>Restores the deleted cargo cards.</summary>
        public Task RestoreCardsDeleted(List<int> cardIds) => CargoCardDelete(cardIds, false);

        /// <summary>Gives the cargo card its memo.</summary>
        public Task CreateCardMemo(int cardId, string memo)
            => JaldevoDb.ExecProcAsync(new CallSetCargoCardMemoProcObj { UID_CGC = cardId, MEMO = memo });

        /// <summary>The text of the cargo card's mail and its memo.</summary>
        public async Task<(string, string)> GetCargoCardContentAsync(int cardId)
        {
            var card = await Manager.Service.GetCardAsync<MmaCargoRecordWithMail>("Cargo", cardId);
            return (card?.Details, card?.Memo);
        }

        /// <summary>Deletes the tonnage cards.</summary>
        public Task DeleteTonnageCardsAsync(List<int> cardIds)
            => JaldevoDb.ExecProcAsync(new CallDeleteTonnageCardsProcObj { UID_TNCS = cardIds });

        /// <summary>Deletes the ranking filter.</summary>
        public Task DeleteTonnageRankingFilterAsync(int filterId)
            => JaldevoDb.ExecProcAsync(new CallTonnageRankingDeleteFilterProcObj { UID_PERSON = MessageCore.User.Current?.UserLoginID, UID_FLT = filterId });

        /// <summary>The text of a mail that waits for the analysis (not yet read into cards); null when none waits under the id.</summary>
        public Task<string> GetUnanalyzedMailContent(string accountSid, string mailSid)
            => Task.FromResult(Manager.FindPendingMail(accountSid, mailSid)?.Body);
    }
}
