/*
 * Prunes and rescores AI-predicted categories for an analyzed file, then uses the survivors to
 * filter the file's material and style data. RemoveDoubtCategories is the main pass. It adds
 * missing level-1 parents, applies amplifier bonuses, and lifts level-2 object categories by their
 * parents' scores. It then drops weak level-2 entries and resolves exclusive groups, single-class
 * rules and competing group pairs. RemoveDoubtMaterials and UpdateStyles filter material and style
 * entries against the category list. Static tables such as _amplifierList, _doubtList,
 * _doubtPairs, _singleClassList and _levelToParents drive every rule. CategoryData instances are
 * shared by reference, so a score raised through one list shows up in all of them.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Extensions;
using Prinotix.Classes.Extensions;
using Prinotix.Manager;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Thumbnail;
using static Prinotix.AssetAI.AnalizeFiles.AiComparison;
using static Prinotix.AssetAI.Database;
using static Prinotix.AssetAI.Native;
using static Prinotix.AssetAI.CategoryLoader;

namespace Prinotix.AssetAI
{
    public partial class AnalizeFiles
    {
        public static partial class AiComparison
        {
            /// <summary>
            /// Mutates the list in place; the ref lets callers see the same list afterwards. The
            /// file argument is only touched on the no-level-2 exit and inside ApplySingleCategory.
            /// </summary>
            public static void RemoveDoubtCategories(ref List<CategoryData> categories, AnalyzeData file)
            {
                // Maps a level-2 category name to the names of its level-1 parents; it is used
                // here only to add placeholder parents.
                var parentMapping = GetLevelsToParents();
                // Snapshot of the level-2 object entries taken before any additions. Later
                // removals from categories do not shrink it, but score changes are visible because
                // it holds the same instances.
                var levels2 = categories
                        .Where(c => c.Level == 2 && c.AssetType == AssetType.Objects)
                        .ToList();

                foreach (var child in levels2)
                {
                    if (parentMapping.TryGetValue(child.AiCategoryName, out var parentNames))
                    {
                        foreach (var level1Name in parentNames)
                        {
                            // A missing parent is added with score 0. It exists so amplifier rules
                            // below can reach it; unless its score is raised, the finally block
                            // drops it again.
                            if (categories.All(c => c.AiCategoryName != level1Name))
                            {
                                categories.Add(new CategoryData(level1Name, 0.0f, 1, AssetType.Objects));
                            }
                        }
                    }
                }

                // If either spelling is present, a second level-2 entry under the first spelling
                // is added with the same score. It is not in levels2, so it skips the parent boost
                // and the weak-level-2 trim below.
                var level2Name = "Furniture for Children";
                var childrenFurnitureCategory = categories.FirstOrDefault(c =>
                        c.AiCategoryName == level2Name || c.AiCategoryName == "Children Furniture");

                if (childrenFurnitureCategory != null)
                {
                    categories.Add(new CategoryData(level2Name, childrenFurnitureCategory.Score, 2, AssetType.Objects));
                }

                // The finally block runs on every exit, including both early returns, so
                // zero-score entries never leave this method.
                try
                {
                    // Walks by index over the list as it stands after the placeholder additions,
                    // so level-1 placeholders can be amplified too.
                    for (int i = 0; i < categories.Count; i++)
                    {
                        var category = categories[i];

                        if (category.AssetType != AssetType.Objects ||
                                !_amplifierList.TryGetValue(category.AiCategoryName, out var amplifierData))
                        {
                            continue;
                        }

                        // Other categories whose names match any amplified name ignoring case,
                        // strongest first; only the top one feeds the bonus.
                        var bestFitted = categories
                                .Where(c => c.AiCategoryName != category.AiCategoryName &&
                                    amplifierData.AmplifiedCategories.Any(a => c.AiCategoryName.Equals(a,
                                       StringComparison.OrdinalIgnoreCase)))
                                .OrderByDescending(c => c.Score)
                                .ToList();

                        if (bestFitted.Count == 0)
                        {
                            continue;
                        }

                        // Any listed higher category being present (exact-case name match) cancels
                        // the amplification for this category.
                        if (amplifierData.HigherCategories.Length > 0)
                        {
                            bool hasHigher = true;

                            foreach (var higherCategory in amplifierData.HigherCategories)
                            {
                                if (categories.Any(c => c.AiCategoryName == higherCategory))
                                {
                                    hasHigher = false;
                                    break;
                                }
                            }

                            if (!hasHigher)
                            {
                                continue;
                            }
                        }

                        // Example: best fitted score 0.4 with multiplier 0.5 raises this category
                        // by 0.2.
                        category.Score += bestFitted.First().Score * amplifierData.Multiplier;
                        categories[i] = category;
                    }

                    // Includes the zero-score placeholders; unless amplified, the zero checks
                    // below skip them as boost sources.
                    var childrenAll = categories.Where(c => c.Level == 1).ToList();

                    // With no level-2 object categories, nothing useful remains. Categories and
                    // the file's material data are both emptied.
                    if (!levels2.Any())
                    {
                        categories.Clear();
                        file.AiMaterialData.Clear();
                        return;
                    }

                    // LEVEL 1 UPDATE TO MATCH FOUND LEVEL 2 CATEGORY.
                    // keeps count which level 1 got which child scores
                    var categoryMatchMap = new Dictionary<string, List<CategoryData>>(StringComparer.OrdinalIgnoreCase);

                    // Per-child path: each eligible level-2 category takes a boost from its single
                    // strongest present parent.
                    if (!UseIncreaseLogic)
                    {
                        foreach (var level2 in levels2)
                        {
                            // A level-2 entry qualifies only if its score is at least 0.025, its
                            // parser entry allows increasing, and it has known parents.
                            if (level2.Score < 0.025f ||
                                    !GetParserCategory(level2.AiCategoryName, true).Increase ||
                                    !_levelToParents.TryGetValue(level2.AiCategoryName, out var levels1Names))
                            {
                                continue;
                            }

                            var bestLevel1 = childrenAll
                                    .Where(c => levels1Names.Contains(c.AiCategoryName))
                                    .OrderByDescending(c => c.Score)
                                    .FirstOrDefault();

                            if (bestLevel1 == null || bestLevel1.Score == 0)
                            {
                                continue;
                            }

                            // Example: level-2 at 0.1 with best parent at 0.4 becomes 0.1 + 0.4 ×
                            // 0.75 = 0.4. The map records which parent supplied it.
                            level2.Score += bestLevel1.Score * 0.75f;

                            if (!categoryMatchMap.ContainsKey(bestLevel1.AiCategoryName))
                            {
                                categoryMatchMap.Add(bestLevel1.AiCategoryName, new List<CategoryData> { level2 });
                            }
                            else
                            {
                                categoryMatchMap[bestLevel1.AiCategoryName].Add(level2);
                            }
                        }
                    }

                    // Per-parent path: a level-2 under several present parents is boosted only by
                    // the first parent visited in list order, but it is recorded under every such
                    // parent.
                    if (UseIncreaseLogic)
                    {
                        foreach (var level1 in childrenAll)
                        {
                            var thisLevelSubs = GetChildCategoriesL2(level1.AiCategoryName);

                            foreach (var level2 in levels2)
                            {
                                if (level2.Score < 0.025f || level1.Score <= 0 ||
                                        !thisLevelSubs.Contains(level2.AiCategoryName, StringComparer.OrdinalIgnoreCase))
                                {
                                    continue;
                                }

                                if (!categoryMatchMap.Values.Any(c => c.Contains(level2)))
                                {
                                    level2.Score += level1.Score * 0.75f;
                                }

                                if (!categoryMatchMap.ContainsKey(level1.AiCategoryName))
                                {
                                    categoryMatchMap.Add(level1.AiCategoryName, new List<CategoryData> { level2 });
                                }
                                else
                                {
                                    categoryMatchMap[level1.AiCategoryName].Add(level2);
                                }
                            }
                        }
                    }

                    // The trim below needs at least one parent entry, which also guarantees
                    // First() and Max() have input.
                    if (categoryMatchMap.Count > 0)
                    {
                        // ensure all child categories have at least some points, just to make sure at least somewhat
                        // sane results
                        foreach (var l2Category in levels2)
                        {
                            // Parents not yet in the map get an entry holding just this level-2.
                            // The 0.03 bonus is added at most once, because after the first entry
                            // the category is already contained in a list.
                            if (l2Category.Score < 0.025f ||
                                    !_levelToParents.TryGetValue(l2Category.AiCategoryName, out var parentNames))
                            {
                                continue;
                            }

                            foreach (var parentName in parentNames)
                            {
                                if (!categoryMatchMap.ContainsKey(parentName))
                                {
                                    if (!categoryMatchMap.Values.Any(c => c.Contains(l2Category)))
                                    {
                                        l2Category.Score += 0.03f;
                                    }

                                    categoryMatchMap.Add(parentName, new List<CategoryData> { l2Category });
                                }
                            }
                        }

                        // Picks the parent whose list holds the single highest-scoring level-2
                        // category.
                        var bestKvp = categoryMatchMap
                                .OrderByDescending(kvp => kvp.Value.Max(l2 => l2.Score))
                                .First();

                        string bestLevel1Key = bestKvp.Key;
                        List<CategoryData> bestLevel2List = categoryMatchMap[bestLevel1Key];

                        // Only weak outsiders go: a level-2 object outside the winning list is
                        // removed at 0.04 but kept at 0.06.
                        categories.RemoveAll(c =>
                                levels2.Contains(c) &&
                                !bestLevel2List.Contains(c) && c.Score < 0.05 && c.AssetType == AssetType.Objects);
                    }

                    // fiercly remove specific doubtful categories everywhere....
                    HashSet<string> categoriesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // Every remaining rule compares categories against each other, so a lone
                    // category skips them.
                    if (categories.Count > 1)
                    {
                        // fiercly remove specific categories
                        RemoveOtherCategories(categories);

                        // Returning here still runs the finally block.
                        if (categories.Count < 2)
                        {
                            return;
                        }

                        // Each list is a group of names that should not appear together. Only the
                        // highest-scoring member survives, and on equal scores the earliest in
                        // list order wins.
                        foreach (var list in _doubtList)
                        {
                            List<CategoryData> doubts = categories
                                    .Where(c => list.Contains(c.AiCategoryName, StringComparer.OrdinalIgnoreCase))
                                    .ToList();

                            if (doubts.Count < 2)
                            {
                                continue;
                            }

                            var maxDoubts = doubts.OrderByDescending(c => c.Score).First();

                            foreach (var doubt in doubts)
                            {
                                if (doubt.AiCategoryName != maxDoubts.AiCategoryName)
                                {
                                    // Removal is by name, so every entry with that name goes,
                                    // whatever its level.
                                    categoriesToRemove.Add(doubt.AiCategoryName);
                                }
                            }
                        }

                        // Applied before ApplySingleCategory so the single-class rule sees the
                        // pruned list.
                        if (categoriesToRemove.Any())
                        {
                            categories.RemoveAll(c => categoriesToRemove.Contains(c.AiCategoryName));
                            categoriesToRemove.Clear();
                        }

                        // remove "multiple candidates" this means we compare two lists ( coupled categories )
                        // and comparisn them fifferenly
                        ApplySingleCategory(categories, file);

                        // Each pair holds two competing name groups; the group with the weaker
                        // grouped score is removed whole.
                        foreach (var pair in _doubtPairs)
                        {
                            List<CategoryData> leftDoubts = categories
                                    .Where(c => pair.Item1.Contains(c.AiCategoryName, StringComparer.OrdinalIgnoreCase))
                                    .ToList();

                            if (!leftDoubts.Any())
                            {
                                continue;
                            }

                            List<CategoryData> rightDoubts = categories
                                    .Where(c => pair.Item2.Contains(c.AiCategoryName, StringComparer.OrdinalIgnoreCase))
                                    .ToList();

                            if (!rightDoubts.Any())
                            {
                                continue;
                            }

                            // Grouped scores sum members sharing a parent folder; see
                            // GetGroupedScoreScore.
                            float leftSum = GetGroupedScoreScore(leftDoubts);
                            float rightSum = GetGroupedScoreScore(rightDoubts);

                            if (leftSum > rightSum)
                            {
                                foreach (var itm in rightDoubts)
                                {
                                    categoriesToRemove.Add(itm.AiCategoryName);
                                }
                            }
                            else if (rightSum > leftSum)
                            {
                                foreach (var itm in leftDoubts)
                                {
                                    categoriesToRemove.Add(itm.AiCategoryName);
                                }
                            }
                            else
                            {
                                // On a tie, only the single lowest-scoring entry across both
                                // groups is dropped, not a whole group.
                                var record = leftDoubts.Concat(rightDoubts).ToList()
                                        .OrderBy(c => c.Score).First();

                                categoriesToRemove.Add(record.AiCategoryName);
                            }
                        }

                        if (categoriesToRemove.Any())
                        {
                            categories.RemoveAll(c => categoriesToRemove.Contains(c.AiCategoryName));
                            categoriesToRemove.Clear();
                        }
                    }

                    if (categoriesToRemove.Any())
                    {
                        categories.RemoveAll(c => categoriesToRemove.Contains(c.AiCategoryName));
                        categoriesToRemove.Clear();
                    }
                }
                finally
                {
                    // Removes the unraised placeholder parents and any other category whose score
                    // is exactly zero.
                    categories.RemoveAll(c => c.Score == 0);
                }
            }

            /// <summary>
            /// Drops a material from the file when every relevant level-1 category blacklists it.
            /// </summary>
            public static void RemoveDoubtMaterials(List<CategoryData> categories, List<AiData> fileAiMaterialData)
            {
                // Level-1 entries of any asset type count here, not just objects.
                var level1Categories = categories
                        .Where(c => c.Level == 1 && c.Score > THRESHOLD_MATERIALS)
                        .ToList();

                // Keeps only categories within 25% of the strongest. Example: with a max of 0.8
                // the cut is 0.2, so a 0.15 category no longer protects any material.
                if (level1Categories.Count > 1)
                {
                    var max = level1Categories.Max(c => c.Score);
                    var threshold = max * 0.25f;

                    level1Categories = level1Categories.Where(c => c.Score >= threshold).ToList();
                }

                List<string> materialsToRemove = [];

                foreach (var material in fileAiMaterialData)
                {
                    // All() is true on an empty sequence, so when no level-1 category passes the
                    // threshold every material is removed.
                    if (level1Categories.All(category =>
                                IsMaterialBlacklisted(category.AiCategoryName, material.AiCategory)))
                    {
                        materialsToRemove.Add(material.AiCategory);
                    }
                }

                if (materialsToRemove.Any())
                {
                    // Removal matches by name, so duplicate entries of a removed material all go.
                    fileAiMaterialData.RemoveAll(c => materialsToRemove.Contains(c.AiCategory));
                }
            }

            private static void ApplySingleCategory1(List<CategoryData> categories, AnalyzeData file)
            {
                foreach (var singleCategory in _singleClassList)
                {
                    if (!categories.Any(c => c.AssetType == AssetType.Objects && singleCategory.Equals(c)))
                    {
                        continue;
                    }

                    int takeCount = singleCategory.UseBestScore ? 1 : 2;

                    var topCategories = categories
                            .Where(c => c.Level == 2 && c.AssetType == AssetType.Objects)
                            .OrderByDescending(c => c.Score)
                            .Take(takeCount)
                            .ToList();

                    if (topCategories.Count < 1)
                    {
                        return;
                    }

                    if (topCategories.Count > 1)
                    {
                        topCategories.RemoveAll(c => !_singleClassList.Any(cat => cat.Equals(c)));
                    }

                    if (topCategories.Count > 0)
                    {
                        var bestSingleCategory = topCategories.First();

                        if (_singleClassList.Any(cat => cat.Equals(bestSingleCategory)))
                        {
                            categories.RemoveAll(c => c.Level == 2 &&
                                c.AssetType == AssetType.Objects &&
                                !bestSingleCategory.Equals(c));
                        }
                    }
                }
            }

            /// <summary>
            /// Runs on the level-2 object categories that survived earlier pruning. When a
            /// single-class category sits in the top two, all other level-2 objects are removed
            /// except those the rule lets stay.
            /// </summary>
            private static void ApplySingleCategory(List<CategoryData> categories, AnalyzeData file)
            {
                // Evaluate the categories what have survived.
                var survivors = categories
                        .Where(c => c.Level == 2 && c.AssetType == AssetType.Objects)
                        .OrderByDescending(c => c.Score)
                        .ToList();

                // Needs at least two level-2 object candidates; otherwise nothing is compared.
                if (survivors.Count < 2)
                {
                    return;
                }

                // Take only the Top 2 candidates
                var top2 = survivors.Take(2).ToList();

                // Check if either of the top 2 belongs to the SingleClassList
                var bestSingleInTop2 = top2.FirstOrDefault(cat =>
                        _singleClassList.Any(single => single.Equals(cat)));

                // Only the top two scores are considered; a single-class category ranked third or
                // lower has no effect.
                if (bestSingleInTop2 == null)
                {
                    return; // No single-class category in the top 2, do nothing for the rest of the method
                }

                // Get the rules for the specific category we found
                var bestRule = _singleClassList.First(single => single.Equals(bestSingleInTop2));

                // Ensure the winner survives & determine if the second candidate gets a grace pass
                var categoriesToKeep = new List<CategoryData> { bestSingleInTop2 };

                // With UseBestScore, a single-class winner in first place stands alone. If it is
                // second, the first-placed category stays as well.
                if (bestRule.UseBestScore)
                {
                    if (!top2[0].Equals(bestSingleInTop2))
                    {
                        categoriesToKeep.Add(top2[0]);
                    }
                }
                else
                {
                    // Without UseBestScore, a first-placed winner keeps its runner-up only above
                    // 0.25. Example: 0.6 and 0.3 both stay; 0.6 and 0.2 leave only the winner. A
                    // second-placed winner always keeps the first.
                    if (top2[0].Equals(bestSingleInTop2))
                    {
                        if (top2.Count > 1 && top2[1].Score > 0.25)
                        {
                            categoriesToKeep.Add(top2[1]);
                        }
                    }
                    else
                    {
                        categoriesToKeep.Add(top2[0]);
                    }
                }

                // Commit the removal of the loser
                categories.RemoveAll(c => c.Level == 2 &&
                    c.AssetType == AssetType.Objects &&
                    !categoriesToKeep.Any(keep =>
                    keep.Equals(c)));
            }

            /// <summary>
            /// Adds each match's score to every parent folder it lists and returns the largest
            /// folder total. Example: A 0.3 under X and B 0.2 under X and Y give X 0.5 and Y 0.2,
            /// so the result is 0.5.
            /// </summary>
            private static float GetGroupedScoreScore(List<CategoryData> matches)
            {
                // If there are no matches, return a score of 0 instead of crashing
                if (matches.Count == 0)
                {
                    return 0f;
                }

                // If there is only 1 match, just return its score immediately!
                if (matches.Count == 1)
                {
                    // A single match returns its own score without a parser lookup, so it never
                    // hits the missing-parent exception.
                    return matches[0].Score;
                }

                // Default comparer, so parent names differing only in case are summed separately.
                var parentScores = new Dictionary<string, float>();

                foreach (var match in matches)
                {
                    var category = GetParserCategory(match.AiCategoryName, true);

                    // With two or more matches, a category without parent folders stops the whole
                    // pass with an exception.
                    if (category == null || category.Categories.Length == 0)
                    {
                        throw new InvalidOperationException($"Category '{match.AiCategoryName}' has no parent folders");
                    }

                    foreach (var parent in category.Categories)
                    {
                        if (parentScores.ContainsKey(parent))
                        {
                            parentScores[parent] += match.Score;
                        }
                        else
                        {
                            parentScores[parent] = match.Score;
                        }
                    }
                }

                return parentScores.Values.Max();
            }

            /// <summary>
            /// Only object categories scoring at least 0.06 count as evidence. A style naming
            /// neither furniture nor light is checked against both furniture and light keywords.
            /// </summary>
            private static bool ShouldShowStyle(string aiStyleCategory, List<CategoryData> objectCats)
            {
                // Deferred query; it is re-run by each Any() below over the same object list.
                var validObjectCategories = objectCats
                        .Where(c => c.Score >= 0.06f)
                        .Select(cat => cat.AiCategoryName);

                bool isFurnitureStyle = aiStyleCategory.Contains("furniture", true);
                bool isLightStyle = aiStyleCategory.Contains("light", true) || aiStyleCategory.Contains("lamp", true);

                if (!isFurnitureStyle && !isLightStyle)
                {
                    isFurnitureStyle = isLightStyle = true;
                }

                // Keywords are matched with string.Contains on the category name. A furniture
                // match wins at once; otherwise a light match is needed, and only when the style
                // is a light style.
                if (isFurnitureStyle && validObjectCategories.Any(cat => FurnitureKeywords.Any(cat.Contains)))
                {
                    return true;
                }

                if (isLightStyle)
                {
                    return validObjectCategories.Any(cat => LightKeywords.Any(cat.Contains));
                }

                return false;
            }

            /// <summary>
            /// Filters style entries against the level-2 object categories, prunes doubtful styles,
            /// then copies the survivors into the file's style data.
            /// </summary>
            public static void UpdateStyles(List<CategoryData> categories, AnalyzeData file)
            {
                // Deferred query over categories. Losers are collected first and removed after the
                // loop, so the list is never changed while this query enumerates it.
                var rawStyles = categories.Where(c => c.AssetType == AssetType.Styles);
                var objectCategories = categories.Where(c => c.Level == 2 && c.AssetType == AssetType.Objects).ToList();
                var removeCategories = new List<CategoryData>();

                // 2. Filter styles instead of objects
                foreach (var style in rawStyles)
                {
                    if (!ShouldShowStyle(style.AiCategoryName, objectCategories))
                    {
                        removeCategories.Add(style);
                    }
                }

                // Removal matches by Equals against the collected style instances.
                categories.RemoveAll(style => removeCategories.Contains(style));
                // Passed by ref, so the loop below reads whatever list RemoveDoubtStyles leaves in
                // categories.
                RemoveDoubtStyles(ref categories);

                foreach (var value in categories.Where(c => c.AssetType == AssetType.Styles))
                {
                    // Appends to the file's style data without clearing it first; the category
                    // name fills both name fields.
                    file.AiStylesData.Add(new AiData(value.AiCategoryName, value.AiCategoryName, value.Score));
                }
            }
        }
    }
}
