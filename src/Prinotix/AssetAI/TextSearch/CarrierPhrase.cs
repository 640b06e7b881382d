/*
 * Helps translate short noun queries by wrapping them in a per-language carrier sentence, and
 * checks the model's output afterwards. ShouldTry and ShouldUsePreventively decide whether to wrap
 * a query, and TryApply builds the wrapped text. TrimWrappingQuotes, LooksDegenerate,
 * LooksUntranslated and EnsureColorConcept then clean up or judge the translation. All of these
 * read the same static, read-only tables keyed by language codes such as "deu_Latn". CountWords
 * and Normalize are the shared helpers that keep word counts and text comparison consistent across
 * these checks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Prinotix.AssetAI.TextSearch
{
    // Carrier-phrase translation for short noun phrases.
    internal static class CarrierPhrase
    {
        /// <summary>
        /// Queries longer than this many words, as measured by CountWords, are never wrapped; for
        /// example "red velvet sofa chair" counts 4 and is rejected.
        /// </summary>
        const int MaxSourceWordsForRetry = 3;

        /// <summary>
        /// Because ContentOverlap never exceeds 1, this default makes LooksUntranslated fire only
        /// when every content word of the source survives.
        /// </summary>
        public const double DefaultPassthroughThreshold = 1.0;

        /// <summary>
        /// Each carrier holds a literal "{0}" slot that TryApply fills by string replacement, and
        /// only languages listed here can pass ShouldTry.
        /// </summary>
        static readonly Dictionary<string, string> ByLanguage = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ukr_Cyrl"] = "я шукаю {0}",
            ["deu_Latn"] = "ich suche ein {0}",
            ["spa_Latn"] = "estoy buscando una {0}",
            ["fra_Latn"] = "je cherche une {0}",
            ["ita_Latn"] = "sto cercando un {0}",
            ["pol_Latn"] = "szukam {0}",
            ["por_Latn"] = "estou procurando um {0}",
            ["dan_Latn"] = "jeg leder efter {0}",
            ["tur_Latn"] = "{0} arıyorum",
            ["jpn_Jpan"] = "{0}を探しています",
            ["zho_Hans"] = "我在找{0}",
            ["zho_Hant"] = "我在找{0}",
            ["nld_Latn"] = "ik zoek een {0}",
            ["ces_Latn"] = "hledám {0}",
            ["swe_Latn"] = "jag letar efter {0}",
            ["arb_Arab"] = "أبحث عن {0}",
            ["kor_Hang"] = "{0} 찾고 있어요",
            ["hin_Deva"] = "मैं {0} ढूंढ रहा हूँ",
            ["ind_Latn"] = "saya mencari {0}",
            ["slk_Latn"] = "hľadám {0}",
            ["bul_Cyrl"] = "търся {0}",
            ["hun_Latn"] = "keresek egy {0}",
            ["vie_Latn"] = "tôi đang tìm {0}",
            ["tha_Thai"] = "ฉันกำลังหา{0}",
            ["tgl_Latn"] = "naghahanap ako ng {0}",
            ["fin_Latn"] = "etsin {0}",
            ["ron_Latn"] = "caut {0}",
            ["heb_Hebr"] = "אני מחפש {0}",
            ["ell_Grek"] = "ψάχνω για {0}",
            ["hrv_Latn"] = "tražim {0}",
            ["nob_Latn"] = "jeg leter etter {0}",
        };

        /// <summary>
        /// Matched as lowercase substrings anywhere in the translation, so an entry must stay
        /// lowercase to ever match.
        /// </summary>
        static readonly string[] ChatterMarkers =
        {
            "i'm sorry",
            "i am sorry",
            "im sorry",
            "i'm not sure",
            "i am not sure",
            "i don't know",
            "i do not know",
            "i can't",
            "i cannot",
        };

        /// <summary>
        /// Checked the same way as ChatterMarkers, so "customs" also matches inside a longer word.
        /// </summary>
        static readonly string[] TariffCorpusMarkers =
        {
            "of a thickness",
            "of a kind used",
            "of heading",
            "of headings",
            "subheading",
            "not exceeding",
            "customs",
            "tariff",
        };

        /// <summary>
        /// EnsureColorConcept reads this table without consulting ByLanguage, so languages with no
        /// carrier, such as "slv_Latn", still get the color check.
        /// </summary>
        static readonly Dictionary<string, string[]> ColorTermsByLanguage = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["ukr_Cyrl"] = new[] { "колір", "кольору", "кольором", "кольорі", "кольори", "кольорів", "кольорам", "кольорами", "кольорах" },
            ["deu_Latn"] = new[] { "Farbe", "Farben" },
            ["spa_Latn"] = new[] { "color", "colores" },
            ["fra_Latn"] = new[] { "couleur", "couleurs" },
            ["ita_Latn"] = new[] { "colore", "colori" },
            ["pol_Latn"] = new[] { "kolor", "koloru", "kolorem", "kolorze", "kolory", "kolorów", "kolorom", "kolorami", "kolorach" },
            ["por_Latn"] = new[] { "cor", "cores" },
            ["dan_Latn"] = new[] { "farve", "farven", "farver", "farverne", "farves", "farvens" },
            ["tur_Latn"] = new[] { "renk", "rengi", "rengin", "renge", "renkte", "renkten", "renkle", "renkler", "renkleri", "renklerin", "renklerle" },
            ["jpn_Jpan"] = new[] { "色", "色彩" },
            ["zho_Hans"] = new[] { "色", "颜色", "色彩" },
            ["zho_Hant"] = new[] { "色", "顏色", "色彩" },
            ["nld_Latn"] = new[] { "kleur", "kleuren" },
            ["ces_Latn"] = new[] { "barva", "barvy", "barvě", "barvu", "barvou", "barev", "barvám", "barvami", "barvách" },
            ["swe_Latn"] = new[] { "färg", "färgen", "färger", "färgerna", "färgs", "färgens" },
            ["kor_Hang"] = new[] { "색", "색깔" },
            ["ron_Latn"] = new[] { "culoare", "culoarea", "culori", "culorile", "culorii", "culorilor" },
            ["hun_Latn"] = new[] { "szín", "színe", "színt", "színek", "színeket", "színben", "színnel", "színnek", "színhez", "színről" },
            ["ell_Grek"] = new[] { "χρώμα", "χρώματος", "χρώματα", "χρωμάτων" },
            ["arb_Arab"] = new[] { "لون", "اللون", "ألوان", "الألوان" },
            ["heb_Hebr"] = new[] { "צבע", "הצבע", "צבעים", "הצבעים" },
            ["hin_Deva"] = new[] { "रंग", "रंगों" },
            ["vie_Latn"] = new[] { "màu", "màu sắc" },
            ["tha_Thai"] = new[] { "สี" },
            ["ind_Latn"] = new[] { "warna", "warnanya" },
            ["fin_Latn"] = new[] { "väri", "värin", "väriä", "värissä", "väristä", "värit", "värien", "värejä", "värillä", "väriksi" },
            ["nob_Latn"] = new[] { "farge", "fargen", "farger", "fargene", "farges", "fargens" },
            ["bul_Cyrl"] = new[] { "цвят", "цвета", "цвятът", "цветът", "цветове", "цветовете" },
            ["hrv_Latn"] = new[] { "boja", "boje", "boji", "boju", "bojom" },
            ["slk_Latn"] = new[] { "farba", "farby", "farbe", "farbu", "farbou", "farieb", "farbám", "farbami", "farbách" },
            ["slv_Latn"] = new[] { "barva", "barve", "barvi", "barvo", "barv", "barvam", "barvami", "barvah" },
            ["est_Latn"] = new[] { "värv", "värvi", "värvid", "värvide", "värve", "värviga", "värvis" },
            ["lvs_Latn"] = new[] { "krāsa", "krāsas", "krāsu", "krāsai", "krāsā", "krāsām", "krāsās" },
            ["lit_Latn"] = new[] { "spalva", "spalvos", "spalvai", "spalvą", "spalvų", "spalvomis", "spalvose" },
        };

        // No word boundary: terms are matched inside running text.
        static readonly HashSet<string> CompactScriptLanguages = new HashSet<string>(StringComparer.Ordinal)
        {
            "jpn_Jpan",
            "zho_Hans",
            "zho_Hant",
            "kor_Hang",
            "tha_Thai",
        };

        /// <summary>
        /// Case-insensitive, and looked up after Normalize, so "Art   Deco." matches "art deco".
        /// </summary>
        static readonly HashSet<string> InternationalTerms = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Design styles:
            "loft", "vintage", "retro", "boho", "bohemian", "provence", "baroque",
            "rustic", "minimalist", "industrial", "bauhaus", "chic", "deco", "art deco",
            "art déco", "art nouveau", "shabby chic", "pop art", "mid century", "mid-century",
            // Materials:
            "teak", "terrazzo", "rattan", "boucle", "bouclé", "linen", "glass", "plywood", "patina",
            // Furniture and lighting nouns:
            "sofa", "vase", "poster", "console", "buffet", "sideboard", "pouf", "puff",
            "sculpture", "plafond", "spot", "spotlight", "lamp", "oval",
        };

        /// <summary>
        /// Every code here is also a ByLanguage key, which ShouldUsePreventively needs because it
        /// calls ShouldTry first.
        /// </summary>
        static readonly HashSet<string> PreventiveLanguages = new HashSet<string>(StringComparer.Ordinal)
        {
            "heb_Hebr", "nld_Latn", "kor_Hang", "ces_Latn", "bul_Cyrl",
            "vie_Latn", "tha_Thai",
            "spa_Latn", "jpn_Jpan", "tur_Latn",
            "por_Latn",
        };

        /// <summary>
        /// English words that ContentWords drops, so "the lamp" and "lamp" give the same overlap.
        /// </summary>
        static readonly HashSet<string> FunctionWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "an", "the", "of", "with", "in", "on", "and", "is", "are", "for",
        };

        public static bool ShouldTry(string flores, string query)
        {
            // Blank input cannot be wrapped, so it is rejected before the dictionary lookup.
            if (string.IsNullOrWhiteSpace(query) || string.IsNullOrEmpty(flores))
            {
                return false;
            }
            if (!ByLanguage.ContainsKey(flores))
            {
                return false;
            }
            return CountWords(query) <= MaxSourceWordsForRetry;
        }

        // A noun the language already spells the same way ("loft", "vintage") is its
        // own translation from the word alone.
        public static bool IsInternationalTerm(string text)
        {
            // The blank check keeps an empty string from reaching the set lookup, where Normalize
            // would turn it into string.Empty.
            return !string.IsNullOrWhiteSpace(text) &&
                   InternationalTerms.Contains(Normalize(text));
        }

        static string Normalize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Collapses whitespace runs and strips trailing sentence punctuation, so "Loft!" and "
            // loft " both become "loft" before the case-insensitive comparisons.
            return Regex.Replace(text, @"\s+", " ").Trim().TrimEnd('.', '!', '?', ',');
        }

        public static bool ShouldUsePreventively(string flores, string query)
        {
            // Requires all three conditions: the query is short enough and has a carrier, the
            // language is in PreventiveLanguages, and the query is not an international term that
            // would translate as itself.
            return ShouldTry(flores, query) &&
                   PreventiveLanguages.Contains(flores) &&
                   !IsInternationalTerm(query);
        }

        public static bool TryApply(string flores, string query, out string carried)
        {
            carried = null;
            // TryApply re-checks its input without calling ShouldTry, so it wraps queries of any
            // word count.
            if (string.IsNullOrEmpty(flores) || string.IsNullOrWhiteSpace(query))
            {
                return false;
            }
            string carrier;
            if (!ByLanguage.TryGetValue(flores, out carrier))
            {
                return false;
            }
            // The query is trimmed first so the carrier's own spacing stays intact; for example "
            // lampe " in fra_Latn becomes "je cherche une lampe".
            carried = carrier.Replace("{0}", query.Trim());
            return true;
        }

        public static string TrimWrappingQuotes(string text)
        {
            text = (text ?? string.Empty).Trim();
            // Peels nested pairs one layer at a time: «"sofa"» first becomes "sofa" and then sofa.
            // The length check leaves a lone quote character as it is, while "" becomes empty.
            while (text.Length >= 2 && IsWrappingQuotePair(text[0], text[text.Length - 1]))
            {
                text = text.Substring(1, text.Length - 2).Trim();
            }
            return text;
        }

        /**
         * When the source names the color concept in its own language and the
         * translation carries no form of "color", append the English word.
         */
        public static string EnsureColorConcept(string flores, string source, string translated)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(translated))
            {
                return translated;
            }
            string[] terms;
            // Languages without a color-term list return the translation unchanged.
            if (string.IsNullOrEmpty(flores) || !ColorTermsByLanguage.TryGetValue(flores, out terms))
            {
                return translated;
            }
            // Compact-script languages are matched by plain substring search, because their text
            // has no word boundaries.
            if (!ContainsAnySourceTerm(source, terms, CompactScriptLanguages.Contains(flores)))
            {
                return translated;
            }
            // The letter lookarounds accept "color", "colour", "Colors" or "colored" as standalone
            // words, but not as part of a longer word such as "watercolor", which still gets the
            // suffix.
            if (Regex.IsMatch(translated, @"(?<!\p{L})colou?r(?:s|ed|ing|ful|less)?(?!\p{L})",
                              RegexOptions.IgnoreCase))
            {
                return translated;
            }
            // For example, with deu_Latn, source "Farbe rot" and translation "red", the result is
            // "red color".
            return translated.TrimEnd() + " color";
        }

        /**
         * The model either emits English courtesy text for a noun query or loops until
         * it fills the decode budget. Real translations of two or three words have a
         * different shape, so any of: an unchanged echo, courtesy or tariff markers,
         * a large blow-up over the source word count, or a word that keeps repeating.
         */
        public static bool LooksDegenerate(string source, string translated)
        {
            // An empty translation is not flagged here, so the caller has to handle it separately.
            if (string.IsNullOrWhiteSpace(translated))
            {
                return false;
            }

            int sourceWords = CountWords(source);
            int translatedWords = CountWords(translated);
            if (IsSameText(source, translated) && !IsInternationalTerm(source))
            {
                // An international term may legitimately come back unchanged.
                return true;
            }
            // The limit is four words per source word plus three. A 2-word source allows up to 11
            // words and a blank source allows 3.
            if (translatedWords > sourceWords * 4 + 3)
            {
                return true;
            }

            string lower = translated.ToLowerInvariant();

            // Counts lowercase words of three or more characters, split on anything that is not a
            // letter or an apostrophe; the third occurrence of any such word flags the output as a
            // loop.
            Dictionary<string, int> wordCounts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (string raw in Regex.Split(lower, @"[^\p{L}']+"))
            {
                if (raw.Length < 3)
                {
                    continue;
                }
                int count;
                wordCounts.TryGetValue(raw, out count);
                wordCounts[raw] = count + 1;
                if (count + 1 >= 3)
                {
                    return true;
                }
            }

            // Marker checks run last, against the same lowercase copy that was built for the word
            // counting.
            foreach (string marker in ChatterMarkers)
            {
                if (lower.Contains(marker))
                {
                    return true;
                }
            }
            foreach (string marker in TariffCorpusMarkers)
            {
                if (lower.Contains(marker))
                {
                    return true;
                }
            }
            return false;
        }

        // True when at least the threshold share of the source's content words
        // survives unchanged in the translation.
        public static bool LooksUntranslated(string source, string translated, double threshold)
        {
            double overlap = ContentOverlap(source, translated);
            // The sentinel -1 means the overlap could not be measured, and it never counts as
            // untranslated.
            return overlap >= 0 && overlap >= threshold;
        }

        public static double ContentOverlap(string source, string translated)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(translated))
            {
                return -1;
            }

            // Non-latin source: overlap cannot be measured.
            foreach (char c in source)
            {
                // Any non-ASCII letter aborts the measurement, so an accented Latin word such as
                // "café" also returns -1.
                if (char.IsLetter(c) && c > 127)
                {
                    return -1;
                }
            }

            var sourceWords = ContentWords(source);
            if (sourceWords.Count == 0)
            {
                return -1;
            }

            // Source words stay as a list, so repeated words each count. For example, "red velvet
            // sofa" against "sofá rojo de terciopelo" keeps nothing and gives 0 of 3, while "sofa
            // rojo" would give 1 of 3, about 0.33.
            var translatedWords = new HashSet<string>(ContentWords(translated), StringComparer.OrdinalIgnoreCase);
            int kept = 0;
            foreach (string word in sourceWords)
            {
                if (translatedWords.Contains(word))
                {
                    kept++;
                }
            }
            return (double)kept / sourceWords.Count;
        }

        static List<string> ContentWords(string text)
        {
            List<string> words = new List<string>();
            // Splits on anything that is not a letter or a decimal digit, so sizes like "120" stay
            // content words.
            foreach (string raw in Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{Nd}]+"))
            {
                if (raw.Length == 0 || FunctionWords.Contains(raw))
                {
                    continue;
                }
                words.Add(raw);
            }
            return words;
        }

        static bool IsSameText(string source, string translated)
        {
            // A blank source is never treated as an echo, even when the translation is also blank.
            if (string.IsNullOrWhiteSpace(source))
            {
                return false;
            }
            return string.Equals(
                Normalize(source),
                Normalize(translated),
                StringComparison.OrdinalIgnoreCase);
        }

        static bool ContainsAnySourceTerm(string source, IEnumerable<string> terms, bool compactScript)
        {
            foreach (string term in terms)
            {
                if (compactScript)
                {
                    // The substring search means a short term like "色" also matches inside longer
                    // words that contain it.
                    if (source.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                    continue;
                }
                // The term is escaped so multi-word terms such as "màu sắc" match literally. The
                // lookarounds stop "cor" from matching inside "decor".
                string pattern = @"(?<!\p{L})" + Regex.Escape(term) + @"(?!\p{L})";
                if (Regex.IsMatch(source, pattern, RegexOptions.IgnoreCase)) return true;
            }
            return false;
        }

        static bool IsWrappingQuotePair(char first, char last)
        {
            return (first == '"' && last == '"') ||
                   (first == '\'' && last == '\'') ||
                   (first == '“' && last == '”') ||
                   (first == '„' && (last == '“' || last == '”')) ||
                   (first == '«' && last == '»') ||
                   (first == '‹' && last == '›');
        }

        static int CountWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            int cjkCount = 0;
            foreach (char c in text)
            {
                // Counts Han ideographs plus hiragana and katakana. Hangul and Thai fall outside
                // these ranges and are split on whitespace instead.
                if ((c >= 0x4E00 && c <= 0x9FFF) || (c >= 0x3040 && c <= 0x30FF))
                {
                    cjkCount++;
                }
            }
            if (cjkCount > 0)
            {
                // Treats every two such characters as one word, with at least one: "红色沙发" has 4
                // characters and counts as 2, and a single character counts as 1.
                return Math.Max(1, cjkCount / 2);
            }

            // Splits on spaces, tabs and line breaks only, so "red-velvet sofa" counts as 2.
            return text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
