using System;
using System.Reflection;

namespace Prinotix.Classes.Extensions
{
    public static partial class ObjectExtensions
    {
        /// <summary>Whether the object's event of that name has a handler (its field-like delegate is set).</summary>
        public static bool HasEvent(this object target, string eventName)
        {
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    return field.GetValue(target) != null;
                }
            }
            return false;
        }
    }
}
