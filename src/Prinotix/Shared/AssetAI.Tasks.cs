/*
 * Declares the enums and text-frame field names shared with another running instance, catalogs the
 * machine-translation languages, and finds which translation models are installed on disk.
 * Discovery reads each subfolder of a translate root. It keeps a folder only if it holds every
 * required file and readable metadata whose direction matches the one asked for. Missing fields
 * are filled from the built-in tables or from .NET culture data. Arguments are forwarded over the
 * session-scoped named pipe on a pool thread, and delivery failures are reported through an event
 * rather than to the caller. CPU AVX support is queried separately for diagnostics.
 */
using Prinotix;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using System.Diagnostics;                     // Process.GetCurrentProcess()
using System.IO;
using System.Net.Sockets;
using System.IO.Pipes;

using System.Globalization;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using Prinotix.IO;
using Prinotix.Proxy;

namespace Prinotix.Shared
{
    public static partial class AssetAI
    {
        public enum DeviceType
        {
            Default = -2,
            CPU = -1
        }

        /// <summary>
        /// Larger numbers mean lower priority.
        /// </summary>
        public enum Priority
        {
            Normal = 0,
            BelowNormal = 1,
            Lowest = 2
        }

        /// <summary>
        /// Every member after All is a distinct power of two, so members can be combined with |,
        /// e.g. Colors | Classify = 3. All is zero, so a bitwise AND test cannot detect it; only
        /// comparing the whole value with zero can.
        /// </summary>
        public enum AnalyzeMode
        {
            All = 0,
            Colors = 1 << 0,
            Classify = 1 << 1,
            Verify = 1 << 2,
            AnalyzeOnlyTagless = 1 << 3,
            Auto = 1 << 4,
            Default = 1 << 5,
            // The main window's reclassify command: the table the files come from.
            ScenesTable = 1 << 6,
            MaterialTable = 1 << 7
        }

        public enum Arguments
        {
            filelist,
            maxVersion,
            assetType,
            sqltype,
            analyzeMode,
            action,
            cleanupDirs,
            initdb,
            Settings,
            // The main window's request to show the tray's window (no receiver reads it).
            ForceOpen,
        }

        public enum Actions
        {
            ReloadCfg,
            Pause,
            Exit,
            Exit2,
            ReloadExcludedDirectories,
            ResetScanCache,
            ByCustomer,
            Export,
            Excluded,
            Close,
            OpenWindow,
        }

        /// <summary>
        /// Header and field names of the plain-text search frames (SEARCH-TEXT / RESULT-TEXT).
        /// </summary>
        public static class TextProtocol
        {
            public const string RequestHeader  = "SEARCH-TEXT";
            public const string ResponseHeader = "RESULT-TEXT";

            public const string FieldLang      = "LANG";
            public const string FieldHint      = "HINT";
            public const string FieldQuery     = "QUERY";
            public const string FieldOk        = "OK";
            public const string FieldError     = "ERROR";

            // Translation payload carried on SEARCH-TEXT / RESULT-TEXT frames.
            public const string FieldSrcLang     = "SRCLANG";     // detected source language of the query
            public const string FieldTranslated  = "TRANSLATED";  // English text used for the text search
            public const string FieldCategories  = "CATEGORIES";  // inferred categories, '|'-separated
            public const string FieldEmbedding   = "EMBEDDING";   // floats of the TRANSLATED query text
            public const string FieldBaseline    = "BASELINE";    // floats of the query-image embedding

            public const string FieldWarning     = "WARNING";
            public const string FieldPassthrough = "PASSTHROUGH";
            public const string FieldOverlap     = "OVERLAP";
            public const string WarningLanguageNotInstalled = "LANGUAGE_NOT_INSTALLED";

            // FLORES-200 code of English, the default query language.
            public const string LanguageEnglish = "eng_Latn";
        }

        /// <summary>
        /// Machine-translation models, discovered from the {ConfigPath}\translate folder.
        ///
        /// Two pair sets coexist on disk:
        ///  * pairs that translate another language into English.
        ///  * pairs that translate English into another language
        ///    (metadata direction "en-x").
        /// </summary>
        public static class TranslateModels
        {
            /// <summary>One translation language that can be downloaded and installed.</summary>
            public sealed class LanguageInfo
            {
                // Language code as users see it ("uk", "multi").
                public string ShortCode;
                public string Flores;        // matching <lang>_<Script> token - null for the multi model
                public string Folder;        // installed model subfolder, e.g. opus-mt-uk-en

                public string NativeName;    // autonym, e.g. "Українська"
                public string Culture;       // IETF BCP 47 culture id, e.g. "uk-UA"

                /// <summary>
                /// True when the model is NOT shown in Installable.
                /// </summary>
                public bool OnDemandOnly;
            }

            /// <summary>
            /// Searches only All, the source-to-English table, ignoring case, so
            /// ByShortCode("en-uk") returns null even though EnglishToAll has that code. It returns
            /// null when nothing matches.
            /// </summary>
            public static LanguageInfo ByShortCode(string shortCode)
            {
                return Array.Find(All, l => string.Equals(l.ShortCode, shortCode, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>
            /// Also searches only All. Null or empty input returns null at once, so the multi
            /// entry, whose Flores is null, can never be found this way.
            /// </summary>
            public static LanguageInfo ByFlores(string flores)
            {
                return string.IsNullOrEmpty(flores) ? null :
                    Array.Find(All, l => string.Equals(l.Flores, flores, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>The multi-language module - one shared model covering every non-English source/target.</summary>
            public static LanguageInfo Multi => ByShortCode("multi");

            /// <summary>
            /// Lists installed source-to-English pairs under the given root, meaning folders whose
            /// metadata direction is anything but en-x, including a missing direction.
            /// </summary>
            public static LanguageInfo[] DiscoverInstalled(string translateRoot)
            {
                return Discover(translateRoot, false);
            }

            /// <summary>
            /// Lists installed English-to-other pairs, meaning folders whose metadata direction is
            /// en-x.
            /// </summary>
            public static LanguageInfo[] DiscoverInstalledEnglishTo(string translateRoot)
            {
                return Discover(translateRoot, true);
            }

            /// <summary>
            /// Uses the default root, the translate folder under Constants.ConfigPath.
            /// </summary>
            public static LanguageInfo[] DiscoverInstalledEnglishTo()
            {
                return DiscoverInstalledEnglishTo(Path.Combine(Constants.ConfigPath, "translate"));
            }

            /// <summary>
            /// Returns an empty array, never null, when the root is blank, missing or cannot be
            /// listed, so callers can iterate without a null check.
            /// </summary>
            private static LanguageInfo[] Discover(string translateRoot, bool englishTo)
            {
                if (string.IsNullOrWhiteSpace(translateRoot) || !Directory.Exists(translateRoot))
                    return Array.Empty<LanguageInfo>();

                string[] dirs;
                try
                {
                    dirs = Directory.GetDirectories(translateRoot);
                    // Sorting by name fixes both the result order and which folder wins when two
                    // folders declare the same Flores token. For example, if folders x and y both
                    // declare deu_Latn, only x is kept.
                    Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
                }
                catch
                {
                    return Array.Empty<LanguageInfo>();
                }

                List<LanguageInfo> installed = new List<LanguageInfo>();
                HashSet<string> floresSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string directory in dirs)
                {
                    // Incomplete folders, unreadable metadata and folders of the other direction
                    // come back as null and are skipped.
                    LanguageInfo info = TryReadInstalled(directory, englishTo);
                    if (info == null)
                        continue;

                    // Never report the same flores token twice (cross-direction
                    // duplicates would confuse the language dropdown).
                    if (floresSeen.Add(info.Flores))
                        installed.Add(info);
                }
                return installed.ToArray();
            }

            public static LanguageInfo[] DiscoverInstalled()
            {
                return DiscoverInstalled(Path.Combine(Constants.ConfigPath, "translate"));
            }

            // Folder names of the multi-language model; the legacy folder is still recognised.
            public const string MetadataFileName = "opus_meta.json";
            /// <summary>
            /// FindInstalledMultiModelDir tries this folder before the legacy one.
            /// </summary>
            public const string MultiModelFolder = "small100-330M";
            public const string LegacyMultiModelFolder = "nllb-200-600M";

            /// <summary>
            /// The direction value in opus_meta.json for a pair set written
            /// en-x (English -> other).
            /// </summary>
            public const string EnglishToDirection = "en-x";

            // Every file a complete pair installation must contain. Missing files or bad metadata
            // make discovery ignore the pair completely.
            private static readonly string[] RequiredFiles =
            {
                "encoder_model.onnx",
                "decoder_model.onnx",
                "decoder_with_past_model.onnx",
                "spm_vocab.json",
                "vocab.json",
                MetadataFileName
            };

            /// <summary>
            /// English -> other direction pair sets.
            /// </summary>
            public static readonly LanguageInfo[] EnglishToAll =
            {
                new LanguageInfo { ShortCode = "en-uk", Flores = "ukr_Cyrl", Folder = "opus-mt-en-uk", NativeName = "Українська", Culture = "uk-UA" },
                new LanguageInfo { ShortCode = "en-de", Flores = "deu_Latn", Folder = "opus-mt-en-de", NativeName = "Deutsch", Culture = "de-DE" },
                new LanguageInfo { ShortCode = "en-fr", Flores = "fra_Latn", Folder = "opus-mt-en-fr", NativeName = "Français", Culture = "fr-FR" },
                new LanguageInfo { ShortCode = "en-es", Flores = "spa_Latn", Folder = "opus-mt-en-es", NativeName = "Español", Culture = "es-ES" },
                new LanguageInfo { ShortCode = "en-it", Flores = "ita_Latn", Folder = "opus-mt-en-it", NativeName = "Italiano", Culture = "it-IT" },
                new LanguageInfo { ShortCode = "en-cs", Flores = "ces_Latn", Folder = "opus-mt-en-cs", NativeName = "Čeština", Culture = "cs-CZ" },
                new LanguageInfo { ShortCode = "en-sk", Flores = "slk_Latn", Folder = "opus-mt-en-sk", NativeName = "Slovenčina", Culture = "sk-SK" },
                new LanguageInfo { ShortCode = "en-nl", Flores = "nld_Latn", Folder = "opus-mt-en-nl", NativeName = "Nederlands", Culture = "nl-NL" },
                new LanguageInfo { ShortCode = "en-el", Flores = "ell_Grek", Folder = "opus-mt-en-el", NativeName = "Ελληνικά", Culture = "el-GR" },
                new LanguageInfo { ShortCode = "en-zh", Flores = "zho_Hans", Folder = "opus-mt-en-zh", NativeName = "中文 (简体)", Culture = "zh-CN" },
                new LanguageInfo { ShortCode = "en-hr", Flores = "hrv_Latn", Folder = "opus-mt-en-hr", NativeName = "Hrvatski", Culture = "hr-HR" },
            };

            /// <summary>Other direction pair sets - they translate a non-English source language into English.</summary>
            public static readonly LanguageInfo[] All =
            {
                new LanguageInfo { ShortCode = "uk", Flores = "ukr_Cyrl", Folder = "opus-mt-uk-en", NativeName = "Українська", Culture = "uk-UA" },
                new LanguageInfo { ShortCode = "de", Flores = "deu_Latn", Folder = "opus-mt-de-en", NativeName = "Deutsch", Culture = "de-DE" },
                new LanguageInfo { ShortCode = "es", Flores = "spa_Latn", Folder = "opus-mt-es-en", NativeName = "Español", Culture = "es-ES" },
                new LanguageInfo { ShortCode = "fr", Flores = "fra_Latn", Folder = "opus-mt-fr-en", NativeName = "Français", Culture = "fr-FR" },
                new LanguageInfo { ShortCode = "it", Flores = "ita_Latn", Folder = "opus-mt-it-en", NativeName = "Italiano", Culture = "it-IT" },
                new LanguageInfo { ShortCode = "pl", Flores = "pol_Latn", Folder = "opus-mt-pl-en", NativeName = "Polski", Culture = "pl-PL" },
                new LanguageInfo { ShortCode = "pt", Flores = "por_Latn", Folder = "opus-mt-pt-en", NativeName = "Português", Culture = "pt-BR" },
                new LanguageInfo { ShortCode = "tr", Flores = "tur_Latn", Folder = "opus-mt-tr-en", NativeName = "Türkçe", Culture = "tr-TR" },
                new LanguageInfo { ShortCode = "zh", Flores = "zho_Hans", Folder = "opus-mt-zh-en", NativeName = "中文 (简体)", Culture = "zh-CN" },
                new LanguageInfo { ShortCode = "ja", Flores = "jpn_Jpan", Folder = "opus-mt-ja-en", NativeName = "日本語", Culture = "ja-JP" },
                new LanguageInfo { ShortCode = "da", Flores = "dan_Latn", Folder = "opus-mt-da-en", NativeName = "Dansk", Culture = "da-DK" },
                new LanguageInfo { ShortCode = "ar", Flores = "arb_Arab", Folder = "opus-mt-ar-en", NativeName = "العربية", Culture = "ar-SA" },
                new LanguageInfo { ShortCode = "nl", Flores = "nld_Latn", Folder = "opus-mt-nl-en", NativeName = "Nederlands", Culture = "nl-NL" },
                new LanguageInfo { ShortCode = "ko", Flores = "kor_Hang", Folder = "opus-mt-ko-en", NativeName = "한국어", Culture = "ko-KR" },
                new LanguageInfo { ShortCode = "hi", Flores = "hin_Deva", Folder = "opus-mt-hi-en", NativeName = "हिन्दी", Culture = "hi-IN" },
                new LanguageInfo { ShortCode = "sv", Flores = "swe_Latn", Folder = "opus-mt-sv-en", NativeName = "Svenska", Culture = "sv-SE" },
                new LanguageInfo { ShortCode = "id", Flores = "ind_Latn", Folder = "opus-mt-id-en", NativeName = "Bahasa Indonesia", Culture = "id-ID" },
                new LanguageInfo { ShortCode = "sk", Flores = "slk_Latn", Folder = "opus-mt-sk-en", NativeName = "Slovenčina", Culture = "sk-SK" },
                new LanguageInfo { ShortCode = "cs", Flores = "ces_Latn", Folder = "opus-mt-cs-en", NativeName = "Čeština", Culture = "cs-CZ" },
                new LanguageInfo { ShortCode = "bg", Flores = "bul_Cyrl", Folder = "opus-mt-bg-en", NativeName = "Български", Culture = "bg-BG" },
                new LanguageInfo { ShortCode = "hu", Flores = "hun_Latn", Folder = "opus-mt-hu-en", NativeName = "Magyar", Culture = "hu-HU" },
                new LanguageInfo { ShortCode = "vi", Flores = "vie_Latn", Folder = "opus-mt-vi-en", NativeName = "Tiếng Việt", Culture = "vi-VN" },
                new LanguageInfo { ShortCode = "th", Flores = "tha_Thai", Folder = "opus-mt-th-en", NativeName = "ไทย", Culture = "th-TH" },
                new LanguageInfo { ShortCode = "tl", Flores = "tgl_Latn", Folder = "opus-mt-tl-en", NativeName = "Filipino", Culture = "fil-PH" },
                new LanguageInfo { ShortCode = "fi", Flores = "fin_Latn", Folder = "opus-mt-fi-en", NativeName = "Suomi", Culture = "fi-FI" },
                new LanguageInfo { ShortCode = "ro", Flores = "ron_Latn", Folder = "opus-mt-ro-en", NativeName = "Română", Culture = "ro-RO" },
                new LanguageInfo { ShortCode = "he", Flores = "heb_Hebr", Folder = "opus-mt-he-en", NativeName = "עברית", Culture = "he-IL" },
                new LanguageInfo { ShortCode = "el", Flores = "ell_Grek", Folder = "opus-mt-el-en", NativeName = "Ελληνικά", Culture = "el-GR" },
                new LanguageInfo { ShortCode = "hr", Flores = "hrv_Latn", Folder = "opus-mt-hr-en", NativeName = "Hrvatski", Culture = "hr-HR" },
                new LanguageInfo { ShortCode = "no", Flores = "nob_Latn", Folder = "opus-mt-no-en", NativeName = "Norsk", Culture = "nb-NO" },
                new LanguageInfo { ShortCode = "ru", Flores = "rus_Cyrl", Folder = "opus-mt-ru-en", NativeName = "Русский", Culture = "ru-RU", OnDemandOnly = true },
                new LanguageInfo { ShortCode = "multi", Flores = null, Folder = "small100-330M", NativeName = "Multi-language (Other)", Culture = null },
            };

            /// <summary>
            /// The subset of All that Installer rows offer for download. OnDemandOnly
            /// entries are excluded.
            /// </summary>
            public static readonly LanguageInfo[] Installable = Array.FindAll(All, language => !language.OnDemandOnly);

            /// <summary>
            /// Accepts a folder as soon as it holds encoder_model.onnx; the other required files
            /// and the metadata are not checked here. Returns the full folder path, or null when
            /// the root is blank or neither folder qualifies.
            /// </summary>
            public static string FindInstalledMultiModelDir(string translateRoot)
            {
                if (string.IsNullOrWhiteSpace(translateRoot))
                    return null;

                // The order decides the winner when both folders exist: the current multi model is
                // preferred over the legacy one.
                string[] candidates = { MultiModelFolder, LegacyMultiModelFolder };
                foreach (string candidate in candidates)
                {
                    string dir = Path.Combine(translateRoot, candidate);
                    if (File.Exists(Path.Combine(dir, "encoder_model.onnx")))
                        return dir;
                }

                return null;
            }

            /// <summary>
            /// Returns null when there is no multi model, when lang_codes.json cannot be read, or
            /// when it names no token, so callers never get an empty set.
            /// </summary>
            public static HashSet<string> ReadMultiModelLanguages(string translateRoot)
            {
                string multiDir = FindInstalledMultiModelDir(translateRoot);
                if (multiDir == null)
                    return null;

                try
                {
                    string json = File.ReadAllText(Path.Combine(multiDir, "lang_codes.json"));
                    HashSet<string> codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Only quoted keys shaped like three lower-case letters, an underscore and
                    // four letters, followed by a colon, are taken. In {"ukr_Cyrl": 1, "x":
                    // "deu_Latn"} it collects ukr_Cyrl but not deu_Latn, because deu_Latn is a
                    // value.
                    foreach (Match match in Regex.Matches(json, @"""([a-z]{3}_[A-Za-z]{4})""\s*:"))
                        codes.Add(match.Groups[1].Value);
                    return codes.Count > 0 ? codes : null;
                }
                catch
                {
                    return null; // lang_codes.json is optional
                }
            }

            /// <summary>
            /// Unlike ByFlores, this searches any given list, such as a discovery result. It skips
            /// null entries and returns the first match, ignoring case. A null list or blank token
            /// gives null.
            /// </summary>
            public static LanguageInfo FindByFlores(IEnumerable<LanguageInfo> models, string flores)
            {
                if (models == null || string.IsNullOrWhiteSpace(flores))
                    return null;

                foreach (var m in models)
                    if (m != null && string.Equals(m.Flores, flores, StringComparison.OrdinalIgnoreCase))
                        return m;

                return null;
            }

            /// <summary>
            /// Builds a LanguageInfo for one model folder or returns null. Any exception, including
            /// malformed JSON, also yields null, so one bad folder never stops discovery of the
            /// others.
            /// </summary>
            private static LanguageInfo TryReadInstalled(string directory, bool englishTo = false)
            {
                try
                {
                    // Every required file must exist before the metadata is parsed at all.
                    foreach (string requiredFile in RequiredFiles)
                    {
                        if (!File.Exists(Path.Combine(directory, requiredFile)))
                            return null;
                    }

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ModelMetadata));
                    ModelMetadata meta;
                    // The share flags let the open succeed while another handle has the file open
                    // for writing or deletion.
                    using (FileStream stream = new FileStream(Path.Combine(directory, MetadataFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        // The as-cast gives null for an unexpected object, and meta?. below then
                        // turns that into a rejected folder.
                        meta = serializer.ReadObject(stream) as ModelMetadata;
                    }

                    // The Flores token is mandatory and must pass CleanToken.
                    string flores = CleanToken(meta?.Flores);
                    if (flores == null)
                        return null;

                    // Direction must equal en-x exactly when englishTo is true. A metadata
                    // direction of "en-x" read with englishTo false returns null, and a missing
                    // direction counts as source-to-English.
                    if (string.Equals(CleanToken(meta.Direction), EnglishToDirection, StringComparison.OrdinalIgnoreCase) != englishTo)
                        return null;

                    // Trailing separators are trimmed first so GetFileName does not return an
                    // empty name for a path ending in a separator.
                    string folder = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    if (String.IsNullOrWhiteSpace(folder))
                        return null;

                    // Metadata comes first; the built-in language table only fills in
                    // values the metadata leaves out.
                    LanguageInfo cataloged = ByFlores(flores);
                    // Takes the first usable value among source_language, iso_code, short_code,
                    // the code inferred from the folder name, and the catalog entry. A folder
                    // opus-mt-uk-en with none of those keys gives "uk". For an en-x folder, the
                    // inferred "en-uk" comes before the catalog's "uk".
                    string shortCode = CleanToken(meta.SourceLanguage)
                                       ?? CleanToken(meta.IsoCode)
                                       ?? CleanToken(meta.ShortCode)
                                       ?? (englishTo ? InferEnglishToShortCode(folder) : InferShortCode(folder))
                                       ?? cataloged?.ShortCode;
                    // Metadata wins, then the catalog, then .NET culture data for the short code.
                    // The catalog lookup goes through All, so an en-x folder declaring ukr_Cyrl
                    // still gets uk-UA.
                    string culture = CleanToken(meta.Culture)
                                     ?? cataloged?.Culture
                                     ?? InferCulture(shortCode);
                    // Falls back through the trimmed metadata names, the catalog, and .NET's
                    // native name, ending with the Flores token itself, so NativeName is never
                    // null here.
                    string nativeName = CleanDisplayName(meta.NativeName)
                                        ?? CleanDisplayName(meta.DisplayName)
                                        ?? cataloged?.NativeName
                                        ?? InferNativeName(culture, shortCode)
                                        ?? flores;

                    return new LanguageInfo
                    {
                        ShortCode = shortCode,
                        Flores = flores,
                        Folder = folder,
                        NativeName = nativeName,
                        Culture = culture
                    };
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// opus-mt-en-de gives "en-de". A name lacking the prefix, or equal to the bare prefix,
            /// gives null.
            /// </summary>
            private static string InferEnglishToShortCode(string folder)
            {
                const string prefix = "opus-mt-en-";
                if (!folder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || folder.Length <= prefix.Length)
                    return null;
                return CleanToken("en-" + folder.Substring(prefix.Length));
            }

            /// <summary>
            /// Takes the text between opus-mt- and -en, so opus-mt-pt-en gives "pt". The length
            /// test needs more than 11 characters, so overlapping names like opus-mt-en (10) or
            /// empty middles like opus-mt--en (11) give null.
            /// </summary>
            private static string InferShortCode(string folder)
            {
                const string prefix = "opus-mt-";
                const string suffix = "-en";
                if (!folder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
                    !folder.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ||
                    folder.Length <= prefix.Length + suffix.Length)
                    return null;
                string sourceCode = folder.Substring(prefix.Length, folder.Length - prefix.Length - suffix.Length);
                return CleanToken(sourceCode);
            }

            /// <summary>
            /// Underscores become hyphens, so a token like pt_BR is tried as pt-BR. The result is
            /// .NET's canonical culture name, and an unknown name gives null instead of throwing.
            /// </summary>
            private static string InferCulture(string shortCode)
            {
                if (string.IsNullOrWhiteSpace(shortCode))
                    return null;

                try
                {
                    return CultureInfo.GetCultureInfo(shortCode.Replace('_', '-')).Name;
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }

            /// <summary>
            /// Prefers the culture, falling back to the short code, and reads the native name from
            /// .NET culture data. An unknown name gives null.
            /// </summary>
            private static string InferNativeName(string culture, string shortCode)
            {
                string candidate = !string.IsNullOrWhiteSpace(culture) ? culture : shortCode;
                if (string.IsNullOrWhiteSpace(candidate))
                    return null;

                try
                {
                    return CultureInfo.GetCultureInfo(candidate.Replace('_', '-')).NativeName;
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }

            /// <summary>Metadata-only DTO used to read opus_meta.json directly from its stable contract.</summary>
            [DataContract]
            private sealed class ModelMetadata
            {
                /// <summary>
                /// JSON keys are snake_case. Each may be absent from the file, in which case the
                /// property stays null and the fallback chains in TryReadInstalled take over.
                /// </summary>
                [DataMember(Name = "flores")]
                public string Flores { get; set; }

                [DataMember(Name = "source_language")]
                public string SourceLanguage { get; set; }

                [DataMember(Name = "iso_code")]
                public string IsoCode { get; set; }

                [DataMember(Name = "short_code")]
                public string ShortCode { get; set; }

                [DataMember(Name = "native_name")]
                public string NativeName { get; set; }

                [DataMember(Name = "display_name")]
                public string DisplayName { get; set; }

                [DataMember(Name = "culture")]
                public string Culture { get; set; }

                [DataMember(Name = "direction")]
                public string Direction { get; set; }
            }

            /// <summary>
            /// Returns the trimmed value only if it has 1 to 40 characters, all letters, digits,
            /// '_' or '-'. Inputs like "pt BR" or a 41-character string give null, letting the ??
            /// chains fall through to their next source.
            /// </summary>
            private static string CleanToken(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return null;

                value = value.Trim();
                if (value.Length > 40)
                    return null;

                foreach (char ch in value)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-')
                        return null;
                }

                return value;
            }

            /// <summary>
            /// Looser than CleanToken: any characters are allowed, up to 100 after trimming, so
            /// names with spaces and brackets such as "中文 (简体)" pass.
            /// </summary>
            private static string CleanDisplayName(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return null;

                value = value.Trim();
                return value.Length <= 100 ? value : null;
            }

        }
            
        /// <summary>
        /// Raised on the pool thread with the exception message when delivery fails. Handlers that
        /// touch UI must marshal back themselves, and an exception thrown by a handler is
        /// swallowed.
        /// </summary>
        public static event Action<string> SendArgumentsFailed;

        /// <summary>
        /// Returns immediately. Success or failure is visible only through the console, the log and
        /// SendArgumentsFailed.
        /// </summary>
        public static void SendArgumentsToRunningInstance(string[] args)
        {
            // Fire-and-forget: run on thread-pool thread so classification work is not blocked.
            Task.Run(() =>
            {
                try
                {
                    // Connect to the session-scoped command pipe.
                    using (NamedPipeClientStream client = new NamedPipeClientStream(
                               ".", Constants.PipeName,
                               PipeDirection.Out))
                    {
                        // Throws TimeoutException after five seconds if nothing in this session is
                        // listening, and that lands in the catch below.
                        client.Connect(5000); // 5-second timeout

                        using (var writer = new StreamWriter(client, System.Text.Encoding.UTF8))
                        {
                            // Send each argument on a new line.
                            string argsString = String.Join("\n", args);
                            // Arguments are joined with \n and no trailing newline, so {"a","b"}
                            // is sent as "a\nb". An argument that itself contains \n arrives as
                            // two.
                            writer.Write(argsString);
                            // Disposing the writer closes the pipe too, so the reader sees end of
                            // stream right after the last argument.
                            writer.Flush();
                        }
                    }
                    Console.WriteLine("Arguments sent to running instance.");
                }
                catch (Exception ex)
                {
                    // Log and notify the caller rather than swallowing the error silently so that
                    // the UI (or log) knows the classification request was not delivered.
                    Console.WriteLine("Error sending arguments: " + ex.Message);
                    Prinotix.Proxy.Logging.Instance.Error("Error sending arguments: " + ex.Message);
                    // A throwing subscriber is ignored so its exception cannot escape the pool
                    // task.
                    try { SendArgumentsFailed?.Invoke(ex.Message); } catch { }
                }
            });
        }


        /// <summary>
        /// Each property read calls IsProcessorFeaturePresent again; nothing is cached.
        /// </summary>
        public static class CpuFeatures
        {
            private const uint PF_AVX_INSTRUCTIONS_AVAILABLE  = 39u;
            private const uint PF_AVX2_INSTRUCTIONS_AVAILABLE = 40u;

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool IsProcessorFeaturePresent(uint processorFeature);

            /// <summary>True when the CPU has AVX.</summary>
            public static bool HasAvx => IsProcessorFeaturePresent(PF_AVX_INSTRUCTIONS_AVAILABLE);

            /// <summary>True when the CPU has AVX2.</summary>
            public static bool HasAvx2 => IsProcessorFeaturePresent(PF_AVX2_INSTRUCTIONS_AVAILABLE);

            /// <summary>Human-readable AVX/AVX2 pair for the session diagnostic log.</summary>
            public static string Describe() => $"AVX={HasAvx}, AVX2={HasAvx2}";
        }
    }
}
