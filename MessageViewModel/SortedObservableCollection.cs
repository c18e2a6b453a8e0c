using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// A list that keeps its items in the order of its comparer (in the order they are added
    /// when it has none), telling its views of each change.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> comparer;

        public SortedObservableCollection(IComparer<T> comparer = null)
        {
            this.comparer = comparer;
        }

        protected override void InsertItem(int index, T item)
        {
            if (comparer != null)
            {
                index = 0;
                while (index < Count && comparer.Compare(this[index], item) <= 0)
                    index++;
            }
            base.InsertItem(index, item);
        }
    }
}
