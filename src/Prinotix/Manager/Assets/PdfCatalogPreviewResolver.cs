/*
 * Finds preview images for model files that have none by locating a PDF catalog near the model
 * folder, extracting its images, matching them to model files and writing them into a "pdf-images"
 * subfolder. Resolve drives the flow. It first reuses an existing folder whose marker shows the
 * current catalog version; otherwise it finds a PDF with FindPdf, extracts images through a chain
 * of fallbacks, and lets AssignImages try matching strategies until one yields matches. Extracted
 * images of the most recent PDF are cached in static fields under CacheLock, keyed by path, size
 * and write time. A hidden marker file records that a folder was written by the current
 * CatalogVersion, and CurrentFolders memoizes that check until ResetCaches clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Assets
{
    internal static class PdfCatalogPreviewResolver
    {
        public const string OutputFolderName = "pdf-images";
        /// <summary>
        /// The marker's text is the CatalogVersion integer that was current when the folder was
        /// last fully written.
        /// </summary>
        internal const string VersionMarkerFileName = ".prinotix-pdf-images";
        /// <summary>
        /// A folder whose marker holds a smaller number counts as outdated: Resolve deletes its
        /// generated images and extracts again, so raising this value forces every folder to be
        /// redone.
        /// </summary>
        public const int CatalogVersion = 4;
        /// <summary>
        /// Memo of IsCatalogFolderCurrent results, keyed by folder path with trailing separators
        /// trimmed and compared case-insensitively.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> CurrentFolders = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Splits a name into text and a trailing number of 1 to 4 digits, dropping spaces,
        /// underscores, hyphens or dashes between them; "Chair_012" gives "Chair" and "012".
        /// </summary>
        private static readonly Regex NameWithNumber = new Regex(@"^(.*?)[\s_\-–—]*(\d{1,4})$", RegexOptions.Compiled);
        /// <summary>
        /// Removes a trailing renderer tag from the listed set, optionally followed by digits, when
        /// a separator precedes it, so a renderer-specific copy of a model gets the same key as the
        /// base file.
        /// </summary>
        private static readonly Regex RendererSuffix = new Regex(@"[\s_\-]+(?:v[\s_\-]?ray|corona|fstorm|arnold|redshift|octane|scanline)\d*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Fallback for names that start with a number followed by a separator, such as "07 Lamp".
        /// </summary>
        private static readonly Regex LeadingNumber = new Regex(@"^(\d{1,4})[\s_\-\u2013\u2014]", RegexOptions.Compiled);
        /// <summary>
        /// FindPdf checks the model folder and at most this many ancestors.
        /// </summary>
        private const int MaxParentLevels = 3;
        /// <summary>
        /// Subfolders are also searched only at ancestor levels 1 up to this value; level 0 is
        /// never widened.
        /// </summary>
        private const int MaxSubfolderLevels = 2;
        /// <summary>
        /// Caps how many subfolders are listed per level, which bounds the directory scan in large
        /// trees.
        /// </summary>
        private const int MaxSubfolders = 50;
        /// <summary>
        /// Largest edit distance AssignByCaption accepts between a caption prefix and a model-name
        /// prefix.
        /// </summary>
        private const int MaxPrefixDistance = 2;
        private static readonly object CacheLock = new object();
        /// <summary>
        /// Matches the name_N.ext image names that Resolve writes, so RemoveOutdatedImages deletes
        /// only those and leaves other files in the folder.
        /// </summary>
        private static readonly Regex GeneratedImageName = new Regex(@"^.+_\d+\.(?:jpe?g|png|bmp|gif|tiff?)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Incremented before each write or delete attempt, so it counts attempts, including ones
        /// that then fail.
        /// </summary>
        internal static int DiskChanges { get; private set; }

        /// <summary>
        /// Single-entry cache that holds only the last PDF. _cachedTilesTried says whether sheet
        /// tiles were already the last extraction step behind _cachedImages. _cachedTiles holds a
        /// later tile extraction for the same key.
        /// </summary>
        private static string _cachedKey;
        private static List<PdfCatalogImage> _cachedImages;
        private static bool _cachedTilesTried;
        private static List<PdfCatalogImage> _cachedTiles;
        /// <summary>
        /// Captures the digits after the final underscore of a file name without extension.
        /// </summary>
        private static readonly Regex CatalogImageIndexRegex = new Regex(@"_(\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// A letter, one or two digits and a letter, such as "a12t"; this is the shape LabelKey
        /// produces.
        /// </summary>
        private static readonly Regex AbbreviatedModel = new Regex(@"^([a-z])(\d{1,2})([a-z])$", RegexOptions.Compiled);
        /// <summary>
        /// A number followed by letters, such as "105B", read as model 105, variant "B".
        /// </summary>
        private static readonly Regex NumberVariantModel = new Regex(@"^(\d{1,4})([A-Za-z]+)$", RegexOptions.Compiled);

        /// <summary>
        /// Clearing both caches makes the next Resolve re-read markers from disk and extract again.
        /// CurrentFolders is cleared outside the lock because it is a concurrent dictionary.
        /// </summary>
        internal static void ResetCaches()
        {
            lock (CacheLock)
            {
                _cachedKey = null;
                _cachedImages = null;
                _cachedTiles = null;
                _cachedTilesTried = false;
            }
            CurrentFolders.Clear();
        }

        /// <summary>
        /// True only when the marker exists, parses as an integer and is at least CatalogVersion.
        /// The result is memoized, including a false caused by an exception, so later disk changes
        /// go unseen until ResetCaches runs or WriteVersionMarker overwrites the entry.
        /// </summary>
        internal static bool IsCatalogFolderCurrent(string catalogDirectory)
        {
            if (string.IsNullOrEmpty(catalogDirectory)) return false;
            return CurrentFolders.GetOrAdd(catalogDirectory.TrimEnd('\\', '/'), directory =>
            {
                try
                {
                    string marker = Path.Combine(directory, VersionMarkerFileName);
                    return File.Exists(marker)
                           && int.TryParse(File.ReadAllText(marker).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int version)
                           && version >= CatalogVersion;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Writes CatalogVersion into the hidden marker and records the folder as current; any
        /// failure is swallowed and leaves the folder outdated, so a later run retries it.
        /// </summary>
        private static void WriteVersionMarker(string catalogDirectory)
        {
            try
            {
                string marker = Path.Combine(catalogDirectory, VersionMarkerFileName);
                // Writing with File.WriteAllText over an existing hidden file throws, so the
                // attribute is reset first and set again after writing.
                if (File.Exists(marker)) File.SetAttributes(marker, FileAttributes.Normal);
                DiskChanges++;
                File.WriteAllText(marker, CatalogVersion.ToString(CultureInfo.InvariantCulture));
                File.SetAttributes(marker, FileAttributes.Hidden);
                CurrentFolders[catalogDirectory.TrimEnd('\\', '/')] = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A PDF replaced in place with a different size or write time gets a new key and misses
        /// the cache. If reading the file info throws, for example on a missing file, the bare path
        /// is the key.
        /// </summary>
        private static string CacheKey(string pdf)
        {
            try
            {
                FileInfo file = new FileInfo(pdf);
                return $"{pdf}|{file.Length}|{file.LastWriteTimeUtc.Ticks}";
            }
            catch (Exception)
            {
                return pdf;
            }
        }

        /// <summary>
        /// tilesTried can be true only on a cache hit; a miss always reports false.
        /// </summary>
        private static List<PdfCatalogImage> GetCachedImages(string pdf, out bool tilesTried)
        {
            lock (CacheLock)
            {
                bool hit = _cachedKey == CacheKey(pdf);
                tilesTried = hit && _cachedTilesTried;
                return hit ? _cachedImages : null;
            }
        }

        /// <summary>
        /// Storing new images drops any cached tiles, since those belonged to whatever key was
        /// cached before.
        /// </summary>
        private static void SetCachedImages(string pdf, List<PdfCatalogImage> images, bool tilesTried)
        {
            lock (CacheLock)
            {
                _cachedKey = CacheKey(pdf);
                _cachedImages = images;
                _cachedTilesTried = tilesTried;
                _cachedTiles = null;
            }
        }

        private static List<PdfCatalogImage> GetCachedTiles(string pdf)
        {
            lock (CacheLock)
            {
                return _cachedKey == CacheKey(pdf) ? _cachedTiles : null;
            }
        }

        /// <summary>
        /// Tiles are kept only while the cache still holds this PDF, so they never attach to images
        /// that another call stored for a different file in between.
        /// </summary>
        private static void SetCachedTiles(string pdf, List<PdfCatalogImage> tiles)
        {
            lock (CacheLock)
            {
                if (_cachedKey == CacheKey(pdf)) _cachedTiles = tiles;
            }
        }

        /// <summary>
        /// Returns a map from each orphan model path that got previews to the image paths written
        /// or found for it. The map is empty when there are no orphans, no PDF, no images, no
        /// match, or the run is cancelled. A null isExcluded is tolerated; isCancelled and log are
        /// invoked directly.
        /// </summary>
        internal static Dictionary<string, List<string>> Resolve(string directory, IList<string> allModelFiles,
            IList<string> orphanFiles, Func<string, bool> isExcluded, Func<bool> isCancelled, Action<string> log)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (orphanFiles.Count == 0) return result;
            isExcluded = isExcluded ?? (path => false);

            string outputDirectory = Path.Combine(directory, OutputFolderName);
            // An existing, current folder that already covers every orphan is used without opening
            // the PDF.
            if (TryUseExisting(outputDirectory, orphanFiles, isExcluded, result))
            {
                log($"[PdfCatalog] {directory}: using existing {OutputFolderName}");
                return result;
            }

            string pdf = FindPdf(directory, isCancelled);
            if (pdf == null) return result;
            bool tilesTried;
            List<PdfCatalogImage> images = GetCachedImages(pdf, out tilesTried);
            // Extraction fallbacks run in order: embedded images, annotation posters, full pages,
            // then sheet tiles. Each runs only if the previous one returned nothing and the run is
            // not cancelled. tilesTried stops the later tile retry from repeating the last step.
            if (images == null)
            {
                images = PdfImageExtractor.Extract(pdf, isCancelled, log);
                if (images.Count == 0 && !isCancelled())
                    images = PdfImageExtractor.ExtractAnnotationPosters(pdf, isCancelled, log);
                if (images.Count == 0 && !isCancelled())
                    images = PdfImageExtractor.ExtractFullPages(pdf, isCancelled, log);
                if (images.Count == 0 && !isCancelled())
                {
                    images = PdfImageExtractor.ExtractSheetTiles(pdf, isCancelled, log);
                    tilesTried = true;
                }
                // Results from a cancelled run are not cached because they may be partial.
                if (!isCancelled()) SetCachedImages(pdf, images, tilesTried);
            }
            if (images.Count == 0 || isCancelled()) return result;

            // An existing folder without a current marker holds images from an older extraction.
            bool outdated = Directory.Exists(outputDirectory) && !IsCatalogFolderCurrent(outputDirectory);

            // When outdated, every model file is matched, not only orphans, because
            // RemoveOutdatedImages will clear the folder and their images must be rewritten;
            // assignable still limits the returned map to orphans.
            IList<string> models = outdated ? allModelFiles.Concat(orphanFiles).Distinct(StringComparer.OrdinalIgnoreCase).ToList() : orphanFiles;
            HashSet<string> assignable = new HashSet<string>(orphanFiles, StringComparer.OrdinalIgnoreCase);

            string mode;
            Dictionary<string, List<PdfCatalogImage>> perKeyImages = AssignImages(images, allModelFiles, models, log, out mode);
            // Images that matched nothing get one retry with sheet tiles, cached separately from
            // the first extraction, unless tiles were already the source.
            if (perKeyImages.Count == 0 && !tilesTried && !isCancelled())
            {
                List<PdfCatalogImage> tiles = GetCachedTiles(pdf);
                if (tiles == null)
                {
                    tiles = PdfImageExtractor.ExtractSheetTiles(pdf, isCancelled, log);
                    if (!isCancelled()) SetCachedTiles(pdf, tiles);
                }
                if (tiles.Count > 0)
                {
                    images = tiles;
                    perKeyImages = AssignImages(images, allModelFiles, models, log, out mode);
                }
            }
            if (perKeyImages.Count == 0)
            {
                log($"[PdfCatalog] {pdf}: {images.Count} images, nothing matched");
                return result;
            }

            // Old images are removed only once a match exists, so a run that matches nothing
            // leaves the previous folder intact.
            if (outdated) RemoveOutdatedImages(outputDirectory, log);

            bool anyWritten = false;
            bool anyFailed = false;
            foreach (KeyValuePair<string, List<PdfCatalogImage>> pair in perKeyImages)
            {
                List<string> files = new List<string>();
                int position = 0;
                // Non-wire images come first, then reading order. Position counts excluded paths
                // too, so numbering is stable: if key_1 is excluded, the next image is still
                // key_2.
                foreach (PdfCatalogImage image in pair.Value.OrderBy(i => i.IsWire).ThenBy(i => i.Order))
                {
                    position++;
                    string path = Path.Combine(outputDirectory, $"{pair.Key}_{position}{image.Extension}");
                    if (isExcluded(path)) continue;
                    DiskChanges++;
                    try
                    {
                        Directory.CreateDirectory(outputDirectory);
                        File.WriteAllBytes(path, image.Data);
                    }
                    catch (Exception exception)
                    {
                        log($"[PdfCatalog] {path}: {exception.Message}");
                        anyFailed = true;
                        continue;
                    }
                    files.Add(path);
                }
                if (files.Count > 0)
                {
                    anyWritten = true;
                    // Deletes files of this key left from an earlier run, such as key_5 when only
                    // four images were written now.
                    RemoveStaleFiles(outputDirectory, pair.Key, files);
                    // Several model files can share one key, for example the same name with
                    // different extensions; each orphan among them gets its own copy of the list.
                    foreach (string orphan in FilesOfKey(pair.Key, models))
                    {
                        if (!assignable.Contains(orphan)) continue;
                        result[orphan] = files.ToList();
                        log($"[PdfCatalog] {Path.GetFileName(orphan)} <- {files.Count} images from {Path.GetFileName(pdf)} ({mode})");
                    }
                }
            }
            // The marker is written only when something was written and no write failed, so a
            // partial folder stays outdated and is redone next time.
            if (anyWritten && !anyFailed) WriteVersionMarker(outputDirectory);
            return result;
        }

        /// <summary>
        /// Deletes generated name_N images. The first exception ends the loop and is logged, so
        /// files after it remain.
        /// </summary>
        private static void RemoveOutdatedImages(string outputDirectory, Action<string> log)
        {
            int removed = 0;
            try
            {
                foreach (string file in Directory.GetFiles(outputDirectory))
                {
                    if (!GeneratedImageName.IsMatch(Path.GetFileName(file))) continue;
                    DiskChanges++;
                    File.Delete(file);
                    removed++;
                }
            }
            catch (Exception exception)
            {
                log($"[PdfCatalog] {outputDirectory}: {exception.Message}");
            }
            if (removed > 0) log($"[PdfCatalog] {outputDirectory}: {removed} images from an older extraction removed");
        }

        /// <summary>
        /// Strategies run in a fixed order and the first non-empty result wins, with mode naming
        /// it. The last step depends on whether any image carries a model number: if one does,
        /// captions are used; if none do, reading order.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignImages(List<PdfCatalogImage> images,
            IList<string> allModelFiles, IList<string> orphanFiles, Action<string> log, out string mode)
        {
            Dictionary<string, List<PdfCatalogImage>> perKey = AssignByVariant(images, allModelFiles, orphanFiles, out mode);
            if (perKey.Count == 0) perKey = AssignByLabel(images, orphanFiles, out mode);
            if (perKey.Count == 0) perKey = AssignByLabelGroups(images, allModelFiles, orphanFiles, out mode);
            if (perKey.Count == 0)
                perKey = images.Any(image => image.ModelNumber.HasValue)
                    ? AssignByCaption(images, allModelFiles, orphanFiles, out mode)
                    : AssignByOrder(images, allModelFiles, orphanFiles, out mode, log);
            return perKey;
        }

        /// <summary>
        /// Deletes files named exactly key_digits, in any extension, that are not in current; all
        /// errors are ignored.
        /// </summary>
        private static void RemoveStaleFiles(string outputDirectory, string key, ICollection<string> current)
        {
            try
            {
                Regex pattern = new Regex("^" + Regex.Escape(key) + @"_\d+$", RegexOptions.IgnoreCase);
                foreach (string file in Directory.GetFiles(outputDirectory))
                {
                    if (pattern.IsMatch(Path.GetFileNameWithoutExtension(file)) && !current.Contains(file, StringComparer.OrdinalIgnoreCase))
                    {
                        DiskChanges++;
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True when the image's immediate parent folder is named pdf-images, in any letter case,
        /// wherever that folder is.
        /// </summary>
        internal static bool IsInCatalogFolder(string imagePath)
        {
            return string.Equals(Path.GetFileName(Path.GetDirectoryName(imagePath) ?? string.Empty), OutputFolderName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only when the image sits in pdf-images directly below the model's own folder and is
        /// named key, underscore, digits. For model "D:\m\Chair_12.max" the key is "chair_012", so
        /// "D:\m\pdf-images\chair_012_3.jpg" qualifies.
        /// </summary>
        internal static bool IsCatalogImageOf(string modelFile, string imagePath)
        {
            if (string.IsNullOrEmpty(modelFile) || string.IsNullOrEmpty(imagePath)) return false;
            if (!IsInCatalogFolder(imagePath)) return false;
            string modelDirectory = Path.GetDirectoryName(modelFile) ?? string.Empty;
            string galleryDirectory = Path.GetDirectoryName(Path.GetDirectoryName(imagePath) ?? string.Empty) ?? string.Empty;
            if (!string.Equals(modelDirectory.TrimEnd('\\', '/'), galleryDirectory.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)) return false;
            string imageName = Path.GetFileNameWithoutExtension(imagePath) ?? string.Empty;
            string suffix = KeyOf(modelFile);
            // The length check requires at least one character after the underscore, since All on
            // an empty sequence would be true.
            return imageName.Length > suffix.Length + 1
                   && imageName.StartsWith(suffix + "_", StringComparison.OrdinalIgnoreCase)
                   && imageName.Skip(suffix.Length + 1).All(char.IsDigit);
        }

        /// <summary>
        /// Unnumbered names, and numbers too large for an int, get int.MaxValue so they sort after
        /// every numbered image.
        /// </summary>
        internal static int GetCatalogImageIndex(string imagePath)
        {
            Match match = CatalogImageIndexRegex.Match(Path.GetFileNameWithoutExtension(imagePath) ?? string.Empty);
            return match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int index)
                ? index
                : int.MaxValue;
        }

        /// <summary>
        /// Returns the entries of the given list whose parsed key equals key, ignoring case.
        /// </summary>
        private static List<string> FilesOfKey(string key, IList<string> orphanFiles)
        {
            return orphanFiles.Where(file => string.Equals(KeyOf(file), key, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string KeyOf(string file)
        {
            string prefix;
            int? number;
            string key;
            ParseKey(file, out prefix, out number, out key);
            return key;
        }

        /// <summary>
        /// Produces one of three shapes. "Chair-12" gives number 12 and text "chair_012"; "07 Lamp"
        /// gives an empty prefix, number 7 and text "007"; a name with no usable number gives null
        /// prefix and number and keeps the name unchanged as text. A bare "12" gives text "012".
        /// </summary>
        private static void ParseKey(string file, out string prefix, out int? number, out string text)
        {
            string name = Path.GetFileNameWithoutExtension(file) ?? string.Empty;
            string withoutRenderer = RendererSuffix.Replace(name, string.Empty);
            // If stripping the renderer tag would leave nothing, the full name is kept.
            if (withoutRenderer.Length > 0) name = withoutRenderer;
            Match match = NameWithNumber.Match(name);
            if (!match.Success)
            {
                Match leading = LeadingNumber.Match(name);
                if (leading.Success)
                {
                    prefix = string.Empty;
                    // Up to four digits always fit in an int, so Parse cannot fail here.
                    number = int.Parse(leading.Groups[1].Value, CultureInfo.InvariantCulture);
                    text = number.Value.ToString("000", CultureInfo.InvariantCulture);
                    return;
                }
                prefix = null;
                number = null;
                text = name;
                return;
            }
            prefix = PdfImageExtractor.CompactPrefix(match.Groups[1].Value);
            number = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            string numeric = number.Value.ToString("000", CultureInfo.InvariantCulture);
            // Only letters and digits survive, lowercased, so "Big Chair" becomes "bigchair" and
            // the key is "bigchair_012" for number 12.
            string letters = new string(match.Groups[1].Value.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            text = letters.Length == 0 ? numeric : letters + "_" + numeric;
        }

        /// <summary>
        /// Levenshtein edit distance kept in a single row: diagonal holds the previous row's value
        /// for j-1 before it is overwritten. "abc" to "abd" is 1.
        /// </summary>
        private static int Distance(string a, string b)
        {
            int[] costs = new int[b.Length + 1];
            for (int i = 0; i <= b.Length; i++) costs[i] = i;
            for (int i = 1; i <= a.Length; i++)
            {
                int diagonal = costs[0];
                costs[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int up = costs[j];
                    costs[j] = Math.Min(Math.Min(costs[j] + 1, costs[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = up;
                }
            }
            return costs[b.Length];
        }

        /// <summary>
        /// "A_12 pose b" splits to a, 12, pose, b and gives "a12b"; without a one-letter token
        /// after "pose" the surface defaults to 't', as in "a12t". Returns null when there are
        /// fewer than two tokens, the first does not start with a letter, or the second is not
        /// plain digits. The number is not padded, so "a_05" gives "a5t".
        /// </summary>
        private static string LabelKey(string label)
        {
            string[] tokens = label.ToLowerInvariant().Split(new[] { '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 2 || !char.IsLetter(tokens[0][0]) || !int.TryParse(tokens[1], NumberStyles.None, CultureInfo.InvariantCulture, out int number)) return null;
            char surface = 't';
            int pose = Array.IndexOf(tokens, "pose");
            if (pose >= 0 && pose + 1 < tokens.Length && tokens[pose + 1].Length == 1 && char.IsLetter(tokens[pose + 1][0])) surface = tokens[pose + 1][0];
            return tokens[0][0] + number.ToString(CultureInfo.InvariantCulture) + surface;
        }

        /// <summary>
        /// Matches images carrying both a model number and a variant to files named number plus
        /// letters. The result is keyed by the file name itself. KeyOf returns such a name
        /// unchanged because it neither ends nor starts with a number followed by a separator, so
        /// Resolve's FilesOfKey finds it.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignByVariant(List<PdfCatalogImage> images,
            IList<string> allModelFiles, IList<string> orphanFiles, out string mode)
        {
            mode = "variants";
            Dictionary<string, List<PdfCatalogImage>> result = new Dictionary<string, List<PdfCatalogImage>>(StringComparer.OrdinalIgnoreCase);
            List<PdfCatalogImage> labelled = images.Where(i => i.ModelNumber.HasValue && i.Variant != null).ToList();
            if (labelled.Count == 0) return result;
            HashSet<string> orphanNames = new HashSet<string>(orphanFiles.Select(file => Path.GetFileNameWithoutExtension(file) ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            Dictionary<int, HashSet<string>> modelVariants = new Dictionary<int, HashSet<string>>();
            foreach (string file in allModelFiles)
            {
                Match match = NumberVariantModel.Match(Path.GetFileNameWithoutExtension(file) ?? string.Empty);
                if (!match.Success) continue;
                int number = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                HashSet<string> variants;
                // Collects, per model number, the variant letters present among all model files,
                // orphans or not.
                if (!modelVariants.TryGetValue(number, out variants)) modelVariants[number] = variants = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                variants.Add(match.Groups[2].Value);
            }
            foreach (IGrouping<int, PdfCatalogImage> group in labelled.GroupBy(i => i.ModelNumber.Value))
            {
                HashSet<string> variants;
                if (!modelVariants.TryGetValue(group.Key, out variants)) continue;
                Dictionary<string, List<PdfCatalogImage>> byVariant = group.GroupBy(i => i.Variant, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);
                List<string> detachedTables = variants.Where(variant => !byVariant.ContainsKey(variant)).ToList();
                List<string> unlabelledZones = byVariant.Keys.Where(variant => !variants.Contains(variant)).ToList();
                // When exactly one known variant has no images and the only unknown variant label
                // is empty, the unlabelled images go to that variant: files 105A and 105B with
                // labels "A" and "" send the "" images to 105B.
                if (detachedTables.Count == 1 && unlabelledZones.Count == 1 && unlabelledZones[0].Length == 0)
                    byVariant[detachedTables[0]] = byVariant[unlabelledZones[0]];
                foreach (string variant in variants)
                {
                    List<PdfCatalogImage> variantImages;
                    if (!byVariant.TryGetValue(variant, out variantImages)) continue;
                    // Picks the first orphan name with this number and variant; names differing
                    // only in extension were merged by the set.
                    string orphan = orphanNames.FirstOrDefault(name =>
                    {
                        Match match = NumberVariantModel.Match(name);
                        return match.Success && int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) == group.Key && string.Equals(match.Groups[2].Value, variant, StringComparison.OrdinalIgnoreCase);
                    });
                    if (orphan != null) result[orphan] = variantImages.OrderBy(image => image.Order).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Matches labelled images to orphans named like "a12t" through LabelKey. For such names
        /// KeyOf also returns the name, so the result keys line up in Resolve.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignByLabel(List<PdfCatalogImage> images, IList<string> orphanFiles, out string mode)
        {
            mode = "names";
            Dictionary<string, List<PdfCatalogImage>> result = new Dictionary<string, List<PdfCatalogImage>>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> orphanKeys = new HashSet<string>(
                orphanFiles.Select(file => Path.GetFileNameWithoutExtension(file) ?? string.Empty)
                    .Where(name => AbbreviatedModel.IsMatch(name.ToLowerInvariant())), StringComparer.OrdinalIgnoreCase);
            if (orphanKeys.Count == 0) return result;
            foreach (PdfCatalogImage image in images.Where(i => i.Label != null))
            {
                string key = LabelKey(image.Label);
                if (key == null || !orphanKeys.Contains(key)) continue;
                List<PdfCatalogImage> list;
                if (!result.TryGetValue(key, out list)) result[key] = list = new List<PdfCatalogImage>();
                list.Add(image);
            }
            return result;
        }

        /// <summary>
        /// Pairs label groups with numeric model keys by position. Groups take the first two label
        /// tokens and are ordered by their earliest image. Model keys are sorted as strings, which
        /// follows numeric order because KeyOf pads to three digits.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignByLabelGroups(List<PdfCatalogImage> images,
            IList<string> allModelFiles, IList<string> orphanFiles, out string mode)
        {
            mode = "name groups";
            Dictionary<string, List<PdfCatalogImage>> result = new Dictionary<string, List<PdfCatalogImage>>(StringComparer.OrdinalIgnoreCase);
            List<PdfCatalogImage> labelled = images.Where(i => i.Label != null).ToList();
            // Gives up unless at least half the images have labels: with 10 images, 4 labels are
            // too few.
            if (labelled.Count == 0 || labelled.Count < images.Count / 2) return result;
            Func<string, string> groupOf = label =>
            {
                string[] tokens = label.ToLowerInvariant().Split(new[] { '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return tokens.Length < 2 ? null : tokens[0] + "_" + tokens[1];
            };
            List<IGrouping<string, PdfCatalogImage>> groups = labelled.Where(i => groupOf(i.Label) != null)
                .GroupBy(i => groupOf(i.Label))
                .OrderBy(g => g.Min(i => i.Order))
                .ToList();

            List<string> numbers = groups.Select(g => g.Key.Split('_')[1]).ToList();
            // Requires at least one repeated second token across groups, such as "front_1" and
            // "side_1"; otherwise an empty result passes control to the next strategy.
            if (numbers.Distinct().Count() == numbers.Count) return result;

            // Only .max or .maxc files are counted when any exist, so other files do not add keys.
            List<string> models = allModelFiles.Where(IsMax).ToList();
            if (models.Count == 0) models = allModelFiles.ToList();
            List<string> modelKeys = models.Select(KeyOf).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(key => key, StringComparer.OrdinalIgnoreCase).ToList();
            if (modelKeys.Count != groups.Count) return result;
            // Only keys made purely of digits, such as "012" from "12.max", are paired.
            if (modelKeys.Any(key => key.Any(c => !char.IsDigit(c)))) return result;

            HashSet<string> orphanKeys = new HashSet<string>(orphanFiles.Select(KeyOf), StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < modelKeys.Count; i++)
            {
                if (orphanKeys.Contains(modelKeys[i]))
                    result[modelKeys[i]] = groups[i].OrderBy(image => image.Order).ToList();
            }
            return result;
        }

        /// <summary>
        /// For each image with a model number, candidates are model keys with the same number.
        /// Without a caption prefix every such key receives the image. With a prefix, the single
        /// closest model prefix within MaxPrefixDistance wins; a tie for closest drops the image;
        /// if none is close enough, keys with an empty prefix are used.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignByCaption(List<PdfCatalogImage> images,
            IList<string> allModelFiles, IList<string> orphanFiles, out string mode)
        {
            mode = "captions";
            Dictionary<string, Tuple<string, int>> modelKeyToPrefixAndNumber = new Dictionary<string, Tuple<string, int>>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in allModelFiles.Concat(orphanFiles))
            {
                string prefix;
                int? number;
                string key;
                ParseKey(file, out prefix, out number, out key);
                // Orphans come after all models, so when both parse to the same key the orphan's
                // prefix and number are kept.
                if (number.HasValue) modelKeyToPrefixAndNumber[key] = new Tuple<string, int>(prefix, number.Value);
            }
            HashSet<string> orphanKeys = new HashSet<string>(orphanFiles.Select(KeyOf), StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<PdfCatalogImage>> result = new Dictionary<string, List<PdfCatalogImage>>(StringComparer.OrdinalIgnoreCase);
            foreach (PdfCatalogImage image in images.Where(i => i.ModelNumber.HasValue))
            {
                List<KeyValuePair<string, Tuple<string, int>>> sameNumber = modelKeyToPrefixAndNumber
                    .Where(m => m.Value.Item2 == image.ModelNumber.Value).ToList();
                List<string> candidateKeys;
                if (string.IsNullOrEmpty(image.Prefix))
                {
                    candidateKeys = sameNumber.Select(m => m.Key).ToList();
                }
                else
                {
                    var scored = sameNumber.Where(m => m.Value.Item1.Length > 0)
                        .Select(m => new { m.Key, Distance = Distance(m.Value.Item1, image.Prefix) })
                        .Where(m => m.Distance <= MaxPrefixDistance)
                        .OrderBy(m => m.Distance).ToList();
                    if (scored.Count == 0)
                    {
                        candidateKeys = sameNumber.Where(m => m.Value.Item1.Length == 0).Select(m => m.Key).ToList();
                        if (candidateKeys.Count == 0) continue;
                    }
                    else if (scored.Count > 1 && scored[0].Distance == scored[1].Distance)
                    {
                        // Two model prefixes at the same smallest distance cannot be told apart,
                        // so the image is left unassigned.
                        continue;
                    }
                    else
                    {
                        candidateKeys = new List<string> { scored[0].Key };
                    }
                }
                // An image can land in several keys here when the caption has no prefix.
                foreach (string key in candidateKeys)
                {
                    if (!orphanKeys.Contains(key)) continue;
                    List<PdfCatalogImage> list;
                    if (!result.TryGetValue(key, out list)) result[key] = list = new List<PdfCatalogImage>();
                    list.Add(image);
                }
            }
            return result;
        }

        /// <summary>
        /// Fallback when images carry no model numbers. If image and key counts differ but the
        /// count of image groups equals the key count, the i-th group goes to the i-th key: 3
        /// models with 6 images in groups 0, 1, 2 get two images each. Otherwise counts must match
        /// exactly and images pair one-to-one in reading order.
        /// </summary>
        private static Dictionary<string, List<PdfCatalogImage>> AssignByOrder(List<PdfCatalogImage> images,
            IList<string> allModelFiles, IList<string> orphanFiles, out string mode, Action<string> log)
        {
            mode = "reading order";
            Dictionary<string, List<PdfCatalogImage>> result = new Dictionary<string, List<PdfCatalogImage>>(StringComparer.OrdinalIgnoreCase);
            List<string> models = allModelFiles.Where(file => IsMax(file)).ToList();
            if (models.Count == 0) models = allModelFiles.ToList();
            List<string> modelKeys = models.Select(KeyOf).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(key => key, StringComparer.OrdinalIgnoreCase).ToList();
            HashSet<string> orphanKeys = new HashSet<string>(orphanFiles.Select(KeyOf), StringComparer.OrdinalIgnoreCase);

            // Images without a group value take no part in the table-row pairing.
            List<IGrouping<int, PdfCatalogImage>> groups = images.Where(image => image.Group.HasValue).GroupBy(image => image.Group.Value).OrderBy(group => group.Key).ToList();
            // Equal image and key counts skip this branch, so one image per model is preferred
            // over groups.
            if (images.Count != modelKeys.Count && groups.Count == modelKeys.Count)
            {
                mode = "table rows";
                for (int i = 0; i < modelKeys.Count; i++)
                    if (orphanKeys.Contains(modelKeys[i])) result[modelKeys[i]] = groups[i].OrderBy(image => image.Order).ToList();
                return result;
            }

            if (images.Count != modelKeys.Count)
            {
                log($"[PdfCatalog] no captions and {images.Count} images != {modelKeys.Count} models, skipped");
                return result;
            }
            List<PdfCatalogImage> ordered = images.OrderBy(image => image.Order).ToList();
            for (int i = 0; i < modelKeys.Count; i++)
                if (orphanKeys.Contains(modelKeys[i]))
                    result[modelKeys[i]] = new List<PdfCatalogImage> { ordered[i] };

            return result;
        }

        /// <summary>
        /// Path.GetExtension returns an empty string for a name without extension, which simply
        /// fails both comparisons.
        /// </summary>
        private static bool IsMax(string file)
        {
            string extension = Path.GetExtension(file);
            return extension.Equals(".max", StringComparison.OrdinalIgnoreCase) || extension.Equals(".maxc", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// All or nothing: succeeds only when the folder is current, holds files other than the
        /// marker and excluded paths, and every orphan has at least one key_N file. Otherwise
        /// result is left untouched and Resolve extracts again.
        /// </summary>
        private static bool TryUseExisting(string outputDirectory, IList<string> orphanFiles, Func<string, bool> isExcluded,
            Dictionary<string, List<string>> result)
        {
            if (!Directory.Exists(outputDirectory)) return false;
            if (!IsCatalogFolderCurrent(outputDirectory)) return false;
            string[] images = Directory.GetFiles(outputDirectory).Where(path => !isExcluded(path) && !string.Equals(Path.GetFileName(path), VersionMarkerFileName, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (images.Length == 0) return false;
            Dictionary<string, List<string>> assigned = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in orphanFiles)
            {
                Regex pattern = new Regex("^" + Regex.Escape(KeyOf(file)) + @"_\d+$", RegexOptions.IgnoreCase);
                // Sorting by the numeric index puts key_2 before key_10, which a plain string sort
                // would reverse.
                List<string> found = images.Where(path => pattern.IsMatch(Path.GetFileNameWithoutExtension(path))).OrderBy(GetCatalogImageIndex).ThenBy(path => path, StringComparer.OrdinalIgnoreCase).ToList();
                if (found.Count == 0) return false;
                assigned[file] = found;
            }
            foreach (KeyValuePair<string, List<string>> pair in assigned) result[pair.Key] = pair.Value;
            return true;
        }

        /// <summary>
        /// Collects the names of the folder and its ancestors, then walks upward level by level. At
        /// each level it returns the first PDF whose name equals one of those folder names, else
        /// the only PDF found there; a level with several unmatched PDFs is passed over. For
        /// "...\Sofas\Set1", "Sofas.pdf" in the parent matches at level 1.
        /// </summary>
        private static string FindPdf(string directory, Func<bool> isCancelled)
        {
            List<string> names = new List<string>();
            string current = directory;
            // Trailing separators are trimmed before GetDirectoryName, which would otherwise
            // return the same folder; the walk ends at the root, where it returns null.
            for (int level = 0; level <= MaxParentLevels && !string.IsNullOrEmpty(current); level++, current = Path.GetDirectoryName(current.TrimEnd('\\', '/')))
            {
                string name = Path.GetFileName(current.TrimEnd('\\', '/'));
                if (!string.IsNullOrEmpty(name)) names.Add(name);
            }
            current = directory;
            for (int level = 0; level <= MaxParentLevels && !string.IsNullOrEmpty(current); level++, current = Path.GetDirectoryName(current.TrimEnd('\\', '/')))
            {
                if (isCancelled()) return null;
                List<string> pdfs = new List<string>();
                try
                {
                    // Errors listing a level are swallowed, and whatever PDFs were collected
                    // before the error are still considered.
                    pdfs.AddRange(Directory.GetFiles(current, "*.pdf", SearchOption.TopDirectoryOnly));
                    if (level > 0 && level <= MaxSubfolderLevels)
                        foreach (string subdirectory in Directory.GetDirectories(current).Take(MaxSubfolders))
                            pdfs.AddRange(Directory.GetFiles(subdirectory, "*.pdf", SearchOption.TopDirectoryOnly));
                }
                catch (Exception)
                {
                }
                string directMatch = pdfs.FirstOrDefault(pdf => names.Contains(Path.GetFileNameWithoutExtension(pdf), StringComparer.OrdinalIgnoreCase));
                if (directMatch != null) return directMatch;
                if (pdfs.Count == 1) return pdfs[0];
            }
            return null;
        }
    }
}
