using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalveZo.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Index at which the value goes to keep the ascending list sorted (after equal values).
        /// </summary>
        public static int FindOrderedInsertionIndexOf(this IList<double> sortedValues, double value)
        {
            var index = 0;
            while (index < sortedValues.Count && sortedValues[index] <= value)
                index++;
            return index;
        }
    }
}
