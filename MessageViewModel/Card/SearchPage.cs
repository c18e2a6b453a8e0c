using System.Collections.Generic;

namespace LanvaNo.ViewModel
{
    /// <summary>One page of a search's results, with the totals over all pages.</summary>
    public class SearchPage<T>
    {
        public List<T> DataArray { get; set; } = new List<T>();

        public int TotalCount { get; set; }

        public int TotalPage { get; set; }

        public int PageSize { get; set; }

        public int PageNumber { get; set; }
    }
}
