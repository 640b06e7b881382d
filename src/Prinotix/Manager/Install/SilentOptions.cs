/*
 * Carries install choices as plain public fields with no logic; FormWizard replaces a null
 * instance with a new empty one.
 */
using System.Globalization;

namespace Prinotix.Manager.Install
{
    public sealed class SilentOptions
    {
        public bool HasArguments;
        public bool ShowHelp;
        public bool Silent;
        public bool VerySilent;
        public bool AllMaxVersions;
        public int[] MaxVersions;
        public CultureInfo Language;
        public string[] SearchLanguages;
        public string LicenseCode;
        /// <summary>
        /// Nullable so an unset value stays distinguishable from an explicit false or a given port.
        /// </summary>
        public bool? AiEnable;
        public string AiCachePath;
        public string AiPath;
        public string LogFile;
        public string UserName;
        public bool AllowAdminProfile;
        public bool NoRestart;
        public string DbType;
        public string DbHost;
        public int? DbPort;
        public string DbUser;
        public string DbPassword;
    }
}
