using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Prinotix.Categories.Parser
{
    /// <summary>
    /// Parses category definition JSON into keyword lists and a keyword index. It keeps a static
    /// cache, so parses must not run at the same time.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// A private cache to store the results of name resolution. It's cleared at the start of each parse operation.
        /// </summary>
        private static readonly Dictionary<string, List<string>> resolvedKeywordsCache = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private static class JsonRules
        {
            public static string Priority => "_priority";
            public static string Include => "include";
            public static string Exclude => "exclude";
            public static string ExcludeTop => "_exclude";
            public static string Rules => "_rules";
        }
        /// <summary>
        /// Represents the top-level structure of a category definition file, containing all parsed rules and definitions.
        /// </summary>
        public class Categories
        {
            public Dictionary<string, List<string>> CategoryKeywords { get; internal set; } = new();

            public Dictionary<string, string> CategoryColors { get; internal set; } = new(); // ADDED: To store colors from the category file.

            /// <summary>
            /// Local table of icons path for the categories (same logic of CategoryColors).
            /// </summary>
            public Dictionary<string, string> CategoryIcons { get; internal set; } = new();

            /// <summary>
            /// NEW: Stores the '_priority' scores for each top-level category.
            /// Populated during parsing and used during matching.
            /// </summary>
            public Dictionary<string, int> TopLevelPriorities { get; } = new();

            /// <summary>
            /// NEW: An index to hold the fully resolved rules for each subcategory.
            /// This is built AFTER all inheritance and subtraction logic is complete.
            /// </summary>
            public Dictionary<string, CategoryIndexEntry> CategoryIndex { get; private set; }

            internal Dictionary<string, List<string>> ExclusionRules { get; } = new();
            internal Dictionary<string, List<string>> TreeReferences { get; } = new();
            internal Dictionary<string, CategoryRule> Rules { get; } = new();

            /// <summary>
            /// Keywords that are never excluded through a category path reference, per category.
            /// </summary>
            private static readonly Dictionary<string, HashSet<string>> PerCategoryExclusions = new(StringComparer.OrdinalIgnoreCase)
            {
                { "common", new(StringComparer.OrdinalIgnoreCase) { "light", "van" } }
            };

            /// <summary>
            /// Builds the fast-lookup index from the parsed and resolved category data.
            /// This must only be called AFTER all inheritance and subtraction logic is finished.
            /// </summary>
            internal void BuildCategoryIndex()
            {
                // 1. First, build flat, resolved rule sets from the Rules dictionary.
                var flatIncludePatternsByCategory = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
                var flatExcludePatternsByCategory = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
                BuildFlatRulePatterns(flatIncludePatternsByCategory, flatExcludePatternsByCategory);

                // 2. Create the index.
                var index = new Dictionary<string, CategoryIndexEntry>();

                // 3. Process all resolved keywords first.
                foreach (var categoryRule in CategoryKeywords)
                {
                    var categoryPath = categoryRule.Key;
                    var resolvedKeywords = categoryRule.Value;

                    foreach (var keyword in resolvedKeywords)
                    {
                        // The index uses the default ordinal comparer, so keywords differing only
                        // in case get separate entries.
                        if (!index.TryGetValue(keyword, out var entry))
                        {
                            index[keyword] = entry = new CategoryIndexEntry();
                        }
                        // A category can appear twice for one keyword when its list holds the same
                        // word in two spellings differing by case.
                        entry.KeywordCategories.Add(categoryPath);
                    }
                }

                // 4. Index the exclusion patterns of each category.
                foreach (var rule in flatExcludePatternsByCategory)
                {
                    var categoryPath = rule.Key;
                    var excludePatterns = rule.Value;

                    foreach (var pattern in excludePatterns)
                    {
                        if (!index.TryGetValue(pattern, out var entry))
                        {
                            index[pattern] = entry = new CategoryIndexEntry();
                        }
                        entry.ExcludeCategories.Add(categoryPath);
                    }
                }

                // 5. Index the inclusion patterns of each category.
                foreach (var rule in flatIncludePatternsByCategory)
                {
                    var categoryPath = rule.Key;
                    var includePatterns = rule.Value;

                    foreach (var pattern in includePatterns)
                    {
                        if (!index.TryGetValue(pattern, out var entry))
                        {
                            index[pattern] = entry = new CategoryIndexEntry();
                        }
                        entry.IncludeCategories.Add(categoryPath);
                    }
                }

                CategoryIndex = index;
            }

            /// <summary>
            /// Populates the flat pattern hash sets by resolving rule definitions.
            /// No rule inheritance or indexing here.
            /// </summary>
            private void BuildFlatRulePatterns(Dictionary<string, HashSet<string>> flatIncludePatternsByCategory, Dictionary<string, HashSet<string>> flatExcludePatternsByCategory)
            {
                bool IsExcluded(string category, string keyword)
                {
                    // A path category uses its own entry in PerCategoryExclusions when one exists;
                    // otherwise the "common" set applies, so "light" and "van" are kept out of
                    // every path-based exclusion that has no entry of its own.
                    if ((category.Contains('\\') && PerCategoryExclusions.TryGetValue(category, out var exclusions)) || PerCategoryExclusions.TryGetValue("common", out exclusions))
                    {
                        if (exclusions.Contains(keyword))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                var categoryKeywordsKeys = CategoryKeywords.Keys.ToList();

                var sourceInclusionMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var ruleKey in Rules.Keys)
                {
                    // Appending a single backslash makes the prefix test match whole path segments
                    // only, so rule key "Car" covers "Car" and "Car\Seats" but not "Cargo".
                    var fix = ruleKey.TrimEnd('\\') + '\\';
                    // A rule applies to its own category and to every descendant path. A key with
                    // no matching category gets an empty target list, and its patterns then reach
                    // no category.
                    sourceInclusionMap[ruleKey] = categoryKeywordsKeys.Where(catPath => catPath.Equals(ruleKey, StringComparison.OrdinalIgnoreCase) || catPath.StartsWith(fix, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                var sourceExclusionMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var topKey in ExclusionRules.Keys)
                {
                    var fix = topKey.TrimEnd('\\') + '\\';
                    // Same segment-aware matching as the rule map, here used for "_exclude" lists
                    // attached to categories.
                    sourceExclusionMap[topKey] = categoryKeywordsKeys.Where(catPath => catPath.Equals(topKey, StringComparison.OrdinalIgnoreCase) || catPath.StartsWith(fix, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                var finalIncludePatterns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                var finalExcludePatterns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                var finalTopExcludePatterns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

                foreach (var ruleDef in Rules)
                {
                    var ruleKey = ruleDef.Key;
                    var ruleValue = ruleDef.Value;

                    // Each include item becomes keywords: a path expands to every keyword under
                    // it, and a plain word expands to itself plus its dash-less forms. Sorting
                    // gives stable output order only; the sets built later ignore order.
                    var resolvedIncludes = ruleValue.Include.SelectMany(pat => GetResolved(pat, CategoryKeywords)).Distinct().ToList();
                    resolvedIncludes.Sort();
                    finalIncludePatterns[ruleKey] = resolvedIncludes;

                    var resolvedExcludes = new List<string>();
                    foreach (var excludeItem in ruleValue.Exclude)
                    {
                        var resolvedKeywords = GetResolved(excludeItem, CategoryKeywords);
                        // GetResolved never returns null in the shown code, so this guard only
                        // protects against a future change.
                        if (resolvedKeywords == null) continue;
                        var hasPath = excludeItem.Contains('\\');

                        foreach (var resolved in resolvedKeywords)
                        {
                            // Only path references are filtered through IsExcluded; a plain
                            // keyword written directly in an exclude list is always kept, even if
                            // it is "light" or "van".
                            if (hasPath && IsExcluded(excludeItem, resolved)) continue;
                            if (!resolvedExcludes.Contains(resolved))
                            {
                                resolvedExcludes.Add(resolved);
                            }
                        }
                    }

                    resolvedExcludes.Sort();
                    finalExcludePatterns[ruleKey] = resolvedExcludes;
                }

                // "_exclude" lists write into their own map, so a category key used in both places
                // keeps the rule's excludes as well as the "_exclude" result.
                foreach (var ruleDef in ExclusionRules)
                {
                    var topKey = ruleDef.Key;
                    var resolvedExcludes = new List<string>();

                    foreach (var excludeItem in ruleDef.Value)
                    {
                        var resolvedKeywords = GetResolved(excludeItem, CategoryKeywords);
                        if (resolvedKeywords == null) continue;
                        var hasPath = excludeItem.Contains('\\');

                        foreach (var resolved in resolvedKeywords)
                        {
                            if (hasPath && IsExcluded(excludeItem, resolved)) continue;
                            if (!resolvedExcludes.Contains(resolved))
                            {
                                resolvedExcludes.Add(resolved);
                            }
                        }
                    }

                    resolvedExcludes.Sort();
                    finalTopExcludePatterns[topKey] = resolvedExcludes;
                }

                foreach (var sourceRuleKey in Rules.Keys)
                {
                    var targetCategories = sourceInclusionMap[sourceRuleKey];
                    var includePatterns = finalIncludePatterns[sourceRuleKey];
                    var excludePatterns = finalExcludePatterns[sourceRuleKey];

                    foreach (var targetCategory in targetCategories)
                    {
                        // Empty pattern lists add no entry, so a category without rules is absent
                        // from the flat maps, not present with an empty set.
                        if (includePatterns.Count > 0)
                        {
                            if (!flatIncludePatternsByCategory.TryGetValue(targetCategory, out var patterns))
                            {
                                flatIncludePatternsByCategory[targetCategory] = patterns = new(StringComparer.OrdinalIgnoreCase);
                            }
                            foreach (var pattern in includePatterns)
                            {
                                patterns.Add(pattern);
                            }
                        }

                        if (excludePatterns.Count > 0)
                        {
                            if (!flatExcludePatternsByCategory.TryGetValue(targetCategory, out var patterns))
                            {
                                flatExcludePatternsByCategory[targetCategory] = patterns = new(StringComparer.OrdinalIgnoreCase);
                            }
                            foreach (var pattern in excludePatterns)
                            {
                                patterns.Add(pattern);
                            }
                        }
                    }
                }

                // Runs after the rule loop; the sets are unions, so the order only affects nothing
                // but allocation.
                foreach (var sourceTopKey in ExclusionRules.Keys)
                {
                    var targetCategories = sourceExclusionMap[sourceTopKey];
                    var excludePatterns = finalTopExcludePatterns[sourceTopKey];

                    foreach (var targetCategory in targetCategories)
                    {
                        if (!flatExcludePatternsByCategory.TryGetValue(targetCategory, out var patterns))
                        {
                            flatExcludePatternsByCategory[targetCategory] = patterns = new(StringComparer.OrdinalIgnoreCase);
                        }

                        foreach (var pattern in excludePatterns)
                        {
                            patterns.Add(pattern);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a category definition JSON string into a structured Categories object.
        /// </summary>
        public static Categories ParseCategoryJson(string json)
        {
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });

            // The cache is static and shared by every call; clearing it here stops paths resolved
            // against a previous file from leaking into this one. Concurrent parses would share
            // and clear the same cache.
            resolvedKeywordsCache.Clear();

            var categories = new Categories();

            if (document.RootElement.ValueKind == JsonValueKind.Object)
            {
                var categoryReferences = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                // Order matters: categories and references are collected first, then same-level
                // references are expanded to a fixed point, then TREE: subtrees are copied. Tree
                // copies therefore see keywords already inherited through references, but
                // references never see categories created by tree copies.
                ProcessJsonObject(document.RootElement, string.Empty, categories, categoryReferences);
                ExpandCategoryReferences(categories, categoryReferences);
                ExpandTreeReferences(categories);

                // The root "_rules" object was already read by ProcessJsonObject with prefix
                // handling; this pass reads it again and replaces Include and Exclude with the raw
                // trimmed items for every root rule present, keeping entries created elsewhere.
                if (document.RootElement.TryGetProperty(JsonRules.Rules, out var rulesNode) && rulesNode.ValueKind == JsonValueKind.Object)
                {
                    foreach (var rule in rulesNode.EnumerateObject())
                    {
                        // The trailing backslash is dropped so "A\B\" and "A\B" address the same
                        // rule.
                        var key = rule.Name.TrimEnd('\\');
                        if (!categories.Rules.ContainsKey(key))
                        {
                            categories.Rules[key] = new CategoryRule();
                        }

                        if (rule.Value.ValueKind == JsonValueKind.Object)
                        {
                            if (rule.Value.TryGetProperty(JsonRules.Exclude, out var excludeProperty))
                            {
                                categories.Rules[key].Exclude = GetFilterItems(excludeProperty);
                            }

                            if (rule.Value.TryGetProperty(JsonRules.Include, out var includeProperty))
                            {
                                categories.Rules[key].Include = GetFilterItems(includeProperty);
                            }
                        }
                    }
                }

                // Must run last: the index reads the final CategoryKeywords and Rules, and any
                // later change to them is not reflected in CategoryIndex.
                categories.BuildCategoryIndex();
            }
            else
            {
                // Only an object root can hold categories; arrays or scalars are rejected instead
                // of yielding an empty result.
                throw new JsonException("JSON root element is not an object.");
            }
            return categories;
        }

        /// <summary>
        /// Recursively resolves a category path or keyword into a flat list of final keywords.
        /// </summary>
        public static IEnumerable<string> GetResolved(string item, Dictionary<string, List<string>> categoryKeywords)
        {
            // Plain words are returned without touching the cache and without checking that they
            // exist, so an unknown word still becomes a pattern.
            if (!item.Contains('\\'))
            {
                if (item.Contains('-'))
                {
                    // Example: "x-ray" yields "x-ray" and "xray", plus the double-letter
                    // normalised form of "xray" when it differs.
                    var noDash = item.Replace("-", string.Empty);
                    var normalized = LexicalHelper.NormalizeDoubleLetters(noDash);

                    return normalized != noDash
                        ? new List<string> { item, normalized, noDash }
                        : new List<string> { item, noDash };
                }

                return new List<string> { item };
            }

            // Paths are cached case-insensitively; the cached list is returned directly, so
            // callers must not modify it.
            if (resolvedKeywordsCache.TryGetValue(item, out var resolved))
            {
                return resolved;
            }

            // An unknown path resolves to an empty list, which is cached too, so it is looked up
            // once per parse.
            resolved = ResolveItemToKeywords(item, categoryKeywords) ?? new List<string>();
            resolved = resolved.Distinct().ToList();
            resolvedKeywordsCache[item] = resolved;

            return resolved;
        }

        /// <summary>
        /// Attempts to resolve a single category path or keyword into one or more leaf keywords.
        /// </summary>
        private static List<string> ResolveItemToKeywords(string categoryOrKeyword, Dictionary<string, List<string>> categoryKeywords)
        {
            var resolved = new List<string>();
            bool hasPath = categoryOrKeyword.Contains('\\');

            if (hasPath)
            {
                categoryOrKeyword = categoryOrKeyword.TrimEnd('\\');
            }

            // The argument is already trimmed when it contains a backslash, so the inner TrimEnd
            // only affects plain words.
            var matchingCategoryKeys = categoryKeywords.Keys.Where(key =>
            key.Equals(categoryOrKeyword, StringComparison.OrdinalIgnoreCase) ||
            key.StartsWith(categoryOrKeyword.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase));

            if (matchingCategoryKeys.Any())
            {
                foreach (var matchedKey in matchingCategoryKeys)
                {
                    if (categoryKeywords.TryGetValue(matchedKey, out var keywordsList))
                    {
                        resolved.AddRange(keywordsList);
                    }
                }
            }
            else if (!hasPath)
            {
                resolved.Add(categoryOrKeyword);

                if (categoryOrKeyword.Contains('-'))
                {
                    var noDash = categoryOrKeyword.Replace("-", string.Empty);
                    resolved.Add(noDash);

                    var normalized = LexicalHelper.NormalizeDoubleLetters(noDash);
                    if (normalized != noDash)
                    {
                        resolved.Add(normalized);
                    }
                }
            }

            if (resolved.Count > 0)
            {
                return resolved.Distinct().ToList();
            }

            // Names containing '_' are treated as intentional non-categories and produce no
            // console note.
            if (!categoryOrKeyword.Contains('_'))
            {
                Console.WriteLine($"! Not Category: {categoryOrKeyword}");
            }


            // Callers in this file reach this only through GetResolved, which turns null into an
            // empty list.
            return null;
        }

        /// <summary>
        /// Recursively traverses the JSON DOM to build the categories structure.
        /// </summary>
        private static void ProcessJsonObject(JsonElement element, string prefix, Categories categories, Dictionary<string, List<string>> categoryReferences)
        {
            // Arrays and scalars at this level carry no categories; only objects are walked.
            if (element.ValueKind != JsonValueKind.Object) return;

            // --- 1. Parse the '_rules' dictionary first. This must happen for ALL objects. ---
            if (element.TryGetProperty(JsonRules.Rules, out var rulesElement) && rulesElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var ruleProp in rulesElement.EnumerateObject())
                {
                    // Rule keys are trimmed, and blank keys are ignored so an empty name cannot
                    // create a rule for the whole prefix.
                    var ruleKey = ruleProp.Name.Trim();
                    if (string.IsNullOrWhiteSpace(ruleKey)) continue;

                    var includes = new List<string>();
                    var excludes = new List<string>();

                    if (ruleProp.Value.ValueKind == JsonValueKind.Object)
                    {
                        if (ruleProp.Value.TryGetProperty(JsonRules.Include, out var incProp) && incProp.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in incProp.EnumerateArray())
                            {
                                if (item.ValueKind == JsonValueKind.String)
                                {
                                    var val = item.GetString()?.Trim();
                                    if (string.IsNullOrWhiteSpace(val)) continue;

                                    var processed = val.TrimEnd('\\');

                                    // Process inclusion keys
                                    if (val.StartsWith("\\"))
                                    {
                                        // Process inclusion keys: \nameplate\ => tmpPrefix_PcChassisThird_nameplate
                                        processed = prefix + processed;
                                    }
                                    else if (val.EndsWith("\\"))
                                    {
                                        // Process inclusion keys: bentley\nameplate\ => bentley\nameplate
                                        processed = val;
                                    }

                                    // Duplicates are removed case-insensitively while first
                                    // spelling and order are kept.
                                    if (!includes.Contains(processed, StringComparer.OrdinalIgnoreCase))
                                        includes.Add(processed);
                                }
                            }
                        }
                        if (ruleProp.Value.TryGetProperty(JsonRules.Exclude, out var exclProp) && exclProp.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in exclProp.EnumerateArray())
                            {
                                if (item.ValueKind == JsonValueKind.String)
                                {
                                    var val = item.GetString()?.Trim();
                                    if (string.IsNullOrWhiteSpace(val)) continue;

                                    var processed = val.TrimEnd('\\');

                                    // Process exclusion keys
                                    if (val.StartsWith("\\"))
                                    {
                                        // Process exclusion keys  : \nameplate\ => tmpPrefix_PcChassisThird_nameplate
                                        processed = prefix + processed;
                                    }
                                    else if (val.EndsWith("\\"))
                                    {
                                        // Process exclusion keys: bentley\nameplate\ => bentley\nameplate
                                        processed = val;
                                    }

                                    if (!excludes.Contains(processed, StringComparer.OrdinalIgnoreCase))
                                        excludes.Add(processed);
                                }
                            }
                        }

                        string targetKeyword = ruleKey.TrimEnd('\\');

                        // If the rule key starts with '\', prefix it.
                        if (ruleKey.StartsWith("\\"))
                        {
                            targetKeyword = prefix + targetKeyword;
                        }
                        else if (ruleKey.EndsWith("\\"))
                        {
                            targetKeyword = ruleKey.TrimEnd('\\');
                        }

                        if (!categories.Rules.TryGetValue(targetKeyword, out var categoryRule))
                        {
                            categoryRule = new CategoryRule();
                            categories.Rules[targetKeyword] = categoryRule;
                        }

                        // Empty lists do not overwrite a rule; a later object with the same key
                        // replaces the whole list instead of merging.
                        if (includes.Count > 0)
                        {
                            categoryRule.Include = includes;
                        }

                        if (excludes.Count > 0)
                        {
                            categoryRule.Exclude = excludes;
                        }
                    }
                }
            }

            // --- 2. Iterate over all properties to find categories and handle other rules. ---
            foreach (var property in element.EnumerateObject())
            {
                var propertyName = property.Name;
                // Keys starting with "//" or "#" act as comments, and reserved keys are settings
                // of the parent, so none of them become categories.
                if (propertyName.StartsWith("//") ||
                    propertyName.StartsWith("#") ||
                    propertyName == JsonRules.Priority ||
                    propertyName == JsonRules.Exclude ||
                    propertyName == JsonRules.Include ||
                    propertyName == JsonRules.ExcludeTop ||
                    propertyName == JsonRules.Rules)
                {
                    continue;
                }

                // Category paths join object names with backslashes: "Car" containing "Seats"
                // gives "Car\Seats".
                var currentKeyword = string.IsNullOrWhiteSpace(prefix) ? propertyName : $"{prefix}\\{propertyName}";

                // NEW: If we are at the top level (no prefix), store its parsed priority.
                if (string.IsNullOrWhiteSpace(prefix))
                {
                    var topLevelKey = propertyName;
                    // Top-level categories without a numeric "_priority" get 999. GetInt32 throws
                    // for a number that is not a whole 32-bit value.
                    int priority = 999; // Default for categories without a priority

                    if (property.Value.ValueKind == JsonValueKind.Object)
                    {
                        if (property.Value.TryGetProperty(JsonRules.Priority, out var priorityElement) && priorityElement.ValueKind == JsonValueKind.Number)
                        {
                            priority = priorityElement.GetInt32();
                        }
                    }
                    categories.TopLevelPriorities[topLevelKey] = priority;
                }

                // Parse exclusion rules nested inside the top-level category
                if (property.Value.ValueKind == JsonValueKind.Object)
                {
                    // "_exclude" is read on any object, not only top-level ones, and an empty list
                    // adds no rule.
                    if (property.Value.TryGetProperty(JsonRules.ExcludeTop, out var exclusionListElement))
                    {
                        var items = GetFilterItems(exclusionListElement);
                        if (items != null && items.Count > 0)
                        {
                            categories.ExclusionRules[currentKeyword] = items;
                        }
                    }
                }

                if (property.Value.ValueKind == JsonValueKind.Object)
                {
                    // An object with "Items" is a leaf category and is not walked further, so
                    // nested objects beside "Items" are ignored.
                    if (property.Value.TryGetProperty("Items", out var itemsElement))
                    {
                        // This object is a CATEGORY because it has an "Items" property.
                        // Extract the Color if it exists.
                        if (property.Value.TryGetProperty("Color", out var colorElement) && colorElement.ValueKind == JsonValueKind.String)
                        {
                            var colorHex = colorElement.GetString();
                            if (!string.IsNullOrWhiteSpace(colorHex))
                            {
                                // Store it in the categories object, not the rules object.
                                // This creates a separate, global color map.
                                categories.CategoryColors[currentKeyword] = colorHex;
                            }
                        }

                        // Extract the Icon, similar to how color was extracted
                        if (property.Value.TryGetProperty("Icon", out var iconElement) && iconElement.ValueKind == JsonValueKind.String)
                        {
                            var iconPath = iconElement.GetString();
                            if (!string.IsNullOrWhiteSpace(iconPath))
                            {
                                categories.CategoryIcons[currentKeyword] = iconPath;
                            }
                        }

                        // A non-array "Items" still marks the object as a category for colour and
                        // icon, but contributes no keywords.
                        if (itemsElement.ValueKind == JsonValueKind.Array)
                        {
                            var directKeywords = new List<string>();
                            var pathReferences = new List<string>();
                            FillReferences(itemsElement, currentKeyword, pathReferences, directKeywords);

                            // The same path can appear more than once in the file; keywords then
                            // accumulate instead of replacing each other.
                            if (categories.CategoryKeywords.TryGetValue(currentKeyword, out var existingKeywords))
                            {
                                existingKeywords.AddRange(directKeywords);
                                categories.CategoryKeywords[currentKeyword] = existingKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                            }
                            else
                            {
                                categories.CategoryKeywords[currentKeyword] = directKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                            }

                            if (pathReferences.Count > 0)
                            {
                                if (categoryReferences.TryGetValue(currentKeyword, out var existingPathRefs))
                                {
                                    existingPathRefs.AddRange(pathReferences);
                                    categoryReferences[currentKeyword] = existingPathRefs.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                                }
                                else
                                {
                                    categoryReferences[currentKeyword] = pathReferences.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                                }
                            }
                        }
                    }
                    else
                    {
                        // This object is an INTERMEDIATE node because it lacks the "Items" property.
                        // NOW we recurse deeper to find the categories nested inside.
                        ProcessJsonObject(property.Value, currentKeyword, categories, categoryReferences);
                    }
                }
                else if (property.Value.ValueKind == JsonValueKind.Array)
                {
                    var directKeywords = new List<string>();
                    var pathReferences = new List<string>();
                    FillReferences(property.Value, currentKeyword, pathReferences, directKeywords);

                    if (categories.CategoryKeywords.TryGetValue(currentKeyword, out var existingKeywords))
                    {
                        existingKeywords.AddRange(directKeywords);
                        categories.CategoryKeywords[currentKeyword] = existingKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    }
                    else
                    {
                        categories.CategoryKeywords[currentKeyword] = directKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    }

                    if (pathReferences.Count > 0)
                    {
                        if (categoryReferences.TryGetValue(currentKeyword, out var existingPathRefs))
                        {
                            existingPathRefs.AddRange(pathReferences);
                            categoryReferences[currentKeyword] = existingPathRefs.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        }
                        else
                        {
                            categoryReferences[currentKeyword] = pathReferences.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        }
                    }
                }
            }

            void FillReferences(JsonElement property, string categoryPath, List<string> pathReferences, List<string> directKeywords)
            {
                // This element is an array of strings and represents a category's contents.
                foreach (var item in property.EnumerateArray())
                {
                    if (item.ValueKind == JsonValueKind.String)
                    {
                        var keywordOrPath = item.GetString()?.Trim();
                        if (string.IsNullOrWhiteSpace(keywordOrPath)) continue;

                        // Check for TREE: prefix first.
                        if (keywordOrPath.StartsWith("TREE:", StringComparison.OrdinalIgnoreCase))
                        {
                            // This is a tree reference.
                            var treePath = keywordOrPath.Substring("TREE:".Length).TrimEnd('\\');
                            // A TREE: target needs at least one backslash; single-segment names
                            // are silently dropped.
                            if (!string.IsNullOrEmpty(treePath) && treePath.Contains('\\'))
                            {
                                // Add to the TreeReferences dictionary instead of categoryReferences.
                                // It's keyed off the current category that is containing this reference.
                                if (!categories.TreeReferences.TryGetValue(categoryPath, out var treeList))
                                {
                                    treeList = categories.TreeReferences[categoryPath] = new List<string>();
                                }
                                treeList.Add(treePath);
                            }
                        }
                        else if (keywordOrPath.Contains('\\'))
                        {
                            // This is a category reference, add to the same-level reference list.
                            pathReferences.Add(keywordOrPath);
                        }
                        else
                        {
                            // This is a direct keyword.
                            directKeywords.Add(keywordOrPath.ToLowerInvariant());

                            if (keywordOrPath.Contains('-'))
                            {
                                var noDash = keywordOrPath.Replace("-", string.Empty);
                                directKeywords.Add(noDash);

                                var normalized = LexicalHelper.NormalizeDoubleLetters(noDash);
                                if (normalized != noDash)
                                {
                                    directKeywords.Add(normalized);
                                }
                            }
                        }
                    }
                }

                // Sorting here only orders this call's list; Distinct later keeps that order.
                directKeywords.Sort();
            }
        }

        /// <summary>
        /// Copies whole subtrees named by TREE: items under the referencing category, rebasing each
        /// descendant path onto it.
        /// </summary>
        private static void ExpandTreeReferences(Categories categories)
        {
            // Iterate through each category that contains a tree reference, e.g., "CarElements_Seats" -> ["Seats"]
            foreach (var referencePair in categories.TreeReferences)
            {
                var sourceCategory = referencePair.Key; // e.g., "CarElements_Seats"

                // Matches are taken from the current CategoryKeywords, so a category created by an
                // earlier tree copy can itself be copied by a later reference.
                foreach (var treeReference in referencePair.Value.Distinct())
                {
                    // 2. Find all categories in the entire parsed file that START WITH this tree reference path.
                    //    e.g., For "Seats", find "Seats", "Seats\Springs", "Seats\Material", etc.
                    var matchingSourceDescendants = categories.CategoryKeywords
                        .Where(kvp2 => kvp2.Key.Equals(treeReference, StringComparison.OrdinalIgnoreCase) || kvp2.Key.StartsWith(treeReference.TrimEnd('\\') + '\\', StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    foreach (var descendant in matchingSourceDescendants)
                    {
                        // descendant.Key = "Seats\Springs", descendant.Value = ["spring", "coil"]

                        // 3. Create the new categorization rule by rebasing the descendant's path.
                        //    We only want the part of the path AFTER the common ancestor.
                        //    e.g., For "Seats\Springs", the relative path is "Springs"
                        var relativePath = descendant.Key.Substring(treeReference.Length).TrimStart('\\');

                        //    The new tag will be "CarElements_Seats" + "\" + "Springs" = "CarElements_Seats\Springs"
                        //    If the relative path is empty (e.g., for the parent "Seats" itself), the new tag is just "CarElements_Seats".
                        var newCategoryKey = string.IsNullOrEmpty(relativePath)
                            ? sourceCategory
                            : $"{sourceCategory}\\{relativePath}";

                        //    Assign the SOURCE KEYWORDS of the descendant to our NEW, dynamically created category key.
                        if (!categories.CategoryKeywords.TryGetValue(newCategoryKey, out var targetKeywords))
                        {
                            // New tree-derived categories get keywords but no colour, icon or
                            // priority.
                            targetKeywords = new List<string>();
                        }
                        targetKeywords.AddRange(descendant.Value);

                        // Update the dictionary with the new category and its inherited keywords.
                        categories.CategoryKeywords[newCategoryKey] = targetKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Propagates keywords between categories that are linked via references until no new keywords can be found. This is crucial for complex, nested, or circular references.
        /// </summary>
        private static void ExpandCategoryReferences(Categories categories, Dictionary<string, List<string>> categoryReferences)
        {
            if (categoryReferences == null || categoryReferences.Count == 0) return;

            // A single-pass expansion is not enough because a1 can link to a2, which might also expand to a3.
            // A fixed-point iteration is required to find all indirect inheritances.

            // To facilitate lookups, we'll work with a temporary dictionary that has case-insensitive keys.
            var resolvedKeywords = categories.CategoryKeywords.ToDictionary(
                kvp => kvp.Key,
                kvp => new List<string>(kvp.Value),
                StringComparer.OrdinalIgnoreCase);

            bool keywordsChangedInThisPass;
            // Each pass can lengthen reference chains by at least one step, so chains longer than
            // about ten links may be left partly expanded.
            int safetyBreak = 0; // Max passes to prevent potential infinite loops from malformed data.

            do
            {
                keywordsChangedInThisPass = false;
                safetyBreak++;
                Console.WriteLine($"--- Starting Reference Expansion Pass {safetyBreak} ---");

                foreach (var kvp in categoryReferences)
                {
                    var sourceCategoryKeyword = kvp.Key;
                    var referencePaths = kvp.Value;

                    var keywordsToInherit = new List<string>();
                    foreach (var referencePath in referencePaths)
                    {
                        // The reference path must match the start of the key.
                        // This prevents 'Spring_Hook' from being used to resolve a reference to 'Spring'.
                        var matchingKeys = resolvedKeywords.Keys
                            .Where(k => k.Equals(referencePath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase) ||
                                        (k.StartsWith(referencePath.TrimEnd('\\') + '\\', StringComparison.OrdinalIgnoreCase)))
                            .ToList();

                        if (matchingKeys.Any())
                        {
                            foreach (var matchingKey in matchingKeys)
                            {
                                // Add keywords from all matching descendant categories.
                                if (resolvedKeywords.TryGetValue(matchingKey, out var descendantKeywords) && descendantKeywords != null)
                                {
                                    keywordsToInherit.AddRange(descendantKeywords);
                                }
                            }
                        }
                    }

                    if (keywordsToInherit.Count > 0)
                    {
                        // A reference may point from a path that has no keyword list yet; it is
                        // created here.
                        if (!resolvedKeywords.TryGetValue(sourceCategoryKeyword, out var currentKeywords))
                        {
                            currentKeywords = new List<string>();
                            resolvedKeywords[sourceCategoryKeyword] = currentKeywords;
                        }

                        var oldCount = currentKeywords.Count;
                        currentKeywords.AddRange(keywordsToInherit);

                        // After adding, distinct the list to see if the count actually changed.
                        var distinctedKeywords = currentKeywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        // Only real growth counts as a change; re-adding known keywords keeps the
                        // loop from running forever on cycles.
                        if (distinctedKeywords.Count > oldCount)
                        {
                            // Update the dictionary with the new, distinct list.
                            resolvedKeywords[sourceCategoryKeyword] = distinctedKeywords;
                            keywordsChangedInThisPass = true;
                            Console.WriteLine($"  Expanded '{sourceCategoryKeyword}' with {distinctedKeywords.Count - oldCount} new unique keywords.");
                        }
                        else
                        {
                            // No change, but ensure the list is stored distinctly for the next pass.
                            resolvedKeywords[sourceCategoryKeyword] = distinctedKeywords;
                        }
                    }
                }

                Console.WriteLine($"--- Finished Reference Expansion Pass {safetyBreak}. Changes detected: {keywordsChangedInThisPass} ---");

            } while (keywordsChangedInThisPass && safetyBreak < 10); // Safety break is a pragmatic limit.

            if (safetyBreak >= 10 && keywordsChangedInThisPass)
            {
                Console.WriteLine($"WARN: Reference expansion reached max passes ({10}) and might be incomplete due to complex or circular references.");
            }

            // Replace the original dictionary with the fully resolved one.
            categories.CategoryKeywords = resolvedKeywords;
        }

        private static List<string> GetFilterItems(JsonElement filterElement)
        {
            // Anything but an array is treated as an empty list instead of an error.
            if (filterElement.ValueKind != JsonValueKind.Array)
            {
                return new List<string>();
            }

            var filterItems = new List<string>();
            foreach (var item in filterElement.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.String)
                {
                    var val = item.GetString();
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        filterItems.Add(val.Trim());
                    }
                }
            }
            return filterItems.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Represents a set of rules within a category, defining what keywords to include and exclude.
        /// </summary>
        internal class CategoryRule
        {
            public List<string> Exclude { get; set; } = new List<string>();
            public List<string> Include { get; set; } = new List<string>();
        }

        /// <summary>
        /// A simple class to hold the resolved rules and parent information for a subcategory.
        /// </summary>
        public class CategoryIndexEntry
        {
            public List<string> KeywordCategories { get; } = new();
            public List<string> ExcludeCategories { get; } = new();
            public List<string> IncludeCategories { get; } = new();
        }
    }
}
