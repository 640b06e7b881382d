using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prinotix.Manager.Forms
{
    /// <summary>A language the renamer translates from or to: its FLORES code and shown name.</summary>
    public sealed class TranslationLanguage
    {
        public TranslationLanguage(string flores, string name)
        {
            Flores = flores;
            Name = string.IsNullOrEmpty(name) ? flores : name;
        }

        public string Flores { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// The state of a language pair. The provider and the dialog name the same states under two
    /// names each.
    /// </summary>
    public enum TranslationRouteStatus
    {
        Unsupported,
        DownloadRequired,
        QualityReview,
        QualityGood,
    }

    public sealed class TranslationRoute
    {
        public TranslationRouteStatus Status { get; set; }

        /// <summary>The line shown under the languages.</summary>
        public string Text { get; set; }

        public string Tip { get; set; }

        public string LanguageName { get; set; }

        public int DownloadMb { get; set; }
    }

    /// <summary>One batch of phrases translated, in input order, or the error code that stopped it.</summary>
    public sealed class TranslationBatchResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public IReadOnlyList<string> Translations { get; set; }

        public string Engine { get; set; }

        public string Warning { get; set; }
    }

    /// <summary>The translation behind the renamer's Translate mode (the plug-in gives it in).</summary>
    public interface ITranslationProvider
    {
        IReadOnlyList<TranslationLanguage> Languages { get; }

        IReadOnlyList<TranslationLanguage> TargetsFor(string fromFlores);

        string DefaultFromFlores { get; }

        TranslationBatchResult TranslateBatch(IReadOnlyList<string> phrases, string fromFlores, string toFlores);

        void Preload(string fromFlores, string toFlores);

        TranslationRoute DescribeRoute(string fromFlores, string toFlores);

        /// <summary>Null when the model was installed, else the reason it was not.</summary>
        Task<string> DownloadModelAsync(string fromFlores, string toFlores, IProgress<int> progress, CancellationToken token);
    }

    public sealed class NameTranslationReport
    {
        /// <summary>The names, in input order; a name whose phrases were not translated is unchanged.</summary>
        public IReadOnlyList<string> Names { get; set; }

        public bool Cancelled { get; set; }

        /// <summary>The error code of the batch that failed (NO_MODEL, SERVICE_UNAVAILABLE, …).</summary>
        public string Error { get; set; }

        public string Warning { get; set; }
    }

    /// <summary>
    /// Translates names phrase by phrase: numbers, renderer tags and punctuation stay as they are,
    /// each distinct phrase is translated once, in batches.
    /// </summary>
    public static class NameTranslationService
    {
        public const int BatchSize = 16;

        /// <param name="progress">Names finished and the number of names.</param>
        /// <param name="partial">The names finished by a batch, by index.</param>
        public static NameTranslationReport Translate(IReadOnlyList<string> names, NameProtectionOptions options,
            Func<IReadOnlyList<string>, TranslationBatchResult> translateBatch, Action<int, int> progress,
            CancellationToken token, Action<IReadOnlyList<KeyValuePair<int, string>>> partial = null)
        {
            var parts = names.Select(name => NameSegmenter.Split(name, options)).ToList();
            var result = names.ToArray();
            var report = new NameTranslationReport { Names = result };
            var translated = new Dictionary<string, string>(StringComparer.Ordinal);
            var phrases = parts.SelectMany(p => p.Phrases).Distinct(StringComparer.Ordinal).ToList();
            var pending = Enumerable.Range(0, names.Count).ToList();

            void Finish()
            {
                var ready = new List<KeyValuePair<int, string>>();
                foreach (var index in pending.ToList())
                {
                    if (!parts[index].Phrases.All(translated.ContainsKey)) continue;
                    result[index] = parts[index].Rebuild(phrase => translated[phrase]);
                    ready.Add(new KeyValuePair<int, string>(index, result[index]));
                    pending.Remove(index);
                }
                if (ready.Count > 0) partial?.Invoke(ready);
                progress?.Invoke(names.Count - pending.Count, names.Count);
            }

            Finish();
            for (var offset = 0; offset < phrases.Count; offset += BatchSize)
            {
                if (token.IsCancellationRequested)
                {
                    report.Cancelled = true;
                    return report;
                }
                var batch = phrases.Skip(offset).Take(BatchSize).ToList();
                var answer = translateBatch(batch);
                if (answer == null || !answer.Success || answer.Translations == null || answer.Translations.Count != batch.Count)
                {
                    report.Error = answer?.Error ?? "SERVICE_UNAVAILABLE";
                    return report;
                }
                report.Warning = report.Warning ?? answer.Warning;
                for (var i = 0; i < batch.Count; i++) translated[batch[i]] = answer.Translations[i];
                Finish();
            }
            report.Cancelled = token.IsCancellationRequested;
            return report;
        }
    }

    /// <summary>The pieces of a row's name: its folder, the stem that is renamed, its extension.</summary>
    public static class TranslationNames
    {
        public static void Split(string path, bool hasExtension, bool hasDirectory, out string directory, out string body, out string extension)
        {
            path = path ?? string.Empty;
            directory = hasDirectory ? Path.GetDirectoryName(path) ?? string.Empty : string.Empty;
            var name = hasDirectory ? Path.GetFileName(path) : path;
            extension = hasExtension ? Path.GetExtension(name) : string.Empty;
            body = name.Substring(0, name.Length - extension.Length);
        }

        /// <summary>The new name as the list shows it: the file name alone when the path is not shown.</summary>
        public static string Compose(string directory, string body, string extension, bool ignorePath)
        {
            var name = body + extension;
            return ignorePath || string.IsNullOrEmpty(directory) ? name : Path.Combine(directory, name);
        }
    }

    /// <summary>
    /// The Translate mode's names per row path: the translated stem and, over it, the user's own
    /// edit of the cell.
    /// </summary>
    public sealed class TranslationEditState
    {
        private readonly Dictionary<string, string> _translated = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _manual = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The edit, else the translated stem composed into a name, else the current text.</summary>
        public string GetDisplay(string path, string current, Func<string, string> compose)
        {
            if (_manual.TryGetValue(path, out var manual)) return manual;
            return _translated.TryGetValue(path, out var stem) ? compose(stem) : current;
        }

        /// <summary>Adds translations of a run as they come; returns how many edits they replaced.</summary>
        public int MergeTranslations(IReadOnlyDictionary<string, string> translations, ICollection<string> excluded)
        {
            var replaced = 0;
            foreach (var pair in translations)
            {
                if (excluded != null && excluded.Contains(pair.Key)) continue;
                _translated[pair.Key] = pair.Value;
                if (_manual.Remove(pair.Key)) replaced++;
            }
            return replaced;
        }

        /// <summary>Takes the finished run's translations; returns how many edits they replaced.</summary>
        public int ApplyTranslations(IReadOnlyDictionary<string, string> translations, ICollection<string> excluded)
        {
            return MergeTranslations(translations, excluded);
        }

        /// <summary>An edit equal to the name it started from is no edit.</summary>
        public void SetManual(string path, string value, string initial)
        {
            if (string.Equals(value, initial, StringComparison.Ordinal)) _manual.Remove(path);
            else _manual[path] = value;
        }

        public void ResetManual(string path) => _manual.Remove(path);

        public void ResetAllManual() => _manual.Clear();

        public bool IsEdited(string path) => _manual.ContainsKey(path);
    }
}
