/*
 * Gets a property's localized description. It looks up the resource "Prop_{declaring
 * type}_{property}" in the current resource culture and falls back to the DescriptionAttribute
 * text. It returns an empty string when the type, name, property or attribute is missing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Localization
{
    using Prinotix.Manager.Localization.Properties;
    public static class LocalizedDescriptionExtensions
    {
        /// <summary>
        /// Get localized data from class properties
        /// </summary>
        public static string GetLocalizedPropertyDescription(Type type, string propertyName)
        {
            if (type == null || string.IsNullOrEmpty(propertyName))
                return string.Empty;

            var property = type.GetProperty(propertyName);
            if (property == null)
                return string.Empty;

            var desc = property.GetCustomAttribute<DescriptionAttribute>(true);
            if (desc == null)
                return string.Empty;

            // The key uses the declaring type, so a Width property declared on Base and queried
            // through Derived uses "Prop_Base_Width".
            var declaringType = property.DeclaringType ?? type;
            var resourceKey = $"Prop_{declaringType.Name}_{property.Name}";

            var localized = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            return !string.IsNullOrEmpty(localized) ? localized : desc.Description;
        }

    }
}
