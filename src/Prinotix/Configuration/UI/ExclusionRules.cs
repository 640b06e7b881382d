using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Configuration.UI
{
    /// <summary>Where in a preview's name an exclusion word must stand to exclude it.</summary>
    public enum ExclusionMode
    {
        Contains,
        StartsWith,
        EndsWith,
        Exact,
    }

    /// <summary>The preview options of the classic (non-smart) assignment.</summary>
    public static class ColorThumbnailsOptions
    {
        public static ExclusionMode ExclusionMode { get; set; } = ExclusionMode.Contains;
    }

    /// <summary>Per exclusion mode, the name masks an exclusion word is put in ({0}).</summary>
    public static class Resources
    {
        public static IReadOnlyDictionary<ExclusionMode, IReadOnlyList<string>> ExclusionSources { get; } =
            new Dictionary<ExclusionMode, IReadOnlyList<string>>
            {
                [ExclusionMode.Contains] = new[] { "*{0}*" },
                [ExclusionMode.StartsWith] = new[] { "{0}*" },
                [ExclusionMode.EndsWith] = new[] { "*{0}", "*{0}.*" },
                [ExclusionMode.Exact] = new[] { "{0}", "{0}.*" },
            };
    }

    public static class JudgeExclusions
    {
        /// <summary>True when the file name fits a mask made of any source and any exclusion word (ignoring case).</summary>
        public static bool Exclusion(string[] sources, string fileName, string[] exclusions)
        {
            return exclusions.Where(e => !string.IsNullOrWhiteSpace(e)).Any(exclusion => sources.Any(source =>
            {
                var mask = string.Format(source, exclusion.Trim());
                var pattern = "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                return Regex.IsMatch(fileName ?? string.Empty, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }));
        }
    }
}
