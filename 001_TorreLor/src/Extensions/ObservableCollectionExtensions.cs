/*
 * Removes every element matching a condition from an ObservableCollection and returns how many
 * were removed.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace TorreLor.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static int RemoveAll<T>(this ObservableCollection<T> collection, System.Func<T, bool> condition)
        {
            // The matches are copied to a list first, so removing them does not modify the
            // collection while it is being enumerated.
            var itemsToRemove = collection.Where(condition).ToList();

            foreach (var itemToRemove in itemsToRemove)
            {
                collection.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }
    }
}
