/*
 * Runs the installer from the command line. It sets up logging, resolves the target user, builds
 * Settings for a fixed product and identifier, applies the language and any command-line
 * overrides, then shows the wizard form and returns its exit code. A parse error returns 1, a help
 * request prints help and returns 0, and a user that cannot be resolved returns 8. All three of
 * these exits happen before any settings or window exist.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;

namespace Prinotix.Manager.Install
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Product.Plugin product = Product.Plugin.ProjectManager_4;
            string guid = "83ED29B6-8087-41E6-ABB3-F325A664D112";

            // The log file is peeked before full parsing so that a parse failure can still be
            // written to the requested extra log.
            Logger.SetExtraLogFile(CommandLine.PeekLogFile(args));

            if (!CommandLine.TryParse(args, out SilentOptions options, out string errorMessage))
            {
                ConsoleOutput.Write(errorMessage);
                ConsoleOutput.Write("Run with /? for the list of supported options.");
                Logger.Write("Invalid command line: " + errorMessage, Logger.MessageType.Error);
                return 1;
            }

            if (options.ShowHelp)
            {
                ConsoleOutput.Write(CommandLine.GetHelpText(Product.GetName(product)));
                return 0;
            }

            // Once parsing succeeds, the parsed log file replaces whatever the peek installed.
            if (options.LogFile != null)
            {
                Logger.SetExtraLogFile(options.LogFile);
            }

            UserEnvironment.Configure(options.UserName, options.AllowAdminProfile, options.Silent);
            if (!UserEnvironment.TryResolve(out string userError))
            {
                ConsoleOutput.Write(userError);
                return 8;
            }

            Settings settings = new Settings(product, guid);
            // An explicit language wins over detection. It must be applied before ApplyOptions,
            // whose silent summary reads the current language name.
            LocalizationManager.Apply(options.Language ?? LocalizationManager.DetectDefault(product));
            ApplyOptions(settings, options);

            // Both visual-style calls must come before the wizard form is created, or the first
            // window does not pick them up.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FormWizard form = new FormWizard(settings, options);
            // Run blocks until the wizard closes, so ExitCode is read only after the form has
            // finished.
            Application.Run(form);

            if (options.Silent)
            {
                Logger.Write(
                    $"Silent installation exit code: {form.ExitCode}",
                    form.ExitCode == 0 ? Logger.MessageType.Info : Logger.MessageType.Error);
            }

            return form.ExitCode;
        }

        /// <summary>
        /// The silent, very-silent and no-restart flags are always copied. Every other value
        /// replaces the Settings default only when it was given, so an omitted option keeps the
        /// default.
        /// </summary>
        private static void ApplyOptions(Settings settings, SilentOptions options)
        {
            settings.SilentMode = options.Silent;
            settings.VerySilent = options.VerySilent;
            settings.NoRestart = options.NoRestart;

            // Null means the option was absent. An empty search-language array is still applied
            // and shows as none in the summary.
            if (options.MaxVersions != null) { settings.MaxVersions = options.MaxVersions; }
            if (options.SearchLanguages != null) { settings.SearchLanguages = options.SearchLanguages; }

            if (options.AiEnable != null) { settings.AIEnable = (bool)options.AiEnable; }
            // Blank or whitespace-only paths and license codes are ignored rather than clearing
            // existing values.
            if (!string.IsNullOrWhiteSpace(options.AiPath)) { settings.AIPath = options.AiPath; }
            if (!string.IsNullOrWhiteSpace(options.AiCachePath)) { settings.AiCachePath = options.AiCachePath; }
            if (!string.IsNullOrWhiteSpace(options.LicenseCode))
            {
                settings.LicenseCode = options.LicenseCode;
            }

            // Database fields are applied together only when a type was given, and a missing port
            // becomes 0.
            if (options.DbType != null)
            {
                settings.DbType = options.DbType;
                settings.DbHost = options.DbHost;
                settings.DbPort = options.DbPort ?? 0;
                settings.DbUser = options.DbUser;
                settings.DbPassword = options.DbPassword;
            }

            if (options.Silent)
            {
                string dbSummary = settings.DbType == null
                    ? "keep"
                    : (settings.DbType == "MySQL"
                        ? $"mysql://{settings.DbUser}@{settings.DbHost}:{settings.DbPort}"
                        : "sqlite");
                // The summary shows only whether a license code is set, not the code itself, and
                // leaves out the database password.
                Logger.Write(
                    $"Silent install requested: verySilent={options.VerySilent}, " +
                    "maxVersions=" + (options.AllMaxVersions ? "all" : options.MaxVersions == null ? "all" : string.Join(",", options.MaxVersions)) +
                    ", lang=" + LocalizationManager.Current.Name +
                    ", searchLangs=" + (options.SearchLanguages == null
                        ? "auto"
                        : options.SearchLanguages.Length == 0 ? "none" : string.Join(",", options.SearchLanguages)) + ", " +
                    $"ai={settings.AIEnable}, aiCache={settings.AiCachePath ?? "-"}, " +
                    "license=" + (string.IsNullOrEmpty(settings.LicenseCode) ? "no" : "yes") +
                    ", db=" + dbSummary +
                    ", user=" + (options.UserName ?? "auto"),
                    Logger.MessageType.Info);
            }
        }
    }
}
