/*
 * Turns cards into CSV lines. ToCsv groups the cards by type, keeps only the types that Headers
 * names, and writes each group's header followed by its cards. Cells lists each kind's fields in
 * header order, and Line formats and quotes them.
 */
using LanvaNo.Types.Area;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanvaNo.ViewModel
{
    /// <summary>Cards (tonnage, cargo, TC) as the lines of a CSV file, for the mail analysis' export.</summary>
    public static class CardCsvConverter
    {
        /// <summary>
        /// Each array's order must match the cells that Cells gives for that type, so a changed
        /// column needs both changed.
        /// </summary>
        internal static readonly Dictionary<CardType, string[]> Headers = new Dictionary<CardType, string[]>
        {
            [CardType.Tonnage] = new[] { "Vessel", "DWT", "Built", "IMO", "Open area", "Open from", "Open to", "Details" },
            [CardType.Cargo] = new[] { "Cargo", "Quantity min", "Quantity max", "Loading port", "Discharging port", "Lay day", "Cancel day", "Details" },
            [CardType.Tc] = new[] { "Account", "Quantity min", "Quantity max", "Delivery", "Redelivery", "Lay day", "Cancel day", "Duration min", "Duration max", "Details" },
        };

        /// <summary>For each kind of card among them, a header line, then one line per card of that kind.</summary>
        public static List<string> ToCsv(IEnumerable<ICardItem> cards)
        {
            var lines = new List<string>();
            // Groups follow the order in which each type first appears: tonnage, cargo, tonnage
            // gives both tonnage lines before the cargo header.
            foreach (var kind in cards.Where(card => Headers.ContainsKey(card.Type)).GroupBy(card => card.Type))
            {
                lines.Add(Line(Headers[kind.Key]));
                lines.AddRange(kind.Select(card => Line(Cells(card))));
            }
            return lines;
        }

        /// <summary>
        /// A card of another class gives no cells and so an empty line.
        /// </summary>
        internal static IEnumerable<object> Cells(ICardItem card) => card switch
        {
            TonnageItem t => new object[] { t.VesselName, t.Dwt, t.Built, t.ImoNumber, Areas(t.OpenArea), t.OpenDateStart, t.OpenDateEnd, t.Details },
            CargoItem c => new object[] { c.CargoName, c.QuantityMin, c.QuantityMax, Areas(c.LoadingPort), Areas(c.DischargingPort), c.LayDay, c.CancelDay, c.Details },
            TcItem tc => new object[] { tc.Account, tc.QuantityMin, tc.QuantityMax, Areas(tc.DeliveryArea), Areas(tc.RedeliveryArea), tc.LayDay, tc.CancelDay, tc.DurationMin, tc.DurationMax, tc.Details },
            _ => Array.Empty<object>(),
        };

        /// <summary>
        /// Areas A and B become "A; B", which needs no quoting.
        /// </summary>
        private static string Areas(IEnumerable<AreaItem> areas) => string.Join("; ", areas.Select(area => area.Name));

        /// <summary>
        /// Dates keep only the day, numbers use the invariant culture (a decimal point), and a null
        /// cell ends up empty.
        /// </summary>
        private static string Line(IEnumerable<object> cells) => string.Join(",", cells.Select(cell => Quote(cell switch
        {
            DateTime date => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            IFormattable value => value.ToString(null, CultureInfo.InvariantCulture),
            _ => cell?.ToString(),
        })));

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            // A value with a comma, quote or line break is wrapped in quotes, with inner quotes
            // doubled: a"b becomes "a""b".
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
