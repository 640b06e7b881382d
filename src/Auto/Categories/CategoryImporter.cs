/*
 * Reads a JSON category tree, with its line comments stripped, and writes it into the database as
 * AI-favorites categories one level at a time. ImportFromJson creates the root keys in one batch,
 * then ProcessCategoryNode walks each created object node and creates its children in one batch
 * per parent, so a parent's id always exists before its children are sent. ApplyDefaultStyles
 * walks the same tree through CollectStyles and GetStyle to give colors and icons to categories
 * that already exist. GetFontIds maps icon names to font ids through the color provider. Across
 * all methods, the name, full-path, color and icon lists are parallel and must stay aligned by
 * index.
 */
using Prinotix.AssetAI;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.DataBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Auto.Categories
{
    /// <summary>
    /// Parses an AI category tree JSON file and creates or updates AI category records.
    /// </summary>
    static class CategoryImporter
    {
        /// <summary>
        /// Import or refresh AI categories from the given JSON file.
        /// </summary>
        public static void ImportFromJson(Database connection, DbCategory assetType, string jsonFilePath)
        {
            // The file is checked before reading so a missing path surfaces as
            // FileNotFoundException carrying the path.
            if (!File.Exists(jsonFilePath))
            {
                throw new FileNotFoundException("AI category tree JSON was not found.", jsonFilePath);
            }

            // Read the JSON file
            using (var jsonDoc = JsonDocument.Parse(
                RemoveJsonComments(File.ReadAllText(jsonFilePath)),
                new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,  // Skip // comments
                    AllowTrailingCommas = true                        // Allow trailing commas
                }))
            {
                // Any failure is logged and then rethrown with a bare throw, so the caller still
                // gets the original exception and stack trace.
                try
                {
                    var root = jsonDoc.RootElement;
                    // This value is passed as the category level for the root batch and is carried
                    // unchanged into every child batch as categoryLevel. The separate depth
                    // counter that starts at 1 only feeds log text.
                    int level = 2;

                    // Collect top-level categories
                    var categoryNames = new List<string>();
                    var fullPaths = new List<string>();
                    var colors = new List<string>();
                    var icons = new List<string>();

                    // Every root property becomes a top-level category whatever its value kind.
                    // Unlike child levels, no reserved keys, "_" names or backslash names are
                    // filtered here. Only object values can supply Color and Icon.
                    foreach (var prop in root.EnumerateObject())
                    {
                        string name = prop.Name;

                        // Extract metadata if present
                        string color = null;
                        string icon = null;

                        if (prop.Value.ValueKind == JsonValueKind.Object)
                        {
                            if (prop.Value.TryGetProperty("Color", out var colorProp) && colorProp.ValueKind == JsonValueKind.String)
                            {
                                color = colorProp.GetString();
                            }

                            if (prop.Value.TryGetProperty("Icon", out var iconProp) && iconProp.ValueKind == JsonValueKind.String)
                            {
                                icon = iconProp.GetString();
                            }
                        }

                        categoryNames.Add(name);
                        // Child paths are built by appending a backslash and the child name to
                        // this value, e.g. "Brands" then "Brands\Acme".
                        fullPaths.Add(name);  // Top-level: full path = name (no backslash prefix)
                        colors.Add(color);
                        icons.Add(icon);
                    }

                    // One font id comes back per icon entry, with 0 where there is no icon or no
                    // match, so the arrays passed below have equal length.
                    var topLevelFontIds = GetFontIds(connection, icons);
                    // The returned tuple holds an id array parallel to the input names plus added
                    // and skipped counts.
                    var result = connection.CreateCategories(
                        categoryNames.ToArray(),
                        fullPaths.ToArray(),
                        colors.ToArray(),
                        topLevelFontIds.ToArray(),
                        null,         // parentDirId = null for top-level
                        null,       // topParentId = null for top-level
                        level,
                        assetType,
                        DbItemType.AiFavorites
                    );

                    // These ids are read by position in the second loop, which depends on the
                    // second enumeration of the same root yielding properties in the same order as
                    // the first.
                    long[] topCategoryIds = result.Item1;
                    int added = result.Item2;
                    int skipped = result.Item3;
                    Console.WriteLine($"Top categories: {added} added, {skipped} skipped");

                    // Process each top-level node recursively
                    int index = 0;

                    // The root is enumerated again and index pairs each property with the id
                    // created for it.
                    foreach (var prop in root.EnumerateObject())
                    {
                        string name = prop.Name;
                        long categoryId = topCategoryIds[index];

                        // An id of -1 skips the whole subtree. Root values that are not objects,
                        // such as arrays, are never descended into.
                        if (categoryId != -1 && prop.Value.ValueKind == JsonValueKind.Object)  // Successfully created
                        {
                            // The new id serves as both the direct parent and the top ancestor for
                            // the first child level. Depth starts at 1 for logging.
                            ProcessCategoryNode(connection, prop.Value, name, categoryId, categoryId, 1, level, assetType);
                        }

                        index++;
                    }

                    Console.WriteLine("Category import completed successfully");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR: Category import failed: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Apply default category colors/icons only to existing AI categories with no manual assignment.
        /// </summary>
        public static int ApplyDefaultStyles(Database connection, DbCategory assetType, string jsonFilePath)
        {
            // Without a color provider this returns 0 before the file is even checked, so a
            // missing file is not reported on this path.
            if (connection.ColorProvider == null)
            {
                return 0;
            }

            if (!File.Exists(jsonFilePath))
            {
                throw new FileNotFoundException("AI category tree JSON was not found.", jsonFilePath);
            }

            string json = RemoveJsonComments(File.ReadAllText(jsonFilePath));
            // When no AI-favorites categories exist there is nothing to style, and the JSON is
            // never parsed.
            var existingCategoryIds = connection.GetCategoryIdsByKey(DbItemType.AiFavorites);
            if (existingCategoryIds.Count == 0)
            {
                return 0;
            }

            int applied = 0;
            using (var jsonDoc = JsonDocument.Parse(json, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            }))
            {
                // Each root entry forms one batch holding itself and all its descendants,
                // collected in pre-order by CollectStyles.
                foreach (var prop in jsonDoc.RootElement.EnumerateObject())
                {
                    var categoryNames = new List<string>();
                    var fullPaths = new List<string>();
                    var colors = new List<string>();
                    var icons = new List<string>();

                    string color;
                    string icon;
                    GetStyle(prop.Value, out color, out icon);
                    categoryNames.Add(prop.Name);
                    fullPaths.Add(prop.Name);
                    colors.Add(color);
                    icons.Add(icon);

                    CollectStyles(prop.Value, prop.Name, categoryNames, fullPaths, colors, icons);

                    // Font ids are passed as a lambda rather than computed here, so icon lookup
                    // happens only when the callee invokes it. The count it returns is summed
                    // across batches.
                    applied += connection.ApplyMissingAiCategoryStyles(
                        existingCategoryIds,
                        categoryNames.ToArray(),
                        fullPaths.ToArray(),
                        colors.ToArray(),
                        () => GetFontIds(connection, icons).ToArray(),
                        assetType
                    );
                }
            }

            return applied;
        }

        /// <summary>
        /// Uses the same key filter and the same stop at nodes with an "Items" key as
        /// ProcessCategoryNode, but appends depth-first into one shared set of lists, does not sort
        /// brand children, and descends regardless of whether any category was created.
        /// </summary>
        private static void CollectStyles(JsonElement element, string parentFullPath,
            List<string> categoryNames, List<string> fullPaths, List<string> colors, List<string> icons)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            // Keys starting with "_", metadata keys, and names containing a backslash are skipped,
            // since a backslash would split the full path into extra segments.
            var reservedKeys = new[] { "exclude", "include", "Color", "Icon", "Items" };
            foreach (var prop in element.EnumerateObject())
            {
                string propertyName = prop.Name;
                if (propertyName.StartsWith("_") || reservedKeys.Contains(propertyName) || propertyName.Contains("\\"))
                {
                    continue;
                }

                string fullPath = parentFullPath + "\\" + propertyName;
                string color;
                string icon;
                GetStyle(prop.Value, out color, out icon);
                categoryNames.Add(propertyName);
                fullPaths.Add(fullPath);
                colors.Add(color);
                icons.Add(icon);

                // A node with an "Items" key is a leaf whose contents are keywords, so only plain
                // object nodes are recursed into.
                if (prop.Value.ValueKind == JsonValueKind.Object &&
                    !prop.Value.TryGetProperty("Items", out _))
                {
                    CollectStyles(prop.Value, fullPath, categoryNames, fullPaths, colors, icons);
                }
            }
        }

        /// <summary>
        /// Both outputs stay null unless the element is an object whose Color or Icon value is a
        /// JSON string. Values of any other kind are ignored.
        /// </summary>
        private static void GetStyle(JsonElement element, out string color, out string icon)
        {
            color = null;
            icon = null;
            if (element.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            JsonElement colorElement;
            if (element.TryGetProperty("Color", out colorElement) && colorElement.ValueKind == JsonValueKind.String)
            {
                color = colorElement.GetString();
            }

            JsonElement iconElement;
            if (element.TryGetProperty("Icon", out iconElement) && iconElement.ValueKind == JsonValueKind.String)
            {
                icon = iconElement.GetString();
            }
        }

        /// <summary>
        /// Returns one id per input entry. For example, icons ["star, heart", null, "star"] give
        /// the map {star: [0, 2]} and [0, 0, 0]; if LoadIcons returns a star row with ID 17, the
        /// result is [17, 0, 17]. Each distinct name is queried once.
        /// </summary>
        private static List<long> GetFontIds(Database connection, List<string> topIcons)
        {
            List<long> fontIds = new List<long>();
            // A null or empty list gives an empty result, without touching the database.
            if (topIcons == null || topIcons.Count == 0)
                return fontIds;

            Dictionary<string, List<int>> iconToIndices = new Dictionary<string, List<int>>();
            for (int i = 0; i < topIcons.Count; i++)
            {
                string iconStr = topIcons[i];
                if (string.IsNullOrWhiteSpace(iconStr))
                {
                    fontIds.Add(0);
                    continue;
                }

                // Only the first comma-separated name is used, trimmed, so "star, heart" looks up
                // "star".
                string firstIcon = iconStr.Split(new[] { ',' }).FirstOrDefault()?.Trim();
                if (string.IsNullOrWhiteSpace(firstIcon))
                {
                    fontIds.Add(0);
                    continue;
                }

                if (!iconToIndices.ContainsKey(firstIcon))
                {
                    iconToIndices[firstIcon] = new List<int>();
                }

                iconToIndices[firstIcon].Add(i);
                // A placeholder is added for every index so that position i stays aligned with
                // topIcons[i] until the lookup fills it.
                fontIds.Add(0); // Initialize with 0
            }

            // When no entry has a usable name, the database is not queried and the list of zeros
            // is returned.
            if (iconToIndices.Count == 0)
                return fontIds;

            // LoadIcons requires ColorProvider to be non-null. Without one, every font id stays 0.
            if (connection.ColorProvider == null)
                return fontIds;

            // All distinct names go in a single call.
            DataTable icons = connection.ColorProvider.LoadIcons(iconToIndices.Keys.ToArray(), true);
            if (icons != null && icons.Rows.Count > 0)
            {
                foreach (DataRow icon in icons.Rows)
                {
                    // Matching against the requested names is exact and case-sensitive, since the
                    // dictionary uses the default string comparer.
                    string iconName = icon.Field<string>(Column.Name);
                    long fontId = icon.Field<long>(Column.ID);
                    // Rows whose Name is not one of the requested names are ignored. Their
                    // indices stay at 0.
                    if (iconToIndices.TryGetValue(iconName, out List<int> indices))
                    {
                        foreach (int index in indices)
                        {
                            fontIds[index] = fontId;
                        }
                    }
                }
            }

            return fontIds;
        }

        /// <summary>
        /// Recursively process category nodes and create child categories
        /// </summary>
        private static void ProcessCategoryNode(
            Database connection,
            JsonElement element,
            string parentFullPath,
            long parentDirId,
            long topParentId,
            int level,
            int categoryLevel,
            DbCategory assetType
            )
        {
            // Skip non-category properties (Color, Icon)
            var reservedKeys = new[] { "exclude", "include", "Color", "Icon", "Items" };

            // Collect multiple sub-categories with metadata
            var categoryNames = new List<string>();
            var fullPaths = new List<string>();
            var colors = new List<string>();
            var icons = new List<string>();
            // Each kept JsonProperty is stored at the same index as its name, so after creation
            // the child's value can be inspected alongside its new id.
            var properties = new List<JsonProperty>();

            // EnumerateObject throws if the element is not an object. Callers only pass objects:
            // nodes without an "Items" key, or root values that were created successfully.
            foreach (var prop in element.EnumerateObject())
            {
                // The filter matches CollectStyles, so both walks see the same set of category
                // names.
                string propertyName = prop.Name;

                // Skip reserved keywords and properties with comment keys or invalid category names
                if (propertyName.StartsWith("_") ||
                    reservedKeys.Contains(propertyName) ||
                    propertyName.Contains("\\"))
                {
                    continue;
                }

                // Build full path: Brands\Brand\Category
                string fullPath = parentFullPath + "\\" + propertyName;

                // Extract metadata if present
                string color = null;
                string icon = null;

                // Non-object children, such as keyword arrays, get a null color and icon.
                if (prop.Value.ValueKind == JsonValueKind.Object)
                {
                    if (prop.Value.TryGetProperty("Color", out var colorProp) && colorProp.ValueKind == JsonValueKind.String)
                    {
                        color = colorProp.GetString();
                    }

                    if (prop.Value.TryGetProperty("Icon", out var iconProp) && iconProp.ValueKind == JsonValueKind.String)
                    {
                        icon = iconProp.GetString();
                    }
                }

                categoryNames.Add(propertyName);
                fullPaths.Add(fullPath);
                colors.Add(color);
                icons.Add(icon);
                properties.Add(prop);
            }

            // Sorting applies only when the parent path is exactly one segment below "Brands\"
            // (case-insensitive). "Brands\Acme" has its children sorted, while "Brands" and
            // "Brands\Acme\Shoes" do not.
            string brandsRoot = "Brands\\";
            if (parentFullPath.Length > brandsRoot.Length &&
                parentFullPath.StartsWith(brandsRoot, StringComparison.OrdinalIgnoreCase) &&
                !parentFullPath.Substring(brandsRoot.Length).Contains("\\"))
            {
                // The key ignores leading '&' and surrounding spaces and compares
                // case-insensitively, so "&Zeta", "alpha", "Beta" order as alpha, Beta, &Zeta.
                // OrderBy is stable, so ties keep JSON order. ToList fixes the index order before
                // categoryNames, which the key lambda reads, is replaced.
                var sortedBrandIndexes = Enumerable.Range(0, categoryNames.Count)
                    .OrderBy(i => categoryNames[i].TrimStart('&').Trim(), StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // All five lists are rebuilt from the same index order so that they stay aligned
                // with each other.
                categoryNames = sortedBrandIndexes.Select(i => categoryNames[i]).ToList();
                fullPaths = sortedBrandIndexes.Select(i => fullPaths[i]).ToList();
                colors = sortedBrandIndexes.Select(i => colors[i]).ToList();
                icons = sortedBrandIndexes.Select(i => icons[i]).ToList();
                properties = sortedBrandIndexes.Select(i => properties[i]).ToList();
            }

            // A node with no usable children makes no database call and ends the recursion here.
            if (categoryNames.Count > 0)
            {
                var fontIds = GetFontIds(connection, icons);

                // All children of this parent are created in one call. This node is the direct
                // parent, the top ancestor stays fixed, and categoryLevel is passed through
                // unchanged.
                var result = connection.CreateCategories(
                    categoryNames.ToArray(),
                    fullPaths.ToArray(),
                    colors.ToArray(),
                    fontIds.ToArray(),
                    parentDirId,
                    topParentId,
                    categoryLevel,
                    assetType,
                    DbItemType.AiFavorites
                );

                long[] categoryIds = result.Item1;
                int added = result.Item2;
                int skipped = result.Item3;

                // level is the depth in the tree and is used only in this log line.
                Console.WriteLine($"Level {level}: {added} added, {skipped} skipped");

                // categoryIds is read by the same index as properties, which is why the brand sort
                // reorders properties too.
                for (int i = 0; i < properties.Count; i++)
                {
                    var prop = properties[i];
                    long categoryId = categoryIds[i];
                    string fullPath = fullPaths[i];

                    // A child that was not created (id -1) is skipped together with its whole
                    // subtree.
                    if (categoryId != -1)
                    {
                        // Check if this node has keywords or more sub-nodes
                        if (prop.Value.ValueKind == JsonValueKind.Array)
                        {
                            // Leaf node with keywords
                            int keywordCount = prop.Value.GetArrayLength();
                            Console.WriteLine($"  {fullPath}: Category created (has {keywordCount} keywords in JSON)");
                            continue;
                        }

                        // Check if node is an object with "Items" array (new format)
                        if (prop.Value.ValueKind == JsonValueKind.Object)
                        {
                            // An "Items" key marks a leaf, and a count of 0 is logged if Items is
                            // not an array. Any other object recurses one level deeper under the
                            // new id. Scalar values end here with nothing logged.
                            if (prop.Value.TryGetProperty("Items", out var itemsProp))
                            {
                                // New format: category with "Items" array
                                int itemCount = itemsProp.ValueKind == JsonValueKind.Array ? itemsProp.GetArrayLength() : 0;
                                Console.WriteLine($"  {fullPath}: Category created (has {itemCount} keywords in Items)");
                            }
                            else
                            {
                                // Recursively process child node (nested object)
                                ProcessCategoryNode(connection, prop.Value, fullPath, categoryId, topParentId, level + 1, categoryLevel, assetType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove // comments from JSON lines.
        /// A // directly preceded by ':' is not treated as a comment.
        /// This protects URLs like "https://" which contain // but are inside string values.
        /// </summary>
        private static string RemoveJsonComments(string json)
        {
            // Splits on '\n' only, so in CRLF files each line keeps its '\r', which JSON treats as
            // whitespace.
            var lines = json.Split('\n');
            var result = new System.Collections.Generic.List<string>();

            foreach (var line in lines)
            {
                // Only the first "//" on a line is considered. If it follows ':' the whole line is
                // kept, and any later comment on that line is left to the parser's comment
                // skipping.
                int commentIndex = line.IndexOf("//");

                if (commentIndex >= 0)
                {
                    // Do not treat // as comment if directly preceded by ':'
                    // This prevents stripping URLs like "https://" inside string values
                    if (commentIndex > 0 && line[commentIndex - 1] == ':')
                    {
                        // Likely part of a URL like https:// - keep the whole line
                        result.Add(line);
                    }
                    else
                    {
                        // A line such as `"Icon": "star", // main` becomes `"Icon": "star", `
                        // here, and its trailing comma is accepted because the parser allows
                        // trailing commas.
                        string cleanLine = line.Substring(0, commentIndex);
                        result.Add(cleanLine);
                    }
                }
                else
                {
                    result.Add(line);
                }
            }

            // The line count is unchanged, so parser error positions still match the lines of the
            // file.
            return string.Join("\n", result);
        }
    }
}
