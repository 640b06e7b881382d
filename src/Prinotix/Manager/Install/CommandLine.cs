/*
 * Turns installer arguments, and optionally an INI file named by /CONFIG, into a SilentOptions
 * object for unattended setup. TryParse splits each /KEY or /KEY=value argument and checks it
 * against the flag and value-key sets. It then applies the config file's section first and the
 * command line pairs afterwards, so later writes win. Every option goes through Apply, which
 * converts and checks the value; the first problem stops parsing and comes back as a message in
 * the error out parameter. A final pass checks that the database options fit together, while
 * PeekLogFile reads only the log path ahead of full parsing.
 */
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Holds no mutable state, only the two read-only key sets, so every call builds fresh results
    /// and calls need no particular order.
    /// </summary>
    internal static class CommandLine
    {
        /// <summary>
        /// Options that take no value. On the command line any '=' after them is an error; in the
        /// config file they take a boolean, and only a true value has an effect. Lookup ignores
        /// case, so /silent matches.
        /// </summary>
        private static readonly HashSet<string> Flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SILENT", "VERYSILENT", "NOAI", "NORESTART", "ALLOWADMINPROFILE", "HELP", "?"
        };

        /// <summary>
        /// Options that need a non-blank value after '='. Together with Flags this is the whole set
        /// of accepted keys, both for arguments and for key names in the config file.
        /// </summary>
        private static readonly HashSet<string> ValueKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CONFIG", "MAXVERSIONS", "LANG", "SEARCHLANGS", "LICENSE", "AI", "AICACHE", "DIR", "LOG", "USER",
            "DBTYPE", "DBHOST", "DBPORT", "DBUSER", "DBPASSWORD"
        };

        /// <summary>
        /// INI section read from the config file; its keys use the option names without the slash.
        /// </summary>
        private const string ConfigSection = "Setup";

        /// <summary>
        /// Canonical DbType values. Apply maps any casing of mysql or sqlite to these, so
        /// ValidateDatabaseOptions can compare them with plain equality.
        /// </summary>
        public const string DbTypeMySql = "MySQL";
        public const string DbTypeSqlite = "SQLite";
        /// <summary>
        /// Port stored when MySQL is chosen without /DBPORT.
        /// </summary>
        private const int DefaultMySqlPort = 3306;

        /// <summary>
        /// Reads only /LOG without parsing or validating anything else, so the log file location is known
        /// even when argument parsing fails or the option comes as a low priority key of an /CONFIG file.
        /// </summary>
        public static string PeekLogFile(string[] args)
        {
            // A command line /LOG wins over the config file, matching the override order TryParse
            // uses.
            var fromArgs = PeekRawValue(args, "LOG");
            if (fromArgs != null) return fromArgs;

            var configFile = PeekRawValue(args, "CONFIG");
            // A missing config file yields null here rather than an error; TryParse reports it
            // during the full parse.
            if (configFile == null || !File.Exists(configFile)) return null;

            try
            {
                var value = IniSettings.GetIniSetting(configFile, ConfigSection, "LOG", null);
                // A whitespace-only entry counts as absent.
                return string.IsNullOrWhiteSpace(value) ? null : Unquote(value.Trim());
            }
            catch (Exception)
            {
                // Any read failure simply means no log file is known yet.
                return null;
            }
        }

        /// <summary>
        /// Scans every argument without checking its form, so bare words and unknown options are
        /// ignored. The last non-blank occurrence wins: /LOG=a.txt /LOG=b.txt yields b.txt, and a
        /// later /LOG= leaves a.txt in place.
        /// </summary>
        private static string PeekRawValue(string[] args, string name)
        {
            if (args == null) return null;

            var prefix = name + "=";
            string value = null;
            foreach (var raw in args)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;

                // Leading slashes and dashes are stripped in any mix, so -LOG, /LOG and //LOG all
                // match.
                var arg = raw.Trim().TrimStart('/', '-');
                if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    var candidate = Unquote(arg.Substring(prefix.Length));
                    if (!string.IsNullOrWhiteSpace(candidate)) value = candidate;
                }
            }
            return value;
        }

        /// <summary>
        /// Parses the command line in the same flavor as Inno Setup / Visual C++ installers.
        /// </summary>
        public static bool TryParse(string[] args, out SilentOptions options, out string error)
        {
            options = new SilentOptions();
            error = null;

            // With no arguments the defaults come back and HasArguments stays false.
            if (args == null || args.Length == 0) return true;

            var pairs = new List<KeyValuePair<string, string>>();
            foreach (var raw in args)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;

                var arg = raw.Trim();
                // arg cannot be empty here because whitespace-only entries were skipped, so
                // indexing [0] is in range.
                if (arg[0] != '/' && arg[0] != '-')
                {
                    error = "Unexpected argument '" + arg + "'. Options must start with '/' (e.g. /SILENT).";
                    return false;
                }

                arg = arg.TrimStart('/', '-');
                // A lone '/' or '-' reduces to nothing and is skipped instead of reported.
                if (arg.Length == 0) continue;

                string key, rawValue;
                // Only the first '=' splits, so /DBPASSWORD=a=b gives the value a=b.
                var separator = arg.IndexOf('=');
                if (separator < 0)
                {
                    key = arg;
                    rawValue = null;
                }
                else
                {
                    key = arg.Substring(0, separator);
                    rawValue = Unquote(arg.Substring(separator + 1));
                }

                if (Flags.Contains(key))
                {
                    // Any '=' counts as a value, even an empty one, so /SILENT= is rejected.
                    if (rawValue != null)
                    {
                        error = "Option /" + key + " does not take a value.";
                        return false;
                    }
                }
                else if (ValueKeys.Contains(key))
                {
                    // Blank values, including an empty quoted "" that Unquote turns into an empty
                    // string, are rejected here. Apply relies on this: every value key it sees has
                    // a non-null value.
                    if (string.IsNullOrWhiteSpace(rawValue))
                    {
                        error = "Option /" + key + " requires a value (/" + key + "=<value>).";
                        return false;
                    }
                }
                else
                {
                    error = "Unknown option '/" + key + "'. Run with /? for the list of supported options.";
                    return false;
                }

                // Pairs are collected rather than applied at once, because the config file must go
                // first wherever /CONFIG appears in the list.
                pairs.Add(new KeyValuePair<string, string>(key, rawValue));
                options.HasArguments = true;
            }

            // Config file is applied first so explicit command line arguments can override it
            var configFile = pairs.LastOrDefault(p => string.Equals(p.Key, "CONFIG", StringComparison.OrdinalIgnoreCase)).Value;
            // Only the last /CONFIG is read; earlier ones are checked for form and otherwise
            // ignored.
            if (configFile != null && !ApplyConfigFile(options, configFile, out error)) return false;

            foreach (var pair in pairs)
            {
                if (string.Equals(pair.Key, "CONFIG", StringComparison.OrdinalIgnoreCase)) continue;
                // Pairs apply in argument order, so for a repeated option the last wins:
                // /MAXVERSIONS=2025 /MAXVERSIONS=all ends with all versions.
                if (!Apply(options, pair.Key, pair.Value, out error)) return false;
            }

            // Keeps Silent set whenever VerySilent ends up set.
            if (options.VerySilent) options.Silent = true;

            // Database checks run only on the merged result, since the config file may supply
            // DBHOST while the command line supplies DBTYPE.
            return ValidateDatabaseOptions(options, out error);
        }

        /// <summary>
        /// Enforces the combination rules. Connection options need a database type, SQLite takes
        /// none of them, and MySQL needs a host and a user and gets port 3306 when none was given.
        /// The password is optional in every case.
        /// </summary>
        private static bool ValidateDatabaseOptions(SilentOptions options, out string error)
        {
            error = null;

            // Any one of the four counts, even a port on its own.
            var hasConnectionOptions = options.DbHost != null || options.DbPort.HasValue
                || options.DbUser != null || options.DbPassword != null;

            if (options.DbType == null)
            {
                if (hasConnectionOptions)
                {
                    error = "Options /DBHOST, /DBPORT, /DBUSER and /DBPASSWORD require /DBTYPE=mysql.";
                    return false;
                }
                return true;
            }

            if (options.DbType == DbTypeSqlite)
            {
                if (hasConnectionOptions)
                {
                    error = "/DBTYPE=sqlite does not take /DBHOST, /DBPORT, /DBUSER or /DBPASSWORD.";
                    return false;
                }
                return true;
            }

            // Reaching here means DbType is MySQL, the only other value Apply can store.
            if (string.IsNullOrWhiteSpace(options.DbHost) || string.IsNullOrWhiteSpace(options.DbUser))
            {
                error = "/DBTYPE=mysql requires /DBHOST and /DBUSER.";
                return false;
            }

            if (!options.DbPort.HasValue) options.DbPort = DefaultMySqlPort;
            return true;
        }

        /// <summary>
        /// Unknown keys fail the whole file before any option is applied. Flags are read before
        /// value keys, so within one file a value key wins over a flag on the same setting: NOAI=1
        /// together with AI=1 ends with AI enabled.
        /// </summary>
        private static bool ApplyConfigFile(SilentOptions options, string configFile, out string error)
        {
            error = null;

            if (!File.Exists(configFile))
            {
                error = "Config file not found: " + configFile;
                return false;
            }

            if (!ValidateConfigKeys(configFile, out error)) return false;

            foreach (var key in Flags)
            {
                // Help keys pass ValidateConfigKeys but are ignored, so a config file cannot
                // switch to help output.
                if (key == "?" || key == "HELP") continue;

                var rawValue = IniSettings.GetIniSetting(configFile, ConfigSection, key, null);
                if (string.IsNullOrWhiteSpace(rawValue)) continue;

                bool enabled;
                if (!TryParseBool(rawValue.Trim(), out enabled))
                {
                    error = "Invalid value '" + rawValue.Trim() + "' for '" + key + "' in section [" + ConfigSection + "] of '" + configFile + "'. Expected 1/0, true/false or yes/no.";
                    return false;
                }

                // A false value applies nothing and leaves the default, so the file can only turn
                // flags on.
                if (enabled && !Apply(options, key, null, out error)) return false;
            }

            foreach (var key in ValueKeys)
            {
                // A CONFIG key inside the file is ignored, so config files do not chain.
                if (string.Equals(key, "CONFIG", StringComparison.OrdinalIgnoreCase)) continue;

                var rawValue = IniSettings.GetIniSetting(configFile, ConfigSection, key, null);
                if (string.IsNullOrWhiteSpace(rawValue)) continue;

                // Unlike on the command line, a blank entry here is skipped rather than reported.
                if (!Apply(options, key, Unquote(rawValue.Trim()), out error)) return false;
            }

            return true;
        }

        private static bool ValidateConfigKeys(string configFile, out string error)
        {
            error = null;

            string[] keyNames;
            try
            {
                // The result is treated as the section's key names; a null result counts as an
                // empty section.
                keyNames = IniSettings.GetIniSetting(configFile, ConfigSection, false);
            }
            catch (Exception ex)
            {
                error = "Unable to read config file '" + configFile + "': " + ex.Message;
                return false;
            }

            if (keyNames == null) return true;

            foreach (var name in keyNames)
            {
                var key = name?.Trim();
                if (string.IsNullOrEmpty(key)) continue;
                // Names match without regard to case, as on the command line.
                if (Flags.Contains(key) || ValueKeys.Contains(key)) continue;

                error = "Unknown option '" + key + "' in section [" + ConfigSection + "] of '" + configFile + "'. Run with /? for the list of supported options.";
                return false;
            }

            return true;
        }

        /// <param name="value">Decoded option value, or null for flags.</param>
        private static bool Apply(SilentOptions options, string key, string value, out string error)
        {
            error = null;

            // Upper-casing lets one switch serve keys from both sources in any case. Value keys
            // always arrive with a non-null, non-blank value, which the Trim calls below rely on.
            switch (key.ToUpperInvariant())
            {
                case "?":
                case "HELP":
                    options.ShowHelp = true;
                    return true;

                case "SILENT":
                    options.Silent = true;
                    return true;

                case "VERYSILENT":
                    options.Silent = options.VerySilent = true;
                    return true;

                case "NORESTART":
                    options.NoRestart = true;
                    return true;

                case "ALLOWADMINPROFILE":
                    options.AllowAdminProfile = true;
                    return true;

                case "USER":
                    // Values are trimmed again after Unquote, so USER=" DOMAIN\x " stores
                    // DOMAIN\x.
                    options.UserName = value.Trim();
                    return true;

                case "NOAI":
                    // Only switches AI off; a later /AI=1 on the same command line turns it back
                    // on, since pairs apply in order.
                    options.AiEnable = false;
                    return true;

                case "AI":
                    bool enableAi;
                    // Besides 0 and 1, TryParseBool also accepts true/false and yes/no.
                    if (!TryParseBool(value, out enableAi))
                    {
                        error = "Invalid /AI value '" + value + "'. Expected 0 or 1.";
                        return false;
                    }
                    options.AiEnable = enableAi;
                    return true;

                case "MAXVERSIONS":
                    return ApplyMaxVersions(options, value, out error);

                case "LANG":
                    // Stores the culture of the matched supported language rather than the raw
                    // text.
                    var language = LocalizationManager.FindSupported(value);
                    if (language == null)
                    {
                        error = "Unsupported /LANG value '" + value + "'. Supported: " + string.Join(", ", LocalizationManager.Supported.Select(o => o.Culture.Name));
                        return false;
                    }
                    options.Language = language.Culture;
                    return true;

                case "SEARCHLANGS":
                    return ApplySearchLanguages(options, value, out error);

                case "LICENSE":
                    options.LicenseCode = value.Trim();
                    return true;

                case "AICACHE":
                    // Passing these by ref requires AiCachePath and AiPath to be fields of
                    // SilentOptions; on failure they keep their earlier value.
                    return ApplyDirectoryOption(value, key, ref options.AiCachePath, out error);

                case "DIR":
                    return ApplyDirectoryOption(value, key, ref options.AiPath, out error);

                case "LOG":
                    options.LogFile = value.Trim();
                    return true;

                case "DBTYPE":
                    // Stored as one of the two canonical constants, whatever the input casing.
                    if (string.Equals(value.Trim(), "mysql", StringComparison.OrdinalIgnoreCase))
                    {
                        options.DbType = DbTypeMySql;
                    }
                    else if (string.Equals(value.Trim(), "sqlite", StringComparison.OrdinalIgnoreCase))
                    {
                        options.DbType = DbTypeSqlite;
                    }
                    else
                    {
                        error = "Invalid /DBTYPE value '" + value + "'. Expected mysql or sqlite.";
                        return false;
                    }
                    return true;

                case "DBHOST":
                    options.DbHost = value.Trim();
                    return true;

                case "DBPORT":
                    int port;
                    // Parsed with the invariant culture and checked against 1 to 65535, so 0, -1
                    // and 70000 are all rejected.
                    if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
                    {
                        error = "Invalid /DBPORT value '" + value + "'. Expected a port number from 1 to 65535.";
                        return false;
                    }
                    options.DbPort = port;
                    return true;

                case "DBUSER":
                    options.DbUser = value.Trim();
                    return true;

                case "DBPASSWORD":
                    // Not trimmed after Unquote, so spaces inside quotes stay part of the
                    // password: DBPASSWORD=" pw " stores ' pw '.
                    options.DbPassword = value;
                    return true;

                default:
                    error = "Unknown option '/" + key + "'.";
                    return false;
            }
        }

        /// <summary>
        /// 'all' clears any earlier list; otherwise the new list replaces it. Tokens split on ','
        /// or ';' and duplicates are dropped in first-seen order: '2026;2025,2026' yields [2026,
        /// 2025].
        /// </summary>
        private static bool ApplyMaxVersions(SilentOptions options, string value, out string error)
        {
            error = null;

            if (string.Equals(value, "all", StringComparison.OrdinalIgnoreCase))
            {
                options.AllMaxVersions = true;
                options.MaxVersions = null;
                return true;
            }

            var years = new List<int>();
            foreach (var token in value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int year;
                // A space-only token such as the middle one in '2025, ,2026' survives
                // RemoveEmptyEntries and fails here.
                if (!int.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out year))
                {
                    error = "Invalid /MAXVERSIONS value '" + token.Trim() + "'. Expected a year (e.g. 2026) or 'all'.";
                    return false;
                }
                if (!years.Contains(year)) years.Add(year);
            }

            // A value made only of separators, such as ',;', leaves the list empty.
            if (years.Count == 0)
            {
                error = "Option /MAXVERSIONS requires at least one year, or 'all'.";
                return false;
            }

            options.AllMaxVersions = false;
            options.MaxVersions = years.ToArray();
            return true;
        }

        /// <param name="value">'uk,de,multi' (explicit), 'auto' (default selection) or 'none' (no models at all).</param>
        private static bool ApplySearchLanguages(SilentOptions options, string value, out string error)
        {
            error = null;

            if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
            {
                options.SearchLanguages = new string[0];
                return true;
            }

            if (string.Equals(value, "auto", StringComparison.OrdinalIgnoreCase))
            {
                options.SearchLanguages = null;
                return true;
            }

            // Each token is looked up with ByShortCode, and the looked-up ShortCode is stored,
            // deduplicated without regard to case. 'DE,de' therefore keeps one entry, spelled the
            // way TranslateModels has it.
            var shortCodes = new List<string>();
            foreach (var token in value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var shortCode = token.Trim();
                var language = TranslateModels.ByShortCode(shortCode);
                // Languages marked OnDemandOnly are refused just like unknown ones, and the
                // message lists the Installable set.
                if (language == null || language.OnDemandOnly)
                {
                    error = "Unknown /SEARCHLANGS language '" + shortCode + "'. Supported: "
                        + string.Join(", ", TranslateModels.Installable.Select(l => l.ShortCode));
                    return false;
                }
                if (!shortCodes.Contains(language.ShortCode, StringComparer.OrdinalIgnoreCase))
                    shortCodes.Add(language.ShortCode);
            }

            if (shortCodes.Count == 0)
            {
                error = "Option /SEARCHLANGS got no language in '" + value + "'. Use 'none' to install no translation models at all.";
                return false;
            }

            options.SearchLanguages = shortCodes.ToArray();
            return true;
        }

        /// <summary>
        /// Returns whether the text is a recognised boolean and puts its value in result. Anything
        /// else, including null, returns false with result false. Only the true words are compared
        /// after trimming, so callers pass trimmed text.
        /// </summary>
        private static bool TryParseBool(string value, out bool result)
        {
            result = IsTruthy(value);
            if (result) return true;

            return string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "no", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTruthy(string value)
        {
            // Null stays null here and matches none of the three words, giving false.
            value = value?.Trim();
            return string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// value is already unquoted by the caller; the target is resolved with PathValidator.
        /// </summary>
        private static bool ApplyDirectoryOption(string value, string key, ref string target, out string error)
        {
            error = null;

            // PathValidator decides what counts as a usable full path; a null from it means the
            // value is rejected.
            var fullPath = PathValidator.GetSafeFullPath(value);
            if (fullPath == null)
            {
                error = "Invalid /" + key + " value '" + value.Trim() + "'. Expected a full path (e.g. C:\\Folder).";
                return false;
            }

            target = fullPath;
            return true;
        }

        /// <summary>
        /// Trims, then removes one pair of surrounding double quotes without trimming the inner
        /// text again. '"C:\a b"' gives C:\a b, a lone '"' is left as it is, and null or empty
        /// comes back unchanged.
        /// </summary>
        private static string Unquote(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            value = value.Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        /// <summary>
        /// The option list is fixed text, so an option added to Flags or ValueKeys must be added
        /// here by hand; only the two language lists are read at run time. The exit codes are text
        /// only, and nothing in this class returns them.
        /// </summary>
        public static string GetHelpText(string productName)
        {
            var sb = new StringBuilder();
            sb.AppendLine(productName + " - unattended installation");
            sb.AppendLine();
            sb.AppendLine("Usage: Project_Manager_Setup.exe [/SILENT | /VERYSILENT] [options]");
            sb.AppendLine();
            sb.AppendLine("  /SILENT               No prompts; a progress window stays visible.");
            sb.AppendLine("  /VERYSILENT           No prompts and no window at all.");
            sb.AppendLine("  /CONFIG=<file.ini>    Read the options below from the [" + ConfigSection + "] section");
            sb.AppendLine("                        (key names without the leading slash).");
            sb.AppendLine("                        Command line options override the file.");
            sb.AppendLine("  /USER=DOMAIN\\user     Account the plugin is installed for. Works without an");
            sb.AppendLine("                        active session - required when deploying to machines");
            sb.AppendLine("                        nobody is logged on to.");
            sb.AppendLine("  /ALLOWADMINPROFILE    Install into the profile of the current account when the");
            sb.AppendLine("                        target user cannot be determined (instead of failing).");
            sb.AppendLine("  /MAXVERSIONS=<list>   3ds Max versions: 2025,2026 or 'all' (default: all detected).");
            sb.AppendLine("  /LANG=<culture>       Interface language, e.g. en-US, de-DE, uk-UA.");
            sb.AppendLine("  /SEARCHLANGS=<list>   AI search languages: uk,de,multi | auto | none (default: auto).");
            sb.AppendLine("  /LICENSE=<key>        Online license key (offline keys are not supported here).");
            sb.AppendLine("  /NOAI                 Do not install the AI engine or download any AI model.");
            sb.AppendLine("  /AICACHE=<dir>        Folder with the model archives. Missing archives are");
            sb.AppendLine("                        downloaded into it, so the next machine reuses them.");
            sb.AppendLine("  /DIR=<path>           AI engine folder (default: %LOCALAPPDATA%\\Prinotix\\AI-Engines).");
            sb.AppendLine("  /DBTYPE=mysql|sqlite  Database the plugin connects to on its first start");
            sb.AppendLine("                        (default: keep the current setting, SQLite on a new install).");
            sb.AppendLine("  /DBHOST=<host>        MySQL server (required with /DBTYPE=mysql).");
            sb.AppendLine("  /DBPORT=<port>        MySQL port (default: 3306).");
            sb.AppendLine("  /DBUSER=<user>        MySQL user (required with /DBTYPE=mysql).");
            sb.AppendLine("  /DBPASSWORD=<pwd>     MySQL password. Prefer /CONFIG for it: a password on the");
            sb.AppendLine("                        command line shows up in the process list and deployment logs.");
            sb.AppendLine("  /LOG=<file>           Write the installation log to this file as well.");
            sb.AppendLine("  /NORESTART            Never prompt to restart Windows.");
            sb.AppendLine("  /?, /HELP             Show this text.");
            sb.AppendLine();
            sb.AppendLine("Supported interface languages: " + string.Join(", ", LocalizationManager.Supported.Select(o => o.Culture.Name)));
            sb.AppendLine();
            sb.AppendLine("Supported search languages: " + string.Join(", ", TranslateModels.Installable.Select(l => l.ShortCode)));
            sb.AppendLine();
            sb.AppendLine("Exit codes: 0 success, 1 invalid arguments, 2 no matching 3ds Max version,");
            sb.AppendLine("            3 installation failed, 4 license activation failed,");
            sb.AppendLine("            5 AI model download failed, 6 AI engine not installed (or VC++ runtime 14.50+ missing),");
            sb.AppendLine("            7 interrupted, 8 target user profile could not be determined,");
            sb.AppendLine("            3010 restart required.");
            return sb.ToString();
        }
    }
}
