using System;
using System.ComponentModel;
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
    }
}
