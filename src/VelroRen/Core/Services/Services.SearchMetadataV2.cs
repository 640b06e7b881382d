/*
 * Defines bit flags for search options, such as AND or OR, regex matching and which fields to
 * search, combined with bitwise OR.
 */
using System;

namespace VelroRen.Core.Services
{
    [Flags]
    public enum SearchFlags
    {
        /// <summary>
        /// None is bit 0 rather than zero, so it is set and tested like any other flag.
        /// </summary>
        None = 1 << 0,
        AND = 1 << 1,
        OR = 1 << 2,
        CustomRegex = 1 << 3,
        Regex = 1 << 4,
        AssetFileNames = 1 << 5,
        UserComment = 1 << 6,
        Categories = 1 << 7,
        FileName = 1 << 8,
        EverywhereDatabase = 1 << 9,
        DirectoryName = 1 << 10,
        ByColor = 1 << 11,
        ByAiCategories = 1 << 12,
        ByColorLabel = 1 << 13,
        ByEmbedding = 1 << 14,
        AiSearch = 1 << 15,
        ByFilePaths = 1 << 16,
        /// <summary>
        /// Bits 17 to 19 are unassigned, so this value is 1048576.
        /// </summary>
        UseRepSearch = 1 << 20,
    }
}
