using System;
using System.Linq;

namespace Prinotix.Classes.Extensions
{
    public static partial class EnumExtensions
    {
        /// <summary>
        /// True when the value equals one of the given values or, for a flags enum, shares a flag
        /// with one of them.
        /// </summary>
        public static bool HasAnyEnum(this Enum value, params Enum[] values)
        {
            var flags = value.GetType().IsDefined(typeof(FlagsAttribute), false);
            return values.Any(item => value.Equals(item) || flags && (Convert.ToUInt64(value) & Convert.ToUInt64(item)) != 0);
        }
    }
}
