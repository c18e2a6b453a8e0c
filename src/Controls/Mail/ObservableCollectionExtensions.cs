using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanvaNo.Controls.Mail
{
    /// <summary>A sequence as the observable collection that a grid's ItemsSource takes.</summary>
    internal static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
