/*
 * Reads a JSON file of category entries into a dictionary keyed by the JSON object's property
 * names; each entry holds a score threshold, an Increase flag and category names.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Prinotix.AssetAI;

public static class CategoryLoader
{
    public static Dictionary<string, CategoryLoader.CategoryEntry> JsonToDictionary(string filePath)
    {
        // The whole file is read at once, so a missing file throws here before any parsing.
        string s = File.ReadAllText(filePath);
        JsonSerializerOptions options = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip
        };
        // Property matching ignores case, so "minimum" fills Minimum, and JSON comments are
        // skipped instead of rejected.
        return JsonSerializer.Deserialize<Dictionary<string, CategoryLoader.CategoryEntry>>(s, options);
    }

    public class CategoryEntry
    {
        public CategoryEntry()
        {
        }

        public CategoryEntry(float score, string[] categories)
        {
            this.Minimum = score;
            this.Categories = categories;
        }

        /// <summary>
        /// Wraps the single category in a one-element array and fixes the threshold at zero.
        /// </summary>
        public CategoryEntry(string name, string category)
        {
            this.Name = name;
            this.Minimum = 0.0f;
            this.Categories = new string[1]{ category };
        }

        public string Name { get; set; }

    /// <summary>スコアとして、低めの数値から高めの数値を昇順の数値型でセットすること</summary>
    public float Minimum { get; set; }

        public bool Increase { get; set; }

        public string[] Categories { get; set; }
    }
}
