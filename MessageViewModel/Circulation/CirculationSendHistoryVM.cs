/*
 * Shows a circulation's send history as a snapshot list, the latest round first, and opens the
 * message of a chosen entry.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Circulation;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The send history of a circulation: each member's result of each round, the latest first.</summary>
    public class CirculationSendHistoryVM : ViewModelBase
    {
        public CirculationSendHistoryVM(CirculationItemVM circulationItemVM)
        {
            // The collection is filled once here; history added later does not appear in it.
            SendDatas = new ObservableCollection<CirculationSendData>(
                circulationItemVM.Circulation.History.OrderByDescending(h => h.Round));
        }

        public ObservableCollection<CirculationSendData> SendDatas { get; }

        /// <summary>
        /// Nothing is awaited: the message view model is built at once and wrapped in a completed
        /// task.
        /// </summary>
        public Task<CirculationMessageVM> GetCirculationMessage(CirculationItemVM circulationItemVM, CirculationSendData sendData) =>
            Task.FromResult(new CirculationMessageVM(circulationItemVM.Circulation, sendData));
    }
}
