/*
 * Turns a card item into one of its string fields for display, choosing the field by the Property
 * name set on the converter instance. Convert dispatches on the runtime type of the bound value to
 * one helper per item type. Each helper compares Property against the field names it knows.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Converters.Card
{
    public class CardItemPropertyDisplayTextConverter : MarkupExtension, IValueConverter
    {
        #region Public Properties

        /// <summary>
        /// Field name to read. It is matched case-sensitively, so a null or unrecognised name
        /// yields null.
        /// </summary>
        public string Property { get; set; }

        #endregion

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TonnageItem) return ConvertTonnageItem(value as TonnageItem);
            if (value is CargoItem) return ConvertCargoItem(value as CargoItem);
            if (value is TcItem) return ConvertTcItem(value as TcItem);

            // Values of any other type, including null, produce null rather than an error.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets the converter be declared inline in XAML markup,
            // with Property set there.
            return this;
        }

        #endregion

        #region Private Methods

        private string ConvertTonnageItem(TonnageItem tonnageItem)
        {
            if (string.Compare(this.Property, "AFornt") == 0) return tonnageItem.AFornt;

            return null;
        }

        private string ConvertCargoItem(CargoItem cargoItem)
        {
            if (string.Compare(this.Property, "TractAmt") == 0) return cargoItem.TractAmt;
            if (string.Compare(this.Property, "SaleAmt") == 0) return cargoItem.SaleAmt;
            if (string.Compare(this.Property, "TaxAmt") == 0) return cargoItem.TaxAmt;

            return null;
        }

        private string ConvertTcItem(TcItem tcItem)
        {
            if (string.Compare(this.Property, "TractFee") == 0) return tcItem.TractFee;
            if (string.Compare(this.Property, "AssortFee") == 0) return tcItem.AssortFee;

            if (string.Compare(this.Property, "TotalLine") == 0) return tcItem.TotalLine;

            return null;
        }

        #endregion
    }
}
