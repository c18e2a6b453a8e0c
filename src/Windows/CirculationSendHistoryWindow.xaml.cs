/*
 * Shows the send history of one circulation item through a CirculationSendHistoryVM built from
 * that item. Double-clicking a send row asks that view model for the matching message and then
 * opens it in a message window.
 */
using System.Windows;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using LanvaNo.Types.Circulation;
using LanvaNo.ViewModel.Circulation;

namespace LanvaNo.Windows
{
    public partial class CirculationSendHistoryWindow : BaseWindow
    {
        /// <summary>
        /// Kept because the double-click handler must pass the same item back to the view model.
        /// </summary>
        private CirculationItemVM circulationItemVM
        {
            get;
            set;
        }

        public CirculationSendHistoryWindow(CirculationItemVM circulationItemVM, WindowPosition windowPostion)
        {
            InitializeComponent();
            this.circulationItemVM = circulationItemVM;

            SetWindowStartupLocation(windowPostion, this, Owner);
            DataContext = new CirculationSendHistoryVM(circulationItemVM);
        }

        //关闭窗口
        private void SbClose_Click(object sender, RoutedEventArgs e)
        {
            // The window is opened with Show (not as a dialog), so it is closed, not given a result.
            Close();
        }

        private async void TvSendData_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            CirculationSendData sendData = gcSendData.GetRow(e.HitInfo.RowHandle) as CirculationSendData;
            // The cast gives null for any row that is not a send record, so such a double-click
            // does nothing.
            if (sendData == null)
                return;

            // The message is loaded first and the window is opened only after that, both awaited
            // inside an async void event handler.
            CirculationMessageVM circulationMessageVM = await (DataContext as CirculationSendHistoryVM).GetCirculationMessage(circulationItemVM, sendData);

            await OpenCirculationMessageWindow(circulationMessageVM);
        }
    }
}
