using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace Extensions
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        ///     Provides a generic Add Range method for observable collections.
        /// </summary>
        /// <typeparam name="T">The type of item in the collection</typeparam>
        /// <param name="observableCollection">The ObservableCollection base called from.</param>
        /// <param name="rangeList">An enumerable list of items to be added.</param>
        public static void AddRange<T>(this ObservableCollection<T> observableCollection, IEnumerable<T> rangeList)
        {
            // Each Add raises its own CollectionChanged event, so n items cause n notifications; a
            // null rangeList throws before anything is added.
            foreach (var item in rangeList)
            {
                observableCollection.Add(item);
            }
        }
    }
}
