using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using System.Globalization;

namespace LanvaNo.ViewModel.Card.Tonnage
{
    /// <summary>A tonnage card as a window shows it, in the user's culture.</summary>
    public class TonnageItemVM : ViewModelBase
    {
        public TonnageItemVM(CultureInfo culture, TonnageItem item, CardMailInfo mailInfo, bool isReadOnly)
        {
            Culture = culture;
            Item = item;
            MailInfo = mailInfo;
            IsReadOnly = isReadOnly;
        }

        public CultureInfo Culture { get; }

        public TonnageItem Item { get; }

        /// <summary>The mail the card came from, if any.</summary>
        public CardMailInfo MailInfo { get; }

        public bool IsReadOnly { get; }
    }
}
