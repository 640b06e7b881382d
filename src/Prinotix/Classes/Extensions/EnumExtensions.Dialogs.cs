using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prinotix.Classes.Extensions
{
    public static partial class EnumExtensions
    {
        /// <summary>
        /// The enum's values in the order they are declared (Enum.GetValues sorts them by value).
        /// </summary>
        public static IEnumerable<T> GetWithOrder<T>() where T : struct, Enum
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .OrderBy(field => field.MetadataToken)
                .Select(field => (T)field.GetValue(null));
        }

        /// <summary>The value's attribute of the given type, or null.</summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>(false);
        }
    }
}
