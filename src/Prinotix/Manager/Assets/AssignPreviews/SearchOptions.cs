using System;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>Where previews are looked for; a bit mask stored in the SearchDirs setting.</summary>
    [Flags]
    public enum SearchDirs
    {
        None = 0,
        SameDirectory = 1,
        SubDirectories = 2,
        ParentDirectory = 4,
        NearestDirectories = 8,
        CustomDirectories = 16
    }

    /// <summary>How the folder-name filter reads its text; the index is stored in the DirectoryFilter setting.</summary>
    public enum DirectoryFilter
    {
        Include,
        Exclude,
        Regex
    }

    /// <summary>How a preview's name is compared with its asset's name.</summary>
    public enum Suffix
    {
        Smart,
        Default,
        Include,
        Exclude,
        Fuzzy
    }

    /// <summary>How far a fuzzy name may stray from the asset's name.</summary>
    public enum FuzzyDifference
    {
        VerySimilar,
        Similar,
        Different,
        VeryDifferent
    }

    /// <summary>Presets of the smart match score; any other score is Custom.</summary>
    public enum SmartComparsion
    {
        Custom = -1,
        MoreMatches = 50,
        Balanced = 150,
        BetterMatches = 250,
        BestMatches = 700
    }

    /// <summary>The options of one assignment run.</summary>
    public sealed class SearchSettings
    {
        public SearchSettings(SearchDirs searchFlags, string[] directories, int subDirectoriesLevel, int parentDirectoryLevel,
            string suffix, Suffix suffixMethod, FuzzyDifference fuzzyDifference, int matchScore)
        {
            SearchFlags = searchFlags;
            Directories = directories ?? Array.Empty<string>();
            SubDirectoriesLevel = subDirectoriesLevel;
            ParentDirectoryLevel = parentDirectoryLevel;
            Suffix = suffix;
            SuffixMethod = suffixMethod;
            FuzzyDifference = fuzzyDifference;
            MatchScore = matchScore;
        }

        public SearchDirs SearchFlags { get; }

        /// <summary>The custom directories; never null.</summary>
        public string[] Directories { get; }

        public int SubDirectoriesLevel { get; }

        public int ParentDirectoryLevel { get; }

        /// <summary>The suffix pattern built from the form's fields, or null.</summary>
        public string Suffix { get; }

        public Suffix SuffixMethod { get; }

        public FuzzyDifference FuzzyDifference { get; }

        /// <summary>The lowest score a smart match needs.</summary>
        public int MatchScore { get; }

        /// <summary>The same options with the parent folder searched, <paramref name="level"/> levels up.</summary>
        public SearchSettings WithParentDirectory(int level)
        {
            return new SearchSettings(SearchFlags | SearchDirs.ParentDirectory, Directories, SubDirectoriesLevel, level,
                Suffix, SuffixMethod, FuzzyDifference, MatchScore);
        }
    }
}
