/*
 * Turns a list of paths into one NameSuggestionResult per path, in input order, by working through
 * chunks of 4 paths for Florence kinds and 8 for the others. Florence kinds caption each preview
 * and derive the name from the caption through FlorenceNamer. Other kinds start from stored
 * embeddings, normalised by Prepare, and embed only the previews that lack one. They then fetch
 * neighbour votes for embeddings without a confident category, embed an object view again for
 * those in an attribute group, and hand everything to NameSuggester. Invalid-operation, IO and
 * timeout errors from the source become Failed statuses instead of stopping the scan, and finally
 * blocks dispose every bitmap created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Prinotix.Resources.Model;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Status starts as NoPreview and becomes Failed, Partial or Ok as the pipeline runs;
    /// Suggestion is set only when a name was produced.
    /// </summary>
    public sealed class NameSuggestionResult
    {
        public string Path { get; set; }

        public SuggestionStatus Status { get; set; }

        public NameSuggestion Suggestion { get; set; }
    }

    /// <summary>
    /// Suggests names for paths off the main thread: reads each path's stored
    /// embedding first and only embeds the previews that miss, in chunks.
    /// Embeddings without a confident category are refined by their neighbours, and
    /// views that fall in an attribute group are embedded again through an object
    /// view before they are named.
    /// </summary>
    public sealed class NameSuggestionService
    {
        // Small chunks keep the scan responsive and report progress between them.
        public const int ChunkSize = 8;

        // Captioning is slower per item, so its chunks are smaller to keep Stop
        // responsive between them.
        public const int CaptionChunkSize = 4;

        /// <summary>
        /// Null for the Florence kinds; only the embedding path reads it, and those kinds never
        /// reach that path.
        /// </summary>
        private readonly NameSuggester _suggester;
        private readonly ISuggestionSource _source;
        /// <summary>
        /// Chooses the whole pipeline: Florence kinds caption, every other kind embeds.
        /// </summary>
        private readonly NameSourceKind _kind;

        /// <summary>
        /// Defaults to the Clip kind, which requires a suggester.
        /// </summary>
        public NameSuggestionService(NameSuggester suggester, ISuggestionSource source)
            : this(suggester, source, NameSourceKind.Clip)
        {
        }

        /// <summary>
        /// The source is always required; the suggester only when kind is not a Florence kind.
        /// </summary>
        public NameSuggestionService(NameSuggester suggester, ISuggestionSource source, NameSourceKind kind)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _kind = kind;
            if (!kind.IsFlorence())
            {
                _suggester = suggester ?? throw new ArgumentNullException(nameof(suggester));
            }
        }

        // Florence captions from pixels alone; suggester and neighbour votes would be
        // unused.
        public static NameSuggestionService ForCaptions(ISuggestionSource source, NameSourceKind kind)
        {
            if (!kind.IsFlorence())
            {
                throw new ArgumentException("Captions are produced by the Florence sources only.", nameof(kind));
            }

            // The null suggester passes the constructor's check because kind is a Florence kind.
            return new NameSuggestionService(null, source, kind);
        }

        /// <summary>
        /// Object gets FlorenceNamer's short name for FlorenceShort and the full name otherwise;
        /// Style, Color and Material stay empty, so ToName returns just Object.
        /// </summary>
        public static NameSuggestion CaptionSuggestion(string caption, NameSourceKind kind)
        {
            return new NameSuggestion
            {
                Reason = "florence",
                Group = NameAttributeGroup.None,
                Caption = caption,
                Object = kind == NameSourceKind.FlorenceShort
                    ? FlorenceNamer.ShortName(caption)
                    : FlorenceNamer.FullName(caption)
            };
        }

        // Each chunk is reported through partial once it is complete, so a later
        // cancel cannot lose finished chunks. Progress reports the number of paths
        // processed so far.
        public IReadOnlyList<NameSuggestionResult> Suggest(IReadOnlyList<string> paths, IProgress<int> progress, CancellationToken token, IProgress<IReadOnlyList<NameSuggestionResult>> partial = null)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            var results = new List<NameSuggestionResult>(paths.Count);
            var chunkSize = _kind.IsFlorence() ? CaptionChunkSize : ChunkSize;
            // Example: 19 paths at chunk size 8 run as 8, 8 and 3, reporting progress 8, 16 and
            // 19; a Florence kind with size 4 runs 4, 4, 4, 4 and 3.
            for (var offset = 0; offset < paths.Count; offset += chunkSize)
            {
                // Cancellation is checked only between chunks, so a chunk already in progress runs
                // to completion.
                token.ThrowIfCancellationRequested();

                var size = Math.Min(chunkSize, paths.Count - offset);
                var chunk = new List<string>(size);
                for (var i = 0; i < size; i++)
                {
                    chunk.Add(paths[offset + i]);
                }

                // The chunk's outcomes are materialised once, so results and partial receive the
                // same result objects.
                var produced = new List<NameSuggestionResult>(
                    _kind.IsFlorence() ? CaptionChunk(chunk) : SuggestChunk(chunk));
                results.AddRange(produced);
                if (progress != null)
                {
                    progress.Report(results.Count);
                }

                if (partial != null)
                {
                    partial.Report(produced);
                }
            }

            // A cancel during the last chunk still throws here, after that chunk was already
            // reported through partial.
            token.ThrowIfCancellationRequested();
            return results;
        }

        // Caption sources: the preview is the only input. A path whose caption is
        // missing or blank reports Failed.
        private IEnumerable<NameSuggestionResult> CaptionChunk(IReadOnlyList<string> paths)
        {
            // Every path starts as NoPreview, and only paths with a preview are captioned, in one
            // batch. Captions are matched to previews by position, so a caught source error
            // (captions stays null) or a shorter list marks each unmatched preview Failed.
            var count = paths.Count;
            var bitmaps = new System.Drawing.Bitmap[count];
            var outcomes = new NameSuggestionResult[count];
            try
            {
                var pending = new List<System.Drawing.Bitmap>(count);
                var pendingIndexes = new List<int>(count);
                for (var i = 0; i < count; i++)
                {
                    outcomes[i] = new NameSuggestionResult { Path = paths[i], Status = SuggestionStatus.NoPreview };
                    bitmaps[i] = _source.GetPreview(paths[i]);
                    if (bitmaps[i] != null)
                    {
                        pending.Add(bitmaps[i]);
                        pendingIndexes.Add(i);
                    }
                }

                // The early return still runs the finally block, which has nothing to dispose
                // because every bitmap is null.
                if (pending.Count == 0)
                {
                    return outcomes;
                }

                IReadOnlyList<string> captions = null;
                try
                {
                    captions = _source.Caption(pending);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is TimeoutException)
                {
                }

                for (var chunk = 0; chunk < pendingIndexes.Count; chunk++)
                {
                    var caption = captions != null && chunk < captions.Count ? captions[chunk] : null;
                    var outcome = outcomes[pendingIndexes[chunk]];
                    if (string.IsNullOrWhiteSpace(caption))
                    {
                        outcome.Status = SuggestionStatus.Failed;
                        continue;
                    }

                    outcome.Status = SuggestionStatus.Ok;
                    outcome.Suggestion = CaptionSuggestion(caption, _kind);
                }
            }
            finally
            {
                // Previews are disposed whether captioning succeeded, returned early or threw.
                foreach (var bitmap in bitmaps)
                {
                    bitmap?.Dispose();
                }
            }

            return outcomes;
        }

        private IEnumerable<NameSuggestionResult> SuggestChunk(IReadOnlyList<string> paths)
        {
            // A path with no usable stored embedding and no preview keeps NoPreview and is skipped
            // by every later stage.
            var count = paths.Count;
            var embeddings = new float[count][];
            var bitmaps = new System.Drawing.Bitmap[count];
            var outcomes = new NameSuggestionResult[count];
            try
            {
                var pending = new List<int>();
                for (var i = 0; i < count; i++)
                {
                    outcomes[i] = new NameSuggestionResult { Path = paths[i], Status = SuggestionStatus.NoPreview };
                    // A stored embedding of the wrong size or with a zero or non-finite norm
                    // counts as missing; only then is a preview loaded.
                    embeddings[i] = Prepare(_source.GetStoredEmbedding(paths[i]));
                    if (embeddings[i] == null)
                    {
                        bitmaps[i] = _source.GetPreview(paths[i]);
                        if (bitmaps[i] != null)
                        {
                            pending.Add(i);
                        }
                    }
                }

                // Paths whose embedding fails are marked Failed and keep a null entry.
                EmbedInto(embeddings, bitmaps, pending, outcomes);

                // Embeddings whose top category is not confident are refined by the
                // votes of their nearest neighbours, looked up for the whole chunk at
                // once.
                var neighbours = new Dictionary<int, Dictionary<string, double>>();
                var undecided = new List<int>();
                for (var i = 0; i < count; i++)
                {
                    if (embeddings[i] == null)
                    {
                        continue;
                    }

                    // Every embedded path gets a default vote table so GroupOf and Suggest can
                    // always read neighbours[i]; confident paths keep it.
                    neighbours[i] = NeighbourVotes.Build(null);
                    // A top-category probability below 0.95 sends the path to the neighbour
                    // lookup.
                    if (_suggester.TopCategoryProbability(embeddings[i]) < 0.95f)
                    {
                        undecided.Add(i);
                    }
                }

                if (undecided.Count > 0)
                {
                    var undecidedPaths = new List<string>(undecided.Count);
                    var undecidedEmbeddings = new List<float[]>(undecided.Count);
                    foreach (var i in undecided)
                    {
                        undecidedPaths.Add(paths[i]);
                        undecidedEmbeddings.Add(embeddings[i]);
                    }

                    try
                    {
                        var found = _source.GetNeighbours(undecidedPaths, undecidedEmbeddings);
                        // Neighbour lists map to undecided paths by position; a null result, a
                        // shorter list or one of the three caught exceptions leaves the default
                        // votes in place.
                        for (var u = 0; u < undecided.Count && found != null && u < found.Count; u++)
                        {
                            neighbours[undecided[u]] = NeighbourVotes.Build(found[u]);
                        }
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is TimeoutException)
                    {
                    }
                }

                // Second pass for the views that fall in an attribute group: they are
                // embedded again through the object view for the finer attributes.
                var objectBitmaps = new System.Drawing.Bitmap[count];
                var refine = new List<int>();
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        if (embeddings[i] != null && _suggester.GroupOf(embeddings[i], neighbours[i]) != NameAttributeGroup.None)
                        {
                            // Paths that had a stored embedding have no preview yet; it is loaded
                            // here and kept in bitmaps so the outer finally disposes it.
                            var preview = bitmaps[i] ?? (bitmaps[i] = _source.GetPreview(paths[i]));
                            if (preview != null)
                            {
                                objectBitmaps[i] = ObjectView.Create(preview, out var cropped);
                                refine.Add(i);
                            }
                        }
                    }

                    var objectEmbeddings = new float[count][];
                    // Passing null results keeps failures here from setting Failed; a missing
                    // object embedding shows as Partial below instead.
                    EmbedInto(objectEmbeddings, objectBitmaps, refine, null);

                    for (var i = 0; i < count; i++)
                    {
                        if (embeddings[i] == null)
                        {
                            continue;
                        }

                        var objectEmbedding = objectEmbeddings[i];
                        var suggestion = _suggester.Suggest(embeddings[i], objectEmbedding, neighbours[i]);
                        outcomes[i].Suggestion = suggestion;
                        // Partial means the suggestion has an attribute group but no object
                        // embedding, for example when the preview could not be loaded or the
                        // second embedding failed.
                        outcomes[i].Status = suggestion.Group != NameAttributeGroup.None && objectEmbedding == null
                            ? SuggestionStatus.Partial
                            : SuggestionStatus.Ok;
                    }
                }
                finally
                {
                    // The inner finally disposes the object views before the outer one disposes
                    // the previews.
                    foreach (var bitmap in objectBitmaps)
                    {
                        bitmap?.Dispose();
                    }
                }
            }
            finally
            {
                foreach (var bitmap in bitmaps)
                {
                    bitmap?.Dispose();
                }
            }

            return outcomes;
        }

        /// <summary>
        /// Returns null for a missing vector, one whose length differs from the suggester's
        /// Dimension, or one whose sum of squares is zero, NaN or infinite; otherwise it returns a
        /// unit-length vector, summing in double to limit rounding. Example: (3, 4) has norm 5 and
        /// becomes a new array (0.6, 0.8), while a norm within 0.001 of 1 returns the same array.
        /// </summary>
        private float[] Prepare(float[] embedding)
        {
            if (embedding == null || embedding.Length != _suggester.Dimension)
            {
                return null;
            }

            double squared = 0;
            foreach (var value in embedding)
            {
                squared += value * (double)value;
            }

            if (squared <= 0 || double.IsNaN(squared) || double.IsInfinity(squared))
            {
                return null;
            }

            var norm = Math.Sqrt(squared);
            if (Math.Abs(norm - 1d) < 1e-3)
            {
                return embedding;
            }

            var normalized = new float[embedding.Length];
            for (var i = 0; i < normalized.Length; i++)
            {
                normalized[i] = (float)(embedding[i] / norm);
            }

            return normalized;
        }

        private void EmbedInto(float[][] target, System.Drawing.Bitmap[] bitmaps, List<int> indexes, NameSuggestionResult[] results)
        {
            // With no indexes, Embed is not called at all.
            if (indexes.Count == 0)
            {
                return;
            }

            var batch = new List<System.Drawing.Bitmap>(indexes.Count);
            foreach (var index in indexes)
            {
                // The batch keeps the order of indexes, so embedded[k] belongs to indexes[k].
                batch.Add(bitmaps[index]);
            }

            // Conversion and IO faults belong to the chunk, not the scan: the
            // chunk's paths report Failed and the rest of the folder still names.
            IReadOnlyList<float[]> embedded = null;
            try
            {
                embedded = _source.Embed(batch);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is TimeoutException)
            {
            }

            for (var chunk = 0; chunk < indexes.Count; chunk++)
            {
                // A missing entry, a short result list or an invalid vector all become null
                // through Prepare; when results is given, that path is marked Failed.
                var embedding = Prepare(embedded != null && chunk < embedded.Count ? embedded[chunk] : null);
                target[indexes[chunk]] = embedding;
                if (embedding == null && results != null)
                {
                    results[indexes[chunk]].Status = SuggestionStatus.Failed;
                }
            }
        }
    }
}
