// Stand-in for the back-end's card database, its cargo procedures beside the filter procedures
// that AnalysisService runs for every kind: the cargo card search and the clearing of new cargo
// cards, under a cargo filter (its cargo, sender, account, quantity, laycan, ports and the days
// since the mail) or without one. A filter's ballast range would need the ports' positions, which
// the stand-in has not: it is not applied.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer
    {
        /// <summary>The cargo cards that the search option's filter, marks and words admit, newest first, a page of them.</summary>
        private static object CallSearchCargo(AnalysisState state, JObject p)
        {
            var option = p["OPTION"]?.Type == JTokenType.String ? JObject.Parse((string)p["OPTION"]) : new JObject();
            var words = ((string)option["Keyword"] ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var found = state.Cards["Cargo"].Where(c => (bool?)c["Deleted"] != true && AdmitsCargo(option["Filter"] as JObject, c)
                    && (option["Starred"]?.Value<bool>() != true || (bool?)c["Starred"] == true)
                    && (option["HasMemo"]?.Value<bool>() != true || !string.IsNullOrEmpty((string)c["Memo"]))
                    && words.All(w => CargoText(c).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderByDescending(c => (DateTime?)c["Sent"]).ToList();
            var size = (int?)option["FetchCount"] > 0 ? (int)option["FetchCount"] : Math.Max(found.Count, 1);
            var number = Math.Max((int?)option["PageNumber"] ?? 1, 1);
            return new { TotalCount = found.Count, PageCount = (found.Count + size - 1) / size, PageNumber = number, Items = found.Skip((number - 1) * size).Take(size) };
        }

        /// <summary>Marks read the cargo cards under the filter (all of them without one).</summary>
        private static object CallClearCargoNewCard(AnalysisState state, JObject p)
        {
            var filter = p["UID_FLT"]?.Type == JTokenType.Integer
                ? state.Filters["Cargo"].FirstOrDefault(f => (int)f["Id"] == (int)p["UID_FLT"]) ?? throw new ArgumentException("No such filter.")
                : null;
            foreach (var card in state.Cards["Cargo"].Where(c => AdmitsCargo(filter, c)))
                card["Read"] = true;
            return new { };
        }

        /// <summary>The cargo card's words: its cargo, ports and mail text.</summary>
        private static string CargoText(JObject card)
            => string.Join(" ", new[] { (string)card["CargoName"], (string)card["Details"] }
                .Concat(new[] { "LoadingPort", "DischargingPort" }.SelectMany(k => (card[k] as JArray ?? new JArray()).Select(a => (string)a["Name"]))));

        /// <summary>Whether a cargo filter admits the card: each condition that the filter sets.</summary>
        private static bool AdmitsCargo(JObject filter, JObject card)
        {
            if (filter == null)
                return true;
            bool Same(string key) => string.IsNullOrEmpty((string)filter[key]) || string.Equals((string)filter[key], (string)card[key], StringComparison.OrdinalIgnoreCase);
            bool AtPort(string filterKey, string cardKey)
            {
                var ports = (filter[filterKey] as JArray ?? new JArray()).Select(a => (string)a["Name"]).ToList();
                return ports.Count == 0 || (card[cardKey] as JArray ?? new JArray()).Any(a => ports.Contains((string)a["Name"], StringComparer.OrdinalIgnoreCase));
            }
            var min = (int?)filter["QuantityItem"]?["Minimum"];
            var max = (int?)filter["QuantityItem"]?["Maximum"];
            var layDay = (DateTime?)filter["LayDay"];
            var cancelDay = (DateTime?)filter["CancelDay"];
            var sentWithin = (int?)filter["SentWithin"];
            return Same("CargoName") && Same("SenderMail") && Same("MailAccountSid")
                && (min == null || ((int?)card["QuantityMax"] ?? int.MaxValue) >= min) && (max == null || ((int?)card["QuantityMin"] ?? 0) <= max)
                && (layDay == null || card["CancelDay"] == null || (DateTime)card["CancelDay"] >= layDay)
                && (cancelDay == null || card["LayDay"] == null || (DateTime)card["LayDay"] <= cancelDay)
                && AtPort("LoadingPortList", "LoadingPort") && AtPort("DischargingPortList", "DischargingPort")
                && (sentWithin == null || (DateTime?)card["Sent"] >= DateTime.Now.AddDays(-sentWithin.Value));
        }
    }
}
