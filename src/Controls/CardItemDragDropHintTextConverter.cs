/*
 * Turns a dragged selection of card items into drag-and-drop feedback: either an icon or a summary
 * hint object. Convert looks only at the first element of the bound list. When the binding target
 * is an ImageSource, it returns a resource bitmap chosen by the item's type. For any other target,
 * it wraps the item in the matching summary hint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;

namespace LanvaNo.Controls;

public class CardItemDragDropHintTextConverter : MarkupExtension, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not an IList<object> yields null.
        if (value is IList<object> source)
        {
            // An empty list or a non-card first element leaves this null.
            var cardItem = (source.FirstOrDefault() as ICardItem)!;
            if (cardItem != null && targetType == typeof(ImageSource))
            {
                if (cardItem is TonnageItem)
                {
                    return ObjectIcons.GetBitmapFromUri(new Uri("v1_215:/LanvaNo;component/Resources/Ico/Adore/TonnageListItem.ico"));
                }
                if (cardItem is CargoItem)
                {
                    return ObjectIcons.GetBitmapFromUri(new Uri("v1_215:/LanvaNo;component/Resources/Ico/Adore/CargoListItem.ico"));
                }
                if (cardItem is TcItem)
                {
                    return ObjectIcons.GetBitmapFromUri(new Uri("v1_215:/LanvaNo;component/Resources/Ico/Adore/fixtureII_16x.bmp"));
                }
            }
            else
            {
                // This branch is also reached with a null item; then no type check matches and
                // null results.
                if (cardItem is TonnageItem item)
                {
                    return new TonnageSummaryHint(item);
                }
                if (cardItem is CargoItem item2)
                {
                    return new CargoSummaryHint(item2);
                }
                if (cardItem is TcItem item3)
                {
                    return new TcSummaryHint(item3);
                }
            }
        }
        // An ICardItem of any other type ends here in both branches.
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The conversion only goes one way.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returning this instance lets XAML use the converter inline as a markup extension.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
