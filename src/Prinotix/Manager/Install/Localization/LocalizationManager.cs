using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Prinotix.Manager.Install.Localization
{
    /// <summary>
    /// The installer's interface languages: those its <see cref="Strings"/> are written in (English
    /// only), the one in use, and the one a new run starts with.
    /// </summary>
    internal static class LocalizationManager
    {
        public static readonly LanguageOption[] Supported =
        {
            new LanguageOption(CultureInfo.GetCultureInfo("en-US"))
        };

        public static CultureInfo Current { get; private set; } = Supported[0].Culture;

        public static void Apply(CultureInfo culture)
        {
            Current = culture;
            Strings.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The system's interface language when the installer has it, else English.
        /// </summary>
        public static CultureInfo DetectDefault(Product.Plugin plugin)
        {
            return FindSupported(CultureInfo.InstalledUICulture.Name)?.Culture ?? Supported[0].Culture;
        }

        /// <summary>
        /// A culture name (en-US) or its language (en); null when the installer has no such language.
        /// </summary>
        public static LanguageOption FindSupported(string name)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return Supported.FirstOrDefault(o => string.Equals(o.Culture.Name, name, StringComparison.OrdinalIgnoreCase))
                   ?? Supported.FirstOrDefault(o => string.Equals(o.Culture.TwoLetterISOLanguageName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// An interface language as the start page's language list shows it.
    /// </summary>
    internal sealed class LanguageOption
    {
        public LanguageOption(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public override string ToString()
        {
            return Culture.NativeName;
        }
    }
}
