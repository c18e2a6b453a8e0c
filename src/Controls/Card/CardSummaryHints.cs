using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Controls
{
    /// <summary>The hint shown beside dragged cards: one line that sums up the first card.</summary>
    public abstract class CardSummaryHint
    {
        public string Text { get; protected set; }

        public override string ToString() => Text;

        protected static string Areas(System.Collections.Generic.IEnumerable<AreaItem> areas)
            => string.Join("/", areas.Select(x => x.Name));

        protected static string Day(DateTime? day) => day?.ToString("d MMM") ?? string.Empty;
    }

    public class TonnageSummaryHint : CardSummaryHint
    {
        public TonnageSummaryHint(TonnageItem item)
        {
            Text = $"{item.VesselName} {item.Dwt:N0} DWT {Areas(item.OpenArea)} {Day(item.OpenDateStart)}-{Day(item.OpenDateEnd)}".Trim();
        }
    }

    public class CargoSummaryHint : CardSummaryHint
    {
        public CargoSummaryHint(CargoItem item)
        {
            Text = $"{item.CargoName} {item.QuantityMin:N0}-{item.QuantityMax:N0} {Areas(item.LoadingPort)} > {Areas(item.DischargingPort)} {Day(item.LayDay)}-{Day(item.CancelDay)}".Trim();
        }
    }

    public class TcSummaryHint : CardSummaryHint
    {
        public TcSummaryHint(TcItem item)
        {
            Text = $"{item.Account} {item.QuantityMin:N0}-{item.QuantityMax:N0} {Areas(item.DeliveryArea)} > {Areas(item.RedeliveryArea)} {item.DurationMin}-{item.DurationMax}d".Trim();
        }
    }

    public static class ObjectIcons
    {
        public static ImageSource GetBitmapFromUri(Uri uri) => new BitmapImage(uri);
    }
}
