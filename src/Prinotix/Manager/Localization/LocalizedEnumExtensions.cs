/*
 * Gets an enum value's localized text from the resource "Enum_{type name}_{value}". When no such
 * resource exists, it falls back to GetDescription.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Localization
{
    using Prinotix.Manager.Localization.Properties;
    public static class LocalizedEnumExtensions
    {
        public static string GetLocalizedDescription(this System.Enum value)
        {
            string key = $"Enum_{value.GetType().Name}_{value}";
            return Resources.ResourceManager.GetString(key, Resources.Culture)
                   ?? value.GetDescription();
        }
    }
}
