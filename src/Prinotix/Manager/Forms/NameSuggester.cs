/*
 * Stores image-naming words as unit-length embeddings and picks names for an image embedding by
 * dot product against them. RenameVocabulary loads or saves the binary word list, drops vectors
 * whose length isn't the stated dimension, and normalizes the rest in place. NameSuggester splits
 * out the object words and chooses the best one from its similarity plus a small bonus from
 * neighbour votes. It then looks for style, color and material words only among entries whose
 * category is empty or matches that object's category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// The words an image can be named with, as text embeddings of the image model: object words
    /// with their category, and style, color and material words for the categories they refine
    /// (an empty category refines every one).
    /// File: "RVOC", version, dimension, count, then per word its group, word, category and
    /// vector (BinaryWriter layout).
    /// </summary>
    public sealed class RenameVocabulary
    {
        public sealed class Entry
        {
            public NameAttributeGroup Group;
            public string Word;
            public string Category;
            public float[] Embedding;
        }

        private const string Magic = "RVOC";
        private const int Version = 1;

        public RenameVocabulary(int dimension, IEnumerable<Entry> entries)
        {
            Dimension = dimension;
            // The filter keeps the caller's Entry objects without copying them, so Normalize
            // rescales their arrays in place. A 768-value vector in a 512-dimension vocabulary is
            // dropped without any error.
            Entries = entries.Where(e => e.Embedding != null && e.Embedding.Length == dimension).ToList();
            foreach (var entry in Entries) Normalize(entry.Embedding);
        }

        public int Dimension { get; }

        public IReadOnlyList<Entry> Entries { get; }

        public static RenameVocabulary Load(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                // The file must start with the four magic characters and version 1, or an
                // InvalidDataException is thrown. A file shorter than four characters fails the
                // same check.
                if (new string(reader.ReadChars(4)) != Magic || reader.ReadInt32() != Version)
                    throw new InvalidDataException("Not a rename vocabulary: " + path);
                var dimension = reader.ReadInt32();
                var count = reader.ReadInt32();
                var entries = new List<Entry>(count);
                for (var i = 0; i < count; i++)
                {
                    // The field order must match Save: group byte, length-prefixed word,
                    // length-prefixed category, then exactly dimension floats. The group byte is
                    // cast without a range check.
                    var entry = new Entry { Group = (NameAttributeGroup)reader.ReadByte(), Word = reader.ReadString(), Category = reader.ReadString(), Embedding = new float[dimension] };
                    for (var d = 0; d < dimension; d++) entry.Embedding[d] = reader.ReadSingle();
                    entries.Add(entry);
                }
                return new RenameVocabulary(dimension, entries);
            }
        }

        public void Save(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                // A char array is written without a length prefix, which is why Load reads back
                // exactly four chars.
                writer.Write(Magic.ToCharArray());
                writer.Write(Version);
                writer.Write(Dimension);
                writer.Write(Entries.Count);
                foreach (var entry in Entries)
                {
                    writer.Write((byte)entry.Group);
                    writer.Write(entry.Word ?? string.Empty);
                    // A null word or category is saved as empty. Attributes treats null and empty
                    // the same, so a null category still refines every category after a reload.
                    writer.Write(entry.Category ?? string.Empty);
                    foreach (var value in entry.Embedding) writer.Write(value);
                }
            }
        }

        internal static void Normalize(float[] vector)
        {
            // The sum is taken in double. A zero vector is left unchanged and so scores 0 against
            // every query.
            var norm = Math.Sqrt(vector.Sum(v => (double)v * v));
            if (norm <= 0) return;
            for (var i = 0; i < vector.Length; i++) vector[i] = (float)(vector[i] / norm);
        }
    }

    /// <summary>
    /// Names an image embedding zero-shot from the vocabulary: the nearest object word (nudged by
    /// the words of the catalogue's neighbours), and, where its category has them, the nearest
    /// style, color and material words, read from the object view when there is one.
    /// </summary>
    public sealed class NameSuggester
    {
        /// <summary>The image model's logit scale: cosines times this are softmaxed.</summary>
        private const double LogitScale = 100;
        /// <summary>How much a neighbour vote (summed similarity) adds to a word's cosine.</summary>
        private const double VoteWeight = 0.02;

        private readonly RenameVocabulary _vocabulary;
        /// <summary>
        /// Entries in group None count as object words alongside Object.
        /// </summary>
        private readonly List<RenameVocabulary.Entry> _objects;

        public NameSuggester(RenameVocabulary vocabulary)
        {
            _vocabulary = vocabulary ?? throw new ArgumentNullException(nameof(vocabulary));
            _objects = vocabulary.Entries.Where(e => e.Group == NameAttributeGroup.Object || e.Group == NameAttributeGroup.None).ToList();
        }

        public int Dimension => _vocabulary.Dimension;

        /// <summary>The probability of the most likely object category.</summary>
        public float TopCategoryProbability(float[] embedding)
        {
            // Without object words there is nothing to softmax, so the probability is 0.
            if (_objects.Count == 0) return 0;
            var logits = _objects.Select(e => LogitScale * Cosine(embedding, e.Embedding)).ToList();
            var max = logits.Max();
            // Subtracting the largest logit keeps Exp from overflowing and doesn't change the
            // softmax.
            var weights = logits.Select(l => Math.Exp(l - max)).ToList();
            var total = weights.Sum();
            // Probabilities are summed per category before the maximum is taken. Example: cosines
            // 0.30 and 0.29 in category A and 0.25 in B give logits 30, 29 and 25, weights 1,
            // 0.368 and 0.0067, so A's probability is 1.368/1.3747 ≈ 0.995.
            return (float)_objects.Select((e, i) => (e.Category, weights[i])).GroupBy(p => p.Category)
                .Max(g => g.Sum(p => p.Item2) / total);
        }

        /// <summary>The attribute group that refines the object's category, or None.</summary>
        public NameAttributeGroup GroupOf(float[] embedding, IReadOnlyDictionary<string, double> votes)
        {
            var best = BestObject(embedding, votes);
            if (best == null) return NameAttributeGroup.None;
            // Returns the smallest NameAttributeGroup value among the attribute entries for the
            // category, or None if the category has none.
            return Attributes(best.Category).Select(e => e.Group).DefaultIfEmpty(NameAttributeGroup.None).Min();
        }

        public NameSuggestion Suggest(float[] embedding, float[] objectEmbedding, IReadOnlyDictionary<string, double> votes)
        {
            var best = BestObject(embedding, votes);
            var suggestion = new NameSuggestion { Reason = "clip", Group = NameAttributeGroup.None };
            // With no object words, only Reason "clip" and Group None are set.
            if (best == null) return suggestion;
            suggestion.Object = best.Word;
            suggestion.Category = best.Category;
            suggestion.Group = GroupOf(embedding, votes);
            // The object is always chosen from the full embedding. The object view, when supplied,
            // is used only to rank the attribute words.
            var view = objectEmbedding ?? embedding;
            // Returns null when the category has no word in that group.
            string Nearest(NameAttributeGroup group) => Attributes(best.Category).Where(e => e.Group == group)
                .OrderByDescending(e => Cosine(view, e.Embedding)).Select(e => e.Word).FirstOrDefault();
            suggestion.Style = Nearest(NameAttributeGroup.Style);
            suggestion.Color = Nearest(NameAttributeGroup.Color);
            suggestion.Material = Nearest(NameAttributeGroup.Material);
            // The probability is computed without votes, so it may belong to a different category
            // than the voted-up word.
            suggestion.Details = string.Format(CultureInfo.InvariantCulture, "{0} ({1}, p={2:0.00})", best.Word, best.Category, TopCategoryProbability(embedding));
            return suggestion;
        }

        private RenameVocabulary.Entry BestObject(float[] embedding, IReadOnlyDictionary<string, double> votes)
        {
            // Example: a word with cosine 0.28 and vote 1.5 scores 0.28 + 0.03 = 0.31, beating a
            // word at 0.30 with no votes. OrderByDescending is stable, so on a tie the earlier
            // entry wins. The result is null if there are no object words.
            return _objects.OrderByDescending(e => Cosine(embedding, e.Embedding) + VoteWeight * Vote(votes, e.Word)).FirstOrDefault();
        }

        private IEnumerable<RenameVocabulary.Entry> Attributes(string category)
        {
            // Categories are compared case-insensitively, and an attribute with an empty or null
            // category applies to every object.
            return _vocabulary.Entries.Where(e => e.Group != NameAttributeGroup.Object && e.Group != NameAttributeGroup.None
                                                  && (string.IsNullOrEmpty(e.Category) || string.Equals(e.Category, category, StringComparison.OrdinalIgnoreCase)));
        }

        private static double Vote(IReadOnlyDictionary<string, double> votes, string word)
        {
            if (votes == null || string.IsNullOrEmpty(word)) return 0;
            // A word with several parts sums the votes of each part, so "coffee mug" with only
            // mug=0.8 in the dictionary gets a vote of 0.8.
            return word.Split(' ').Sum(w => votes.TryGetValue(w, out var v) ? v : 0);
        }

        private static double Cosine(float[] a, float[] b)
        {
            double sum = 0;
            // This is a plain dot product over the shorter length. It equals the cosine only if
            // the query is unit length too, since only vocabulary vectors are normalized here.
            for (var i = 0; i < a.Length && i < b.Length; i++) sum += a[i] * (double)b[i];
            return sum;
        }
    }
}
