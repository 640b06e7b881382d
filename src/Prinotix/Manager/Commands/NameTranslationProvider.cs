/*
 * Supplies the rename dialog with languages, target lists, route status, model downloads and model
 * warm-up. Every local route has English on one side. FindModel picks the model: the source's
 * entry in TranslateModels.All when translating into English, or the target's entry in
 * EnglishToAll otherwise. A model counts as installed when its folder under the config path's
 * "translate" directory holds encoder_model.onnx. The download check tests the same file, so a
 * successful DownloadModelAsync turns DownloadRequired into an installed route. Translation itself
 * goes to NameTranslationClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Proxy;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Supplies the rename dialog with its language list, translation routes, model downloads and model warming.
    /// Local translation needs English on one end.
    /// </summary>
    internal sealed class NameTranslationProvider : ITranslationProvider
    {
        /// <summary>
        /// The FLORES code for English; every comparison against it ignores case.
        /// </summary>
        private const string English = "eng_Latn";
        /// <summary>
        /// Its presence marks both an installed model and a complete download.
        /// </summary>
        private const string SignatureFile = "encoder_model.onnx";
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes; smaller archives are rejected by the downloader.
        /// </summary>
        private const long MinArchiveBytes = 10L * 1024 * 1024;

        /// <summary>
        /// Filled once in the constructor; Languages returns this same list.
        /// </summary>
        private readonly List<TranslationLanguage> _languages = new List<TranslationLanguage>();

        public NameTranslationProvider()
        {
            // English is always first and is labelled from resources.
            _languages.Add(new TranslationLanguage(English, Resources.ResourceManager.GetString("Renamer_Language_en", Resources.Culture)));
            foreach (TranslateModels.LanguageInfo info in TranslateModels.All)
            {
                // Languages without a FLORES code are skipped.
                if (string.IsNullOrEmpty(info.Flores)) continue;
                _languages.Add(new TranslationLanguage(info.Flores, LanguageName(info)));
            }
        }

        public IReadOnlyList<TranslationLanguage> Languages
        {
            get
            {
                return _languages;
            }
        }

        /// <summary>When the source is not English, English is the only target; otherwise every supported target is offered.</summary>
        public IReadOnlyList<TranslationLanguage> TargetsFor(string fromFlores)
        {
            // Holds only the English entry.
            List<TranslationLanguage> eligible = _languages.Where(language => IsEnglish(language.Flores)).ToList();
            if (!IsEnglish(fromFlores))
            {
                return eligible;
            }
            // From eng_Latn this offers each language whose short code is in GoodTargets or
            // WeakTargets, such as "de"; from zho_Hans it offers English only.
            return _languages.Where(language => IsTarget(language.Flores)).ToList();
        }

        private static bool IsTarget(string flores)
        {
            TranslateModels.LanguageInfo info = TranslateModels.All.FirstOrDefault(
                model => string.Equals(model.Flores, flores, StringComparison.OrdinalIgnoreCase));
            // Unknown FLORES codes and short codes outside both sets give false.
            return info != null && (GoodTargets.Contains(info.ShortCode) || WeakTargets.Contains(info.ShortCode));
        }

        /// <summary>Whether the non-English side of the route is a language whose results need review.</summary>
        private static bool IsWeak(string fromFlores, string toFlores)
        {
            // Checks the non-English side: a language with short code "uk" is weak in either
            // direction. When neither side is English, the source is used.
            string source = IsEnglish(fromFlores) ? toFlores : fromFlores;
            TranslateModels.LanguageInfo info = TranslateModels.All.FirstOrDefault(
                model => string.Equals(model.Flores, source, StringComparison.OrdinalIgnoreCase));
            return info != null && WeakTargets.Contains(info.ShortCode);
        }

        public string DefaultFromFlores
        {
            get
            {
                return "zho_Hans";
            }
        }

        /// <summary>Localized language name, falling back to the native name.</summary>
        private static string LanguageName(TranslateModels.LanguageInfo info)
        {
            // Drops an "en-" prefix, so "en-hr" looks up "Renamer_Language_hr"; a missing resource
            // yields null and falls back to NativeName.
            string key = info.ShortCode.StartsWith("en-", StringComparison.OrdinalIgnoreCase)
                ? info.ShortCode.Substring(3)
                : info.ShortCode;
            return Resources.ResourceManager.GetString("Renamer_Language_" + key, Resources.Culture) ?? info.NativeName;
        }

        public TranslationBatchResult TranslateBatch(
            IReadOnlyList<string> phrases, string fromFlores, string toFlores)
        {
            return NameTranslationClient.TranslateBatch(phrases, fromFlores, toFlores);
        }

        public void Preload(string fromFlores, string toFlores)
        {
            TranslateModels.LanguageInfo info = FindModel(fromFlores, toFlores);
            // Does nothing for unsupported routes or models not yet downloaded.
            if (info == null || !IsInstalled(info)) return;

            string locale = info.ShortCode;
            // Exchange stores the locale and returns the previous one, so a repeat for the last
            // warmed locale is skipped. The locale is recorded before the warm-up runs, so a
            // failed warm-up is not retried until another locale is warmed in between.
            if (string.Equals(Interlocked.Exchange(ref _preloaded, locale), locale, StringComparison.Ordinal)) return;

            // Warm the installed model with a short phrase in the background.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Runs in the background without being awaited; exceptions are logged, while
                    // an unsuccessful result is ignored.
                    NameTranslationClient.TranslateBatch(new[] { "chair" }, fromFlores, toFlores);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn("Translate: model preload failed: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// The last locale warmed; written only through Interlocked.Exchange because Preload may be
        /// called from several threads.
        /// </summary>
        private string _preloaded;

        public TranslationRoute DescribeRoute(string fromFlores, string toFlores)
        {
            TranslateModels.LanguageInfo info = FindModel(fromFlores, toFlores);
            if (info == null)
            {
                return new TranslationRoute { Status = TranslationRouteStatus.Unsupported,
                    Text = Resources.Renamer_TranslateNoRoute };
            }

            // Computed up front but used only by the DownloadRequired route.
            int downloadMb = DownloadSizeMb(info);
            // Installation is checked before quality, so a weak language that is not downloaded
            // reports DownloadRequired first.
            if (!IsInstalled(info))
            {
                return new TranslationRoute
                {
                    Status = TranslationRouteStatus.DownloadRequired,
                    Text = Resources.Renamer_TranslateNotInstalled,
                    Tip = string.Format(Resources.Renamer_TranslateDownloadTip, LanguageName(info), downloadMb),
                    LanguageName = LanguageName(info),
                    DownloadMb = downloadMb
                };
            }
            if (IsWeak(fromFlores, toFlores))
            {
                return new TranslationRoute
                {
                    Status = TranslationRouteStatus.QualityReview,
                    Text = Resources.Renamer_TranslateQualityReview,
                    Tip = Resources.Renamer_TranslateQualityReviewTip,
                    LanguageName = LanguageName(info)
                };
            }
            return new TranslationRoute
            {
                Status = TranslationRouteStatus.QualityGood,
                Text = Resources.Renamer_TranslateQualityGood,
                LanguageName = LanguageName(info)
            };
        }

        public System.Threading.Tasks.Task<string> DownloadModelAsync(
            string fromFlores, string toFlores, IProgress<int> progress, CancellationToken token)
        {
            TranslateModels.LanguageInfo info = FindModel(fromFlores, toFlores);
            if (info == null)
            {
                return System.Threading.Tasks.Task.FromResult(Resources.Renamer_TranslateNoRoute);
            }

            // Each model has its own folder under TranslateRoot, which the downloader replaces as
            // a whole.
            string directory = Path.Combine(TranslateRoot, info.Folder);
            // The short code is both the log label suffix, as in "Translate (en-de)", and the
            // download code.
            return ModelArchiveDownloader.DownloadAsync(
                "Translate (" + info.ShortCode + ")", info.ShortCode,
                directory, MinArchiveBytes,
                dir => File.Exists(Path.Combine(dir, SignatureFile)),
                "The downloaded model is incomplete (encoder_model.onnx is missing).",
                progress, token);
        }

        /// <summary>Model behind the route: the source's model when translating into English, otherwise the English-to-target model.</summary>
        private static TranslateModels.LanguageInfo FindModel(string fromFlores, string toFlores)
        {
            // Both sides English, or neither (for example zho_Hans to fra_Latn), gives no route.
            if (IsEnglish(fromFlores) == IsEnglish(toFlores)) return null;
            if (IsEnglish(toFlores))
            {
                return TranslateModels.All.FirstOrDefault(model => SameFlores(model.Flores, fromFlores));
            }
            // From English, the target must be in GoodTargets or WeakTargets and also have an
            // EnglishToAll entry.
            if (!IsTarget(toFlores)) return null;
            return TranslateModels.EnglishToAll.FirstOrDefault(model => SameFlores(model.Flores, toFlores));
        }

        /// <summary>A model counts as installed when its encoder file is present.</summary>
        private static bool IsInstalled(TranslateModels.LanguageInfo info)
        {
            try
            {
                return File.Exists(Path.Combine(TranslateRoot, info.Folder, SignatureFile));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // An unreadable path counts as not installed, so the route offers a download
                // instead of failing.
                return false;
            }
        }

        /// <summary>Approximate download size in MB.</summary>
        private static int DownloadSizeMb(TranslateModels.LanguageInfo info)
        {
            // Traced: a code without "en-" gives 100, "en-de" gives 150 and "en-hr" gives 340.
            if (!info.ShortCode.StartsWith("en-", StringComparison.OrdinalIgnoreCase)) return 100;
            if (!string.Equals(info.ShortCode, "en-hr", StringComparison.OrdinalIgnoreCase)) return 150;
            return 340;
        }

        private static bool SameFlores(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static string TranslateRoot
        {
            get
            {
                return Path.Combine(Constants.ConfigPath, "translate");
            }
        }

        private static bool IsEnglish(string flores)
        {
            return string.Equals(flores, English, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Short codes that give QualityGood; a code in neither set is never offered as a target.
        /// </summary>
        private static readonly HashSet<string> GoodTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "de", "fr", "es", "it", "nl", "cs", "el"
        };

        /// <summary>
        /// Short codes that give QualityReview on either side of a route, so a zh-to-English route
        /// also needs review.
        /// </summary>
        private static readonly HashSet<string> WeakTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "uk", "sk", "hr", "zh"
        };
    }
}
