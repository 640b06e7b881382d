using System.Collections.Generic;

namespace Prinotix.Classes.Extensions
{
    public static partial class ListExtensions
    {
        /// <summary>The first <paramref name="count"/> elements as an array (all of them when there are fewer).</summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int count)
        {
            var array = new T[count];
            var index = 0;
            foreach (var item in source)
            {
                if (index == count)
                {
                    break;
                }
                array[index++] = item;
            }
            if (index < count)
            {
                System.Array.Resize(ref array, index);
            }
            return array;
        }
    }
}
