using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Suggests a folder name from the categories that a sample of the folder's
    /// models carry in a category tree.
    ///
    /// Each model's categories are walked up to, but not including, the root, so a
    /// model counts once for every ancestor of what it carries. Categories under an
    /// excluded top-level node are left out entirely.
    /// </summary>
    public sealed class FolderCategoryNamer
    {
        /// <summary>The most categories a folder is named after.</summary>
        public const int MaxCategories = 3;
        /// <summary>
        /// Share of the classified models at which a category is picked before any
        /// weaker one is considered.
        /// </summary>
        public const double StrongShare = 0.6;
        /// <summary>
        /// Default share at which a category is picked when none reaches
        /// <see cref="StrongShare"/>.
        /// </summary>
        public const double WeakShare = 0.2;
        /// <summary>
        /// At least this many of the sampled models must land on a category for any
        /// name to be given.
        /// </summary>
        public const int MinClassified = 1;
        /// <summary>
        /// Share of the sampled models that must be classified; below it the folder
        /// has no dominant theme and the name would be noise.
        /// </summary>
        public const double MinCoverage = 0.3;
        /// <summary>
        /// A category is inferred from neighbouring models when at least half of the
        /// neighbour sets carry it.
        /// </summary>
        public const double NeighbourShare = 0.5;

        /// <summary>
        /// Categories that say little on their own and are shown prefixed with the
        /// node they sit on.
        /// </summary>
        private static readonly HashSet<string> GenericNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Furniture", "Accessories", "Equipment", "Appliances" };

        /// <summary>
        /// Categories that carry information only in combination with the node they
        /// sit on, and are shown followed by that node's name.
        /// </summary>
        private static readonly HashSet<string> QualifierNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Ceiling", "Floor", "Table", "Wall" };

        /// <summary>
        /// Categories that label a model but are never chosen to name a folder.
        /// </summary>
        private static readonly HashSet<string> SkippedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Other" };

        /// <summary>
        /// Nodes by id; a later node with the same id replaces an earlier one, so each id names
        /// exactly one node.
        /// </summary>
        private readonly Dictionary<long, CategoryNode> _nodes = new Dictionary<long, CategoryNode>();
        /// <summary>
        /// Child ids per parent id, filled only for parents that are themselves nodes, so a root
        /// never appears as a child.
        /// </summary>
        private readonly Dictionary<long, List<long>> _children = new Dictionary<long, List<long>>();
        /// <summary>
        /// Ids of excluded top-level nodes and all their descendants; these are never counted when
        /// models are classified.
        /// </summary>
        private readonly HashSet<long> _excluded = new HashSet<long>();

        /// <param name="nodes">The nodes of the category tree.</param>
        /// <param name="excludedTopLevelNames">
        /// Names of top-level categories (direct children of a root) to leave out of
        /// the tree, together with all their descendants.
        /// </param>
        public FolderCategoryNamer(IEnumerable<CategoryNode> nodes, IEnumerable<string> excludedTopLevelNames = null)
        {
            if (nodes == null) throw new ArgumentNullException("nodes");
            foreach (var node in nodes) _nodes[node.Id] = node;
            // Children are linked only after every node is stored, so a child listed before its
            // parent still finds it.
            foreach (var node in _nodes.Values)
            {
                if (_nodes.ContainsKey(node.ParentId))
                {
                    List<long> siblings;
                    if (!_children.TryGetValue(node.ParentId, out siblings)) _children[node.ParentId] = siblings = new List<long>();
                    siblings.Add(node.Id);
                }
            }
            var excludedNames = new HashSet<string>(excludedTopLevelNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            // A forest is allowed: every node whose parent names no node is a root, and exclusion
            // is applied under each root.
            foreach (var root in _nodes.Values.Where(n => IsRoot(n.Id)).ToList())
            {
                List<long> siblings;
                if (!_children.TryGetValue(root.Id, out siblings)) continue;
                // Only direct children of a root are matched by name, so an excluded name deeper
                // in the tree has no effect.
                foreach (var id in siblings.Where(id => excludedNames.Contains(_nodes[id].Name))) MarkExcluded(id);
            }
        }

        private bool IsRoot(long id)
        {
            CategoryNode node;
            // A missing id is never a root, so lookups of unknown ids fall through to false rather
            // than throwing.
            return _nodes.TryGetValue(id, out node) && !_nodes.ContainsKey(node.ParentId);
        }

        private void MarkExcluded(long id)
        {
            List<long> children;
            // HashSet.Add returning false stops the descent at a node already marked, which also
            // prevents looping forever if the parent links form a cycle.
            if (!_excluded.Add(id) || !_children.TryGetValue(id, out children)) return;
            foreach (var child in children) MarkExcluded(child);
        }

        /// <summary>
        /// The categories at least half of the neighbour sets carry - the ones a model
        /// with no category of its own is likely to belong to.
        /// An empty collection means no shared category: do not guess.
        /// </summary>
        public static IReadOnlyCollection<long> InferFromNeighbours(IReadOnlyList<IReadOnlyCollection<long>> neighbourSets)
        {
            // Null or no neighbour sets give an empty result, which callers read as "do not
            // guess".
            if (neighbourSets == null || neighbourSets.Count == 0) return Array.Empty<long>();
            var counts = new Dictionary<long, int>();
            foreach (var set in neighbourSets)
                foreach (var id in set) counts[id] = counts.TryGetValue(id, out var count) ? count + 1 : 1;
            // With 3 sets the need is ceil(1.5) = 2; with 1 set it is 1. The floor of 1 keeps a
            // zero share from accepting ids nobody carries.
            var need = Math.Max(1, (int)Math.Ceiling(neighbourSets.Count * NeighbourShare));
            return counts.Where(pair => pair.Value >= need).Select(pair => pair.Key).ToArray();
        }

        /// <summary>
        /// Names the folder.
        ///
        /// Categories carried by at least <see cref="StrongShare"/> of the classified
        /// models are picked; if there are none, those carried by at least
        /// <paramref name="weakShare"/>. A pick that another pick refines is dropped,
        /// and at most <paramref name="maxCategories"/> display names are joined with
        /// " &amp; ", highest share first. Returns <c>null</c> when too few models are
        /// classified or no category qualifies.
        /// </summary>
        /// <param name="modelCategories">
        /// One entry per sampled model: the ids of the categories it carries.
        /// </param>
        /// <param name="sampled">The number of models requested - the coverage test runs against this, not against the length of the list.</param>
        /// <param name="weakShare">
        /// Share at which a category is picked when none reaches <see cref="StrongShare"/>.
        /// </param>
        public FolderNameResult Suggest(IReadOnlyList<IReadOnlyCollection<long>> modelCategories, int sampled, int maxCategories = MaxCategories, double weakShare = WeakShare)
        {
            if (modelCategories == null) throw new ArgumentNullException("modelCategories");
            var counts = new Dictionary<long, int>();
            var classified = 0;
            foreach (var categories in modelCategories)
            {
                // A category is counted once per model, however many of its
                // descendants the model carries; and never for the root itself.
                var seen = new HashSet<long>();
                foreach (var id in categories)
                {
                    var current = id;
                    // Stops at the root, or at an id with no node, so unknown category ids add
                    // nothing rather than throwing.
                    while (_nodes.TryGetValue(current, out var node) && !IsRoot(current))
                    {
                        // An excluded node is skipped but the walk continues upward; its ancestors
                        // are excluded too, so in practice the whole chain is dropped.
                        if (!_excluded.Contains(current)) seen.Add(current);
                        current = node.ParentId;
                    }
                }
                // A model with no countable category neither counts as classified nor lowers the
                // shares.
                if (seen.Count == 0) continue;
                classified++;
                foreach (var id in seen) counts[id] = counts.TryGetValue(id, out var count) ? count + 1 : 1;
            }
            // With 50 sampled, at least 15 models must be classified (0.3 × 50). A sampled count
            // of zero or below is treated as 1.
            if (classified < MinClassified || classified < MinCoverage * Math.Max(sampled, 1)) return null;
            var shares = counts.ToDictionary(pair => pair.Key, pair => (double)pair.Value / classified);

            // Two thresholds, not one: the weak one is only consulted when nothing
            // reaches the strong one.
            var pool = new HashSet<long>(shares.Where(pair => pair.Value >= StrongShare && !IsSkipped(pair.Key)).Select(pair => pair.Key));
            // With 10 classified models and no category at 6 or more, any category on 2 or more
            // (weak share 0.2) qualifies.
            if (pool.Count == 0) pool = new HashSet<long>(shares.Where(pair => pair.Value >= weakShare && !IsSkipped(pair.Key)).Select(pair => pair.Key));
            if (pool.Count == 0) return null;

            // A model filed under both a category and one of the categories it
            // descends from must not split the vote: keep the ones nothing in the
            // pool refines.
            var picks = pool.Where(id => !HasDescendantIn(id, pool)).ToList();

            // Equal shares prefer the deeper, more specific node, then the name alphabetically, so
            // the order is the same on every run.
            var ordered = picks.OrderByDescending(id => shares[id]).ThenByDescending(Depth).ThenBy(id => _nodes[id].Name, StringComparer.OrdinalIgnoreCase);
            var names = new List<CategoryShare>();
            var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var id in ordered)
            {
                var name = DisplayName(id);
                // Different nodes can share a display name, for example two "Lamps" under
                // different parents; only the first, highest-ranked one is kept.
                if (!seenNames.Add(name)) continue;
                names.Add(new CategoryShare(name, shares[id]));
                // A maxCategories of 0 or below still yields one name, because the check runs
                // after the first add.
                if (names.Count >= maxCategories) break;
            }
            if (names.Count == 0) return null;
            return new FolderNameResult(string.Join(" & ", names.Select(c => c.Name)), names, classified, sampled);
        }

        private bool IsSkipped(long id) => SkippedNames.Contains(_nodes[id].Name);

        private bool HasDescendantIn(long id, HashSet<long> pool)
        {
            List<long> children;
            if (!_children.TryGetValue(id, out children)) return false;
            foreach (var child in children)
                if (pool.Contains(child) || HasDescendantIn(child, pool)) return true;
            return false;
        }

        private int Depth(long id)
        {
            var depth = 0;
            // Counts steps up to the root; a root has depth 0 and a top-level category has depth
            // 1.
            while (_nodes.TryGetValue(id, out var node) && _nodes.ContainsKey(node.ParentId)) { depth++; id = node.ParentId; }
            return depth;
        }

        /// <summary>
        /// The word shown for a category: the category itself, except that
        /// <see cref="GenericNames"/> are prefixed with the non-root node they sit on
        /// and <see cref="QualifierNames"/> are followed by it.
        /// </summary>
        private string DisplayName(long id)
        {
            var node = _nodes[id];
            // Example: "Furniture" under "Kitchen" shows as "Kitchen Furniture"; directly under a
            // root it stays "Furniture".
            if (GenericNames.Contains(node.Name) && _nodes.TryGetValue(node.ParentId, out var parent) && !IsRoot(parent.Id)) return parent.Name + " " + node.Name;
            // Example: "Wall" under "Lamps" shows as "Wall Lamps".
            if (QualifierNames.Contains(node.Name) && _nodes.TryGetValue(node.ParentId, out parent) && !IsRoot(parent.Id)) return node.Name + " " + parent.Name;
            return node.Name;
        }
    }
}
