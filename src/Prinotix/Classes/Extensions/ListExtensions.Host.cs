using System.Collections.Generic;

namespace Prinotix.Classes.Extensions
{
    public static partial class ListExtensions
    {
        /// <summary>
        /// Adds each of the items the list does not hold yet; true when any was added.
        /// </summary>
        public static bool AddUnique<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            bool added = false;
            foreach (var item in items)
                added |= list.AddUnique(item);
            return added;
        }
    }
}
