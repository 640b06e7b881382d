/*
 * Assigns a file to category paths by matching the parts of its name and folder path against a
 * keyword index, then narrowing the result with AI-suggested categories and include/exclude rules.
 * ProcessFile splits the name and path and enriches the name parts, then collects matches through
 * AddMatch into a dictionary keyed by category path. ApplyParentBias then adds the AI categories
 * and flags entries inside or outside their branches, ApplyFlatIncludeExclude runs only when more
 * than one match exists, and FinalMatches drops excluded entries, prunes generic
 * Other/Common/Accessories siblings and falls back when nothing is left. Keyword matches on brand
 * branches are skipped in ProcessFile unless an AI label can be a brand, and AddBrandCategory
 * collects them on its own. patternTokenCache is static and persists across calls, while the other
 * caches live for one call.
 */
using Prinotix.AssetAI;
using static Prinotix.AssetAI.AnalizeFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Classes.Extensions;

namespace Prinotix.Categories.Parser
{
#nullable disable
    public static class Match
    {
        /// <summary>
        /// Segment name that marks a path as a brand branch when it is the first or second segment,
        /// as tested in IsBrandPath.
        /// </summary>
        public const string BRANDS = "Brands";
        public const string SEPARATOR = "\\";
        /// <summary>
        /// Category paths are backslash-separated; SEPARATOR_CHAR is used for splitting and
        /// SEPARATOR for building the descendant prefix in BelongsToParent.
        /// </summary>
        public const char SEPARATOR_CHAR = '\\';
        
        /// <summary>
        /// When true, the matching steps write their decisions to the console; being static, it
        /// affects every call until it is reset.
        /// </summary>
        public static bool debugThisFile;
        /// <summary>
        /// One AI-suggested category: Name is a category path tested with BelongsToParent, Weight
        /// becomes the match priority and is compared with the 15 and 25 thresholds in
        /// ApplyParentBias, and AiCategoryName is the AI label checked by IsCanBeBrand.
        /// </summary>
        public struct MatchCategory
        {
            public string Name { get; private set; } 
            public int Weight { get; private set; }
            public string AiCategoryName { get; }
           

            public MatchCategory(string name, int weight = 100, string aiCatname = "")
            {
                Name = name;
                Weight = weight;
                AiCategoryName = aiCatname;
            }

            public override string ToString()
            {
                return $"{Name} Weight: {Weight}";
            }
        }

        /// <summary>
        /// One candidate category for a file. Keywords grows as more keywords hit the same
        /// category, Priority orders the fallback in FinalMatches with the lowest value first, and
        /// the two rule flags are set by ApplyParentBias and ApplyFlatIncludeExclude and read by
        /// FinalMatches.
        /// </summary>
        public class Info
        {
            public string Filename { get; }
            public string Category { get; }
            public string AiCategory { get; set; } = string.Empty;
            public string[] Keywords { get; set; }
            public int Priority { get; }            
            public bool IsIncludedByRule { get; set; } = false;
            public bool IsExcludedByRule { get; set; } = false;

            public Info(string filename, string category, string keyword, int priority)
                :this(filename, category, string.Empty, keyword, priority)
            {
            }

            public Info(string filename, string category, string aiCategory, string keyword, int priority)
            {
                Category = category;
                AiCategory = aiCategory;
                // Starts with the single keyword that created the entry; AddMatch appends later
                // ones.
                Keywords = new string[] { keyword };
                Priority = priority;
                Filename = filename;
            }

            public override string ToString()
            {
                return $" {Filename} Cat:{Category} Key:{string.Join(", ", Keywords)} Prior:{Priority}";
            }
        }

        /// <summary>
        /// The name and the path are split independently; only the name parts are enriched by
        /// FillNameParts. aiCategories may be null; when it is given, ApplyParentBias removes
        /// blank-named entries from this same list, so the caller's list is changed.
        /// </summary>
        public static List<Info> ProcessFile(
            string fileName,
            string pathNoRoot,
            Parser.Categories categories,
            Dictionary<string, Parser.CategoryIndexEntry> simpleIndex,
            Dictionary<string, List<string>> compoundKeywords, 
            List<MatchCategory> aiCategories=null)
        {
            var nameParts = new List<string>(LexicalHelper.SplitIntoParts(fileName));
            var pathParts = new List<string>(LexicalHelper.SplitIntoParts(pathNoRoot));

            // Sorting fixes the order of the parts, which in turn fixes the joined name that
            // FillNameParts builds from them.
            nameParts.Sort();
            pathParts.Sort();

            // With nothing to match on, an empty list is returned without consulting the AI
            // categories.
            if (nameParts.Count == 0 && pathParts.Count == 0)
            {
                return [];
            }

            FillNameParts(ref nameParts);

            // Both sources are searched in the simple index; duplicates are dropped so that each
            // keyword is looked up once.
            List<string> possibleKeywords = [.. nameParts.Concat(pathParts).Distinct()];
            // Only these keywords later drive the include/exclude rules; a compound key is added
            // even when all of its categories were filtered out as brand paths.
            HashSet<string> foundKeywords = []; // <-- HashSet для ключових слів, знайдених як ключі
            Dictionary<string, Info> matchDict = [];
            // Per-call cache of PatternMatchesFile results; it is case-insensitive, so keywords
            // that differ only in case share one entry.
            Dictionary<string, bool> patternMatchCache = new(StringComparer.OrdinalIgnoreCase); // Кеш для patternMatches

            // Brand branches are admitted only if some AI label passes IsCanBeBrand; with no AI
            // categories they are always filtered out here, and only AddBrandCategory returns
            // them.
            bool aiCategoryNameIsBrand = (aiCategories == null) ? false : aiCategories.Any(cat => IsCanBeBrand(cat.AiCategoryName));

            // --- Phase 1: Збір збігів ---
            foreach (var keyword in possibleKeywords)
            {
                // Each matching keyword adds every category listed for it, except brand paths when
                // brands are not admitted.
                if (simpleIndex.TryGetValue(keyword, out Parser.CategoryIndexEntry entry))
                {
                    foreach (var category in entry.KeywordCategories)
                    {
                        if(aiCategoryNameIsBrand || !IsBrandPath(category))
                        {
                            AddMatch(fileName, category, keyword, matchDict, categories);
                            foundKeywords.Add(keyword);
                        }
                    }
                }
            }

            foreach (var kvp in compoundKeywords)
            {
                string compoundKey = kvp.Key;
                List<string> requiredParts = kvp.Value;
                // Compound parts are looked up in the enriched name parts only, not in the folder
                // parts, so a compound split across the name and a folder does not match.
                bool allPartsFound = requiredParts.All(part => nameParts.Contains(part));
                if (allPartsFound)
                {
                    // CategoryIndex is indexed directly, so every compound key must exist there or
                    // the lookup throws KeyNotFoundException.
                    foreach (var category in categories.CategoryIndex[compoundKey].KeywordCategories) 
                    {
                        if (aiCategoryNameIsBrand || !IsBrandPath(category))
                        {
                            AddMatch(fileName, category, compoundKey, matchDict, categories);
                        }           
                    }
                    foundKeywords.Add(compoundKey);
                }
            }

            // Runs before the flat rules so that entries it flags are skipped there; it also
            // inserts the AI categories themselves into matchDict, which can raise the count above
            // one.
            ApplyParentBias(matchDict, aiCategories, categories, fileName);

            // --- Phase 2: Плоске виключення -> тільки для файлів з декількома категоріями ---
            // Виконується, ЯКЩО знайдено більше одного початкового збігу
            if (matchDict.Count > 1)
            {
                // foundKeywords is passed rather than possibleKeywords, so only keywords that
                // actually hit an index key can include or exclude a category.
                ApplyFlatIncludeExclude(categories, matchDict, nameParts, pathParts, patternMatchCache, foundKeywords);
            }
            else if (debugThisFile)
            {
                Console.WriteLine($"Ignore excluding: only one category");
            }

            // --- Phase 4: Фінальний вихід та FALLBACK ---
            return FinalMatches(fileName, matchDict, aiCategories);
        }


        /// <summary>
        /// Enriches the name parts. It adds the normalized form of each part, a hyphen-free copy of
        /// any normalized part containing '-', the concatenation of the original parts and its
        /// normalized form, and then removes duplicates. The list is replaced by a new one, hence
        /// the ref. Example: sorted parts ["chair", "oak"] give the joined form "chairoak".
        /// </summary>
        static void FillNameParts(ref List<string> nameParts)
        {
            HashSet<string> nameSet = new (nameParts.Select(LexicalHelper.NormalizeDoubleLetters));

            // Joined before anything is appended, so it covers only the parts produced by the
            // split.
            var joinedName = string.Concat(nameParts);
            var normalizedName = LexicalHelper.NormalizeDoubleLetters(joinedName);

            foreach (string name in nameSet)
            {
                nameParts.Add(name);
                if (name.Contains('-'))
                {
                    nameParts.Add(name.Replace("-", string.Empty));
                }
            }

            nameParts.Add(joinedName);
            nameParts.Add(normalizedName);
            nameParts = [.. nameParts.Distinct()];
        }

        /// <summary>
        /// Decides whether a category label may carry brand branches. The default word list is
        /// replaced when brandCategory is given, split on '&amp;' and spaces; for example,
        /// "Furniture &amp; Decor" gives ["Furniture", "Decor"]. The label passes on an exact
        /// entry, on the extension Contains overload with any word, or when
        /// AiComparison.GetLevelsToParents maps it to a level that passes the same Contains test.
        /// </summary>
        public static bool IsCanBeBrand(string categoryClass, string brandCategory = null)
        {
            List<string> brandCategories = new() { "Furniture", "Lighting", "Sanitaryware", "Bed"};

            if (!string.IsNullOrWhiteSpace(brandCategory))
            {
                brandCategories = brandCategory.Split(new char[] { '&', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if (brandCategories.Contains(categoryClass) ||
                brandCategories.Any(cat => categoryClass.Contains(cat, true))) { return true; }

            // Only labels present as keys are checked, and the indexer below is reached only after
            // the key test succeeds.
            var SortedLevels = AiComparison.GetLevelsToParents();
            if (SortedLevels.Keys.ToList().Contains(categoryClass) &&
                SortedLevels[categoryClass].Any(level1 => brandCategories.Any(cat => level1.Contains(cat, true))))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// --- Функція додавання категорії Brands ---
        /// </summary>
        public static List<Info> AddBrandCategory(string fileName, string pathNoRoot, Parser.Categories categories, 
            Dictionary<string, Parser.CategoryIndexEntry> simpleIndex, Dictionary<string, List<string>> compoundKeywords,
            List<MatchCategory> aiCategories)
        {
            // Counterpart of ProcessFile that returns only brand-branch matches; the splitting and
            // enrichment are the same, so the keywords line up.
            List<string> nameParts = new(LexicalHelper.SplitIntoParts(fileName));
            List<string> pathParts = new(LexicalHelper.SplitIntoParts(pathNoRoot));

            nameParts.Sort();
            pathParts.Sort();

            if (nameParts.Count == 0 && pathParts.Count == 0)
            {
                return [];
            }

            FillNameParts(ref nameParts);

            List<string> possibleKeywords = [.. nameParts.Concat(pathParts).Distinct()];
            Dictionary<string, Info> matchDict = [];

            // Takes the first AI category in list order whose label can be a brand; casting to the
            // nullable type lets FirstOrDefault yield null instead of a default struct. Without
            // one there is nothing to return.
            MatchCategory? brandAiCategory = (aiCategories == null) ? null : aiCategories.Where(cat => IsCanBeBrand(cat.AiCategoryName)).Cast<MatchCategory?>().FirstOrDefault();
            if (!brandAiCategory.HasValue)
            {
                return [];
            }

            // --- Phase 1: Збір збігів ---
            foreach (var keyword in possibleKeywords)
            {
                if (simpleIndex.TryGetValue(keyword, out Parser.CategoryIndexEntry entry))
                {
                    foreach (var category in entry.KeywordCategories)
                    {
                        if (IsBrandPath(category))
                        {
                            // Every brand match gets that AI category's Weight as its priority,
                            // instead of the top-level priority that AddMatch would look up.
                            AddMatch(fileName, category, keyword, matchDict, categories, brandAiCategory.Value.Weight);
                        }
                    }
                }
            }

            foreach (var kvp in compoundKeywords)
            {
                string compoundKey = kvp.Key;
                List<string> requiredParts = kvp.Value;
                // As in ProcessFile, all compound parts must be in the name parts, and
                // CategoryIndex must contain the compound key.
                bool allPartsFound = requiredParts.All(part => nameParts.Contains(part));
                if (allPartsFound)
                {
                    foreach (var category in categories.CategoryIndex[compoundKey].KeywordCategories)
                    {
                        if (IsBrandPath(category))
                        {
                            AddMatch(fileName, category, compoundKey, matchDict, categories, brandAiCategory.Value.Weight);
                        }
                    }
                }
            }

            // Returned unfiltered: no parent bias, include/exclude rules or
            // Other/Common/Accessories cleanup apply here.
            return [.. matchDict.Values];
        }

        /// <summary>
        /// --- ApplyParentBias (згідно з вашим кодом) ---
        /// </summary>
        private static void ApplyParentBias(Dictionary<string, Info> matchDict, List<MatchCategory> aiCategories, Parser.Categories categories, string fileName)
        {
            // Does nothing without AI categories or without keyword matches, so the AI categories
            // are added only when at least one keyword matched.
            if(aiCategories == null || aiCategories.Count == 0 || matchDict.Count == 0) { return; }
            // Removes the blank-named entries from the caller's list itself, so the later steps
            // and FinalMatches see the shortened list.
            aiCategories.RemoveAll(p => string.IsNullOrWhiteSpace(p.Name));
            if (aiCategories.Count == 0) { return; }

            foreach (var category in aiCategories) //назви категорій додаємо до матчів з максимальною вагою, щоб їх не відфільтрувати тут
            {
                // Uses the path as its own keyword and the AI Weight as priority; if keywords
                // already matched this path, the entry keeps its earlier priority and only gains
                // the keyword.
                AddMatch(fileName, category.Name, category.Name, matchDict, categories, category.Weight);
                // The key exists here because AddMatch has just added or found it; a later AI
                // category with the same Name overwrites this label.
                matchDict[category.Name].AiCategory = category.AiCategoryName;
            }

            // 1. Кешуємо: хто матчить парента
            var isUnderParent = new Dictionary<Info, (bool, string)>();
            // Each AI entry lies under its own Name, because BelongsToParent holds for a path
            // against itself, so this ends up true whenever the loop runs.
            bool someMatch = false;
            foreach (var p in matchDict.Values)
            {
                // The first AI category in list order whose branch contains the path supplies the
                // label that is remembered for step 4.
                var matched = MatchesAnyParent(p.Category, aiCategories, out string matchedAiCategory);
                isUnderParent[p] = (matched, matchedAiCategory);
                if (!someMatch) { someMatch = matched; }
            }

            // 2. Маркуємо відносини
            foreach (var p in matchDict.Values)
            {
                if (isUnderParent[p].Item1) 
                {
                    // The threshold is tested on any AI category, not on the one that matched this
                    // entry, so a single weight of 15 or more includes every entry under any AI
                    // branch.
                    if (aiCategories.Any(p => (p.Weight >= 15))) // utiComparison відносить файл до батьківської категорії з вагою >15
                    {
                        p.IsIncludedByRule = true;
                        p.IsExcludedByRule = false;
                        
                        if (debugThisFile)
                        {
                            Console.WriteLine($"    -> ParentBias Include: {p} (branch match)");
                        }
                    }
                }
                else if (someMatch) 
                {
                    // Важливо: не зносити гілку брендів взагалі, краще лишати її з нижчим пріоритетом,
                    // але виключати ті гілки, що в орбіту batьків взагалі не входять.
                    if (!IsBrandPath(p.Category) || !BrandBranchMatchesAiBranch(p.Category, aiCategories))
                    {
                        // Out-of-branch entries are excluded, except a brand path whose middle
                        // segment IsCanBeBrand accepts for some AI category Name.
                        p.IsExcludedByRule = true;
                    }
                }
            }

            // 4. Дофільтруємо: приєднуємо результати глибшого Analyse, якщо вони відповідають парентам.
            // ВИКЛЮЧЕННЯ: гілки брендів не зносимо — вони релевантні лише коли ШІ позначив клас як бренд (Weight 25).
            if (aiCategories.Any(p => (p.Weight >= 25)))
            {
                // Якщо жоден результат не відповідає — нічого не прибираємо (null)
                if (!isUnderParent.Values.Any(r => r.Item1)) { return; }

                // In-branch entries take the label of the first AI category containing them, and
                // out-of-branch entries are excluded unless they are kept as related brand
                // branches.
                foreach (var p in matchDict.Values)
                {
                    var isMatch = isUnderParent[p].Item1;
                    var aCatName = isUnderParent[p].Item2;
                    if (isMatch)
                    {
                        // Мета: уточнити категорію ШІ на 3+ рівні, якщо вона є (Weight 35: AI3),
                        // або (Weight 25: AI2)
                        p.AiCategory = aCatName;
                    }
                    else if (IsBrandPath(p.Category) && BrandBranchMatchesAiBranch(p.Category, aiCategories))
                    {
                        // Гілка бренду зі словами oo Class\\...\\Brands — залишаємо (релевантність до бренду)
                        if (debugThisFile)
                        {
                            Console.WriteLine($"    -> ParentBias Keep Brand: {p.Category} (related to parent)");
                        }
                    }
                    else
                    {
                        p.IsExcludedByRule = true;
                        if (debugThisFile)
                        {
                            Console.WriteLine($"    -> ParentBias Exclude: {p} (out of branch)");
                        }
                    }
                }
                return;
            }
            
        }

        /// <summary>
        /// Brand path: "Brands\..." or "Class\Brands\...".
        /// Segments are trimmed and consecutive duplicates collapsed before the check.
        /// </summary>
        static bool IsBrandPath(string path)
        {
            // Example: "Furniture\Brands\Brands\X" normalizes to ["Furniture", "Brands", "X"] and
            // counts as a brand path, while a bare "Brands" has one segment and does not.
            var parts = SplitNorm(path);
            return parts.Length > 1 &&
                (parts[0].Equals(BRANDS, StringComparison.OrdinalIgnoreCase) ||
                 parts[1].Equals(BRANDS, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Splits a category path into trimmed segments, drops empty ones and collapses consecutive
        /// repeats, compared case-insensitively; null gives an empty array.
        /// </summary>
        static string[] SplitNorm(string path)
        {
            var norm = ((path ?? string.Empty)
                .Trim()
                .Trim(SEPARATOR_CHAR)
                .Split([SEPARATOR_CHAR], StringSplitOptions.RemoveEmptyEntries))
                .Select(s => s.Trim())
                .ToList();
            // dedupe consecutive segments
            var dedup = new List<string>();
            foreach (var s in norm)
            {
                // Compares only with the last kept segment, so non-adjacent repeats such as
                // "A\B\A" stay.
                if (dedup.Count == 0 || !s.Equals(dedup[dedup.Count - 1], StringComparison.OrdinalIgnoreCase))
                    dedup.Add(s);
            }
            return dedup.ToArray();
        }

        /// <summary>
        /// --- AddMatch (згідно з вашим кодом) ---
        /// </summary>
        static void AddMatch(string fileName, string category, string keyword, Dictionary<string, Info> matchDictionary, Parser.Categories categories, int score = -1)
        {
            // One entry per category path; the first keyword to reach a path creates the entry and
            // fixes its priority.
            if (!matchDictionary.TryGetValue(category, out Info existingInfo))
            {
                // A negative score means no explicit priority, so the top-level segment's priority
                // from TopLevelPriorities is used, or 999 if it is absent, which puts such
                // categories last in the fallback ordering.
                if (score < 0)
                {
                    if (categories.TopLevelPriorities.TryGetValue(category.Split(SEPARATOR_CHAR)[0], out int priority))
                    {
                        score = priority;
                    } else
                    {
                        score = 999;
                    }
                }

                // The four-argument constructor leaves AiCategory empty; ApplyParentBias sets it
                // afterwards for AI entries.
                Info newInfo = new (fileName, category, keyword, score);

                matchDictionary[category] = newInfo;
            }
            else
            {
                // A repeat hit only appends a new keyword; the priority and the rule flags are
                // left as they are.
                if (!existingInfo.Keywords.Contains(keyword))
                {
                    List<string> keywordsList = new(existingInfo.Keywords) { keyword };
                    existingInfo.Keywords = keywordsList.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the returned list from matchDict by dropping excluded entries and pruning the
        /// generic ones. If nothing survives, the first AI category is returned as a fresh entry;
        /// without AI categories, the entry with the lowest priority value among all matches,
        /// excluded ones included, is returned.
        /// </summary>
        static List<Info> FinalMatches(string fileName, Dictionary<string, Info> matchDict, List<MatchCategory> aiCategories)
        {
            // A null list is treated as empty, so the counts below can be read.
            aiCategories ??= [];

            List<Info> initialMatchDict = [.. matchDict.Values];

            if(initialMatchDict.Count == 0 && aiCategories.Count == 0) { return initialMatchDict; } // Early exit

            List<Info> finalResultList = [.. initialMatchDict.Where(matchInfo => !matchInfo.IsExcludedByRule)];

            // Each pass only removes entries, and a list with fewer than two entries is left
            // alone.
            CleanupOtherIfSiblingsExist(finalResultList, "Other");
            CleanupOtherIfSiblingsExist(finalResultList, "Common");
            CleanupOtherIfSiblingsExist(finalResultList, "Accessories");

            if (finalResultList.Count == 0) // NO MATCHES! 
            {
                if (debugThisFile && aiCategories.Count == 0)
                {
                    Console.WriteLine($"!!! Файл '{fileName}' виключений зі всіх категорій — застосовую fallback.");
                }
                
                if(aiCategories.Count > 0)
                {
                    var firstAiCategory = aiCategories.First();
                    // The AI label fills both the AiCategory and the keyword, and Weight becomes
                    // the priority; only the first AI category is used, even when there are
                    // several.
                    finalResultList.Add(new Info(fileName, firstAiCategory.Name, firstAiCategory.AiCategoryName, firstAiCategory.AiCategoryName, firstAiCategory.Weight));
                    return finalResultList; // Return single AI match directly
                }

                // Orders the unfiltered matches, so an entry excluded by a rule can come back
                // here. Example: priorities 3 and 999 pick the entry with 3; ties keep dictionary
                // enumeration order because OrderBy is stable.
                var fallback = initialMatchDict.OrderBy(matchInfo => matchInfo.Priority).FirstOrDefault();
                if (fallback != null)
                {
                    finalResultList.Add(fallback);

                    CleanupOtherIfSiblingsExist(finalResultList, "Other");
                    CleanupOtherIfSiblingsExist(finalResultList, "Common");
                    CleanupOtherIfSiblingsExist(finalResultList, "Accessories");

                    if (debugThisFile)
                    {
                        Console.WriteLine($"    -> Fallback-матч: {fallback}");
                    }
                }
            }




            if (debugThisFile)
            {
                Console.WriteLine("  Final cats");
                foreach (Info m in finalResultList)
                {
                    Console.WriteLine($"        {m}");
                }
                Console.WriteLine($"--- End Debug: {initialMatchDict.FirstOrDefault()?.Filename} ---");
            }

            return finalResultList;
        }

        /// <summary>
        /// --- Видаляємо Other/Common/Accessories, якщо поряд є сиблінги того ж рівня ---
        /// </summary>
        static void CleanupOtherIfSiblingsExist(List<Info> finalResultList, string lowerCategory)
        {
            // Needs at least two entries, because a generic entry is dropped only in favour of
            // another one.
            if (finalResultList.Count < 2) { return; } // Early exit

            // Matches the generic word only as the last segment: "Decor\Vases\Other" matches,
            // "Decor\Other\Vases" does not.
            var otherMatches = finalResultList.Where(entry => entry.Category.EndsWith("\\" + lowerCategory, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var otherMatch in otherMatches)
            {
                // The prefix before the last occurrence of the generic segment; for
                // "Decor\Vases\Other" it is "Decor\Vases".
                string basePrefix = otherMatch.Category.Substring(0, otherMatch.Category.LastIndexOf("\\" + lowerCategory, StringComparison.OrdinalIgnoreCase));
                // A sibling has the same prefix and the same number of separators, so
                // "Decor\Vases\Glass" (two separators) removes "Decor\Vases\Other", while a deeper
                // "Decor\Vases\Glass\Tall" does not.
                bool siblingExists = finalResultList.Any(entry =>
                    entry.Category != otherMatch.Category &&
                    entry.Category.StartsWith(basePrefix.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase) &&
                    entry.Category.Count(c => c == '\\') == otherMatch.Category.Count(c => c == '\\'));
                if (siblingExists)
                {
                    // Iterating the copied otherMatches lets entries be removed from the list
                    // inside the loop; a removed generic entry no longer counts as a sibling for
                    // the later ones.
                    finalResultList.Remove(otherMatch);
                }
            }
        }

        #region Фаза 2: Плоске виключення з БІЗНЕС-ПРАВИЛАМИ

        /// <summary>
        /// --- ApplyFlatIncludeExclude (згідно з вашим кодом + CACHE) ---
        /// </summary>
        private static void ApplyFlatIncludeExclude(Parser.Categories categories, Dictionary<string, Info> matchDict, List<string> nameParts, List<string> pathParts, Dictionary<string, bool> patternMatchCache, HashSet<string> possibleKeywords)
        {
            // For each entry not yet flagged, an include is tried first, and an exclude is tried
            // only if no include fired; only the keywords in the passed set are considered.
            var index = categories.CategoryIndex;

            foreach (var result in matchDict.Values)
            {
                // Entries already flagged by ApplyParentBias keep that decision.
                if (result.IsIncludedByRule || result.IsExcludedByRule) { continue; }
                string categoryPath = result.Category;

                // 1. Перевіряємо Inclusions (INCLUDE - НАЙВИЩИЙ ПРІОРИТЕТ)

                // 2. Перевіряємо Exclusions (Only if not Included)

                HashSet<string> resolveCatKeywords = Parser.GetResolved(categoryPath, categories.CategoryKeywords).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var keyword in possibleKeywords)
                {
                    // A category's own resolved keywords never include or exclude it, so the
                    // keyword that produced the match cannot also remove it.
                    if (resolveCatKeywords.Contains(keyword))
                    {
                        continue;
                    }

                    // An include applies when the keyword's index entry names this exact category
                    // path and PatternMatchesFile finds the keyword in the file's parts; the first
                    // such keyword wins.
                    if (index.TryGetValue(keyword, out var entry) && entry.IncludeCategories.Count > 0 && entry.IncludeCategories.Contains(categoryPath))
                    {
                        if (PatternMatchesFile(keyword, nameParts, pathParts, patternMatchCache))
                        {
                            result.IsIncludedByRule = true;
                            result.IsExcludedByRule = false; // ⬅️ Examples: Can be included as Shelf, excluded as Industrial
                            if (debugThisFile) { Console.WriteLine($"    -> Mark Included: {result} by keyword: {keyword}"); }
                            break;
                        }
                    }
                }

                if (result.IsIncludedByRule == false)
                {
                    foreach (var keyword in possibleKeywords)
                    {
                        if (resolveCatKeywords.Contains(keyword)) // Також перевіряємо
                        {
                            continue;
                        }

                        if (index.TryGetValue(keyword, out var exclEntry) && exclEntry.ExcludeCategories.Count > 0)
                        {
                            if (!keyword.Contains('-'))
                            {
                                // If keyword is atomic, but part of a compound exists, we skip it

                                if (result.Keywords.Any(kw => kw.Contains('-') && (kw.Contains("-" + keyword) || kw.Contains(keyword + "-"))))
                                {
                                    // Example: when the entry holds the keyword "coffee-table",
                                    // the atomic keyword "table" may not exclude it, because it is
                                    // part of the compound that matched.
                                    continue;
                                }
                            }


                            // An exclusion needs the exact category path in the keyword's
                            // ExcludeCategories plus a pattern match; one such keyword is enough.
                            if (exclEntry.ExcludeCategories.Contains(categoryPath))
                            {
                                if (PatternMatchesFile(keyword, nameParts, pathParts, patternMatchCache))
                                {
                                    result.IsExcludedByRule = true;
                                    if (debugThisFile) { Console.WriteLine($"    -> Mark Excluded: {result} by keyword: {keyword}"); }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Shared Helpers (з кешингом для оптимізації)

        /// <summary>
        /// Shared by all calls: for each atomic keyword it holds the parts that LexicalHelper
        /// matched to it earlier, so later files with the same part skip the deeper comparison. It
        /// only grows.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> patternTokenCache = new();

        /// <summary>
        /// Tells whether a keyword is present among the name or path parts; every result, false
        /// ones included, is stored in the per-call localCache.
        /// </summary>
        private static bool PatternMatchesFile(string keyword, List<string> nameParts, List<string> pathParts, Dictionary<string, bool> localCache)
        {
            if (keyword == null) { return false; }
            if (localCache.TryGetValue(keyword, out bool result))
            {
                return result;
            }

            // Обробка компаундів
            if (keyword.Contains('-'))
            {
                // A compound keyword needs each hyphen-separated piece among the name or path
                // parts, in any order; for example, "coffee-table" needs both "coffee" and
                // "table".
                var requiredParts = keyword.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                bool allFound = requiredParts.All(part =>
                    nameParts.Contains(part) ||
                    pathParts.Contains(part));
                localCache[keyword] = allFound;
                return allFound;
            }

            // Отримуємо множину токенів шаблону (ОДИН раз для кожного ключа!)
            if (!patternTokenCache.TryGetValue(keyword, out var patternSet))
            {
                // Starts empty and is filled only by successful deep matches below.
                patternSet = new HashSet<string>();
                patternTokenCache[keyword] = patternSet;
            }

            // Швидка перевірка — чи вже є хоч одне співпадіння по токенах
            if (
                patternSet.Overlaps(nameParts) ||
                patternSet.Overlaps(pathParts)
            )
            {
                localCache[keyword] = true;
                return true;
            }

            // Глибоке співставлення з MatchesAny (може враховувати fuzzy, synonym, stem)
            var tempSet = new HashSet<string>();
            foreach (var part in nameParts.Concat(pathParts))
            {
                tempSet.Clear();
                tempSet.Add(part);
                // Exact equality is checked first; otherwise LexicalHelper.MatchesAny decides, and
                // it gets a one-element set so that the matching part is known and can be
                // remembered.
                if (part == keyword || LexicalHelper.MatchesAny(tempSet, keyword))
                {
                    patternSet.Add(part); // Перетворюємо у швидкий фільтр на майбутнє!
                    localCache[keyword] = true;
                    return true;
                }
            }

            // A negative result is cached only for this call, so a later file can still match the
            // keyword.
            localCache[keyword] = false;
            return false;
        }
        /// <summary>
        /// Returns on the first AI category in list order whose Name contains the path and passes
        /// out that category's label; the label is null when none matches.
        /// </summary>
        private static bool MatchesAnyParent(string categoryPath, List<MatchCategory> aiCategories, out string matchedAiCategory)
        {
            matchedAiCategory = null;
            foreach (MatchCategory cat in aiCategories)
            {
                if (BelongsToParent(categoryPath, cat.Name))
                {
                    matchedAiCategory = cat.AiCategoryName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both paths are normalized first, so leading or trailing separators and spaces do not
        /// change the result.
        /// </summary>
        internal static bool BelongsToParent(string categoryPath, string parentPath)
        {
            categoryPath = NormPath(categoryPath);
            parentPath = NormPath(parentPath);
            var topLevel = categoryPath.Split(SEPARATOR_CHAR)[0];

            // Example: the parent "Furniture" matches "Furniture\Sofa\Corner" on the top segment
            // alone.
            if (!parentPath.Contains(SEPARATOR_CHAR))
            {
                // top-level: match if this top-level equals the parent
                return topLevel.Equals(parentPath, StringComparison.OrdinalIgnoreCase);
            }

            // Full category path: match when category equals parent or is a
            // strict descendant of it. Requires a segment boundary so that e.g.
            // parent "Sofa" never matches "Sofa & Chair Kit"
            return categoryPath.Equals(parentPath, StringComparison.OrdinalIgnoreCase) ||
                   categoryPath.StartsWith(parentPath + SEPARATOR, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Trims outer whitespace and separators, so paths compare the same way as in ProcessFile.
        /// </summary>
        internal static string NormPath(string s)
        {
            return (s ?? string.Empty).Trim().Trim(SEPARATOR_CHAR);
        }

        /// <summary>
        /// True when any middle segment of the brand path can be a brand
        /// for any of the AI categories.
        /// </summary>
        private static bool BrandBranchMatchesAiBranch(string brandPath, List<MatchCategory> aiCategories)
        {
            // Paths with fewer than three segments have no middle segments and never match.
            var brandSections = BrandSections(brandPath);
            if (brandSections.Length == 0) { return false; }

            // Each middle segment is used as IsCanBeBrand's word list against the AI category
            // Name, in place of the default words.
            return aiCategories.Any(p =>
                brandSections.Any(b => IsCanBeBrand(p.Name, b)));
        }

        /// <summary>
        /// The middle-segments (if any).
        /// </summary>
        internal static string[] BrandSections(string brandPath)
        {
            var parts = SplitNorm(brandPath);
            // Example: "Brands\Lighting\X" gives ["Lighting"], and "Furniture\Brands\X" gives
            // ["Brands"].
            return parts.Length > 2
                ? parts.Skip(1).Take(parts.Length - 2).ToArray()
                : Array.Empty<string>();
        }


        #endregion
    }
}
