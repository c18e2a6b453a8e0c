/*
 * Data source a control pages through: total, fetched count, async fetch, busy flag.
 */
using System.Threading.Tasks;

namespace LanvaNo.Controls
{
    public interface IDataItemModel
    {
        int GetTotalItemCount();
        int? GetFetchedItemCount();
        Task FetchMoreItems(int count);
        bool IsFetchingItems();
    }
}
