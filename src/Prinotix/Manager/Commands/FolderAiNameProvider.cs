/*
 * Suggests a folder name from the AI category ids of a sample of the folder's files. SuggestName
 * takes its sample from the database, or from a bounded disk walk when the database has no files
 * for the folder. It then builds one category set per file in three passes: stored categories,
 * then categories inferred from embedding neighbours, then AssetAI analysis of previews. Each pass
 * only handles the files the previous pass left without categories. The sets go to a
 * FolderCategoryNamer that is built once per instance from the database category rows. Complete
 * results are cached per DbService for 30 minutes, and GetPreviewCandidates reuses the same file
 * filter and disk walk to pick preview files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Prinotix.Configuration;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Shared;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Sugiere el nombre de una carpeta a partir de las categorias AI de sus archivos:
    /// primero las guardadas en la base, despues las inferidas de vecinos por embedding
    /// y, en ultimo caso, las del analisis de AssetAI.
    /// </summary>
    internal sealed class FolderAiNameProvider : IFolderNameProvider
    {
        /// <summary>
        /// Number of neighbours wanted per file. The batch query asks for one more because a file
        /// can match itself, and that self-match is skipped when candidates are built.
        /// </summary>
        private const int Neighbours = 10;
        /// <summary>
        /// A neighbour below this similarity is ignored twice: when collecting the ids whose
        /// categories are read, and when building each file's candidates.
        /// </summary>
        private const float NeighbourMinSimilarity = 0.70f;
        /// <summary>
        /// Counts only previews that loaded successfully, so more files than this may be tried
        /// before the cap is reached.
        /// </summary>
        private const int PreviewClassifyLimit = 30;
        /// <summary>
        /// Number of database rows requested before ranking by preview priority and trimming to the
        /// caller's limit.
        /// </summary>
        private const int PreviewScanLimit = 3000;
        private static readonly Size PreviewClassifySize = new Size(256, 256);
        /// <summary>
        /// Handed unchanged to the FolderCategoryNamer constructor as its second argument.
        /// </summary>
        private static readonly string[] ExcludedTopLevel = new string[] { "By Style", "Brands" };
        /// <summary>
        /// Static, so all provider instances share one dictionary per DbService.
        /// ConditionalWeakTable does not keep the DbService alive, and a discarded service takes
        /// its cache with it.
        /// </summary>
        private static readonly ConditionalWeakTable<DbService, ConcurrentDictionary<string, CategorySets>> Caches =
            new ConditionalWeakTable<DbService, ConcurrentDictionary<string, CategorySets>>();
        /// <summary>
        /// Older entries are ignored at lookup and purged only when a new complete result is
        /// stored.
        /// </summary>
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(30.0);

        private readonly Product.Plugin _plugin;
        /// <summary>
        /// Built lazily on the first LoadNamer call that finds category rows. It is then reused for
        /// the life of the instance, whichever DbService later calls supply.
        /// </summary>
        private FolderCategoryNamer _namer;

        /// <summary>
        /// Cached classification of one folder, category and sample size: Sets holds one entry per
        /// classified file, Sampled is the full sample count including unclassified files, and
        /// Stamp is UTC.
        /// </summary>
        private sealed class CategorySets
        {
            public IReadOnlyList<IReadOnlyCollection<long>> Sets;
            public int Sampled;
            public DateTime Stamp;
        }

        // Topes de la caminata del disco, para que una carpeta enorme no retenga al llamador.
        private static readonly int DiskScanExamineLimit = 50000;
        /// <summary>
        /// Measured on the same stopwatch for both the round-robin loop and every directory entry
        /// of one scan.
        /// </summary>
        private static readonly int DiskScanTimeoutMs = 8000;
        /// <summary>
        /// Total for one scan, because a single DiskScanBudget is shared by the walks of all
        /// subfolders.
        /// </summary>
        private static readonly int DiskScanDirectoryLimit = 20000;

        public FolderAiNameProvider(Product.Plugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Returns null when naming can run, otherwise a user-facing message. Loading the namer
        /// here also caches it for SuggestName.
        /// </summary>
        public string CheckAvailability()
        {
            DbService db = GetDbService();
            if (db == null) {
                return "The database is not available.";
            }
            try {
                // LoadNamer returns null when the database has no AI category rows.
                return LoadNamer(db) == null ? "The AI categories are not available." : null;
            }
            catch (Exception ex) when (ex is System.Data.Common.DbException || ex is InvalidOperationException) {
                return "Cannot read the AI categories: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns null when there is no database, no categories or no sample files. Cancellation
        /// surfaces as OperationCanceledException, and database errors are not caught here.
        /// </summary>
        public FolderNameResult SuggestName(string folderPath, FolderNameOptions options, CancellationToken token)
        {
            options = options ?? FolderNameOptions.Default;
            DbService db = GetDbService();
            FolderCategoryNamer namer = db == null ? null : LoadNamer(db);
            if (namer == null) {
                return null;
            }

            AssetCategory category = options.Category;
            // For example "D:\Models|<category>|40". Keys compare case-insensitively, so paths
            // differing only in case share an entry. MaxCategories and MinShare are not part of
            // the key, because they are applied by the namer after the cached sets are read.
            string cacheKey = folderPath + "|" + category.ToString() + "|" + options.SampleSize.ToString();
            CategorySets cached;
            // An expired entry falls through, is recomputed and overwrites the old one.
            if (CacheOf(db).TryGetValue(cacheKey, out cached) && (DateTime.UtcNow - cached.Stamp) < CacheLifetime) {
                // Una consulta reciente de la misma carpeta reusa los conjuntos ya clasificados
                // en vez de repetir la busqueda de vecinos y el analisis de AssetAI.
                FolderNameResult cachedResult = namer.Suggest(cached.Sets, cached.Sampled, options.MaxCategories, options.MinShare);
                Logging.Instance.Debug(string.Format(
                    "[AiNameFolder] '{0}': from cache ({1} classified of {2}) -> {3}",
                    folderPath, cached.Sets.Count, cached.Sampled,
                    cachedResult == null ? "no name" : cachedResult.Name));
                return cachedResult;
            }

            // The category reaches the database by numeric value, and the same Accepts filter is
            // applied to each path.
            List<DbService.FolderSampleFile> sample = db.GetFolderSampleFiles(
                folderPath,
                options.SampleSize,
                ToDbCategory(category),
                (path) => Accepts(category, path));
            // Disk files get Id 0: they have neither stored categories nor an embedding, so they
            // go straight to AssetAI.
            if (sample.Count == 0) {
                // La base no tiene archivos de esta carpeta: se recorre el disco con el mismo filtro.
                sample = new List<DbService.FolderSampleFile>(
                    ScanFolderOnDisk(folderPath, options.SampleSize, category, token)
                        .ConvertAll((path) => new DbService.FolderSampleFile(0L, path)));
                Logging.Instance.Debug(string.Format(
                    "[AiNameFolder] '{0}': nothing in the DB, {1} files ({2}) found on disk",
                    folderPath, sample.Count, category));
            }
            // On disk, category Other can never produce files, because Accepts rejects every path
            // for it.
            if (sample.Count == 0) {
                Logging.Instance.Debug(string.Format(
                    "[AiNameFolder] '{0}': no {1} files in the sample", folderPath, category));
                return null;
            }
            // Checked once more before the potentially long classification passes.
            token.ThrowIfCancellationRequested();

            return SuggestFromSample(db, namer, folderPath, sample, options, cacheKey, token);
        }

        private static ConcurrentDictionary<string, CategorySets> CacheOf(DbService db)
        {
            // GetValue creates the dictionary on first use for a given DbService.
            return Caches.GetValue(db,
                (_) => new ConcurrentDictionary<string, CategorySets>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns at most limit paths, or an empty list when the database is missing or limit is
        /// not positive.
        /// </summary>
        public IReadOnlyList<string> GetPreviewCandidates(string folderPath, AssetCategory category, int limit, CancellationToken token)
        {
            DbService db = GetDbService();
            if (db == null || limit <= 0) {
                return Array.Empty<string>();
            }
            token.ThrowIfCancellationRequested();
            // Se piden muchos mas archivos que `limit` (PreviewScanLimit) para poder
            // ordenarlos por prioridad de preview antes de recortar.
            List<string> files = db.GetFolderPreviewCandidates(
                folderPath,
                PreviewScanLimit,
                ToDbCategory(category),
                (path) => Accepts(category, path));
            if (files.Count == 0) {
                // Sin archivos en la base se recorre el disco.
                files = ScanFolderOnDisk(folderPath, limit * 4, category, token);
                Logging.Instance.Debug(string.Format(
                    "[AiNameFolder] '{0}': nothing in the DB, {1} files found on disk for previews",
                    folderPath, files.Count));
            }
            // Los candidatos se ordenan por prioridad de preview; a igual prioridad se
            // conserva el orden original.
            List<string> candidates = files
                .Select((path, index) => new { Path = path, Rank = Prinotix.Manager.ThumbnailsRender.GetPreviewPriority(path), Index = index })
                .OrderBy(item => item.Rank)
                .ThenBy(item => item.Index)
                .Take(limit)
                .Select(item => item.Path)
                .ToList();
            Logging.Instance.Debug(string.Format(
                "[AiNameFolder] '{0}': {1} preview candidates", folderPath, candidates.Count));
            return candidates;
        }

        /// <summary>
        /// Each classification pass appends to the same sets list, so its count after each pass
        /// gives that pass's contribution.
        /// </summary>
        private static FolderNameResult SuggestFromSample(
            DbService db,
            FolderCategoryNamer namer,
            string folderPath,
            IReadOnlyList<DbService.FolderSampleFile> sample,
            FolderNameOptions options,
            string cacheKey,
            CancellationToken token)
        {
            // Las categorias propias se leen por id; los archivos hallados solo en disco (id 0) no tienen.
            List<long> sampleIds = sample.Select((file) => file.Id).Where((id) => id > 0L).ToList();
            // Any sample file missing from this dictionary counts as unclassified.
            Dictionary<long, List<long>> ownCategories = db.GetAiCategoryIdsOfFiles(sampleIds);

            List<IReadOnlyCollection<long>> sets = new List<IReadOnlyCollection<long>>(sample.Count);
            foreach (long id in sampleIds) {
                if (ownCategories.ContainsKey(id)) {
                    sets.Add(ownCategories[id]);
                }
            }
            int fromGallery = sets.Count;

            int fromNeighbours = 0;
            int fromAssetAi = 0;
            bool classificationComplete = true;
            // Disk-only files with Id 0 were never queried, so they land in this list.
            List<DbService.FolderSampleFile> unclassified = sample.Where(
                (file) => !ownCategories.ContainsKey(file.Id)).ToList();
            if (unclassified.Count > 0) {
                token.ThrowIfCancellationRequested();
                // Primero se infieren las categorias desde vecinos ya clasificados por embedding.
                List<DbService.FolderSampleFile> stillUnclassified = ClassifyByNeighbours(
                    db, unclassified, sets, token);
                // Example: sample 20, 12 stored, neighbours infer 5. That gives 17 sets,
                // fromNeighbours 5, and 3 files left for AssetAI.
                fromNeighbours = sets.Count - fromGallery;
                // Solo lo que los vecinos no resuelven pasa a AssetAI.
                // classificationComplete pasa a false si el analisis queda incompleto:
                // entonces el resultado no se guarda en la cache.
                if (stillUnclassified.Count > 0) {
                    token.ThrowIfCancellationRequested();
                    int beforeAssetAi = sets.Count;
                    // When neighbours resolve everything, classificationComplete stays true and
                    // AssetAI is not contacted.
                    classificationComplete = ClassifyByAssetAi(stillUnclassified, sets, token);
                    fromAssetAi = sets.Count - beforeAssetAi;
                }
            }

            // Solo se guarda un resultado completo; de paso se quitan las entradas vencidas.
            if (sets.Count > 0 && classificationComplete) {
                DateTime now = DateTime.UtcNow;
                ConcurrentDictionary<string, CategorySets> cache = CacheOf(db);
                foreach (string staleKey in cache
                    .Where((pair) => (now - pair.Value.Stamp) >= CacheLifetime)
                    .Select((pair) => pair.Key).ToList()) {
                    CategorySets removed;
                    cache.TryRemove(staleKey, out removed);
                }
                // ToArray snapshots the list. The indexer replaces any existing entry for the key.
                cache[cacheKey] = new CategorySets {
                    Sets = sets.ToArray(),
                    Sampled = sample.Count,
                    Stamp = now,
                };
            }

            // The namer receives the whole sample size, not only the number of classified files.
            FolderNameResult result = namer.Suggest(sets, sample.Count, options.MaxCategories, options.MinShare);
            Logging.Instance.Debug(string.Format(
                "[AiNameFolder] '{0}': sample {1}, from DB {2}, via neighbours {3}, via AssetAI {4}, ",
                folderPath, sample.Count, fromGallery, fromNeighbours, fromAssetAi)
                + string.Format("classified {0} -> {1}", sets.Count, result == null ? "no name" : result.Name));
            return result;
        }

        // ------------------------------------------------------------------
        // Paso 2: vecinos por embedding.
        // ------------------------------------------------------------------

        private static List<DbService.FolderSampleFile> ClassifyByNeighbours(
            DbService db,
            IReadOnlyList<DbService.FolderSampleFile> files,
            List<IReadOnlyCollection<long>> sets,
            CancellationToken token)
        {
            // Adds an inferred set for each file whose neighbours yield categories, and returns
            // the files this pass could not classify. Those include Id 0 files, files without an
            // embedding, and every file when no in-memory index answers.
            List<DbService.FolderSampleFile> resolved = new List<DbService.FolderSampleFile>();
            List<DbService.FolderSampleFile> queryable = new List<DbService.FolderSampleFile>(files.Count);
            // Kept parallel to queryable: entry i is the embedding of file i.
            List<float[]> embeddings = new List<float[]>(files.Count);
            foreach (DbService.FolderSampleFile file in files) {
                token.ThrowIfCancellationRequested();
                if (file.Id <= 0L) {
                    resolved.Add(file);
                    continue;
                }
                float[] embedding = null;
                try {
                    embedding = db.GetEmbedding(file.Id);
                }
                catch (Exception ex) when (ex is System.Data.Common.DbException || ex is InvalidOperationException || ex is IOException) {
                    // Un embedding ilegible no descarta la muestra: el archivo pasa a AssetAI.
                    Logging.Instance.Warn("AI Name (folders): cannot read the stored embedding of "
                        + file.Id + ": " + ex.Message);
                }
                // A null embedding means none is stored for the file, so neighbours cannot be
                // searched.
                if (embedding == null) {
                    resolved.Add(file);
                }
                else {
                    queryable.Add(file);
                    embeddings.Add(embedding);
                }
            }
            if (queryable.Count == 0) {
                return resolved;
            }

            // queriedIds shares indexes with queryable and with the returned neighbour lists, and
            // is also used to spot self-matches.
            List<long> queriedIds = queryable.Select((file) => file.Id).ToList();
            List<List<DbService.SimilarItem>> neighbourSets;
            // When the batch search fails, every queryable file goes to AssetAI unchanged.
            if (!db.TryFindNearestInMemoryBatch(embeddings, Neighbours + 1, queriedIds, out neighbourSets)) {
                // Sin indice en memoria no se buscan vecinos: todos pasan a AssetAI.
                resolved.AddRange(queryable);
                return resolved;
            }

            // Una sola consulta para las categorias de todos los vecinos suficientemente parecidos.
            List<long> neighbourIds = neighbourSets
                .SelectMany((list) => list)
                .Where((item) => item.Similarity >= NeighbourMinSimilarity)
                .Select((item) => item.FileDataId)
                .Distinct()
                .ToList();
            Dictionary<long, List<long>> neighbourCategories = db.GetAiCategoryIdsOfFiles(neighbourIds);

            for (int index = 0; index < queryable.Count; index++) {
                List<IReadOnlyCollection<long>> neighbourCandidates = new List<IReadOnlyCollection<long>>();
                // If fewer neighbour lists come back than files were queried, the remaining files
                // get no candidates and fall through to AssetAI.
                if (index < neighbourSets.Count) {
                    foreach (DbService.SimilarItem item in neighbourSets[index]) {
                        // Drops the file's own match and any neighbour below the similarity
                        // threshold.
                        if (item.FileDataId == queriedIds[index] || item.Similarity < NeighbourMinSimilarity) {
                            continue;
                        }
                        List<long> categoryIds;
                        // Neighbours without stored categories add no candidate.
                        if (neighbourCategories.TryGetValue(item.FileDataId, out categoryIds)) {
                            neighbourCandidates.Add(categoryIds);
                        }
                    }
                }
                // An empty inference sends the file on to AssetAI.
                IReadOnlyCollection<long> inferred = FolderCategoryNamer.InferFromNeighbours(neighbourCandidates);
                if (inferred.Count > 0) {
                    sets.Add(inferred);
                }
                else {
                    resolved.Add(queryable[index]);
                }
            }
            return resolved;
        }

        // ------------------------------------------------------------------
        // Paso 3: microanalisis AssetAI, solo para modelos sin categorias.
        // ------------------------------------------------------------------

        /// <returns>
        /// <c>true</c> si el analisis se completo (o no habia ningun preview legible);
        /// <c>false</c> si el servicio no estaba sirviendo o respondio menos imagenes
        /// de las enviadas.
        /// </returns>
        private static bool ClassifyByAssetAi(
            IReadOnlyList<DbService.FolderSampleFile> files,
            List<IReadOnlyCollection<long>> sets,
            CancellationToken token)
        {
            // Returns false when the service is absent or not running. That keeps the folder out
            // of the cache, so a later call tries again.
            try {
                if (!AssetAIQuery.IsInstalled() || !AssetAIQuery.IsServiceRunning()) {
                    // El servicio no se inicia desde aca.
                    Logging.Instance.Debug(string.Format(
                        "[AiNameFolder] AssetAI is not running: {0} models stay unclassified", files.Count));
                    return false;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException) {
                // A failure while checking the service is treated like a service that is not
                // running.
                return false;
            }

            // Se abren como mucho PreviewClassifyLimit previews, en orden de prioridad de preview.
            List<Bitmap> images = new List<Bitmap>();
            try {
                // Files are tried in preview-priority order. A file whose preview fails is skipped
                // without counting toward the cap.
                foreach (DbService.FolderSampleFile file in files.OrderBy((item) => Prinotix.Manager.ThumbnailsRender.GetPreviewPriority(item.Path))) {
                    token.ThrowIfCancellationRequested();
                    if (images.Count >= PreviewClassifyLimit) {
                        break;
                    }
                    Bitmap image = LoadPreview(file.Path, PreviewClassifySize);
                    if (image != null) {
                        images.Add(image);
                    }
                }
                if (images.Count == 0) {
                    // No se pudo leer ningun preview: reintentar no cambiaria nada.
                    Logging.Instance.Debug(string.Format(
                        "[AiNameFolder] no preview could be read for {0} unclassified models", files.Count));
                    // Returning true lets the result be cached even though these files added
                    // nothing.
                    return true;
                }

                int analysed = 0;
                int productive = 0;
                bool classificationComplete = true;
                using (AiNameProvider.TempImageFolder folder = new AiNameProvider.TempImageFolder()) {
                    // Las imagenes se envian en lotes de 5.
                    const int batchSize = 5;
                    // Example with 12 images: batches start at 0, 5 and 10, with counts 5, 5 and
                    // 2.
                    for (int start = 0; start < images.Count; start += batchSize) {
                        token.ThrowIfCancellationRequested();
                        int count = Math.Min(batchSize, images.Count - start);
                        List<string> paths = new List<string>(count);
                        for (int index = 0; index < count; index++) {
                            // The global image index is passed with each image so saved files from
                            // different batches do not share an index.
                            paths.Add(folder.Save(images[start + index], start + index));
                        }
                        AssetAIQuery.ExternalImageAnalysis[] analyses = AssetAIQuery.QueryAnalyzeImages(paths, 1000);
                        // No answer aborts the pass. Sets added by earlier batches stay in the
                        // list, but returning false keeps the result out of the cache.
                        if (analyses == null) {
                            Logging.Instance.Debug("[AiNameFolder] AssetAI did not answer ANALYZE-IMAGES");
                            return false;
                        }
                        // Processing continues with the answers received, but the result is marked
                        // incomplete.
                        if (analyses.Length < count) {
                            // Menos respuestas que imagenes: el resultado queda incompleto.
                            classificationComplete = false;
                            Logging.Instance.Debug(string.Format(
                                "[AiNameFolder] AssetAI answered {0} of {1} images: the result is incomplete",
                                analyses.Length, count));
                        }
                        foreach (AssetAIQuery.ExternalImageAnalysis analysis in analyses) {
                            // Only successful analyses count as analysed.
                            if (analysis == null || !analysis.Success) {
                                continue;
                            }
                            analysed++;
                            // Ids that are not positive are dropped and duplicates removed. An
                            // analysis with no ids left adds no set.
                            long[] categoryIds = analysis.Categories.Select((category) => category.ID)
                                .Where((id) => id > 0L).Distinct().ToArray();
                            if (categoryIds.Length > 0) {
                                productive++;
                                sets.Add(categoryIds);
                            }
                        }
                    }
                }
                Logging.Instance.Debug(string.Format(
                    "[AiNameFolder] AssetAI: {0} previews sent, {1} analysed, {2} with categories",
                    images.Count, analysed, productive));
                return classificationComplete;
            }
            finally {
                // Runs on every exit path, including cancellation and the early false return, so
                // every decoded bitmap is released.
                foreach (Bitmap image in images) {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a Bitmap copy so the rendered thumbnail can be disposed by the using block. It
        /// returns null for blank paths, missing thumbnails or read errors. Cancellation still
        /// propagates.
        /// </summary>
        private static Bitmap LoadPreview(string file, Size size)
        {
            if (string.IsNullOrWhiteSpace(file)) {
                return null;
            }
            try {
                string message = string.Empty;
                using (Image image = Prinotix.Manager.ThumbnailsRender.GetThumbnail(file, size, ref message, false, false)) {
                    return image == null ? null : new Bitmap(image);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException)) {
                Logging.Instance.Warn("AI Name (folders): cannot read the preview of " + file + ": " + ex.Message);
                return null;
            }
        }

        // ------------------------------------------------------------------
        // Caminata acotada del disco.
        // ------------------------------------------------------------------

        /// <summary>
        /// Camina la carpeta turnandose entre sus subcarpetas, con un tope de archivos
        /// revisados que no depende de <paramref name="limit"/>. Asi una subcarpeta grande
        /// no se lleva todo el cupo: cada subfolder aporta en su turno.
        /// </summary>
        private static List<string> ScanFolderOnDisk(string folderPath, int limit, AssetCategory category, CancellationToken token)
        {
            // Returns up to limit accepted paths. It returns an empty list for a blank path, a
            // non-positive limit, or a folder that is missing or cannot be checked.
            List<string> results = new List<string>();
            if (string.IsNullOrWhiteSpace(folderPath) || limit <= 0) {
                return results;
            }
            try {
                if (!Directory.Exists(folderPath)) {
                    return results;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
                return results;
            }

            // Cada subcarpeta de la raiz es una cola diferida; se toma un archivo por turno.
            DiskScanBudget budget = new DiskScanBudget(token);
            Stopwatch stopwatch = budget.Timer;
            List<IEnumerator<string>> queues = new List<IEnumerator<string>>();
            // Los archivos sueltos de la raiz van en su propia cola, para no tapar a las subcarpetas.
            queues.Add(DirectFiles(folderPath).GetEnumerator());
            // Reparse-point subfolders are left out, and each remaining subfolder becomes a lazy
            // walk.
            foreach (string subdir in SafeDirectories(folderPath)) {
                queues.Add(WalkFiles(subdir, budget).GetEnumerator());
            }

            int examined = 0;
            try {
                int index = 0;
                // The scan stops at whichever comes first: enough results, no queues left, the
                // examine cap, or the timeout.
                while (results.Count < limit && queues.Count > 0
                    && examined < DiskScanExamineLimit && stopwatch.ElapsedMilliseconds < DiskScanTimeoutMs) {
                    token.ThrowIfCancellationRequested();
                    // Example with queues A, B, C: A1, B1, C1, A2, and so on.
                    if (index >= queues.Count) {
                        index = 0;
                    }
                    // An exhausted or failing queue is removed without advancing index, so the
                    // next queue slides into the current slot.
                    if (!MoveNextSafe(queues[index])) {
                        queues[index].Dispose();
                        queues.RemoveAt(index);
                        continue;
                    }
                    // Every yielded file counts toward the examine cap, accepted or not.
                    examined++;
                    string file = queues[index].Current;
                    // El filtro se aplica archivo por archivo; el tope cuenta todos los revisados.
                    if (Accepts(category, file)) {
                        results.Add(file);
                    }
                    index++;
                }
            }
            finally {
                // Disposes the enumerators still open when a limit or cancellation ended the loop.
                foreach (IEnumerator<string> queue in queues) {
                    queue.Dispose();
                }
            }
            return results;
        }

        /// <summary>
        /// An I/O, access or path error ends just that queue instead of the whole scan.
        /// </summary>
        private static bool MoveNextSafe(IEnumerator<string> enumerator)
        {
            try {
                return enumerator.MoveNext();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
                return false;
            }
        }

        /// <summary>
        /// The listing is read in one call. Any error yields no files for that directory.
        /// </summary>
        private static IEnumerable<string> DirectFiles(string directory)
        {
            string[] files;
            try {
                files = Directory.GetFiles(directory);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
                files = Array.Empty<string>();
            }
            foreach (string file in files) {
                yield return file;
            }
        }

        /// <summary>
        /// Reparse points are filtered out so links are not followed during the walk.
        /// </summary>
        private static string[] SafeDirectories(string directory)
        {
            try {
                return Directory.GetDirectories(directory)
                    .Where((path) => !IsReparsePoint(path))
                    .ToArray();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
                return Array.Empty<string>();
            }
        }

        private static bool IsReparsePoint(string directory)
        {
            try {
                return (File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
                // A directory whose attributes cannot be read is treated as a reparse point and
                // skipped.
                return true;
            }
        }

        /// <summary>
        /// Mismo filtro de archivos que la galeria, salvo la categoria Other, que no acepta ninguno.
        /// </summary>
        private static bool Accepts(AssetCategory category, string path)
        {
            if (category == AssetCategory.Other) {
                return false;
            }
            return ItemsFilter.FilterItem(category, path);
        }

        private static VelroRen.Core.Types.DbCategory ToDbCategory(AssetCategory category)
        {
            // A plain numeric cast: it relies on both enums using the same numeric values.
            return (DbCategory)(int)category;
        }

        /// <summary>
        /// Exceptions from reading the rows propagate to the caller. With no rows, nothing is
        /// cached, so the next call queries again.
        /// </summary>
        private FolderCategoryNamer LoadNamer(DbService db)
        {
            if (_namer != null) {
                return _namer;
            }
            // Each row becomes a CategoryNode built from its Id, ParentId and Name.
            List<DbService.AiCategoryRow> rows = db.GetAiCategoryRows();
            if (rows.Count == 0) {
                return null;
            }
            _namer = new FolderCategoryNamer(
                rows.Select((row) => new CategoryNode(row.Id, row.ParentId, row.Name)),
                ExcludedTopLevel);
            return _namer;
        }

        private DbService GetDbService()
        {
            // A missing context, data layer or service all yield null.
            PluginContext context = PluginContext.Get(_plugin);
            return context == null ? null : context.DataBase == null ? null : context.DataBase.GetDbService();
        }

        /// <summary>
        /// Presupuesto de una caminata: directorios restantes y reloj, propio de cada llamada.
        /// </summary>
        private sealed class DiskScanBudget
        {
            /// <summary>
            /// One instance is shared by all WalkFiles enumerators of a single scan.
            /// </summary>
            private readonly CancellationToken _token;
            private int _directoriesLeft = DiskScanDirectoryLimit;

            public DiskScanBudget(CancellationToken token)
            {
                _token = token;
            }

            /// <summary>
            /// Starts when the budget is constructed. ScanFolderOnDisk uses this same stopwatch for
            /// its own loop timeout.
            /// </summary>
            public Stopwatch Timer { get; } = Stopwatch.StartNew();

            public bool TryEnterDirectory()
            {
                _token.ThrowIfCancellationRequested();
                // The counter is decremented only while time remains, because of short-circuit
                // evaluation. With a limit of 20000, the first 20000 entries succeed and the next
                // one fails. Once negative, it stays negative.
                return Timer.ElapsedMilliseconds < DiskScanTimeoutMs && --_directoriesLeft >= 0;
            }
        }

        /// <summary>
        /// A lazy walk using a stack, so it goes depth-first with the most recently listed child
        /// entered first. A directory is only entered when the round-robin asks for more files. The
        /// walk ends quietly when the budget runs out.
        /// </summary>
        private static IEnumerable<string> WalkFiles(string root, DiskScanBudget budget)
        {
            Stack<string> pending = new Stack<string>();
            pending.Push(root);
            while (pending.Count > 0) {
                // Checked before each pop, so a denied entry ends this walk, leaving its remaining
                // pending directories unvisited.
                if (!budget.TryEnterDirectory()) {
                    break;
                }
                string directory = pending.Pop();
                foreach (string file in DirectFiles(directory)) {
                    yield return file;
                }
                foreach (string child in SafeDirectories(directory)) {
                    pending.Push(child);
                }
            }
        }
    }
}
