using System;
using System.Linq;

namespace Prinotix.Manager.Finder
{
    /// <summary>
    /// Search flags.
    /// </summary>
    [Flags]
    public enum SearchFlags
    {
        /// <summary>
        /// Only AND Works.
        /// </summary>
        None = 1,

        /// <summary>
        /// Using AND.
        /// </summary>
        AND = 2,

        /// <summary>
        /// Using OR.
        /// </summary>
        OR = 4,

        /// <summary>
        /// Using Regex.
        /// </summary>
        CustomRegex = 8,

        /// <summary>
        /// Using Regex for an entire string.
        /// </summary>
        Regex = 16,

        /// <summary>
        /// Search especifically under FileAsset_Paths.
        /// </summary>
        AssetFileNames = 32,

        /// <summary>
        /// Search especifically under FileAsset_Comments.
        /// </summary>
        UserComment = 64,

        /// <summary>
        /// Search in every text line from Categories.dat.
        /// </summary>
        Categories = 128,

        /// <summary>
        /// Search especifically under FileName.
        /// </summary>
        FileName = 256,

        /// <summary>
        /// Search in every Database.
        /// </summary>
        EverywhereDatabase = 512
    }
}
