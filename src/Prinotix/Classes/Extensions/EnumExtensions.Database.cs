using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Prinotix.Classes.Extensions
{
    public static partial class EnumExtensions
    {
        /// <summary>
        /// The value's [DefaultValue] read as a T; default(T) when it has none.
        /// </summary>
        public static T GetDefaultValue<T>(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DefaultValueAttribute>(false);
            return attribute?.Value is T typed ? typed : default;
        }

        /// <summary>
        /// The single-flag members of T that are set in value.
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this T value) where T : Enum =>
            Enum.GetValues(typeof(T)).Cast<T>()
                .Where(flag => Convert.ToInt64(flag) != 0 && value.HasFlag(flag));
    }
}
