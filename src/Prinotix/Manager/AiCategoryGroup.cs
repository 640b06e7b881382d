/*
 * Bundles AI-suggested categories, optional styles and a score margin as one read-only value.
 */
using Prinotix.DataBase;

namespace Prinotix.Manager
{
    /// <summary>
    /// Groups AI category data.
    /// </summary>
    public readonly struct AiCategoryGroup
    {
        public AiCategoryGroup(CategoriesData[] aiCategories, CategoriesData[] aiStyles = null, long scoreMargin = 0)
        {
            AiCategories = aiCategories;
            AiStyles = aiStyles;
            ScoreMargin = scoreMargin;
        }

        public CategoriesData[] AiCategories { get; }
        public CategoriesData[] AiStyles { get; }
        public long ScoreMargin { get; }

        /// <summary>
        /// Both flags are false for a null array as well as an empty one, because the lifted
        /// comparison with null yields false.
        /// </summary>
        public bool IsValid => AiCategories?.Length > 0;
        public bool HasStyles => AiStyles?.Length > 0;
    }
}
