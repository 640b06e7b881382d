/*
 * Maps furniture, material and style vocabulary in a number of languages to fixed English terms.
 * It pulls those phrases out of free text and later makes sure the English terms appear in a
 * separate English string. ExtractAndStrip picks the table for a language code, tries every entry
 * against the text longest first, removes each match and records a Term holding the English value
 * and a placement read from where the match sat. EnsureTermsPresent takes an English string and
 * that Term list and adds every term the string lacks, according to its placement: at the front,
 * at the end, or before the first English preposition. The two methods share nothing but the Term
 * list passed between them and the read-only static tables, which are built once when the class is
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    /// All members are static, and the only fields are tables filled by static initializers. No
    /// method writes to them after that, so each call depends only on its arguments and its own
    /// local variables.
    /// </summary>
    internal static class Glossary
    {
        /// <summary>
        /// The outer key is a language code compared ordinally, so a lookup must match it exactly,
        /// case included; each inner table maps a phrase in that language to its English term.
        /// Matching does no stemming, so every inflected or alternative spelling, and every spacing
        /// or hyphen variant of a multi-word phrase, needs its own entry. Many keys share one
        /// English value, and AddTerm keeps only the first Term per value. The inner comparers only
        /// decide key uniqueness, since ExtractAndStrip searches the text itself. In a collection
        /// initializer a repeated key replaces the earlier entry rather than throwing.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> ByLanguage = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal)
        {
            ["ukr_Cyrl"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ротанг"]       = "rattan",
                ["ротангу"]      = "rattan",
                ["ротангом"]     = "rattan",
                ["ротанзі"]      = "rattan",
                ["ротанговий"]   = "rattan",
                ["ротангового"]  = "rattan",
                ["ротанговому"]  = "rattan",
                ["ротанговим"]   = "rattan",
                ["ротангова"]    = "rattan",
                ["ротангової"]   = "rattan",
                ["ротанговій"]   = "rattan",
                ["ротангову"]    = "rattan",
                ["ротанговою"]   = "rattan",
                ["ротангове"]    = "rattan",
                ["ротангові"]    = "rattan",
                ["ротангових"]   = "rattan",
                ["ротанговими"]  = "rattan",
                ["шпон"]         = "veneer",
                ["шпону"]        = "veneer",
                ["шпоном"]       = "veneer",
                ["шпоні"]        = "veneer",
                ["шпонований"]   = "veneered",
                ["шпонованого"]  = "veneered",
                ["шпонованому"]  = "veneered",
                ["шпонованим"]   = "veneered",
                ["шпонована"]    = "veneered",
                ["шпонованої"]   = "veneered",
                ["шпонованій"]   = "veneered",
                ["шпоновану"]    = "veneered",
                ["шпонованою"]   = "veneered",
                ["шпоноване"]    = "veneered",
                ["шпоновані"]    = "veneered",
                ["шпонованих"]   = "veneered",
                ["шпонованими"]  = "veneered",
                ["ротан"]        = "rattan",
                ["ротану"]       = "rattan",
                ["ротаном"]      = "rattan",
                ["ротановий"]    = "rattan",
                ["ротанового"]   = "rattan",
                ["ротановому"]   = "rattan",
                ["ротановим"]    = "rattan",
                ["ротанова"]     = "rattan",
                ["ротанової"]    = "rattan",
                ["ротановій"]    = "rattan",
                ["ротанову"]     = "rattan",
                ["ротановою"]    = "rattan",
                ["ротанове"]     = "rattan",
                ["ротанові"]     = "rattan",
                ["замша"]        = "suede",
                ["замші"]        = "suede",
                ["замшу"]        = "suede",
                ["замшею"]       = "suede",
                ["замшевий"]     = "suede",
                ["замшевого"]    = "suede",
                ["замшевому"]    = "suede",
                ["замшевим"]     = "suede",
                ["замшева"]      = "suede",
                ["замшевої"]     = "suede",
                ["замшевій"]     = "suede",
                ["замшеву"]      = "suede",
                ["замшевою"]     = "suede",
                ["замшеве"]      = "suede",
                ["замшеві"]      = "suede",
                ["масив"]        = "solid wood",
                ["масиву"]       = "solid wood",
                ["масивом"]      = "solid wood",
                ["масиві"]       = "solid wood",
                ["мдф"]          = "MDF",
                ["кований"]      = "forged",
                ["кованого"]     = "forged",
                ["кованому"]     = "forged",
                ["кованим"]      = "forged",
                ["кована"]       = "forged",
                ["кованої"]      = "forged",
                ["кованій"]      = "forged",
                ["ковану"]       = "forged",
                ["кованою"]      = "forged",
                ["коване"]       = "forged",
                ["ковані"]       = "forged",
                ["кованих"]      = "forged",
                ["кованими"]     = "forged",
                ["плетінка"]     = "wicker",
                ["плетінки"]     = "wicker",
                ["плетінці"]     = "wicker",
                ["плетінку"]     = "wicker",
                ["плетінкою"]    = "wicker",
                ["керамограніт"]   = "porcelain stoneware",
                ["керамограніту"]  = "porcelain stoneware",
                ["керамогранітом"] = "porcelain stoneware",
                ["керамограніті"]  = "porcelain stoneware",
                ["бук"]          = "beech",
                ["бука"]         = "beech",
                ["буком"]        = "beech",
                ["буці"]         = "beech",
                ["буковий"]      = "beech",
                ["букового"]     = "beech",
                ["буковому"]     = "beech",
                ["буковим"]      = "beech",
                ["букова"]       = "beech",
                ["букової"]      = "beech",
                ["буковій"]      = "beech",
                ["букову"]       = "beech",
                ["буковою"]      = "beech",
                ["букове"]       = "beech",
                ["букові"]       = "beech",
                ["ясена"]        = "ash wood",
                ["ясеном"]       = "ash wood",
                ["ясені"]        = "ash wood",
                ["ясеневий"]     = "ash wood",
                ["ясеневого"]    = "ash wood",
                ["ясеневому"]    = "ash wood",
                ["ясеневим"]     = "ash wood",
                ["ясенева"]      = "ash wood",
                ["ясеневої"]     = "ash wood",
                ["ясеневій"]     = "ash wood",
                ["ясеневу"]      = "ash wood",
                ["ясеневою"]     = "ash wood",
                ["ясеневе"]      = "ash wood",
                ["ясеневі"]      = "ash wood",
                ["тик"]          = "teak",
                ["тику"]         = "teak",
                ["тиком"]        = "teak",
                ["тиковий"]      = "teak",
                ["тикового"]     = "teak",
                ["тиковому"]     = "teak",
                ["тиковим"]      = "teak",
                ["тикова"]       = "teak",
                ["тикової"]      = "teak",
                ["тиковій"]      = "teak",
                ["тикову"]       = "teak",
                ["тиковою"]      = "teak",
                ["тикове"]       = "teak",
                ["тикові"]       = "teak",
                ["рогожка"]      = "tweed",
                ["рогожки"]      = "tweed",
                ["рогожці"]      = "tweed",
                ["рогожку"]      = "tweed",
                ["рогожкою"]     = "tweed",
                ["велюр"]        = "velour",
                ["велюру"]       = "velour",
                ["велюром"]      = "velour",
                ["велюрі"]       = "velour",
                ["велюровий"]    = "velour",
                ["велюрового"]   = "velour",
                ["велюровому"]   = "velour",
                ["велюровим"]    = "velour",
                ["велюрова"]     = "velour",
                ["велюрової"]    = "velour",
                ["велюровій"]    = "velour",
                ["велюрову"]     = "velour",
                ["велюровою"]    = "velour",
                ["велюрове"]     = "velour",
                ["велюрові"]     = "velour",
                ["фанера"]       = "plywood",
                ["фанери"]       = "plywood",
                ["фанері"]       = "plywood",
                ["фанеру"]       = "plywood",
                ["фанерою"]      = "plywood",
                ["фанерний"]     = "plywood",
                ["фанерного"]    = "plywood",
                ["фанерному"]    = "plywood",
                ["фанерним"]     = "plywood",
                ["фанерна"]      = "plywood",
                ["фанерної"]     = "plywood",
                ["фанерній"]     = "plywood",
                ["фанерну"]      = "plywood",
                ["фанерною"]     = "plywood",
                ["фанерне"]      = "plywood",
                ["фанерні"]      = "plywood",
                ["пробка"]       = "cork",
                ["пробки"]       = "cork",
                ["пробці"]       = "cork",
                ["пробку"]       = "cork",
                ["пробкою"]      = "cork",
                ["пробковий"]    = "cork",
                ["пробкового"]   = "cork",
                ["пробковому"]   = "cork",
                ["пробковим"]    = "cork",
                ["пробкова"]     = "cork",
                ["пробкової"]    = "cork",
                ["пробковій"]    = "cork",
                ["пробкову"]     = "cork",
                ["пробковою"]    = "cork",
                ["пробкове"]     = "cork",
                ["пробкові"]     = "cork",
                ["патинований"]   = "patinated",
                ["патинованого"]  = "patinated",
                ["патинованому"]  = "patinated",
                ["патинованим"]   = "patinated",
                ["патинована"]    = "patinated",
                ["патинованої"]   = "patinated",
                ["патинованій"]   = "patinated",
                ["патиновану"]    = "patinated",
                ["патинованою"]   = "patinated",
                ["патиноване"]    = "patinated",
                ["патиновані"]    = "patinated",
                ["патинованих"]   = "patinated",
                ["патинованими"]  = "patinated",
                ["браш"]          = "brushed",
                ["брашований"]    = "brushed",
                ["брашованого"]   = "brushed",
                ["брашованому"]   = "brushed",
                ["брашованим"]    = "brushed",
                ["брашована"]     = "brushed",
                ["брашованої"]    = "brushed",
                ["брашованій"]    = "brushed",
                ["брашовану"]     = "brushed",
                ["брашованою"]    = "brushed",
                ["брашоване"]     = "brushed",
                ["брашовані"]     = "brushed",
                ["брашованих"]    = "brushed",
                ["брашованими"]   = "brushed",
                ["ампір"]         = "empire",
                ["ампіру"]        = "empire",
                ["ампіром"]       = "empire",
                ["ампірний"]      = "empire",
                ["ампірного"]     = "empire",
                ["ампірному"]     = "empire",
                ["ампірним"]      = "empire",
                ["ампірна"]       = "empire",
                ["ампірної"]      = "empire",
                ["ампірній"]      = "empire",
                ["ампірну"]       = "empire",
                ["ампірною"]      = "empire",
                ["ампірне"]       = "empire",
                ["ампірні"]       = "empire",
                ["рококо"]           = "rococo",
                ["лофт"]             = "loft",
                ["лофту"]            = "loft",
                ["лофтом"]           = "loft",
                ["лофтовий"]         = "loft",
                ["лофтового"]        = "loft",
                ["лофтовому"]        = "loft",
                ["лофтовим"]         = "loft",
                ["лофтова"]          = "loft",
                ["лофтової"]         = "loft",
                ["лофтовій"]         = "loft",
                ["лофтову"]          = "loft",
                ["лофтовою"]         = "loft",
                ["лофтове"]          = "loft",
                ["лофтові"]          = "loft",
                ["ар деко"]          = "art deco",
                ["ар-деко"]          = "art deco",
                ["арт деко"]         = "art deco",
                ["арт-деко"]         = "art deco",
                ["ар-нуво"]          = "art nouveau",
                ["ар нуво"]          = "art nouveau",
                ["арнуво"]           = "art nouveau",
                ["арт-нуво"]         = "art nouveau",
                ["арт нуво"]         = "art nouveau",
                ["поп-арт"]          = "pop-art",
                ["поп арт"]          = "pop-art",
                ["попарт"]           = "pop-art",
                ["прованс"]          = "provence",
                ["провансу"]         = "provence",
                ["провансом"]        = "provence",
                ["провансальський"]  = "provence",
                ["провансальського"] = "provence",
                ["провансальському"] = "provence",
                ["провансальським"]  = "provence",
                ["провансальська"]   = "provence",
                ["провансальської"]  = "provence",
                ["провансальській"]  = "provence",
                ["провансальську"]   = "provence",
                ["провансальською"]  = "provence",
                ["провансальське"]   = "provence",
                ["провансальські"]   = "provence",
                ["еклектика"]        = "eclectic",
                ["еклектики"]        = "eclectic",
                ["еклектиці"]        = "eclectic",
                ["еклектику"]        = "eclectic",
                ["еклектикою"]       = "eclectic",
                ["еклектіка"]        = "eclectic",
                ["еклектіки"]        = "eclectic",
                ["еклектіці"]        = "eclectic",
                ["еклектіку"]        = "eclectic",
                ["еклектікою"]       = "eclectic",
                ["еклектичний"]      = "eclectic",
                ["еклектичного"]     = "eclectic",
                ["еклектичному"]     = "eclectic",
                ["еклектичним"]      = "eclectic",
                ["еклектична"]       = "eclectic",
                ["еклектичної"]      = "eclectic",
                ["еклектичній"]      = "eclectic",
                ["еклектичну"]       = "eclectic",
                ["еклектичною"]      = "eclectic",
                ["еклектичне"]       = "eclectic",
                ["еклектичні"]       = "eclectic",
                ["бідермаєр"]        = "biedermeier",
                ["бідермаєру"]       = "biedermeier",
                ["бідермаєром"]      = "biedermeier",
                ["бідермайер"]       = "biedermeier",
                ["бідермайеру"]      = "biedermeier",
                ["бідермайером"]     = "biedermeier",
                ["шеббі-шик"]        = "shabby chic",
                ["шеббі шик"]        = "shabby chic",
                ["індастріал"]          = "industrial",
                ["індастріалу"]         = "industrial",
                ["індастріалом"]        = "industrial",
                ["індустріальний"]      = "industrial",
                ["індустріального"]     = "industrial",
                ["індустріальному"]     = "industrial",
                ["індустріальним"]      = "industrial",
                ["індустріальна"]       = "industrial",
                ["індустріальної"]      = "industrial",
                ["індустріальній"]      = "industrial",
                ["індустріальну"]       = "industrial",
                ["індустріальною"]      = "industrial",
                ["індустріальне"]       = "industrial",
                ["індустріальні"]       = "industrial",
                ["богемний"]            = "bohemian",
                ["богемного"]           = "bohemian",
                ["богемному"]           = "bohemian",
                ["богемним"]            = "bohemian",
                ["богемна"]             = "bohemian",
                ["богемної"]            = "bohemian",
                ["богемній"]            = "bohemian",
                ["богемну"]             = "bohemian",
                ["богемною"]            = "bohemian",
                ["богемне"]             = "bohemian",
                ["богемні"]             = "bohemian",
                ["богема"]              = "bohemian",
                ["богеми"]              = "bohemian",
                ["богемі"]              = "bohemian",
                ["богему"]              = "bohemian",
                ["богемою"]             = "bohemian",
                ["плетений глечик"]   = "wicker jug",
                ["підвісний світильник"] = "pendant lamp",
                ["журнальний столик"] = "coffee table",
                ["квітковий горщик"]  = "flowerpot",
                ["приліжкова тумба"]  = "nightstand",
                ["напівпрозорий"]     = "translucent",
                ["оштукатурений"]     = "plastered",
                ["вінтажний"]         = "vintage",
                ["глянцевий"]         = "glossy",
                ["тканинний"]         = "fabric",
                ["корковий"]          = "cork",
                ["латунний"]          = "brass",
                ["отоманка"]          = "ottoman",
                ["плетений"]          = "wicker",
                ["шорсткий"]          = "rough",
                ["витяжка"]           = "range hood",
                ["матовий"]           = "matte",
                ["оббитий"]           = "upholstered",
                ["крісло"]            = "armchair",
                ["лляний"]            = "linen",
                ["люстра"]            = "chandelier",
                ["тканий"]            = "woven",
                ["торшер"]            = "floor lamp",
                ["буфет"]             = "sideboard",
                ["ванна"]             = "bathtub",
                ["кашпо"]             = "planter",
                ["лавка"]             = "bench",
                ["плита"]             = "stove",
                ["шафка"]             = "cabinet",
                ["плед"]              = "blanket",
                ["бра"]               = "wall lamp",
                ["пуф"]               = "pouf",
                ["арковий"]           = "arched",
                ["напівкруглий"]      = "semicircular",
                ["хвилястий"]         = "wavy",
                ["трапецієподібний"]  = "trapezoidal",
                ["звужений"]          = "tapered",
                ["неправильної форми"] = "irregular-shaped",
                ["приліжкова тумбочка"] = "nightstand",
                ["комодами"] = "dresser",
                ["комодів"] = "dresser",
                ["комодом"] = "dresser",
                ["комоді"] = "dresser",
                ["комоду"] = "dresser",
                ["комоди"] = "dresser",
                ["комода"] = "dresser",
                ["комод"] = "dresser",
                ["туалетний столик"] = "dressing table",
                ["двоярусне ліжко"] = "bunk bed",
                ["крісло-гойдалка"] = "rocking chair",
                ["горіхове дерево"] = "walnut",
                ["штукатурка"] = "plaster",
                ["тумбочка"] = "nightstand",
                ["свічники"] = "candle holder",
                ["свічник"] = "candle holder",
                ["ліхтар"] = "lantern",
                ["терацо"] = "terrazzo",
                ["букле"] = "boucle",
                ["шкіряні"] = "leather",
                ["шкіряне"] = "leather",
                ["шкіряна"] = "leather",
                ["шкіряний"] = "leather",
                ["шкіри"] = "leather",
                ["шкіра"] = "leather",
                ["лляні"] = "linen",
                ["лляне"] = "linen",
                ["лляна"] = "linen",
                ["льону"] = "linen",
                ["льон"] = "linen",
            },
            ["deu_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Geflecht"]      = "wicker",
                ["Korbgeflecht"]  = "wicker",
                ["geflochten"]    = "wicker",
                ["geflochtene"]   = "wicker",
                ["geflochtenes"]  = "wicker",
                ["geflochtener"]  = "wicker",
                ["geflochtenen"]  = "wicker",
                ["Feinsteinzeug"] = "porcelain stoneware",
                ["Buche"]         = "beech",
                ["buchen"]        = "beech",
                ["buchene"]       = "beech",
                ["buchenes"]      = "beech",
                ["buchener"]      = "beech",
                ["buchenen"]      = "beech",
                ["Velours"]       = "velour",
                ["Velour"]        = "velour",
                ["Nussbaumholz"]  = "walnut",
                ["Nussbaum"]      = "walnut",
                ["Leinen"]        = "linen",
                ["verputzt"]      = "plaster",
                ["Putz"]          = "plaster",
            },
            ["spa_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["pátina"]             = "patina",
                ["patinado"]           = "patinated",
                ["patinada"]           = "patinated",
                ["patinados"]          = "patinated",
                ["patinadas"]          = "patinated",
                ["cepillado"] = "brushed",
                ["cepillada"] = "brushed",
                ["cepillados"] = "brushed",
                ["cepilladas"] = "brushed",
                ["lámpara de pie"]      = "floor lamp",
                ["mesas de centro"]     = "coffee table",
                ["mesa de centro"]      = "coffee table",
                ["librerías"]           = "bookcase",
                ["librería"]            = "bookcase",
                ["tocador"]             = "dressing table",
                ["cómodas"] = "dresser",
                ["cómoda"] = "dresser",
                ["farol"]               = "lantern",
                ["lino"] = "linen",
                ["teca"] = "teak",
                ["puf"] = "ottoman",
            },
            ["fra_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["grès cérame"]              = "porcelain stoneware",
                ["plaid"] = "blanket",
                ["fauteuil à bascule"]       = "rocking chair",
                ["bibliothèques"]            = "bookcase",
                ["bibliothèque"]             = "bookcase",
                ["fauteuils"] = "armchair",
                ["fauteuil"] = "armchair",
                ["bougeoirs"]             = "candle holder",
                ["bougeoir"]              = "candle holder",
                ["commodes"] = "dresser",
                ["commode"] = "dresser",
                ["bouclé"] = "boucle",
                ["lin"] = "linen",
            },
            ["ita_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["patinato"] = "patinated",
                ["patinata"] = "patinated",
                ["patinati"] = "patinated",
                ["patinate"] = "patinated",
                ["terrazzo alla veneziana"] = "terrazzo",
                ["seminato veneziano"] = "terrazzo",
                ["cassettiera"] = "dresser",
                ["cassettiere"] = "dresser",
                ["credenze"]           = "sideboard",
                ["credenza"]           = "sideboard",
                ["poltrone"] = "armchair",
                ["poltrona"] = "armchair",
                ["librerie"]           = "bookcase",
                ["libreria"]           = "bookcase",
                ["toeletta"]           = "dressing table",
                ["toilette"]           = "dressing table",
                ["in pelle"] = "leather",
                ["pelle"] = "leather",
                ["lino"] = "linen",
            },
            ["dan_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["flettet"] = "wicker",
                ["fletværk"] = "wicker",
                ["klinker"] = "porcelain stoneware",
                ["loft"] = "loft",
                ["pop art"] = "pop-art",
                ["toiletbord"] = "dressing table",
                ["lænestole"] = "armchair",
                ["lænestol"] = "armchair",
                ["gyngestol"]        = "rocking chair",
                ["skænken"]          = "sideboard",
                ["skænk"]            = "sideboard",
                ["lygte"]            = "lantern",
                ["finér"]            = "veneer",
                ["finer"]            = "veneer",
                ["hørstof"]          = "linen",
                ["hør"]              = "linen",
                ["puf"] = "ottoman",
            },
            ["por_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["camurça"]               = "suede",
                ["freixo"]                = "ash wood",
                ["pátina"]                = "patina",
                ["patinado"]              = "patinated",
                ["patinada"]              = "patinated",
                ["patinados"]             = "patinated",
                ["patinadas"]             = "patinated",
                ["jarro de vime"]         = "wicker jug",
                ["mesas de centro"]       = "coffee table",
                ["mesa de centro"]        = "coffee table",
                ["cadeira de balanço"]    = "rocking chair",
                ["mesa de cabeceira"]     = "nightstand",
                ["lâmina de madeira"]     = "veneer",
                ["folha de madeira"]      = "veneer",
                ["penteadeira"]           = "dressing table",
                ["compensado"]            = "plywood",
                ["granilite"]             = "terrazzo",
                ["aparador"]              = "sideboard",
                ["castiçal"]              = "candle holder",
                ["lanterna"]              = "lantern",
                ["beliche"]               = "bunk bed",
                ["cômoda"]                = "dresser",
                ["comoda"]                = "dresser",
                ["bouclé"] = "boucle",
                ["gesso"] = "plaster",
                ["teca"] = "teak",
            },
            ["jpn_Jpan"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["ラタン"]     = "rattan",
                ["籐"]         = "rattan",
                ["突き板"]       = "veneer",
                ["練付"]       = "veneer",
                ["スエード"]     = "suede",
                ["無垢材"]      = "solid wood",
                ["無垢"]       = "solid wood",
                ["鍛造"]       = "forged",
                ["籐編み"]     = "wicker",
                ["磁器質"]     = "porcelain stoneware",
                ["磁器"]       = "porcelain",
                ["タモ"]       = "ash wood",
                ["ベロア"]     = "velour",
                ["合板"]       = "plywood",
                ["パティーナ"]   = "patina",
                ["経年変化"] = "patina",
                ["ブラッシュ"] = "brushed",
                ["アンピール"]   = "empire",
                ["アールデコ"]   = "art deco",
                ["プロヴァンス"] = "provence",
                ["エクレクティック"] = "eclectic",
                ["ビーダーマイヤー"] = "biedermeier",
                ["籐編みの水差し"]   = "wicker jug",
                ["インダストリアルな"] = "industrial",
                ["ダイニングテーブル"] = "dining table",
                ["シーリングライト"] = "ceiling lamp",
                ["セラミック製の"]   = "ceramic",
                ["ベルベット製の"]   = "velvet",
                ["アームチェア"]   = "armchair",
                ["キャビネット"]   = "cabinet",
                ["クローム製の"]   = "chrome",
                ["スエード製の"]   = "suede",
                ["フロアランプ"]   = "floor lamp",
                ["ブランケット"]   = "blanket",
                ["レンジフード"]   = "range hood",
                ["ワードローブ"]   = "wardrobe",
                ["オットマン"]     = "ottoman",
                ["ガラス製の"]     = "glass",
                ["シルク製の"]     = "silk",
                ["バスケット"]     = "basket",
                ["プランター"]     = "planter",
                ["ラタン製の"]     = "rattan",
                ["リネン製の"]     = "linen",
                ["編み込みの"]     = "woven",
                ["スツール"]       = "stool",
                ["布張りの"]       = "upholstered",
                ["曲線状の"]       = "curved",
                ["磁器製の"]       = "porcelain",
                ["籐編みの"]       = "wicker",
                ["コンロ"]         = "stove",
                ["タンス"]         = "dresser",
                ["トイレ"]         = "toilet",
                ["プーフ"]         = "pouf",
                ["植木鉢"]       = "flowerpot",
                ["漆喰の"]       = "plastered",
                ["粗い"]         = "rough",
                ["机"]             = "desk",
                ["八角形の"]     = "octagonal",
                ["八角形"]       = "octagonal",
                ["半円形の"]     = "semicircular",
                ["半円形"]       = "semicircular",
                ["先細りの"]     = "tapered",
                ["先細り"]       = "tapered",
                ["不規則な形の"] = "irregular-shaped",
                ["不規則な形"]   = "irregular-shaped",
                ["菱形の"]       = "diamond-shaped",
                ["菱形"]         = "diamond-shaped",
                ["台形の"]       = "trapezoidal",
                ["台形"]         = "trapezoidal",
                ["ロッキングチェア"]   = "rocking chair",
                ["二段ベッド"]         = "bunk bed",
                ["ブークレ"]           = "boucle",
                ["テラゾー"]           = "terrazzo",
                ["チーク材"]           = "teak",
                ["漆喰"]               = "plaster",
            },
            ["tur_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["rattan"] = "rattan",
                ["hint kamışı"] = "rattan",
                ["kaplama"] = "veneer",
                ["süet"] = "suede",
                ["dövme"] = "forged",
                ["hasır"] = "wicker",
                ["kayın"] = "beech",
                ["tik"] = "teak",
                ["mantar"] = "cork",
                ["ampir"] = "empire",
                ["rokoko"] = "rococo",
                ["hasır sürahi"] = "wicker jug",
                ["lambader"] = "floor lamp",
                ["kahve sehpası"] = "coffee table",
                ["orta sehpa"] = "coffee table",
                ["sehpaları"] = "coffee table",
                ["sehpanın"] = "coffee table",
                ["sehpalar"] = "coffee table",
                ["sehpası"] = "coffee table",
                ["sehpayı"] = "coffee table",
                ["sehpa"] = "coffee table",
                ["kitaplığı"] = "bookcase",
                ["kitaplık"] = "bookcase",
                ["komodin"] = "nightstand",
                ["berjer"] = "armchair",
                ["bukle"] = "boucle",
                ["deriden"] = "leather",
                ["deri"] = "leather",
                ["fener"] = "lantern",
            },
            ["zho_Hans"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["藤"]       = "rattan",
                ["藤编"]     = "rattan",
                ["藤制"]     = "rattan",
                ["木皮"]       = "veneer",
                ["贴面"]       = "veneer",
                ["绒面革"]   = "suede",
                ["麂皮"]     = "suede",
                ["实木"]     = "solid wood",
                ["锻造"]     = "forged",
                ["锻钢"]     = "forged steel",
                ["编织"]     = "wicker",
                ["瓷质"]     = "porcelain",
                ["瓷"]       = "porcelain",
                ["山毛榉"]   = "beech",
                ["白蜡木"]   = "ash wood",
                ["柚木"]     = "teak",
                ["绒面"]     = "velvet",
                ["软木"]     = "cork",
                ["做旧"]     = "patina",
                ["刷纹"]     = "brushed",
                ["帝政"]     = "empire",
                ["洛可可"]   = "rococo",
                ["装饰艺术"] = "art deco",
                ["折衷"]     = "eclectic",
                ["毕德麦雅"] = "biedermeier",
                ["破旧"]     = "shabby chic",
                ["波普艺术"] = "pop-art",
                ["藤编水罐"]   = "wicker jug",
                ["落地灯"]   = "floor lamp",
                ["茶几"]     = "coffee table",
                ["咖啡桌"]   = "coffee table",
                ["餐桌"]     = "dining table",
                ["餐台"]     = "dining table",
                ["上下铺床"] = "bunk bed",
                ["上下铺"]   = "bunk bed",
                ["五斗柜"]   = "dresser",
                ["水磨石"]   = "terrazzo",
                ["灯笼"]     = "lantern",
                ["亚麻"]     = "linen",
                ["灰泥"]     = "plaster",
            },
            ["pol_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["prowansalski"] = "provence",
                ["prowansalskim"] = "provence",
                ["prowansalska"] = "provence",
                ["prowansalskiej"] = "provence",
                ["prowansalskie"] = "provence",
                ["prowansalskiego"] = "provence",
                ["pleciony dzbanek"] = "wicker jug",
                ["pled"] = "blanket",
                ["fotel bujany"] = "rocking chair",
                ["drewno tekowe"] = "teak",
                ["latarnia"] = "lantern",
                ["toaletka"] = "dressing table",
                ["orzechowy"] = "walnut",
                ["lastryko"] = "terrazzo",
                ["kredens"] = "sideboard",
                ["skórzana"] = "leather",
                ["skórzany"] = "leather",
                ["fornir"] = "veneer",
                ["fotele"] = "armchair",
                ["fotela"] = "armchair",
                ["fotel"] = "armchair",
                ["orzech"] = "walnut",
                ["lniana"] = "linen",
                ["lniany"] = "linen",
                ["skóra"] = "leather",
                ["tek"] = "teak",
                ["len"] = "linen",
            },
            ["arb_Arab"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["خيزران"] = "rattan",
                ["مضفور"] = "wicker",
                ["قشرة خشبية"] = "veneer",
                ["شمواه"] = "suede",
                ["خشب الزان"] = "beech",
                ["فلين"] = "cork",
                ["مصباح أرضي"] = "floor lamp",
                ["ثريا"] = "chandelier",
                ["إبريق مضفور"] = "wicker jug",
                ["شكل هندسي"] = "geometric shape",
                ["طاولة الطعام"] = "dining table",
                ["طاولة طعام"] = "dining table",
                ["خشبية"] = "wooden",
                ["خشبي"] = "wooden",
                ["كرسي بذراعين"] = "armchair",
                ["خزانة أدراج"] = "dresser",
                ["مسند قدمين"] = "ottoman",
                ["تسريحة مكياج"] = "dressing table",
                ["تسريحة"] = "dressing table",
                ["كومودينو"] = "nightstand",
                ["مكتبة كتب"] = "bookcase",
                ["خشب الجوز"] = "walnut",
                ["خشب الساج"] = "teak",
                ["خشب رقائقي"] = "plywood",
                ["تيرازو"] = "terrazzo",
                ["قماش بوكليه"] = "boucle",
                ["بوكليه"] = "boucle",
                ["جلد"] = "leather",
                ["كتان"] = "linen",
                ["جبس"] = "plaster",
            },
            ["nld_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["gevlochten"] = "wicker",
                ["notenhout"] = "walnut",
                ["multiplex"] = "plywood",
                ["kaptafel"] = "dressing table",
                ["fineer"] = "veneer",
            },
            ["kor_Hang"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["라탄"] = "rattan",
                ["고리버들"] = "wicker",
                ["무늬목"] = "veneer",
                ["스웨이드"] = "suede",
                ["너도밤나무"] = "beech",
                ["플로어 램프"] = "floor lamp",
                ["샹들리에"] = "chandelier",
                ["채식"] = "vegetarian",
                ["식탁"] = "dining table",
                ["원목"] = "solid wood",
                ["침대 옆 협탁"] = "nightstand",
                ["부클레 원단"] = "boucle",
                ["티크 원목"] = "teak",
                ["흔들의자"] = "rocking chair",
                ["서랍장"] = "dresser",
                ["화장대"] = "dressing table",
                ["테라조"] = "terrazzo",
                ["부클레"] = "boucle",
                ["협탁"] = "nightstand",
                ["합판"] = "plywood",
                ["회벽"] = "plaster",
            },
            ["hin_Deva"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["बेंत"] = "rattan",
                ["साबर"] = "suede",
                ["झूमर"] = "chandelier",
                ["फ्लोर लैंप"] = "floor lamp",
                ["सुराही"] = "jug",
                ["शाकाहारी"] = "vegetarian",
                ["ज्यामितीय आकार"] = "geometric shape",
                ["ज्यामितीय"] = "geometric",
                ["कांच"] = "glass",
                ["काँच"] = "glass",
                ["शीशे"] = "mirror",
                ["शीशा"] = "mirror",
                ["दर्पण"] = "mirror",
                ["आईना"] = "mirror",
                ["फूलदानों"] = "vase",
                ["फूलदान"] = "vase",
                ["किताबों की अलमारी"] = "bookcase",
                ["डाइनिंग टेबल"] = "dining table",
                ["खाने की मेज़"] = "dining table",
                ["खाने की मेज"] = "dining table",
                ["आरामकुर्सी"] = "armchair",
                ["अलमारी"] = "wardrobe",
                ["पलंग"] = "bed",
                ["दराज़"] = "drawer",
                ["दराज"] = "drawer",
                ["दीवान"] = "daybed",
                ["कालीन"] = "carpet",
                ["पर्दे"] = "curtain",
                ["पर्दा"] = "curtain",
                ["तकिए"] = "pillow",
                ["तकिया"] = "pillow",
                ["गमले"] = "flower pot",
                ["गमला"] = "flower pot",
                ["मखमली"] = "velvet",
                ["मखमल"] = "velvet",
                ["कुर्सियाँ"] = "chair",
                ["कुर्सी"] = "chair",
                ["मेज़"] = "table",
                ["मेज"] = "table",
                ["चेस्ट ऑफ ड्रॉअर्स"] = "dresser",
                ["दराज वाली अलमारी"] = "dresser",
                ["दराज़ वाली अलमारी"] = "dresser",
                ["मोमबत्ती स्टैंड"] = "candle holder",
                ["ड्रेसिंग टेबल"] = "dressing table",
                ["बेडसाइड टेबल"] = "nightstand",
                ["बंक बेड"] = "bunk bed",
                ["लालटेन"] = "lantern",
                ["अखरोट"] = "walnut",
                ["सागौन"] = "teak",
                ["प्लाईवुड"] = "plywood",
                ["विनियर"] = "veneer",
                ["टेराज़ो"] = "terrazzo",
                ["चमड़ा"] = "leather",
                ["चमड़े"] = "leather",
                ["लिनन"] = "linen",
                ["बूकल"] = "boucle",
                ["प्लास्टर"] = "plaster",
            },
            ["ind_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["rotan"] = "rattan",
                ["anyaman"] = "wicker",
                ["kendi"] = "jug",
                ["kaca"] = "glass",
                ["tempat tidur tingkat"] = "bunk bed",
                ["plester dinding"] = "plaster",
                ["tempat lilin"] = "candle holder",
                ["kayu lapis"] = "plywood",
                ["kayu jati"] = "teak",
                ["teraso"] = "terrazzo",
                ["plester"] = "plaster",
                ["kulit"] = "leather",
                ["jati"] = "teak",
            },
            ["slk_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["dyha"] = "veneer",
                ["konferenčného stolíka"] = "coffee table",
                ["konferenčným stolíkom"] = "coffee table",
                ["konferenčnom stolíku"] = "coffee table",
                ["konferenčné stolíky"] = "coffee table",
                ["konferenčný stolík"] = "coffee table",
                ["kávový stolík"] = "coffee table",
                ["písacieho stola"] = "desk",
                ["písacím stolom"] = "desk",
                ["písacom stole"] = "desk",
                ["písacie stoly"] = "desk",
                ["písací stôl"] = "desk",
                ["hojdacie kreslo"] = "rocking chair",
                ["toaletný stolík"] = "dressing table",
                ["poschodová posteľ"] = "bunk bed",
                ["orechové drevo"] = "walnut",
                ["príborník"] = "sideboard",
                ["svietnik"] = "candle holder",
                ["knižnica"] = "bookcase",
                ["kreslami"] = "armchair",
                ["kreslo"] = "armchair",
                ["kresla"] = "armchair",
                ["komoda"] = "dresser",
                ["komody"] = "dresser",
                ["komodu"] = "dresser",
                ["taburet"] = "ottoman",
                ["teraco"] = "terrazzo",
                ["kožený"] = "leather",
                ["kožená"] = "leather",
                ["ľanový"] = "linen",
                ["buklé"] = "boucle",
                ["orech"] = "walnut",
                ["koža"] = "leather",
                ["ľan"] = "linen",
            },
            ["ces_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ratan"] = "rattan",
                ["stojací lampa"] = "floor lamp",
                ["houpací křeslo"] = "rocking chair",
                ["toaletní stolek"] = "dressing table",
                ["patrová postel"] = "bunk bed",
                ["příborníku"] = "sideboard",
                ["příborník"] = "sideboard",
                ["knihovny"] = "bookcase",
                ["knihovna"] = "bookcase",
                ["křeslem"] = "armchair",
                ["křesle"] = "armchair",
                ["křesla"] = "armchair",
                ["křeslo"] = "armchair",
                ["komodou"] = "dresser",
                ["komodě"] = "dresser",
                ["komodu"] = "dresser",
                ["komody"] = "dresser",
                ["komoda"] = "dresser",
                ["taburetu"] = "ottoman",
                ["taburet"] = "ottoman",
                ["lucerny"] = "lantern",
                ["lucerna"] = "lantern",
                ["svícny"] = "candle holder",
                ["svícnu"] = "candle holder",
                ["svícen"] = "candle holder",
                ["teraco"] = "terrazzo",
                ["buklé"] = "boucle",
                ["teak"] = "teak",
                ["dýhy"] = "veneer",
                ["dýha"] = "veneer",
                ["kožené"] = "leather",
                ["kožená"] = "leather",
                ["kožený"] = "leather",
                ["kůži"] = "leather",
                ["kůže"] = "leather",
                ["lněné"] = "linen",
                ["lněná"] = "linen",
                ["lněný"] = "linen",
                ["len"] = "linen",
            },
            ["bul_Cyrl"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ратан"] = "rattan",
                ["плетен"] = "wicker",
                ["плетена"] = "wicker",
                ["плетено"] = "wicker",
                ["плетени"] = "wicker",
                ["бук"] = "beech",
                ["буков"] = "beech",
                ["букова"] = "beech",
                ["буково"] = "beech",
                ["букови"] = "beech",
                ["лампион"] = "floor lamp",
                ["кана"] = "jug",
                ["маса"] = "table",
                ["масичка за кафе"] = "coffee table",
                ["холната маса"] = "coffee table",
                ["холни маси"] = "coffee table",
                ["холна маса"] = "coffee table",
                ["масата за хранене"] = "dining table",
                ["маси за хранене"] = "dining table",
                ["маса за хранене"] = "dining table",
                ["трапезна маса"] = "dining table",
                ["трапезната маса"] = "dining table",
                ["етажерка за книги"] = "bookcase",
                ["табуретки"] = "ottoman",
                ["табуретка"] = "ottoman",
                ["тоалетката"] = "dressing table",
                ["тоалетка"] = "dressing table",
                ["скринове"] = "dresser",
                ["скринът"] = "dresser",
                ["скрин"] = "dresser",
                ["теракацо"] = "terrazzo",
                ["терацо"] = "terrazzo",
                ["тиково дърво"] = "teak",
                ["букле"] = "boucle",
                ["кожени"] = "leather",
                ["кожено"] = "leather",
                ["кожена"] = "leather",
                ["кожен"] = "leather",
                ["кожа"] = "leather",
                ["ленени"] = "linen",
                ["ленено"] = "linen",
                ["ленена"] = "linen",
                ["ленен"] = "linen",
                ["лен"] = "linen",
            },
            ["hun_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["velúrbőr"] = "suede",
                ["fésülködőasztal"] = "dressing table",
                ["tálalószekrény"] = "sideboard",
                ["fotelek"] = "armchair",
                ["fotelt"] = "armchair",
                ["fotel"] = "armchair",
                ["komód"] = "dresser",
                ["vászon"] = "linen",
                ["bőrből"] = "leather",
                ["bőr"] = "leather",
            },
            ["vie_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["mây tre đan"] = "wickerwork",
                ["song mây"] = "rattan",
                ["da lộn"] = "suede",
                ["gỗ bần"] = "cork",
                ["đèn chùm"] = "chandelier",
                ["bình đan bằng mây"] = "wicker jug",
                ["đồ ăn chay"] = "vegetarian food",
                ["món chay"] = "vegetarian food",
                ["bàn kính"] = "glass table",
                ["bàn cà phê kính"] = "glass coffee table",
                ["bàn trà kính"] = "glass coffee table",
                ["mặt kính"] = "glass top",
                ["bằng kính"] = "glass",
                ["bàn cà phê"] = "coffee table",
                ["bàn trà"] = "coffee table",
                ["bàn ăn"] = "dining table",
                ["đá mài terrazzo"] = "terrazzo",
                ["tủ đầu giường"] = "nightstand",
                ["ghế bập bênh"] = "rocking chair",
                ["tủ ngăn kéo"] = "dresser",
                ["giường tầng"] = "bunk bed",
                ["tủ bày đồ"] = "sideboard",
                ["vải boucle"] = "boucle",
                ["gỗ óc chó"] = "walnut",
                ["veneer gỗ"] = "veneer",
                ["da thuộc"] = "leather",
                ["ghế bành"] = "armchair",
                ["vữa trát"] = "plaster",
                ["giá nến"] = "candle holder",
                ["gỗ tếch"] = "teak",
                ["gỗ dán"] = "plywood",
                ["đôn ghế"] = "ottoman",
            },
            ["tha_Thai"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["หวาย"] = "rattan",
                ["เครื่องจักสาน"] = "wickerwork",
                ["หนังกลับ"] = "suede",
                ["โคมไฟตั้งพื้น"] = "floor lamp",
                ["เหยือกสาน"] = "wicker jug",
                ["โต๊ะกระจก"] = "glass table",
                ["โต๊ะกาแฟกระจก"] = "glass coffee table",
                ["โต๊ะกาแฟ"] = "coffee table",
                ["โต๊ะอาหาร"] = "dining table",
                ["ไม้เนื้อแข็ง"] = "hardwood",
                ["ไม้วอลนัท"] = "walnut",
                ["ไม้โอ๊ค"] = "oak",
                ["ไม้ก๊อก"] = "cork",
                ["ไม้จริง"] = "solid wood",
                ["ไม้บีช"] = "beech",
                ["ไม้แอช"] = "ash wood",
                ["ไม้ไผ่"] = "bamboo",
                ["ไม้สน"] = "pine",
                ["ไม้"] = "wood",
                ["หินขัดเทอราซโซ"] = "terrazzo",
                ["โต๊ะเครื่องแป้ง"] = "dressing table",
                ["เตียงสองชั้น"] = "bunk bed",
                ["สตูลวางเท้า"] = "ottoman",
                ["ตู้ลิ้นชัก"] = "dresser",
                ["เทอราซโซ"] = "terrazzo",
                ["เชิงเทียน"] = "candle holder",
                ["ผ้าบูเคล"] = "boucle",
                ["วีเนียร์"] = "veneer",
                ["หนังแท้"] = "leather",
                ["ปูนฉาบ"] = "plaster",
                ["ไม้อัด"] = "plywood",
                ["ไม้สัก"] = "teak",
            },
            ["tgl_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["yantok"] = "rattan",
                ["gamusa"] = "suede",
                ["aranya"] = "chandelier",
                ["lampara sa sahig"] = "floor lamp",
            },
            ["fin_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["punottu"] = "wicker",
                ["mokkanahka"] = "suede",
                ["korkki"] = "cork",
                ["ruokapöydän"] = "dining table",
                ["ruokapöytää"] = "dining table",
                ["ruokapöytä"] = "dining table",
                ["pähkinäpuu"] = "walnut",
                ["pellavainen"] = "linen",
                ["pellavaa"] = "linen",
                ["pellava"] = "linen",
                ["terratso"] = "terrazzo",
                ["senkki"] = "sideboard",
                ["tiikki"] = "teak",
                ["rahi"] = "ottoman",
                ["sohvapöydällä"] = "coffee table",
                ["sohvapöydässä"] = "coffee table",
                ["sohvapöydälle"] = "coffee table",
                ["sohvapöytiä"] = "coffee table",
                ["sohvapöytää"] = "coffee table",
                ["sohvapöydän"] = "coffee table",
                ["sohvapöydät"] = "coffee table",
                ["sohvapöytä"] = "coffee table",
                ["lasisesta"] = "glass",
                ["lasisen"] = "glass",
                ["lasiset"] = "glass",
                ["lasista"] = "glass",
                ["lasinen"] = "glass",
                ["työpöydällä"] = "desk",
                ["työpöydässä"] = "desk",
                ["työpöytiä"] = "desk",
                ["työpöytää"] = "desk",
                ["työpöydän"] = "desk",
                ["työpöydät"] = "desk",
                ["työpöytä"] = "desk",
            },
            ["ron_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ratan"] = "rattan",
                ["împletit"] = "wicker",
                ["împletită"] = "wicker",
                ["împletite"] = "wicker",
                ["furnir"] = "veneer",
                ["piele întoarsă"] = "suede",
                ["fag"] = "beech",
                ["plută"] = "cork",
                ["lampadar"] = "floor lamp",
                ["candelabru"] = "chandelier",
                ["ulcior"] = "jug",
                ["măsuțe de cafea"] = "coffee table",
                ["măsuța de cafea"] = "coffee table",
                ["măsuță de cafea"] = "coffee table",
                ["masă de cafea"] = "coffee table",
                ["masa de cafea"] = "coffee table",
                ["birourilor"] = "desk",
                ["birourile"] = "desk",
                ["biroului"] = "desk",
                ["birouri"] = "desk",
                ["biroul"] = "desk",
                ["birou"] = "desk",
                ["fotoliu de birou"] = "office armchair",
                ["scaun de birou"] = "office chair",
                ["bibliotecile"] = "bookcase",
                ["biblioteca"] = "bookcase",
                ["biblioteci"] = "bookcase",
                ["bibliotecă"] = "bookcase",
                ["fotoliile"] = "armchair",
                ["fotoliului"] = "armchair",
                ["fotoliul"] = "armchair",
                ["fotolii"] = "armchair",
                ["fotoliu"] = "armchair",
                ["dulapurile"] = "wardrobe",
                ["dulapuri"] = "wardrobe",
                ["dulapul"] = "wardrobe",
                ["dulap"] = "wardrobe",
                ["noptierele"] = "nightstand",
                ["noptiere"] = "nightstand",
                ["noptiera"] = "nightstand",
                ["noptieră"] = "nightstand",
                ["comodele"] = "dresser",
                ["comodă"] = "dresser",
                ["comoda"] = "dresser",
                ["comode"] = "dresser",
                ["veiozele"] = "table lamp",
                ["veioze"] = "table lamp",
                ["veioza"] = "table lamp",
                ["veioză"] = "table lamp",
                ["taburetele"] = "stool",
                ["taburetul"] = "stool",
                ["taburete"] = "stool",
                ["taburet"] = "stool",
                ["dulap de bucătărie"] = "kitchen cabinet",
                ["scaun balansoar"] = "rocking chair",
                ["masă de toaletă"] = "dressing table",
                ["tapițate"] = "upholstered",
                ["tapițată"] = "upholstered",
                ["tapițat"] = "upholstered",
                ["pat supraetajat"] = "bunk bed",
                ["țesătură de in"] = "linen",
                ["pânză de in"] = "linen",
                ["lemn de nuc"] = "walnut",
                ["balansoar"] = "rocking chair",
                ["tencuială"] = "plaster",
                ["sfeșnic"] = "candle holder",
                ["felinar"] = "lantern",
                ["terrazzo"] = "terrazzo",
                ["placaj"] = "plywood",
                ["piele"] = "leather",
                ["bouclé"] = "boucle",
                ["nuc"] = "walnut",
                ["tec"] = "teak",
            },
            ["heb_Hebr"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["ראטן"] = "rattan",
                ["קלוע"] = "wicker",
                ["פורניר"] = "veneer",
                ["זמש"] = "suede",
                ["עץ אשור"] = "beech",
                ["שעם"] = "cork",
                ["נברשת"] = "chandelier",
                ["כד"] = "jug",
                ["קובייה"] = "cube",
                ["קוביה"] = "cube",
                ["שולחן אוכל"] = "dining table",
                ["שידת מגירות"] = "dresser",
                ["כוננית ספרים"] = "bookcase",
                ["כיסא נדנדה"] = "rocking chair",
                ["שולחן איפור"] = "dressing table",
                ["מיטת קומותיים"] = "bunk bed",
                ["שידת לילה"] = "nightstand",
                ["כוננית"] = "bookcase",
                ["מזנון"] = "sideboard",
                ["כורסאות"] = "armchair",
                ["כורסא"] = "armchair",
                ["כורסה"] = "armchair",
                ["הדום"] = "ottoman",
                ["פמוט"] = "candle holder",
                ["עץ אגוז"] = "walnut",
                ["אגוז עץ"] = "walnut",
                ["עץ טיק"] = "teak",
                ["טיק עץ"] = "teak",
                ["טראצו"] = "terrazzo",
                ["בוקלה"] = "boucle",
                ["דיקט"] = "plywood",
                ["פשתן"] = "linen",
                ["פנס"] = "lantern",
                ["עור"] = "leather",
                ["טיח"] = "plaster",
            },
            ["hrv_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ratan"] = "rattan",
                ["ratanskog"] = "rattan",
                ["ratanska"] = "rattan",
                ["ratanske"] = "rattan",
                ["ratanski"] = "rattan",
                ["ratansko"] = "rattan",
                ["ratanom"] = "rattan",
                ["ratana"] = "rattan",
                ["ratanu"] = "rattan",
                ["pleten"] = "wicker",
                ["pletena"] = "wicker",
                ["pleteno"] = "wicker",
                ["pleteni"] = "wicker",
                ["furnir"] = "veneer",
                ["brušena koža"] = "suede",
                ["vrč"] = "jug",
                ["stolić za kavu"] = "coffee table",
                ["klupski stolić"] = "coffee table",
                ["klub stolić"] = "coffee table",
                ["stolićima"] = "coffee table",
                ["stolićem"] = "coffee table",
                ["stolića"] = "coffee table",
                ["stoliću"] = "coffee table",
                ["stoliće"] = "coffee table",
                ["stolići"] = "coffee table",
                ["stolić"] = "coffee table",
                ["naslonjačima"] = "armchair",
                ["naslonjača"] = "armchair",
                ["naslonjaču"] = "armchair",
                ["naslonjač"] = "armchair",
                ["foteljama"] = "armchair",
                ["foteljom"] = "armchair",
                ["fotelju"] = "armchair",
                ["fotelje"] = "armchair",
                ["fotelja"] = "armchair",
                ["stolicama"] = "chair",
                ["stolicom"] = "chair",
                ["stolicu"] = "chair",
                ["stolice"] = "chair",
                ["stolici"] = "chair",
                ["stolica"] = "chair",
                ["trosjeda"] = "sofa",
                ["trosjedu"] = "sofa",
                ["trosjed"] = "sofa",
                ["komodama"] = "dresser",
                ["komodom"] = "dresser",
                ["komodu"] = "dresser",
                ["komode"] = "dresser",
                ["komoda"] = "dresser",
                ["stolica za ljuljanje"] = "rocking chair",
                ["ljuljačka stolica"] = "rocking chair",
                ["barska stolica"] = "bar stool",
                ["toaletni stolić"] = "dressing table",
                ["krevet na kat"] = "bunk bed",
                ["svijećnjaci"] = "candle holder",
                ["svijećnjak"] = "candle holder",
                ["orahovina"] = "walnut",
                ["tikovina"] = "teak",
                ["fenjeri"] = "lantern",
                ["fenjer"] = "lantern",
                ["tabure"] = "ottoman",
                ["teraco"] = "terrazzo",
                ["žbuka"] = "plaster",
                ["bukle"] = "boucle",
                ["kožne"] = "leather",
                ["kožna"] = "leather",
                ["kožni"] = "leather",
                ["kožu"] = "leather",
                ["koža"] = "leather",
                ["lanena"] = "linen",
                ["laneni"] = "linen",
                ["orah"] = "walnut",
                ["lan"] = "linen",
            },
            ["nob_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["rotting"] = "rattan",
                ["flettet"] = "wicker",
                ["finér"] = "veneer",
                ["finer"] = "veneer",
                ["semsket skinn"] = "suede",
                ["semsket"] = "suede",
                ["bøk"] = "beech",
                ["salongbordet"] = "coffee table",
                ["salongbord"] = "coffee table",
                ["sofabordet"] = "coffee table",
                ["sofabord"] = "coffee table",
                ["kaffebord"] = "coffee table",
                ["loftstil"]     = "loft",
                ["loft"]         = "loft",
                ["gyngestolen"]  = "rocking chair",
                ["gyngestol"]    = "rocking chair",
                ["kryssfiner"]   = "plywood",
                ["kommoden"]     = "dresser",
                ["kommode"]      = "dresser",
                ["skjenken"]     = "sideboard",
                ["skjenk"]       = "sideboard",
                ["lykter"]       = "lantern",
                ["lykt"]         = "lantern",
                ["skinn"]        = "leather",
                ["puss"]         = "plaster",
                ["lin"]          = "linen",
            },
            ["swe_Latn"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["matbordet"]  = "dining table",
                ["matbord"]    = "dining table",
                ["byrån"]      = "dresser",
                ["byrå"]       = "dresser",
                ["skänken"] = "sideboard",
                ["skänk"] = "sideboard",
                ["lyktor"] = "lantern",
                ["lykta"] = "lantern",
                ["puts"] = "plaster",
            },
            ["ell_Grek"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["τουαλέτα μακιγιάζ"] = "dressing table",
                ["μωσαϊκό δάπεδο"] = "terrazzo",
                ["συρταριέρα"] = "dresser",
                ["βιβλιοθήκη"] = "bookcase",
                ["δερμάτινη"] = "leather",
                ["δερμάτινο"] = "leather",
                ["κουκέτα"] = "bunk bed",
                ["μπουκλέ"] = "boucle",
                ["τικ ξύλο"] = "teak",
                ["δέρμα"] = "leather",
            },
        };

        /// <summary>
        /// Pairs the English value of a matched glossary entry with where the source phrase sat in
        /// the input. Both properties are set only through the constructor and have no setters, so
        /// a Term cannot change after ExtractAndStrip creates it. EnsureTermsPresent reads English
        /// for its presence test and Placement to decide where a missing term goes.
        /// </summary>
        internal sealed class Term
        {
            /// <summary>
            /// ExtractAndStrip only passes values taken from the ByLanguage tables, all of which
            /// are non-empty literals, so English is never empty for Terms built there.
            /// </summary>
            public Term(string english, TermPlacement placement)
            {
                English   = english;
                Placement = placement;
            }

            /// <summary>
            /// AddTerm compares this case-insensitively for deduplication, and EnsureTermsPresent
            /// does the same for its presence test, so values differing only in case count as the
            /// same term.
            /// </summary>
            public string English { get; }
            /// <summary>
            /// Taken from the first occurrence of the first (longest) key that produced this
            /// English value; later keys with the same value do not update it.
            /// </summary>
            public TermPlacement Placement { get; }
        }

        /// <summary>
        /// Tells EnsureTermsPresent where a term missing from the English string should be added.
        /// The value comes from GetPlacement, based on whether any letters surround the source
        /// phrase in the stripped text.
        /// </summary>
        internal enum TermPlacement
        {
            /// <summary>
            /// Given when no letter precedes the match, and to every match in a
            /// ModifierAfterNounLanguages language; such terms are always prepended, in list order.
            /// </summary>
            Front,
            /// <summary>
            /// Given when letters precede the match but none follow it. The term is appended to the
            /// end when the English string has no listed preposition; otherwise it is inserted
            /// before the first preposition together with the Middle terms.
            /// </summary>
            Head,
            /// <summary>
            /// Given when letters lie on both sides of the match. The term is inserted before the
            /// first listed preposition, or prepended after the Front terms when there is no
            /// preposition.
            /// </summary>
            Middle,
        }

        /// <summary>
        /// Codes whose scripts are written without spaces between words. For these, ExtractAndStrip
        /// drops the whole-word lookarounds and uses plain substring search, because surrounding
        /// characters are almost always letters and a bounded match would rarely succeed.
        /// </summary>
        private static readonly HashSet<string> CompactScriptLanguages = new HashSet<string>(StringComparer.Ordinal)
        {
            "jpn_Jpan", "zho_Hans", "zho_Hant", "tha_Thai",
        };

        /// <summary>
        /// For these codes GetPlacement returns Front for every match, whatever its position, so
        /// missing terms are always prepended. Thai appears here and in CompactScriptLanguages, so
        /// its keys are matched as substrings and placed at the front.
        /// </summary>
        private static readonly HashSet<string> ModifierAfterNounLanguages = new HashSet<string>(StringComparer.Ordinal)
        {
            "spa_Latn", "fra_Latn", "ita_Latn", "por_Latn", "ron_Latn",
            "arb_Arab", "heb_Hebr",
            "ind_Latn", "vie_Latn", "tha_Thai", "tgl_Latn",
        };

        /// <summary>
        /// Matches the first whole-word occurrence of any listed preposition in any case. The \b
        /// anchors stop hits inside longer words: "cotton" does not match "on", and "into" matches
        /// neither "in" nor "to". EnsureTermsPresent inserts its inline terms just before this
        /// match.
        /// </summary>
        private static readonly Regex EnglishPrepositionRegex = new Regex(
            @"\b(?:for|with|without|in|on|of|from|made|at|by|near|under|inside|to)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Any single Unicode letter in any script. GetPlacement only asks whether a span contains
        /// at least one; spaces, digits, punctuation and combining marks do not count.
        /// </summary>
        private static readonly Regex LetterRegex = new Regex(@"\p{L}", RegexOptions.CultureInvariant);

        /// <summary>
        /// Characters that count as part of a word for the bounded lookarounds: letters, combining
        /// marks, digits and underscore. Including \p{M} means a key is not treated as ending at a
        /// word boundary when a combining mark, such as a vowel sign in Devanagari, follows it.
        /// </summary>
        private const string WordCharClass = @"[\p{L}\p{M}\p{N}_]";

        /// <summary>
        /// Removes every glossary phrase for the given language from text and returns one Term per
        /// distinct English value found. When text is null or whitespace, or the code has no table,
        /// it returns an empty list and leaves text alone. Otherwise keys are tried longest first;
        /// each match decides its placement from the current working string, and then all its
        /// occurrences are removed. Example for "deu_Latn" with "Nussbaum Tisch aus Buche":
        /// "Nussbaum" comes first, sits at the start (Front), and leaves " Tisch aus Buche";
        /// "Buche" then has letters only before it (Head); text becomes "Tisch aus".
        /// </summary>
        public static System.Collections.Generic.List<Term> ExtractAndStrip(ref string text, string flores)
        {
            // The order is that of first discovery, which follows key length, longest first, and
            // not the order in which phrases appear in the text.
            var found = new System.Collections.Generic.List<Term>();
            // An empty list means both that no term was found and that text was not reassigned.
            if (string.IsNullOrWhiteSpace(text)) return found;
            // The code is looked up ordinally and case-sensitively, so a code differing only in
            // case finds no table. A null code makes Dictionary.TryGetValue throw
            // ArgumentNullException.
            if (!ByLanguage.TryGetValue(flores, out var dict)) return found;

            // Copies the keys into a list so they can be sorted without touching the shared
            // dictionary.
            var keys = new System.Collections.Generic.List<string>(dict.Keys);
            // Sorting longest first lets multi-word phrases win over the words inside them. With
            // "ron_Latn" and "fotoliu de birou negru", the key "fotoliu de birou" is tried before
            // "fotoliu" and "birou" and yields a single office armchair term. Once it is removed,
            // the shorter keys find nothing. List.Sort is not stable, so keys of equal length have
            // no fixed relative order.
            keys.Sort((a, b) => b.Length.CompareTo(a.Length));

            // True for every language not in CompactScriptLanguages, which selects the whole-word
            // regex branch below.
            bool bounded     = !CompactScriptLanguages.Contains(flores);
            // Computed once and passed to GetPlacement for every match; when true, every placement
            // is Front.
            bool modifierPos = ModifierAfterNounLanguages.Contains(flores);

            // All removals are made on this copy. The caller's string is replaced only at the end,
            // and only when at least one key matched.
            string working = text;

            // Each key is considered once. A key that occurs several times yields one Term, placed
            // by its first occurrence, and all of its occurrences are stripped.
            foreach (var key in keys)
            {
                // Assigned in both branches before AddTerm reads it; keys that do not match skip
                // to the next key before reaching AddTerm.
                TermPlacement placement;

                // Bounded matching applies to scripts that separate words with spaces. Compact
                // scripts take the substring branch.
                if (bounded)
                {
                    // The key is escaped, so spaces, hyphens and any regex metacharacters match
                    // literally. The lookbehind and lookahead reject a match with a word character
                    // directly on either side. For "pol_Latn", "tek" does not match inside
                    // "tekstura", and a key preceded by a digit, as in "2Buche", does not match
                    // either.
                    string pattern = @"(?<!" + WordCharClass + ")" + Regex.Escape(key) + @"(?!" + WordCharClass + ")";
                    // Case-insensitive, and only the first occurrence is used, for placement. The
                    // same pattern is rebuilt per key, and the static Regex methods rely on the
                    // library's regex cache.
                    var m = Regex.Match(working, pattern, RegexOptions.IgnoreCase);
                    // No occurrence of this key: nothing is added and working is unchanged.
                    if (!m.Success) continue;

                    // Placement is read from working, which already has longer keys replaced by
                    // spaces. Letters that belonged to an earlier match therefore do not count as
                    // neighbours of this one.
                    placement = GetPlacement(working, m.Index, m.Length, modifierPos);
                    // Every occurrence becomes a single space, which keeps the words on either
                    // side apart. "Tisch aus Buche" becomes "Tisch aus ". Removing the phrase also
                    // stops shorter keys that occur inside it from matching afterward.
                    working = Regex.Replace(working, pattern, " ", RegexOptions.IgnoreCase);
                }
                else
                {
                    // No boundary check at all: the key may sit anywhere inside a run of
                    // characters. This is why the longest-first order matters most here, since a
                    // one-character key would otherwise be taken out of every longer phrase that
                    // contains it.
                    int idx = working.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                    // No occurrence: move on to the next key without adding a term.
                    if (idx < 0) continue;

                    // key.Length is used as the match length, because an ordinal case-insensitive
                    // hit spans as many characters as the key.
                    placement = GetPlacement(working, idx, key.Length, modifierPos);

                    // Each pass searches from the start of the string again and removes without
                    // leaving a space, because these scripts do not separate words. Occurrences
                    // created when removed text joins its neighbours are removed too: key "ab" in
                    // "aabb" leaves "ab" after the first removal and "" after the second. The loop
                    // ends because every removal shortens the string.
                    while ((idx = working.IndexOf(key, StringComparison.OrdinalIgnoreCase)) >= 0)
                        working = working.Remove(idx, key.Length);
                }

                // dict[key] uses the exact key taken from the dictionary, so the lookup cannot
                // fail. Whether or not AddTerm keeps a new Term, the phrase has already been
                // stripped from working.
                AddTerm(found, dict[key], placement);
            }

            // found is non-empty exactly when some key matched, because the first match of any
            // English value is always added. When nothing matched, text stays as passed,
            // untrimmed.
            if (found.Count > 0)
            {
                while (working.Contains("  ")) working = working.Replace("  ", " ");
                // The loop above collapses runs of spaces step by step ("a    b", then "a  b",
                // then "a b"); tabs and newlines are not collapsed. Trim then removes edge
                // whitespace of any kind. If the whole input consisted of glossary phrases the
                // result is empty: "Buche" becomes " " and then "".
                text = working.Trim();
            }

            // Returns the same list whether or not text was changed; the caller can tell from its
            // count.
            return found;
        }

        /// <summary>
        /// Adds a Term unless one with the same English value is already present, compared
        /// case-insensitively. Since keys arrive longest first, the first and longest matching key
        /// fixes the placement for that English value. The scan is linear, which is fine for lists
        /// of a few terms.
        /// </summary>
        private static void AddTerm(System.Collections.Generic.List<Term> terms, string english, TermPlacement placement)
        {
            // A duplicate returns without touching the existing Term, so its earlier placement
            // stands.
            foreach (var t in terms)
                if (string.Equals(t.English, english, StringComparison.OrdinalIgnoreCase))
                    return;
            // Appended at the end, keeping the discovery order that EnsureTermsPresent later
            // follows when it joins terms.
            terms.Add(new Term(english, placement));
        }

        /// <summary>
        /// Classifies a match by whether the stripped text holds any letter before it and any
        /// letter after it. The earlier checks win: no letter before gives Front even if the text
        /// continues, and letters before with none after give Head. For German text, "Buche Tisch"
        /// gives Front, "Tisch aus Buche" gives Head, and "Stuhl aus Buche mit Kissen" gives
        /// Middle.
        /// </summary>
        private static TermPlacement GetPlacement(string text, int index, int length, bool modifierAfterNoun)
        {
            // Position is ignored for these languages: every match is treated as a modifier that
            // belongs in front.
            if (modifierAfterNoun) return TermPlacement.Front;

            // Looks only at what precedes the match. Spaces left by earlier removals, digits and
            // punctuation do not count, so "12 Buche" still gives Front.
            bool hasBefore = LetterRegex.IsMatch(text.Substring(0, index));
            // index + length never exceeds the string length for a real match, so Substring
            // returns the possibly empty tail after it without throwing.
            bool hasAfter  = LetterRegex.IsMatch(text.Substring(index + length));

            // With nothing alphabetic before the match, the phrase opened the text.
            if (!hasBefore) return TermPlacement.Front;
            // Letters before but none after: the phrase closed the text.
            if (!hasAfter)  return TermPlacement.Head;
            // Letters on both sides: the phrase sat inside the text.
            return TermPlacement.Middle;
        }

        /// <summary>
        /// Returns the English string with every term it lacks added, positioned by placement; if
        /// nothing is missing the input is returned unchanged. Missing terms are split into Front
        /// and inline groups. When the string contains a listed preposition, all inline terms go
        /// just before it; otherwise Head terms are appended and Middle terms join the front group.
        /// The front group is prepended last. Example: "armchair" with missing Front "leather" and
        /// Middle "walnut" has no preposition, so the result is "leather walnut armchair".
        /// </summary>
        public static string EnsureTermsPresent(string translated, System.Collections.Generic.List<Term> terms)
        {
            // With no terms the input is returned as passed, even when it is null.
            if (terms == null || terms.Count == 0) return translated;

            // Plain strings to prepend. Later this list also receives Middle terms when no
            // preposition is found.
            var front  = new System.Collections.Generic.List<string>();
            // Terms kept whole, because their Head or Middle placement is needed again below.
            var inline = new System.Collections.Generic.List<Term>();

            // Walks the terms in list order, which is the order they will be joined in.
            foreach (var t in terms)
            {
                // Presence is a case-insensitive substring test, so "Ash wood table" satisfies
                // "ash wood", and "corkboard" would satisfy "cork". A null or empty string counts
                // every term as missing.
                if (string.IsNullOrEmpty(translated) ||
                    translated.IndexOf(t.English, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    // Front terms go straight to the prepend list; Head and Middle terms wait
                    // until the preposition search decides where they go.
                    if (t.Placement == TermPlacement.Front) front.Add(t.English);
                    else                                    inline.Add(t);
                }
            }

            // Every term was already present, so the string comes back unchanged, including any
            // surrounding whitespace.
            if (front.Count == 0 && inline.Count == 0) return translated;

            // Once anything is added the result is built from the trimmed input, so leading and
            // trailing whitespace of the input is dropped. A null input becomes empty.
            var trimmed = translated?.Trim() ?? string.Empty;

            // Skipped when every missing term is Front, so the preposition search runs only when
            // needed.
            if (inline.Count > 0)
            {
                // Match.Empty reports no success, so an empty string goes to the no-preposition
                // branch below.
                var m = trimmed.Length > 0 ? EnglishPrepositionRegex.Match(trimmed) : Match.Empty;
                // A preposition was found: Head and Middle terms are both placed in front of it,
                // so Head is not appended in this case.
                if (m.Success)
                {
                    // Joins all inline terms with single spaces, in list order.
                    string terms_str = string.Join(" ", inline.ConvertAll(t => t.English));
                    // Inserts at the preposition's index, followed by a space. "table with
                    // drawers" with missing Middle "walnut" becomes "table walnut with drawers".
                    // If the preposition starts the string, as in "for kitchen", the terms end up
                    // first: "walnut for kitchen".
                    trimmed = trimmed.Insert(m.Index, terms_str + " ");
                }
                else
                {
                    // With no preposition there is nowhere to put inline terms in the middle, so
                    // they are split by placement.
                    var heads = new System.Collections.Generic.List<string>();
                    // Keeps list order within both the appended heads and the extra front terms.
                    foreach (var t in inline)
                    {
                        // Middle terms join the front list after the original Front terms, so they
                        // are prepended behind those.
                        if (t.Placement == TermPlacement.Head) heads.Add(t.English);
                        else                                    front.Add(t.English);
                    }
                    // Heads are appended after a single space. With an empty string they become
                    // the whole text: "coffee table" with missing Head "beech" gives "coffee table
                    // beech", and "" gives "beech".
                    if (heads.Count > 0)
                        trimmed = trimmed.Length > 0
                            ? trimmed + " " + string.Join(" ", heads)
                            : string.Join(" ", heads);
                }
            }

            // Uses the front list as it is now, including any Middle terms moved there; the terms
            // are joined and placed before the text with one space, or stand alone when the text
            // is empty.
            if (front.Count > 0)
                trimmed = trimmed.Length > 0
                    ? string.Join(" ", front) + " " + trimmed
                    : string.Join(" ", front);

            // Reached only when something was added, so the result always contains every missing
            // term and never has leading or trailing whitespace unless a term itself has it.
            return trimmed;
        }
    }
}
