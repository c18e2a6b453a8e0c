/*
 * A country lookup editor that keeps its popup shut until the typed text is at least
 * MinKeywordLength characters long and the items source has at least one item. The same test
 * blocks the popup from opening and closes it on key presses once the test fails.
 */
namespace LanvaNo.Controls
{
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid.LookUp;
    using LanvaNo.Input;
    using LanvaNo.ViewModel;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public partial class CountryEdit : LookUpEdit
    {
        private const int DefaultMinKeywordLength = 0;
        public static readonly DependencyProperty MinKeywordLengthProperty = DependencyProperty.Register(nameof(MinKeywordLength), typeof(int), typeof(CountryEdit), new PropertyMetadata(DefaultMinKeywordLength));
        public int MinKeywordLength
        {
            get { return (int)GetValue(MinKeywordLengthProperty); }
            set { SetValue(MinKeywordLengthProperty, value); }
        }

        public CountryEdit()
        {
            InitializeComponent();
        }

        private void LueCountryEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            e.Cancel = !CanOpenPopup();
        }

        private void LueCountryEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsPopupOpen && !CanOpenPopup())
                ClosePopup(PopupCloseMode.Cancel);
        }

        private bool CanOpenPopup()
        {
            var input = Text;
            // Null text counts as length 0; with MinKeywordLength 2, typing "a" keeps the popup
            // closed.
            if ((input?.Length ?? 0) < MinKeywordLength)
                return false;

            var items = DataProviderBase.GetItemsSource(this).Cast<object>();

            // DefaultMinKeywordLength is 0 here, so this only asks that the items source is not
            // empty.
            return items.Count() > DefaultMinKeywordLength;
        }
    }
}
