using System;
using System.Reflection;

namespace Prinotix.Classes.Extensions
{
    public static partial class ObjectExtensions
    {
        /// <summary>Drops every handler of the type's static event of that name (its field-like delegate is cleared).</summary>
        public static void RemoveEvents(this Type type, string eventName)
        {
            type?.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.SetValue(null, null);
        }
    }
}
