// Stand-in for the back-end's mail analysis, card database and AIS services, and for the licence
// server. It keeps its state in memory per user: a mail's text is read by plain rules into
// tonnage, cargo and TC cards; tonnage and cargo cards are matched by DWT, quantity and dates;
// the card database's named procedures (TC filters, TC cards) run on that state; AIS vessels are
// those reported to it. The licence server always refuses; the billing server's purchase page
// always answers unpaid.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer
    {
        private sealed class AnalysisState
        {
            public int LastId;
            public readonly Dictionary<string, List<JObject>> Cards = new Dictionary<string, List<JObject>>
            {
                ["Tonnage"] = new List<JObject>(), ["Cargo"] = new List<JObject>(), ["Tc"] = new List<JObject>(),
            };
            /// <summary>The filter trees by kind ("Tc", "Tonnage", "TonnageRanking", "Cargo"); a filter's ParentId names its parent.</summary>
            public readonly Dictionary<string, List<JObject>> Filters = new Dictionary<string, List<JObject>>
            {
                ["Tc"] = new List<JObject>(), ["Tonnage"] = new List<JObject>(), ["TonnageRanking"] = new List<JObject>(), ["Cargo"] = new List<JObject>(),
            };
            public readonly List<JObject> AisVessels = new List<JObject>();
        }

        private readonly Dictionary<string, AnalysisState> analysis = new Dictionary<string, AnalysisState>();

        partial void ServeAnalysis(HttpListenerContext context, string route, JObject body, ref bool handled)
        {
            if (route.StartsWith("POST /api/licence"))
            {
                handled = true;
                Reply(context, 403, new { error = "No licence for this user." });
                return;
            }
            if (route == "GET /purchase/mma")
            {
                handled = true;
                ReplyText(context, 200, "text/html", "<html><body><p>The mail analysis is not paid for: this stand-in takes no payment.</p></body></html>");
                return;
            }
            if (!route.StartsWith("POST /api/mma/"))
                return;
            handled = true;
            var user = SessionUser(context);
            if (user == null)
            {
                Reply(context, 401, new { error = "Not signed in." });
                return;
            }
            lock (analysis)
            {
                if (!analysis.TryGetValue(user, out var state))
                    analysis[user] = state = new AnalysisState();
                var type = (string)body["type"];
                switch (route)
                {
                    case "POST /api/mma/analyze":
                        Reply(context, 200, Analyze(state, (JObject)body["mail"] ?? new JObject()));
                        break;
                    case "POST /api/mma/cards":
                        Reply(context, 200, CardsOf(state, type));
                        break;
                    case "POST /api/mma/card":
                        Reply(context, 200, CardsOf(state, type).FirstOrDefault(c => (int)c["Id"] == (int)body["id"]));
                        break;
                    case "POST /api/mma/card/save":
                        Reply(context, 200, SaveCard(state, type, (JObject)body["card"]));
                        break;
                    case "POST /api/mma/match":
                        Reply(context, 200, Match(state, type, (int)body["id"], (string)body["target"], (int?)body["dwtRange"], (int?)body["dateRange"] ?? 0));
                        break;
                    case "POST /api/mma/proc":
                        Reply(context, 200, RunProcedure(state, (string)body["name"], (JObject)body["params"] ?? new JObject()));
                        break;
                    case "POST /api/mma/ais/report":
                        state.AisVessels.RemoveAll(v => (string)v["Imo"] == (string)body["vessel"]?["Imo"]);
                        state.AisVessels.Add((JObject)body["vessel"]);
                        Reply(context, 200, true);
                        break;
                    case "POST /api/mma/ais/search":
                        Reply(context, 200, SearchAis(state, body));
                        break;
                    default:
                        Reply(context, 404, new { error = "Unknown request: " + route });
                        break;
                }
            }
        }

        private static List<JObject> CardsOf(AnalysisState state, string type)
            => state.Cards.TryGetValue(type ?? string.Empty, out var cards) ? cards : throw new ArgumentException("Unknown card type: " + type);

        private static JObject SaveCard(AnalysisState state, string type, JObject card)
        {
            var cards = CardsOf(state, type);
            var id = (int?)card["Id"] ?? 0;
            if (id == 0)
                card["Id"] = ++state.LastId;
            else
                cards.RemoveAll(c => (int)c["Id"] == id);
            cards.Add(card);
            return card;
        }

        #region reading a mail

        private const RegexOptions Text = RegexOptions.IgnoreCase | RegexOptions.Multiline;

        /// <summary>
        /// Reads the mail's subject and body: a vessel (MV and its name in capitals) with its DWT
        /// makes a tonnage card (with its build year, the port and date it opens), a quantity with
        /// a loading port a cargo card, delivery and redelivery in a TC mail a TC card. A mail read
        /// before (by its message id) gives the cards that it gave then.
        /// </summary>
        private static JObject Analyze(AnalysisState state, JObject mail)
        {
            var earlier = JObject.FromObject(state.Cards.ToDictionary(kind => kind.Key,
                kind => kind.Value.Where(c => mail["MessageId"] != null && (string)c["MailMessageId"] == (string)mail["MessageId"]).ToList()));
            if (earlier.Properties().Any(kind => kind.Value.HasValues))
                return earlier;
            var text = (string)mail["Subject"] + "\n" + (string)mail["Body"];
            var sent = (DateTime?)mail["Date"] ?? DateTime.Now;
            var result = new JObject { ["Tonnage"] = new JArray(), ["Cargo"] = new JArray(), ["Tc"] = new JArray() };
            JObject Card(string type)
            {
                var card = new JObject
                {
                    ["Id"] = 0, ["Sent"] = sent, ["Details"] = (string)mail["Body"], ["MailMessageId"] = (string)mail["MessageId"],
                    ["MailAccountSid"] = (string)mail["AccountSid"], ["SenderMail"] = (string)mail["Sender"],
                };
                return card;
            }

            var vessel = Regex.Match(text, @"\bM/?V\.?\s+(?-i:([A-Z][A-Z0-9\-]*(?: [A-Z][A-Z0-9\-]*)*))\b", Text);
            var dwt = Regex.Match(text, @"(\d[\d,]*)\s*(?:mt\s*)?dwt\b", Text);
            if (vessel.Success && dwt.Success)
            {
                var card = Card("Tonnage");
                card["VesselName"] = vessel.Groups[1].Value.Trim();
                card["Dwt"] = Number(dwt.Groups[1].Value);
                var built = Regex.Match(text, @"\bbuilt\s*(?:in\s*)?(\d{4})\b", Text);
                if (built.Success)
                    card["Built"] = int.Parse(built.Groups[1].Value);
                var open = Regex.Match(text, @"\bopen\s+(?:at\s+)?([A-Za-z][A-Za-z ]*?)\s+(\d{4}-\d{2}-\d{2}|\d{1,2}(?:\s*-\s*\d{1,2})?\s+[A-Za-z]{3})", Text);
                if (open.Success)
                {
                    card["OpenArea"] = new JArray(Port(open.Groups[1].Value));
                    var (start, end) = Dates(open.Groups[2].Value, sent);
                    card["OpenDateStart"] = start;
                    card["OpenDateEnd"] = end;
                }
                ((JArray)result["Tonnage"]).Add(SaveCard(state, "Tonnage", card));
            }

            var quantity = Regex.Match(text, @"(\d[\d,]*)(?:\s*-\s*(\d[\d,]*))?\s*(?:mts?|tons|t)\b(?!\s*dwt)\s*(?:of\s+)?([A-Za-z]*)", Text);
            var loading = Regex.Match(text, @"\bload(?:ing)?(?:\s+port)?\s*[:\-]?\s*([A-Za-z][A-Za-z ]*?)\s*(?:[,;/\n]|$)", Text);
            if (quantity.Success && loading.Success)
            {
                var card = Card("Cargo");
                card["QuantityMin"] = Number(quantity.Groups[1].Value);
                card["QuantityMax"] = quantity.Groups[2].Success ? Number(quantity.Groups[2].Value) : Number(quantity.Groups[1].Value);
                card["CargoName"] = quantity.Groups[3].Value;
                card["LoadingPort"] = new JArray(Port(loading.Groups[1].Value));
                var discharging = Regex.Match(text, @"\bdisch(?:arging|arge)?(?:\s+port)?\s*[:\-]?\s*([A-Za-z][A-Za-z ]*?)\s*(?:[,;/\n]|$)", Text);
                card["DischargingPort"] = discharging.Success ? new JArray(Port(discharging.Groups[1].Value)) : new JArray();
                var laycan = Regex.Match(text, @"\blaycan\s*[:\-]?\s*(\d{4}-\d{2}-\d{2}|\d{1,2}(?:\s*-\s*\d{1,2})?\s+[A-Za-z]{3})", Text);
                if (laycan.Success)
                {
                    var (start, end) = Dates(laycan.Groups[1].Value, sent);
                    card["LayDay"] = start;
                    card["CancelDay"] = end;
                }
                ((JArray)result["Cargo"]).Add(SaveCard(state, "Cargo", card));
            }

            var delivery = Regex.Match(text, @"\bdelivery\s*[:\-]?\s*([A-Za-z][A-Za-z ]*?)\s*(?:[,;/\n]|$)", Text);
            var redelivery = Regex.Match(text, @"\bredelivery\s*[:\-]?\s*([A-Za-z][A-Za-z ]*?)\s*(?:[,;/\n]|$)", Text);
            if (delivery.Success && redelivery.Success && Regex.IsMatch(text, @"\b(?:TC|time\s*charter)\b", Text))
            {
                var card = Card("Tc");
                card["DeliveryArea"] = new JArray(Port(delivery.Groups[1].Value));
                card["RedeliveryArea"] = new JArray(Port(redelivery.Groups[1].Value));
                var duration = Regex.Match(text, @"(\d+)\s*-\s*(\d+)\s*days", Text);
                if (duration.Success)
                {
                    card["DurationMin"] = int.Parse(duration.Groups[1].Value);
                    card["DurationMax"] = int.Parse(duration.Groups[2].Value);
                }
                if (dwt.Success)
                    card["QuantityMin"] = card["QuantityMax"] = Number(dwt.Groups[1].Value);
                ((JArray)result["Tc"]).Add(SaveCard(state, "Tc", card));
            }
            return result;
        }

        private static int Number(string text) => int.Parse(text.Replace(",", ""), CultureInfo.InvariantCulture);

        /// <summary>A port named in a mail, with its id among the program's ports (AreaData.json) when it is one of them.</summary>
        private static JObject Port(string name)
        {
            var known = ((JArray)KnownAreas.Value["Ports"]).FirstOrDefault(p => string.Equals((string)p["Name"], name.Trim(), StringComparison.OrdinalIgnoreCase));
            return new JObject { ["Type"] = "Port", ["Id"] = known?["Id"], ["Name"] = (string)known?["Name"] ?? name.Trim() };
        }

        private static readonly Lazy<JObject> KnownAreas = new Lazy<JObject>(() => JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "AreaData.json"))));

        /// <summary>"2026-12-20", "20 Dec" or "20-25 Dec" (in the year of the mail, or the next when already past).</summary>
        private static (DateTime, DateTime) Dates(string text, DateTime sent)
        {
            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return (date, date);
            var m = Regex.Match(text, @"(\d{1,2})(?:\s*-\s*(\d{1,2}))?\s+([A-Za-z]{3})");
            var month = DateTime.ParseExact(m.Groups[3].Value, "MMM", CultureInfo.InvariantCulture).Month;
            var year = month < sent.Month ? sent.Year + 1 : sent.Year;
            var start = new DateTime(year, month, int.Parse(m.Groups[1].Value));
            return (start, m.Groups[2].Success ? new DateTime(year, month, int.Parse(m.Groups[2].Value)) : start);
        }

        #endregion

        /// <summary>
        /// Cards of the target kind that fit the given card: a cargo fits a vessel whose DWT is at
        /// least its largest quantity (and at most dwtRange above it, when given); a TC fits a
        /// vessel whose DWT lies within its quantity (widened by dwtRange above); in both, the
        /// vessel's open date must lie within the laycan widened by dateRange days, where both
        /// dates are known. Deleted cargo and TC cards fit none.
        /// </summary>
        private static List<JObject> Match(AnalysisState state, string type, int id, string target, int? dwtRange, int dateRange)
        {
            var card = CardsOf(state, type).FirstOrDefault(c => (int)c["Id"] == id) ?? throw new ArgumentException("No such card.");
            bool InLaycan(JObject tonnage, JObject other)
            {
                var open = (DateTime?)tonnage["OpenDateStart"];
                var layDay = (DateTime?)other["LayDay"];
                if (open == null || layDay == null)
                    return true;
                var cancel = (DateTime?)other["CancelDay"] ?? layDay;
                return open >= layDay.Value.AddDays(-dateRange) && open <= cancel.Value.AddDays(dateRange);
            }
            bool Fits(JObject tonnage, JObject other, bool tc)
            {
                var dwt = (int?)tonnage["Dwt"] ?? 0;
                var min = tc ? (int?)other["QuantityMin"] ?? 0 : (int?)other["QuantityMax"] ?? 0;
                var max = tc ? (int?)other["QuantityMax"] ?? 0 : min;
                if (dwt < min || (dwtRange != null && dwt - max > dwtRange))
                    return false;
                return InLaycan(tonnage, other);
            }
            target ??= type == "Cargo" ? "Tonnage" : "Cargo";
            return (type, target) switch
            {
                ("Tonnage", "Cargo") => state.Cards["Cargo"].Where(c => (bool?)c["Deleted"] != true && Fits(card, c, false)).ToList(),
                ("Tonnage", "Tc") => state.Cards["Tc"].Where(c => (bool?)c["Deleted"] != true && Fits(card, c, true)).ToList(),
                ("Cargo", "Tonnage") => state.Cards["Tonnage"].Where(t => Fits(t, card, false)).ToList(),
                ("Tc", "Tonnage") => state.Cards["Tonnage"].Where(t => Fits(t, card, true)).ToList(),
                _ => throw new ArgumentException($"{type} cards are not matched with {target} cards."),
            };
        }

        #region the card database's procedures

        /// <summary>The tables of the filter trees, as the procedures name them.</summary>
        private static readonly Dictionary<string, string> FilterTables = new Dictionary<string, string> { ["MST_FLT"] = "Tc", ["MST_TON_FLT"] = "Tonnage", ["MST_CRG_FLT"] = "Cargo" };

        private static object RunProcedure(AnalysisState state, string name, JObject p)
        {
            // The filter procedures are the same for each kind of filter: Call{Tc|Tonnage|TonnageRanking|Cargo}{step}.
            var kind = Regex.Match(name ?? string.Empty, "^Call(Tc|TonnageRanking|Tonnage|Cargo)(?=InsertFilter|UpdateFilter|DeleteFilter|MoveFilter|ClearIntakeNewCard|GetFilter)").Groups[1].Value;
            var step = kind.Length > 0 ? "Call" + name.Substring(4 + kind.Length) : name;
            var filters = kind.Length > 0 ? state.Filters[kind] : null;
            var tc = state.Cards["Tc"];
            JObject Filter(JToken uid) => state.Filters.Values.SelectMany(f => f).FirstOrDefault(f => (int)f["Id"] == (int?)uid) ?? throw new ArgumentException("No such filter.");
            JObject TcCard(JToken uid) => tc.FirstOrDefault(c => (int)c["Id"] == (int?)uid) ?? throw new ArgumentException("No such card.");
            IEnumerable<int> Ids(JToken list) => (list as JArray ?? new JArray()).Select(t => (int)t);
            switch (step)
            {
                case "CallInsertFilter":
                    var filter = p["FILTER"]?.Type == JTokenType.String ? JObject.Parse((string)p["FILTER"]) : new JObject();
                    filter["Id"] = ++state.LastId;
                    filter["Name"] = (string)filter["Name"] ?? "New filter";
                    filter["ParentId"] = null;
                    filters.Add(filter);
                    return new { Res = filter };
                case "CallUpdateFilter":
                    var saved = JObject.Parse((string)p["FILTER"]);
                    var old = Filter(p["UID_FLT"]);
                    saved["Id"] = old["Id"];
                    saved["ParentId"] = old["ParentId"];
                    filters[filters.IndexOf(old)] = saved;
                    return new { Res = saved };
                case "CallUpdateFilterNm":
                    var renamed = Filter(p["UID_FLT"]);
                    renamed["Name"] = (string)p["NM_FILTER"] ?? throw new ArgumentException("A filter needs a name.");
                    return new { Res = renamed };
                case "CallGetFilter":
                    return new { Res = Filter(p["UID_FLT"]) };
                case "CallGetFilters":
                    return new { Res = filters };
                case "CallDeleteFilter":
                    var gone = new List<JObject> { Filter(p["UID_FLT"]) };
                    for (var i = 0; i < gone.Count; i++)
                        gone.AddRange(filters.Where(f => (int?)f["ParentId"] == (int)gone[i]["Id"]));
                    filters.RemoveAll(gone.Contains);
                    // The ranking filters have no tree table: their answer names none.
                    return new { TableAdp = new { WorkingTable = new { TableName = FilterTables.FirstOrDefault(t => t.Value == kind).Key } } };
                case "CallMoveFilter":
                    var moved = Filter(p["UID_FLT"]);
                    var parent = (int?)p["UID_FLT_PRT"];
                    for (var at = parent; at != null; at = (int?)Filter(at)["ParentId"])
                        if (at == (int)moved["Id"])
                            throw new ArgumentException("A filter can't move under itself.");
                    moved["ParentId"] = parent;
                    return new { };
                case "CallClearIntakeNewCard":
                    foreach (var card in state.Cards[kind])
                        card["Read"] = true;
                    return new { };
                case "CallSetUseFilterAlarm":
                    Filter(p["UID_FLT"])["UseAlarm"] = (bool?)p["FG_USE_ALARM"] ?? false;
                    return new { Res = true };
                case "CallGetMmaNodes":
                    var tree = FilterTables.TryGetValue((string)p["TABLE"] ?? string.Empty, out var treeKind) ? state.Filters[treeKind] : throw new ArgumentException("No such table.");
                    return new { TableGr = new { T1 = tree.Select(f => new { UID = f["Id"], NAME = f["Name"], UID_PRT = f["ParentId"] }) } };
                case "CallSearchTc":
                    var option = p["OPTION"]?.Type == JTokenType.String ? JObject.Parse((string)p["OPTION"]) : new JObject();
                    var keyword = (string)option["Keyword"];
                    var found = tc.Where(c => (bool?)c["Deleted"] != true && AdmitsTc(option["Filter"] as JObject, c)
                            && (string.IsNullOrEmpty(keyword) || c.ToString().IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0))
                        .OrderByDescending(c => (DateTime?)c["Sent"]).Skip((int?)option["Skip"] ?? 0);
                    var top = (int?)option["Top"] ?? 0;
                    return new { TableGr = new { T1 = top > 0 ? found.Take(top) : found } };
                case "CallGetTcCardItem":
                case "CallGetTcCardDetails":
                    return new { Res = TcCard(p["UID_TC"]) };
                case "CallSetTcCardRead":
                    TcCard(p["UID_TCC"])["Read"] = true;
                    return new { };
                case "CallSetTcCardStarred":
                    var starred = TcCard(p["UID_TCC"]);
                    starred["Starred"] = !((bool?)starred["Starred"] ?? false);
                    return new { };
                case "CallSetTcCardMemo":
                    TcCard(p["UID_TCC"])["Memo"] = (string)p["MEMO"];
                    return new { };
                case "CallSetTcCardsDeleted":
                    foreach (var id in Ids(p["UID_TCCS"]))
                        TcCard(id)["Deleted"] = (bool?)p["FG_DELETED"] ?? true;
                    return new { };
                case "CallDeleteTcCards":
                    var ids = Ids(p["UID_TCCS"]).ToList();
                    return new { Res = tc.RemoveAll(c => ids.Contains((int)c["Id"])) };
                case "CallDeleteTcCardsFromFilter":
                    var admitted = Filter(p["UID_FLT"]);
                    return new { Res = tc.RemoveAll(c => AdmitsTc(admitted, c)) };
                default:
                    // The other parts' procedures (AnalysisService.<Part>.cs): a method named as the procedure.
                    var proc = (name ?? string.Empty).StartsWith("Call") ? typeof(StubServer).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(AnalysisState), typeof(JObject) }) : null;
                    return proc?.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { state, p }, null) ?? throw new ArgumentException("Unknown procedure: " + name);
            }
        }

        /// <summary>Whether a TC filter admits the card: its account, sender, quantity and duration ranges and laycan, where it sets them.</summary>
        private static bool AdmitsTc(JObject filter, JObject card)
        {
            if (filter == null)
                return true;
            bool Same(string key) => string.IsNullOrEmpty((string)filter[key]) || string.Equals((string)filter[key], (string)card[key], StringComparison.OrdinalIgnoreCase);
            bool Overlaps(int? min, int? max, int? cardMin, int? cardMax) => (min == null || (cardMax ?? int.MaxValue) >= min) && (max == null || (cardMin ?? 0) <= max);
            var layDay = (DateTime?)filter["LayDay"];
            var cancelDay = (DateTime?)filter["CancelDay"];
            return Same("MailAccountSid") && Same("SenderMail") && Same("Account")
                && Overlaps((int?)filter["QuantityItem"]?["Minimum"], (int?)filter["QuantityItem"]?["Maximum"], (int?)card["QuantityMin"], (int?)card["QuantityMax"])
                && Overlaps((int?)filter["DurationMin"], (int?)filter["DurationMax"], (int?)card["DurationMin"], (int?)card["DurationMax"])
                && (layDay == null || card["CancelDay"] == null || (DateTime)card["CancelDay"] >= layDay)
                && (cancelDay == null || card["LayDay"] == null || (DateTime)card["LayDay"] <= cancelDay);
        }

        #endregion

        /// <summary>The reported AIS vessels that the filter's DWT range admits (all, without a filter).</summary>
        private static List<JObject> SearchAis(AnalysisState state, JObject body)
        {
            var filter = body["Filter"] as JObject ?? new JObject();
            var min = (double?)filter["DwtMin"];
            var max = (double?)filter["DwtMax"];
            return state.AisVessels.Where(v => (min == null || (double?)v["Dwt"] >= min) && (max == null || (double?)v["Dwt"] <= max)).ToList();
        }
    }
}
