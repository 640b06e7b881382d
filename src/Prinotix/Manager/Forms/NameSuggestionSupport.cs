using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Forms
{
    public enum SuggestionStatus
    {
        /// <summary>No stored embedding and no preview to embed.</summary>
        NoPreview,
        Ok,
        /// <summary>Named from a stored embedding; no preview was needed.</summary>
        OkWithoutPreview,
        /// <summary>An attribute group was found but the object view could not be embedded.</summary>
        Partial,
        Failed,
    }

    /// <summary>
    /// Where NameSuggestionService gets what it names from: stored embeddings, previews, the
    /// catalogue's nearest neighbours and the AI service's embeddings and captions.
    /// </summary>
    public interface ISuggestionSource
    {
        float[] GetStoredEmbedding(string path);

        Bitmap GetPreview(string path);

        /// <summary>Per path, the names of the catalogue's items nearest to its embedding.</summary>
        IReadOnlyList<IReadOnlyList<NeighbourName>> GetNeighbours(IReadOnlyList<string> paths, IReadOnlyList<float[]> images);

        IReadOnlyList<string> Caption(IReadOnlyList<Bitmap> images);

        IReadOnlyList<float[]> Embed(IReadOnlyList<Bitmap> images);
    }

    /// <summary>A neighbour's file name and how similar its embedding is (cosine).</summary>
    public sealed class NeighbourName
    {
        public NeighbourName(string name, double similarity)
        {
            Name = name;
            Similarity = similarity;
        }

        public string Name { get; }

        public double Similarity { get; }
    }

    /// <summary>
    /// The words of the neighbours' names, each weighted by the similarity of the neighbours that
    /// carry it.
    /// </summary>
    public static class NeighbourVotes
    {
        private static readonly Regex WordRegex = new Regex(@"\p{L}{2,}", RegexOptions.CultureInvariant);

        public static Dictionary<string, double> Build(IReadOnlyList<NeighbourName> neighbours)
        {
            var votes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var neighbour in neighbours ?? Array.Empty<NeighbourName>())
            {
                var stem = System.IO.Path.GetFileNameWithoutExtension(neighbour.Name ?? string.Empty);
                var words = WordRegex.Matches(Regex.Replace(stem, @"(?<=\p{Ll})(?=\p{Lu})", " ")).Cast<Match>()
                    .Select(m => m.Value.ToLowerInvariant()).Distinct();
                foreach (var word in words)
                {
                    votes.TryGetValue(word, out var sum);
                    votes[word] = sum + Math.Max(0, neighbour.Similarity);
                }
            }
            return votes;
        }
    }

    /// <summary>Whether a file name says nothing about what it holds (IMG_1234, untitled, 8f3a9c1d…).</summary>
    public static class NameMeaning
    {
        private static readonly HashSet<string> Generic = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "img", "image", "dsc", "dscn", "dscf", "photo", "pic", "pict", "picture", "screenshot", "snapshot", "scan",
            "untitled", "unnamed", "noname", "new", "folder", "copy", "file", "model", "object", "obj", "scene",
            "render", "preview", "final", "test", "temp", "tmp", "default", "export", "mesh", "item", "asset", "v", "ver", "version",
        };

        public static bool IsMeaningless(string name)
        {
            var words = Regex.Matches(name ?? string.Empty, @"\p{L}+").Cast<Match>().Select(m => m.Value).ToList();
            if (words.Count == 0) return true;
            // A hash or id: one long run of hex digits and letters.
            if (Regex.IsMatch(name, @"^[\s_\-.]*[0-9a-fA-F]{8,}[\s_\-.]*$") && Regex.IsMatch(name, @"\d")) return true;
            return words.All(word => Generic.Contains(word) || word.Length == 1);
        }
    }
}
