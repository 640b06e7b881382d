/*
 * Recognises a query that starts with a language name or code followed by a colon, such as "en:
 * cat", and returns that language's FLORES code along with the remaining query text. TryExtract
 * checks the shape of the prefix first. It then looks the token up in a case-insensitive map that
 * GetMap builds from a hard-coded English block, the TranslateModels catalog, the installed models
 * and ManualAliases, in that order. The map is cached in static fields and rebuilt only when the
 * set of installed FLORES codes changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static Prinotix.Shared.AssetAI;
using static Prinotix.Shared.AssetAI.TranslateModels;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    /// Detects a user-typed language-intent prefix at the start of a search query.
    /// </summary>
    internal static class LanguagePrefix
    {
        /// <summary>
        /// Caps both where the colon may sit in a query and how long a token stored in the map may
        /// be.
        /// </summary>
        private const int MaxTokenLength = 24;

        /// <summary>
        /// Cached token-to-FLORES map, valid only while _builtFor matches the current
        /// installed-models signature.
        /// </summary>
        private static Dictionary<string, string> _tokenToFlores;
        private static string _builtFor;

        /// <summary>
        /// On failure, returns false with flores null and strippedText equal to the untouched
        /// input. For example, "en: cat" yields "eng_Latn" and "cat", while "see: this" fails
        /// unless "see" is a known token.
        /// </summary>
        public static bool TryExtract(
            string text,
            IEnumerable<LanguageInfo> installedModels,
            out string flores,
            out string strippedText)
        {
            flores = null;
            strippedText = text;

            if (string.IsNullOrWhiteSpace(text)) return false;

            int colonIdx = text.IndexOf(':');
            // A colon at index 0 means an empty token, and one past index 24 is treated as
            // ordinary text rather than a prefix.
            if (colonIdx <= 0 || colonIdx > MaxTokenLength) return false;

            string token = text.Substring(0, colonIdx).Trim();
            string rest = text.Substring(colonIdx + 1).Trim();
            if (token.Length == 0 || rest.Length == 0) return false;

            foreach (char c in token)
            {
                if (!char.IsLetter(c) && c != '_' && c != ' ' && c != '-') return false;
            }

            Dictionary<string, string> map = GetMap(installedModels);
            if (!map.TryGetValue(token, out string resolved)) return false;

            flores = resolved;
            strippedText = rest;
            return true;
        }

        private static Dictionary<string, string> GetMap(IEnumerable<LanguageInfo> installedModels)
        {
            // Lookups are case-insensitive, so "EN:" and "English:" both resolve.
            string sig = BuildSignature(installedModels);
            if (_tokenToFlores != null && string.Equals(sig, _builtFor, StringComparison.Ordinal))
                return _tokenToFlores;

            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // English goes in first, and because AddToken keeps the first value for a key, no
            // later model or alias can reassign these tokens.
            string enFlores = "eng_Latn";
            AddToken(map, enFlores, enFlores);
            AddToken(map, "en",      enFlores);
            AddToken(map, "eng",     enFlores);
            AddToken(map, "english", enFlores);
            AddToken(map, "англійська", enFlores);

            // The catalog is added before the installed models, so on a shared token the catalog
            // entry wins.
            foreach (LanguageInfo m in TranslateModels.All) AddModel(map, m);
            if (installedModels != null)
                foreach (LanguageInfo m in installedModels) AddModel(map, m);

            // Each alias is added only if its ISO target already resolves in the map. For example,
            // "ua" maps through "uk" to whatever FLORES code "uk" got earlier. Aliases whose key
            // is already present, such as "eng", change nothing.
            foreach (KeyValuePair<string, string> alias in ManualAliases)
            {
                string resolved = ResolveIsoToFlores(alias.Value, map);
                if (resolved != null) AddToken(map, alias.Key, resolved);
            }

            _tokenToFlores = map;
            _builtFor = sig;
            return map;
        }

        private static void AddModel(Dictionary<string, string> map, LanguageInfo model)
        {
            if (model == null || string.IsNullOrWhiteSpace(model.Flores)) return;

            AddToken(map, model.Flores, model.Flores);
            AddToken(map, model.ShortCode, model.Flores);
            AddToken(map, model.NativeName, model.Flores);

            // Adds the part before the underscore, so "eng_Latn" also registers "eng".
            string floresAsIso = model.Flores.Split('_')[0];
            AddToken(map, floresAsIso, model.Flores);

            if (string.IsNullOrWhiteSpace(model.Culture)) return;
            AddToken(map, model.Culture, model.Flores);

            // If the culture name is unknown, the exception is swallowed and only the tokens added
            // above remain.
            try
            {
                CultureInfo ci = CultureInfo.GetCultureInfo(model.Culture);
                AddToken(map, ci.TwoLetterISOLanguageName, model.Flores);
                AddToken(map, ci.ThreeLetterISOLanguageName, model.Flores);
                AddToken(map, ci.NativeName, model.Flores);
                AddToken(map, ci.Parent?.NativeName, model.Flores);
                AddToken(map, StripRegion(ci.EnglishName), model.Flores);
                AddToken(map, StripRegion(ci.Parent?.EnglishName), model.Flores);
            }
            catch (CultureNotFoundException)
            {
            }
        }

        /// <summary>
        /// Drops a parenthesised region, so "English (United States)" becomes "English". A string
        /// whose first character is '(' is only trimmed.
        /// </summary>
        private static string StripRegion(string englishName)
        {
            if (string.IsNullOrWhiteSpace(englishName)) return null;
            int paren = englishName.IndexOf('(');
            return paren > 0 ? englishName.Substring(0, paren).Trim() : englishName.Trim();
        }

        private static void AddToken(Dictionary<string, string> map, string token, string flores)
        {
            // Length is checked before trimming, so a space-padded name longer than 24 characters
            // is skipped.
            if (string.IsNullOrWhiteSpace(token) || token.Length > MaxTokenLength) return;
            token = token.Trim();
            // First writer wins — lets the loop order decide which match takes precedence.
            if (!map.ContainsKey(token)) map[token] = flores;
        }

        private static string ResolveIsoToFlores(string iso, Dictionary<string, string> map)
        {
            return map.TryGetValue(iso, out string flores) ? flores : null;
        }

        /// <summary>
        /// Sorted FLORES codes joined by commas, so the same models in any order hit the cache. A
        /// null or empty collection both give "".
        /// </summary>
        private static string BuildSignature(IEnumerable<LanguageInfo> installedModels)
        {
            if (installedModels == null) return string.Empty;
            var codes = new List<string>();
            foreach (LanguageInfo m in installedModels)
                if (m?.Flores != null) codes.Add(m.Flores);
            codes.Sort(StringComparer.Ordinal);
            return string.Join(",", codes);
        }

        private static readonly Dictionary<string, string> ManualAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // Country codes used as language codes
            ["ua"] = "uk", ["cz"] = "cs", ["jp"] = "ja", ["kr"] = "ko", ["gr"] = "el",
            ["dk"] = "da", ["se"] = "sv", ["cn"] = "zh", ["vn"] = "vi", ["gb"] = "en",
            ["us"] = "en",
            // Ukrainian abbreviations
            ["укр"] = "uk", ["англ"] = "en", ["нім"] = "de", ["фр"] = "fr",
            ["ісп"] = "es", ["іт"] = "it", ["пол"] = "pl", ["тур"] = "tr",
            ["кит"] = "zh", ["яп"] = "ja", ["нід"] = "nl", ["чес"] = "cs",
            ["швед"] = "sv", ["дан"] = "da", ["норв"] = "no", ["болг"] = "bg",
            // 3-letter ISO
            ["eng"] = "en", ["ger"] = "de", ["esp"] = "es", ["ita"] = "it",
            ["por"] = "pt", ["ukr"] = "uk"
        };
    }
}
