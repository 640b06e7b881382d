/*
 * Maps language identifiers between the app's culture setting, FLORES-200 codes and human-readable
 * names for the AI search language dropdown. A fixed culture table turns the configured UI
 * language into a FLORES code, and a featured list plus a full catalogue supply the dropdown rows
 * and names. The non-featured rows are built lazily on first access and cached for later reads.
 * Name lookup checks the featured list, then the full catalogue, then .NET culture data, and
 * finally echoes the code back. Setting resolution turns a blank or "current" value into the app
 * language and passes any other value through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinotix.Settings;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    /// <summary>
    /// FLORES-200 code ↔ display name + language-Settings-culture ↔ FLORES mapping.
    /// </summary>
    internal static class AiSearchLanguages
    {
        /// <summary>
        /// Keys are matched case-insensitively, so "EN-us" finds "eng_Latn" just as "en-US" does.
        /// Only these 12 exact culture names resolve; a neighbouring variant such as "pt-PT" or
        /// "en-GB" has no entry, so ResolveCurrent falls back to English for it. Every value here
        /// also appears in Popular, so the resolved current language is always one of the featured
        /// rows.
        /// </summary>
        public static readonly Dictionary<string, string> CultureToFlores = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["en-US"] = "eng_Latn",
            ["da-DK"] = "dan_Latn",
            ["de-DE"] = "deu_Latn",
            ["es-ES"] = "spa_Latn",
            ["fr-FR"] = "fra_Latn",
            ["it-IT"] = "ita_Latn",
            ["pl-PL"] = "pol_Latn",
            ["pt-BR"] = "por_Latn",
            ["tr-TR"] = "tur_Latn",
            ["uk-UA"] = "ukr_Cyrl",
            ["zh-CN"] = "zho_Hans",
            ["ja-JP"] = "jpn_Jpan",
        };

        // Featured list shown at the top of the language dropdown.
        public static readonly (string FloresCode, string DisplayName)[] Popular = new[]
        {
            ("eng_Latn", "English"),
            ("ukr_Cyrl", "Українська"),
            ("deu_Latn", "Deutsch"),
            ("spa_Latn", "Español"),
            ("fra_Latn", "Français"),
            ("ita_Latn", "Italiano"),
            ("pol_Latn", "Polski"),
            ("por_Latn", "Português"),
            ("tur_Latn", "Türkçe"),
            ("zho_Hans", "中文 (简体)"),
            ("zho_Hant", "中文 (繁體)"),
            ("jpn_Jpan", "日本語"),
            ("kor_Hang", "한국어"),
            ("dan_Latn", "Dansk"),
            ("nld_Latn", "Nederlands"),
            ("ces_Latn", "Čeština"),
            ("swe_Latn", "Svenska"),
            ("ron_Latn", "Română"),
            ("hun_Latn", "Magyar"),
            ("ell_Grek", "Ελληνικά"),
            ("arb_Arab", "العربية"),
            ("heb_Hebr", "עברית"),
            ("hin_Deva", "हिन्दी"),
            ("vie_Latn", "Tiếng Việt"),
        };

        // FLORES-200 codes with their display names.
        private static readonly (string FloresCode, string DisplayName)[] AllCodes =
        {
            ("ace_Arab", "Acehnese (Arabic)"),
            ("ace_Latn", "Bahsa Acèh (Latin)"),
            ("acm_Arab", "Mesopotamian Arabic"),
            ("acq_Arab", "Ta'izzi-Adeni Arabic"),
            ("aeb_Arab", "Tunisian Arabic"),
            ("afr_Latn", "Afrikaans"),
            ("ajp_Arab", "South Levantine Arabic"),
            ("aka_Latn", "Akan"),
            ("als_Latn", "Shqip"),
            ("amh_Ethi", "አማርኛ"),
            ("apc_Arab", "North Levantine Arabic"),
            ("arb_Arab", "العربية"),
            ("ars_Arab", "Najdi Arabic"),
            ("ary_Arab", "Moroccan Arabic"),
            ("arz_Arab", "Egyptian Arabic"),
            ("asm_Beng", "অসমীয়া"),
            ("ast_Latn", "Asturianu"),
            ("awa_Deva", "अवधी"),
            ("ayr_Latn", "Aymar"),
            ("azb_Arab", "تۆرکجه (South Azerbaijani)"),
            ("azj_Latn", "Azərbaycan"),
            ("bak_Cyrl", "Башҡортса"),
            ("bam_Latn", "Bamanankan"),
            ("ban_Latn", "Basa Bali"),
            ("bel_Cyrl", "Беларуская"),
            ("bem_Latn", "Chibemba"),
            ("ben_Beng", "বাংলা"),
            ("bho_Deva", "भोजपुरी"),
            ("bjn_Arab", "Banjar (Arabic)"),
            ("bjn_Latn", "Banjar (Latin)"),
            ("bod_Tibt", "བོད་ཡིག"),
            ("bos_Latn", "Bosanski"),
            ("bug_Latn", "Basa Ugi"),
            ("bul_Cyrl", "Български"),
            ("cat_Latn", "Català"),
            ("ceb_Latn", "Cebuano"),
            ("ces_Latn", "Čeština"),
            ("cjk_Latn", "Chokwe"),
            ("ckb_Arab", "کوردی (Sorani)"),
            ("crh_Latn", "Qırımtatarca"),
            ("cym_Latn", "Cymraeg"),
            ("dan_Latn", "Dansk"),
            ("deu_Latn", "Deutsch"),
            ("dik_Latn", "Thuɔŋjäŋ (Dinka)"),
            ("dyu_Latn", "Julakan"),
            ("dzo_Tibt", "རྫོང་ཁ"),
            ("ell_Grek", "Ελληνικά"),
            ("eng_Latn", "English"),
            ("epo_Latn", "Esperanto"),
            ("est_Latn", "Eesti"),
            ("eus_Latn", "Euskara"),
            ("ewe_Latn", "Eʋegbe"),
            ("fao_Latn", "Føroyskt"),
            ("fij_Latn", "Vosa Vakaviti"),
            ("fin_Latn", "Suomi"),
            ("fon_Latn", "Fɔngbe"),
            ("fra_Latn", "Français"),
            ("fur_Latn", "Furlan"),
            ("fuv_Latn", "Fulfulde"),
            ("gaz_Latn", "Oromoo"),
            ("gla_Latn", "Gàidhlig"),
            ("gle_Latn", "Gaeilge"),
            ("glg_Latn", "Galego"),
            ("grn_Latn", "Avañe'ẽ"),
            ("guj_Gujr", "ગુજરાતી"),
            ("hat_Latn", "Kreyòl Ayisyen"),
            ("hau_Latn", "Hausa"),
            ("heb_Hebr", "עברית"),
            ("hin_Deva", "हिन्दी"),
            ("hne_Deva", "छत्तीसगढ़ी"),
            ("hrv_Latn", "Hrvatski"),
            ("hun_Latn", "Magyar"),
            ("hye_Armn", "Հայերեն"),
            ("ibo_Latn", "Igbo"),
            ("ilo_Latn", "Ilokano"),
            ("ind_Latn", "Indonesia"),
            ("isl_Latn", "Íslenska"),
            ("ita_Latn", "Italiano"),
            ("jav_Latn", "Basa Jawa"),
            ("jpn_Jpan", "日本語"),
            ("kab_Latn", "Taqbaylit"),
            ("kac_Latn", "Jingpho"),
            ("kam_Latn", "Kikamba"),
            ("kan_Knda", "ಕನ್ನಡ"),
            ("kas_Arab", "کأشُر (Arabic)"),
            ("kas_Deva", "कॉशुर (Devanagari)"),
            ("kat_Geor", "ქართული"),
            ("kaz_Cyrl", "Қазақша"),
            ("kbp_Latn", "Kabɩyɛ"),
            ("kea_Latn", "Kabuverdianu"),
            ("khk_Cyrl", "Монгол"),
            ("khm_Khmr", "ខ្មែរ"),
            ("kik_Latn", "Gĩkũyũ"),
            ("kin_Latn", "Kinyarwanda"),
            ("kir_Cyrl", "Кыргызча"),
            ("kmb_Latn", "Kimbundu"),
            ("kmr_Latn", "Kurdî (Kurmanji)"),
            ("knc_Arab", "Kanuri (Arabic)"),
            ("knc_Latn", "Kanuri (Latin)"),
            ("kon_Latn", "Kikongo"),
            ("kor_Hang", "한국어"),
            ("lao_Laoo", "ລາວ"),
            ("lij_Latn", "Ligure"),
            ("lim_Latn", "Limburgs"),
            ("lin_Latn", "Lingála"),
            ("lit_Latn", "Lietuvių"),
            ("lmo_Latn", "Lombard"),
            ("ltg_Latn", "Latgalīšu"),
            ("ltz_Latn", "Lëtzebuergesch"),
            ("lua_Latn", "Tshiluba"),
            ("lug_Latn", "Luganda"),
            ("luo_Latn", "Dholuo"),
            ("lus_Latn", "Mizo"),
            ("lvs_Latn", "Latviešu"),
            ("mag_Deva", "मगही"),
            ("mai_Deva", "मैथिली"),
            ("mal_Mlym", "മലയാളം"),
            ("mar_Deva", "मराठी"),
            ("min_Latn", "Minangkabau"),
            ("mkd_Cyrl", "Македонски"),
            ("mlt_Latn", "Malti"),
            ("mni_Beng", "মৈতৈລোন (Meitei)"),
            ("mos_Latn", "Mooré"),
            ("mri_Latn", "Māori"),
            ("mya_Mymr", "မြန်မာ"),
            ("nld_Latn", "Nederlands"),
            ("nno_Latn", "Norsk Nynorsk"),
            ("nob_Latn", "Norsk Bokmål"),
            ("npi_Deva", "नेपाली"),
            ("nso_Latn", "Sesotho sa Leboa"),
            ("nus_Latn", "Nuer"),
            ("nya_Latn", "Chichewa"),
            ("oci_Latn", "Occitan"),
            ("ory_Orya", "ଓଡ଼ିଆ"),
            ("pag_Latn", "Pangasinan"),
            ("pan_Guru", "ਪੰਜਾਬੀ"),
            ("pap_Latn", "Papiamento"),
            ("pbt_Arab", "پښتو (Southern Pashto)"),
            ("pes_Arab", "فارسی (Persian)"),
            ("plt_Latn", "Malagasy"),
            ("pol_Latn", "Polski"),
            ("por_Latn", "Português"),
            ("prs_Arab", "دری (Dari)"),
            ("quy_Latn", "Quechua"),
            ("ron_Latn", "Română"),
            ("run_Latn", "Kirundi"),
            ("rus_Cyrl", "Русский"),
            ("sag_Latn", "Sängö"),
            ("san_Deva", "संस्कृतम्"),
            ("sat_Beng", "সাঁওতালি (Santali)"),
            ("scn_Latn", "Sicilianu"),
            ("shn_Mymr", "ၽႃႇသႃႇတႆး (Shan)"),
            ("sin_Sinh", "සිංහල"),
            ("slk_Latn", "Slovenčina"),
            ("slv_Latn", "Slovenščina"),
            ("smo_Latn", "Gagana Sāmoa"),
            ("sna_Latn", "ChiShona"),
            ("snd_Arab", "سنڌي"),
            ("som_Latn", "Soomaali"),
            ("sot_Latn", "Sesotho"),
            ("spa_Latn", "Español"),
            ("srd_Latn", "Sardu"),
            ("srp_Cyrl", "Српски"),
            ("ssw_Latn", "SiSwati"),
            ("sun_Latn", "Basa Sunda"),
            ("swe_Latn", "Svenska"),
            ("swh_Latn", "Kiswahili"),
            ("szl_Latn", "Ślōnskŏ mŏwa"),
            ("tam_Taml", "தமிழ்"),
            ("taq_Latn", "Tamasheq (Latin)"),
            ("taq_Tfng", "Tamasheq (Tifinagh)"),
            ("tat_Cyrl", "Татарча"),
            ("tel_Telu", "తెలుగు"),
            ("tgk_Cyrl", "Тоҷикӣ"),
            ("tgl_Latn", "Tagalog"),
            ("tha_Thai", "ไทย"),
            ("tir_Ethi", "ትግርኛ"),
            ("tpi_Latn", "Tok Pisin"),
            ("tsn_Latn", "Setswana"),
            ("tso_Latn", "Xitsonga"),
            ("tuk_Latn", "Türkmençe"),
            ("tum_Latn", "chiTumbuka"),
            ("tur_Latn", "Türkçe"),
            ("twi_Latn", "Twi"),
            ("tzm_Tfng", "Tamaziɣt"),
            ("uig_Arab", "ئۇيغۇرچە"),
            ("ukr_Cyrl", "Українська"),
            ("umb_Latn", "Umbundu"),
            ("urd_Arab", "اردو"),
            ("uzn_Latn", "Oʻzbekcha"),
            ("vec_Latn", "Vèneto"),
            ("vie_Latn", "Tiếng Việt"),
            ("war_Latn", "Waray"),
            ("wol_Latn", "Wolof"),
            ("xho_Latn", "isiXhosa"),
            ("ydd_Hebr", "ייִדיש"),
            ("yor_Latn", "Yorùbá"),
            ("yue_Hant", "粵語 (Cantonese)"),
            ("zho_Hans", "中文 (简体)"),
            ("zho_Hant", "中文 (繁體)"),
            ("zsm_Latn", "Bahasa Melayu"),
            ("zul_Latn", "isiZulu"),
        };

        // "Other" = AllCodes minus the Popular set, sorted by display name.
        private static List<(string, string)> _other;
        /// <summary>
        /// Popular and Other together cover the catalogue for the dropdown, since every Popular
        /// code also appears in AllCodes and Other holds exactly the remaining codes.
        /// </summary>
        public static IReadOnlyList<(string FloresCode, string DisplayName)> Other
        {
            // The first read pays for the filter and sort; every later read returns the same
            // cached list instance.
            get
            {
                // The null check is the only guard, so the list is computed once and never rebuilt
                // even if Popular were changed afterwards.
                if (_other == null)
                {
                    // Featured codes go into a hash set, so each catalogue entry is excluded with
                    // a constant-time lookup rather than a scan of the 24 Popular entries.
                    var popular = new HashSet<string>(Popular.Select(p => p.FloresCode), StringComparer.Ordinal);
                    // The sort is ordinal on code points, ignoring case, not culture-aware.
                    // Latin-script names like "Afrikaans" therefore come before Cyrillic ones like
                    // "Беларуская", which in turn come before Arabic-script and then CJK names.
                    // Accented initials such as "Íslenska" sort after the plain Latin letters.
                    _other = AllCodes
                        .Where(c => !popular.Contains(c.FloresCode))
                        .Select(c => (c.FloresCode, c.DisplayName))
                        .OrderBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }
                // The cached List is exposed only as IReadOnlyList, so callers get the named tuple
                // elements but no mutating API through this type.
                return _other;
            }
        }

        /// <summary>
        /// Resolves a name for any FLORES code, never returning null for a non-null input. Listed
        /// codes get their table name, codes known to .NET get the culture's native name, and
        /// anything else gets the code unchanged. For example, "xyz_Latn" comes back as "xyz_Latn"
        /// when .NET has no "xyz" culture.
        /// </summary>
        public static string DisplayNameFor(string flores)
        {
            // FirstOrDefault on a value-tuple array never returns null. A miss yields the default
            // tuple whose DisplayName is null, which is why the next line tests DisplayName
            // instead of the tuple. Code comparison here is ordinal and case-sensitive, so
            // "ENG_LATN" misses.
            var popular = Popular.FirstOrDefault(p => p.FloresCode == flores);
            if (popular.DisplayName != null)
                return popular.DisplayName;
            // Reached only for codes that are not featured; the same null-DisplayName test
            // distinguishes a real match from the default tuple.
            var other = AllCodes.FirstOrDefault(c => c.FloresCode == flores);
            if (other.DisplayName != null)
                return other.DisplayName;
            // Fall back to the native name of the matching .NET culture.
            var baseCode = flores.Split('_')[0];
            // Everything before the first underscore is used as the culture name, so "abc_Latn"
            // queries "abc", and a string with no underscore is passed through whole.
            try
            {
                // GetCultureInfo throws CultureNotFoundException for names it rejects, which the
                // catch below turns into the code-echo fallback.
                var ci = CultureInfo.GetCultureInfo(baseCode);
                // Some runtimes return a placeholder culture instead of throwing for an
                // unrecognised name, and its English name begins with "Unknown". Such a culture is
                // treated the same as a thrown lookup failure.
                if (!ci.EnglishName.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase))
                    return ci.NativeName;
            }
            catch (CultureNotFoundException)
            {
                // Unknown code; fall through to return the code itself.
            }
            // Final fallback when neither table nor .NET culture data yields a name, so the
            // dropdown still shows something identifiable.
            return flores;
        }

        /// <summary>
        /// Reads the configured <c>[Settings] Language</c> and maps it to a FLORES code,
        /// defaulting to English when the value is unset or unrecognized.
        /// </summary>
        public static string ResolveCurrent(string commonSettingsIniFile)
        {
            // "en-US" is passed as the default, and a null result is also coalesced to "en-US"
            // below, so both the missing and the null case land on English.
            var lang = IniSettings.GetIniSetting(commonSettingsIniFile, "Settings", "Language", "en-US");
            // A recognised culture such as "uk-UA" yields "ukr_Cyrl". Any value absent from the
            // map, for example "ru-RU", yields "eng_Latn" even though Russian exists in the
            // catalogue.
            return CultureToFlores.TryGetValue(lang ?? "en-US", out var flores) ? flores : "eng_Latn";
        }

        /// <summary>
        /// Returns the FLORES code for a raw setting value, substituting the app language
        /// when the value is absent or the sentinel "current".
        /// </summary>
        public static string ResolveSetting(string settingValue, string commonSettingsIniFile)
        {
            // The sentinel check is an exact, case-sensitive comparison, so "Current" or " current
            // " with surrounding spaces is not treated as the sentinel and is returned as-is.
            // Null, empty and whitespace-only values all resolve to the app language.
            if (string.IsNullOrWhiteSpace(settingValue) || settingValue == "current")
                return ResolveCurrent(commonSettingsIniFile);
            // Any other value is returned without checking it against the catalogue, so callers
            // receive exactly the stored string, valid FLORES code or not.
            return settingValue;
        }
    }
}
