/*
 * Lists an enum's values as a typed sequence, turns any sequence into an ObservableCollection, and
 * adds ForEach to an ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaNo.Types
{
    public static class EnumsExtension
    {
        public static IEnumerable<T> GetValues<T>() where T : struct, Enum => Enum.GetValues<T>();
    }
}

namespace LanvaNo.Types.Mail
{
    public static class MailCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);

        public static void ForEach<T>(this ObservableCollection<T> items, Action<T> action)
        {
            // Walks a ToList snapshot so the action may add or remove items; enumerating the
            // collection itself would throw once it changed.
            foreach (var item in items.ToList())
                action(item);
        }
    }
}
