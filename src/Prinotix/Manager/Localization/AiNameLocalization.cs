/*
 * Turns AI category and material names into localized text from the resource set, falling back to
 * the name passed in. GetCategoryName and GetMaterialName both go through GetLocalizedName with
 * their own key prefix. That method builds a resource key by normalizing the name, looks it up for
 * the current resource culture and caches the result per culture in one shared concurrent
 * dictionary. IsBrandPath is separate: it only checks a path against fixed brand prefixes.
 */
using Prinotix.Manager.Localization.Properties;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Prinotix.Manager.Localization
{
    using Prinotix.Manager.Localization.Properties;
    public static class AiNameLocalization
    {
        public const string BrandsNodeName = "Brands";

        private static readonly string[] BrandsPathPrefixes = new[]
        {
            "AI Brands Furniture Lighting ",
            "AI Brands Sanitaryware "
        };

        private static readonly ConcurrentDictionary<string, string> _cache =
            new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        public static string GetCategoryName(string defaultName, bool isBrandName = false)
        {
            // Brand names come back unchanged, with no resource lookup and no cache entry.
            if (isBrandName)
                return defaultName;

            return GetLocalizedName("AiCategory_", defaultName);
        }

        public static string GetMaterialName(string defaultName)
        {
            return GetLocalizedName("AiMaterial_", defaultName);
        }

        public static bool IsBrandPath(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
                return false;

            foreach (var prefix in BrandsPathPrefixes)
            {
                // The match ignores case, and each prefix ends in a space, so a path that is
                // exactly "AI Brands Sanitaryware" with nothing after it is not a brand path.
                if (fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private static string GetLocalizedName(string prefix, string defaultName)
        {
            if (string.IsNullOrWhiteSpace(defaultName))
                return defaultName;

            // The culture name is part of the key, so switching culture never returns text cached
            // for another one. The raw name is used, so "Wall Lamp" and "wall-lamp" get separate
            // entries even though they resolve to the same resource.
            var cacheKey = (Resources.Culture ?? CultureInfo.CurrentUICulture).Name + "|" + prefix + defaultName;

            if (_cache.TryGetValue(cacheKey, out var cached))
                return cached;

            var localized =
                Resources.ResourceManager.GetString(prefix + NormalizeKeyPart(defaultName), Resources.Culture);

            // A missing or blank resource falls back to the original name, and that fallback is
            // cached too.
            if (string.IsNullOrWhiteSpace(localized))
                localized = defaultName;

            // Two threads may both miss and compute the entry, but both produce the same value for
            // the same key.
            _cache[cacheKey] = localized;
            return localized;
        }

        private static string NormalizeKeyPart(string value)
        {
            var sb = new StringBuilder(value.Length);
            bool lastWasSeparator = false;

            foreach (var ch in value)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    // An underscore goes in only between letter-or-digit runs, so leading and
                    // trailing separators are dropped: " Wall-Lamp (LED) " becomes
                    // "wall_lamp_led".
                    if (lastWasSeparator && sb.Length > 0)
                        sb.Append('_');

                    sb.Append(char.ToLowerInvariant(ch));
                    lastWasSeparator = false;
                }
                else
                {
                    lastWasSeparator = true;
                }
            }

            return sb.ToString();
        }
    }
}
