/*
 * Wraps the asset AI service's name translation query in the TranslationBatchResult shape. It
 * reports SERVICE_UNAVAILABLE when the service is not running or returns no result, and otherwise
 * passes the service's fields through.
 */
using System;
using System.Collections.Generic;
using Prinotix.Manager.Forms;
using Prinotix.Shared;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Forwards batch name translation requests to the asset AI service.
    /// </summary>
    internal static class NameTranslationClient
    {
        /// <summary>
        /// Returned both when the service is not running and when the query yields null, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public const string ErrorServiceUnavailable = "SERVICE_UNAVAILABLE";

        /// <summary>Creates a batch translator for a language pair. Translations come back in the order of the phrases.</summary>
        public static Func<IReadOnlyList<string>, TranslationBatchResult> CreateEngine(string fromFlores, string toFlores)
        {
            // The closure captures the language pair, so each call of the returned function sends
            // only the phrases.
            return phrases => TranslateBatch(phrases, fromFlores, toFlores);
        }

        public static TranslationBatchResult TranslateBatch(
            IReadOnlyList<string> phrases, string fromFlores, string toFlores)
        {
            if (!AssetAIQuery.IsServiceRunning())
            {
                return new TranslationBatchResult { Success = false, Error = ErrorServiceUnavailable };
            }

            AssetAIQuery.NameTranslationResult result = AssetAIQuery.QueryTranslateNames(
                phrases, fromFlores, toFlores, 1000, 120000);
            if (result == null)
            {
                return new TranslationBatchResult { Success = false, Error = ErrorServiceUnavailable };
            }

            // An unsuccessful service result is passed through with its own Error rather than
            // mapped. Translations are copied into a new list, and a null list stays null.
            return new TranslationBatchResult
            {
                Success = result.Success,
                Error = result.Error,
                Translations = result.Translations != null
                    ? (IReadOnlyList<string>)System.Linq.Enumerable.ToList(result.Translations)
                    : null,
                Engine = result.Engine,
                Warning = result.Warning
            };
        }
    }
}
