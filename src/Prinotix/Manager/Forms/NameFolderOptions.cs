using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Configuration;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// One node of the category tree, with everything the namer needs and nothing else.
    /// </summary>
    public sealed class CategoryNode
    {
        public CategoryNode(long id, long parentId, string name)
        {
            Id = id;
            ParentId = parentId;
            Name = name ?? string.Empty;
        }

        /// <summary>The node's own id within the tree it is drawn from.</summary>
        public long Id { get; }

        /// <summary>
        /// The containing node's id; an id that names no node marks a root.
        /// </summary>
        public long ParentId { get; }

        public string Name { get; }
    }

    /// <summary>One category's share of the sampled models.</summary>
    public sealed class CategoryShare
    {
        public CategoryShare(string name, double share)
        {
            Name = name;
            Share = share;
        }

        public string Name { get; }
        /// <summary>Fraction in 0..1 of the classified models that carry this category.</summary>
        public double Share { get; }
    }

    /// <summary>Tuning of the folder-name suggestion.</summary>
    public sealed class FolderNameOptions
    {
        /// <summary>
        /// A new instance on each read: 3 names, a 50-model sample and a 0.2 share.
        /// </summary>
        public static FolderNameOptions Default => new FolderNameOptions(3, 50, 0.2, AssetCategory.Models);

        public FolderNameOptions(int maxCategories, int sampleSize, double minShare, AssetCategory category = AssetCategory.Models)
        {
            Category = category;
            // Counts below 1 are raised to 1, so at least one category and one sample are always
            // used.
            MaxCategories = Math.Max(1, maxCategories);
            SampleSize = Math.Max(1, sampleSize);
            // The share is clamped to 0.01..1; a value of 0 becomes 0.01, so a category still
            // needs at least one model.
            MinShare = Math.Max(0.01, Math.Min(1.0, minShare));
        }

        /// <summary>At most this many categories are joined with " & " for the folder name.</summary>
        public int MaxCategories { get; }
        /// <summary>Root category whose sub-tree is classified (Item/Object is the natural one for items).</summary>
        public AssetCategory Category { get; }
        /// <summary>How many of the source files are sampled.</summary>
        public int SampleSize { get; }
        /// <summary>Share of the classified models a category must carry to be proposed.</summary>
        public double MinShare { get; }
    }

    /// <summary>The result of a suggestion, for display and for tests.</summary>
    public sealed class FolderNameResult
    {
        public FolderNameResult(string name, IReadOnlyList<CategoryShare> categories, int classified, int sampled)
        {
            Name = name;
            Categories = categories;
            Classified = classified;
            Sampled = sampled;
        }

        public string Name { get; }
        public IReadOnlyList<CategoryShare> Categories { get; }
        public int Classified { get; }
        public int Sampled { get; }

        /// <summary>
        /// Example: "Lamps 67%, Tables 33% (9/50)". Invariant culture keeps the digits the same in
        /// every locale.
        /// </summary>
        public string Details => string.Join(", ", Categories.Select(c => c.Name + " " + (c.Share * 100).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "%")) + " (" + Classified.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + Sampled.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
    }
}
