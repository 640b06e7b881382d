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
        /// The text of the value's [Description], or the value's name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// True when the value equals one of <paramref name="values"/>, or, for a [Flags] enum, holds
        /// any of the non-zero flags they name.
        /// </summary>
        public static bool HasAnyEnum(this Enum value, params Enum[] values)
        {
            if (value == null || values == null)
                return false;

            bool flags = value.GetType().IsDefined(typeof(FlagsAttribute), false);
            ulong bits = Convert.ToUInt64(value);
            foreach (var item in values)
            {
                if (item == null)
                    continue;

                if (value.Equals(item))
                    return true;

                ulong itemBits = Convert.ToUInt64(item);
                if (flags && itemBits != 0 && (bits & itemBits) != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the value holds any of the bits of <paramref name="flags"/>.
        /// </summary>
        public static bool HasAnyFlag(this Enum value, Enum flags)
            => (Convert.ToUInt64(value) & Convert.ToUInt64(flags)) != 0;

        /// <summary>
        /// Every value of <typeparamref name="TEnum"/>, converted to <typeparamref name="TResult"/>
        /// (another enum or a number) by its underlying value.
        /// </summary>
        public static TResult[] ToArray<TEnum, TResult>() where TEnum : struct
        {
            var target = typeof(TResult);
            return Enum.GetValues(typeof(TEnum)).Cast<object>()
                .Select(item => target.IsEnum
                    ? (TResult)Enum.ToObject(target, Convert.ToInt64(item))
                    : (TResult)Convert.ChangeType(item, target))
                .ToArray();
        }

        /// <summary>
        /// The value of the member's [DefaultValue], or default(T) when it has none.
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
