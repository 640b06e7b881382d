using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Classes.Extensions
{
    public static partial class CollectionExtensions
    {
        public static bool Contains(this IEnumerable<string> items, string value, bool ignoreCase) =>
            items != null && items.Contains(value, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
    }
}
