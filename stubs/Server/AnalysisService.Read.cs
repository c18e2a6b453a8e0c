// Stand-in for the card database's procedures that mark a tonnage or cargo card (read, starred,
// memo, deleted) and delete tonnage cards, on the mail analysis stand-in's state
// (AnalysisService.cs), as its TC card procedures do.
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer
    {
        private static JObject CardOf(AnalysisState state, string type, JToken uid)
            => CardsOf(state, type).FirstOrDefault(c => (int)c["Id"] == (int?)uid) ?? throw new ArgumentException("No such card.");

        private static object CallSetTonnageCardRead(AnalysisState state, JObject p)
        {
            CardOf(state, "Tonnage", p["UID_TNC"])["Read"] = true;
            return new { };
        }

        private static object CallSetTonnageCardStarred(AnalysisState state, JObject p)
        {
            var card = CardOf(state, "Tonnage", p["UID_TNC"]);
            card["Starred"] = !((bool?)card["Starred"] ?? false);
            return new { };
        }

        private static object CallSetTonnageCardMemo(AnalysisState state, JObject p)
        {
            CardOf(state, "Tonnage", p["UID_TNC"])["Memo"] = (string)p["MEMO"];
            return new { };
        }

        private static object CallSetCargoCardStarred(AnalysisState state, JObject p)
        {
            CardOf(state, "Cargo", p["UID_CGC"])["Starred"] = (bool?)p["FG_STARRED"] ?? false;
            return new { };
        }
    
        private static object CallSetCargoCardMemo(AnalysisState state, JObject p)
        {
            CardOf(state, "Cargo", p["UID_CGC"])["Memo"] = (string)p["MEMO"];
            return new { };
        }

        private static object CallSetCargoCardsDeleted(AnalysisState state, JObject p)
        {
            foreach (var id in p["UID_CGCS"] as JArray ?? new JArray())
                CardOf(state, "Cargo", id)["Deleted"] = (bool?)p["FG_DELETED"] ?? true;
            return new { };
        }

        private static object CallDeleteTonnageCards(AnalysisState state, JObject p)
        {
            var ids = (p["UID_TNCS"] as JArray ?? new JArray()).Select(t => (int)t).ToList();
            return new { Res = state.Cards["Tonnage"].RemoveAll(c => ids.Contains((int)c["Id"])) };
        }
    }
}
