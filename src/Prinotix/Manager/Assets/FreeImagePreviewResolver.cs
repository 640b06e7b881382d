/*
 * Finds preview images for model files that got none by name, by looking at the folders around
 * them. Resolve tries these sources in order: an image named like the model folder or one of its
 * parents, merged with ResolveByTextures results; then ResolveByTextures alone; then images named
 * like the folder; then the PDF catalog resolver. ResolveByTextures reads each .max/.maxc texture
 * list through MaxStreamData, drops any image named in those lists, and walks subfolders and
 * parent folders. Model files are bucketed into group keys built from their cleaned names and
 * merged by similar names or shared textures; more than one group usually stops the search. Two
 * static directory caches and the MinPreviewFileSize and RejectSolidColorImages settings are
 * shared by all calls until ResetCaches clears the caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.AssetData;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Holds no instance state: all settings and caches are static, so every caller in the process
    /// shares MinPreviewFileSize, RejectSolidColorImages and the cached listings.
    /// </summary>
    internal static class FreeImagePreviewResolver
    {
        /// <summary>
        /// ParseSubfolderMask turns each &lt;...&gt; token into a whole-name, case-insensitive
        /// wildcard regex. This mask therefore matches any subfolder whose name contains preview,
        /// thumb, render, image or img, for example "Previews" or "3d_renders".
        /// </summary>
        public const string DefaultSubfolderMask = "<*preview*><*thumb*><*render*><*image*><*img*>";

        // max preview candidates; bigger sets are not the model's own previews
        private const int MaxCandidates = 30;

        // how deep below a folder images and textures are searched for
        private const int MaxSubfolderDepth = 2;
        /// <summary>
        /// Used by FindSiblingNamedImage, which checks the model folder plus up to 4 ancestors
        /// (five passes, up = 0..4), and by SearchParentFolders, which checks parent levels 1..4.
        /// </summary>
        private const int MaxParentLevels = 4;
        // a folder tree with more folders or models than this is not searched
        internal const int MaxParentDirectories   = 300;
        /// <summary>
        /// FindMaxFiles returns null once more than 20 model files are collected. The check runs
        /// after each folder's files are added, so one crowded folder can push the list well past
        /// 20 before the check stops the walk.
        /// </summary>
        private const  int MaxParentModels        = 20;

        // a year in parentheses: (2023), (17), (08)
        private const string ParenYear = @"\(\s*(?:(?:19|20)\d{2}|0[89]|[12]\d|30)\s*\)";

        // product folders with up to this many model groups may share one preview folder
        private const int MaxSharedProductGroups = 3;

        // model groups above which preview folders above the model folder are not searched
        private const int MaxSmartPreviewFolderGroups = 3;

        /// <summary>
        /// Each entry is a whole token after NameSplitter, and trailing digits are allowed, so
        /// "vray3" or "corona7" are dropped too. Example: "Chair_Corona.max" splits into "Chair"
        /// and "Corona", and "Corona" is removed, which leaves the key "chair".
        /// </summary>
        private static readonly Regex RendererToken = new Regex(
            @"^(?:vray|vra|v\-ray|vry|corona|cor|fstorm|mr|mentalray|arnold|octane|redshift|scanline|default|max|fbx|obj|3ds|dae|3d|3ddd|3dsky)\d*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches a bare token 1900-2099 such as "2019", or "max" followed by four digits such as
        /// "max2018". Two-digit years are handled only in parentheses, by ParenYearToken.
        /// </summary>
        private static readonly Regex YearToken = new Regex(
            @"^(?:(?:19|20)\d{2}|max\d{4})$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Strips a year glued to letters at the end of a token: "chair2019" becomes "chair". A
        /// year preceded by a digit is kept, because the lookbehind needs a letter right before it.
        /// </summary>
        private static readonly Regex GluedYear = new Regex(
            @"(?<=[a-z])(?:19|20)\d{2}$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // c/v renderer letter glued before a year in parentheses: c(2017), v(17)
        private static readonly Regex RendererLetterBeforeYear = new Regex(
            @"(?<![a-z0-9])[cv](?=\(\s*(?:(?:19|20)\d{2}|0[89]|[12]\d|30)\s*\))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // a year written as (2023), (17), (08)
        private static readonly Regex ParenYearToken = new Regex(
            @"\(\s*(?:(?:19|20)\d{2}|0[89]|[12]\d|30)\s*\)",
            RegexOptions.Compiled);

        // v-ray written as two words or with any separator between them
        private static readonly Regex VRayName = new Regex(
            @"(?<![a-z])v[\s_\-]?ray(?![a-z])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Runs of whitespace, underscore, hyphen, dot or parentheses count as one split. Leading
        /// or trailing separators yield empty strings, which every caller filters out.
        /// </summary>
        private static readonly Regex NameSplitter = new Regex(
            @"[\s_\-.()]+",
            RegexOptions.Compiled);

        // renderer name glued to the model name: "TableVray", "SceneCorona"
        private static readonly Regex GluedRenderer = new Regex(
            @"(?<=[a-z])(?:Corona|Cor|VRay|Vray)(?![a-z])",
            RegexOptions.Compiled);

        // preview folder named with "preview", "thumb" or "render"
        private static readonly Regex ExplicitPreviewFolder = new Regex(
            @"render|preview|thumb",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // catalog id: "<number>.<hex>"
        private static readonly Regex CatalogId = new Regex(
            @"^\d{4,}\.[0-9a-f]{8,}$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The lookarounds keep this from matching inside a longer alphanumeric run. This lets
        /// GetModelGroupKey cut a catalog id out of a name such as "Sofa 123456.0a1b2c3d".
        /// </summary>
        private static readonly Regex CatalogIdInName = new Regex(
            @"(?<![0-9a-z])\d{4,}\.[0-9a-f]{8,}(?![0-9a-z])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Group 1 holds the id when it is followed by separators and more text. Example:
        /// "123456.0a1b2c3d_Sofa" gives "123456.0a1b2c3d", while a bare id with no suffix does not
        /// match.
        /// </summary>
        private static readonly Regex CatalogIdWithSuffix = new Regex(
            @"^(\d{4,}\.[0-9a-f]{8,})[_\-\s]+\S.*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // directory listings cached during a scan: several models in one product folder are each
        // searched upward, without this all of them re-read the parent folders from disk
        private static readonly ConcurrentDictionary<string, List<string>> ModelFilesCache =
            new ConcurrentDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The key is the directory plus "|" plus the mask, so one folder listed under two masks
        /// gets two entries. A null mask gives the key "directory|".
        /// </summary>
        private static readonly ConcurrentDictionary<string, string[]> PreviewSubfoldersCache =
            new ConcurrentDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// 10 * 1024 = 10240 bytes, the same value MinPreviewFileSize starts with.
        /// </summary>
        internal const long DefaultMinPreviewFileSize = 10 * 1024;
        /// <summary>
        /// IsTooSmall rejects images below this size. A value of zero or less turns the size check
        /// off for every caller, because the property is static.
        /// </summary>
        internal static long MinPreviewFileSize { get; set; } = 10 * 1024;

        /// <summary>
        /// When true, IsUnusableImage also asks TextureImageFilter.IsSolidColor and rejects flat
        /// single-colour images.
        /// </summary>
        internal static bool RejectSolidColorImages { get; set; } = true;

        // catalog id at the start of a longer folder name
        private static string? GetCatalogIdPrefix(string folderName)
        {
            if (string.IsNullOrEmpty(folderName)) { return null; }
            // A folder name that is only an id, such as "123456.0a1b2c3d", gives null here because
            // nothing follows it; CatalogId covers that case in the callers.
            Match match = CatalogIdWithSuffix.Match(folderName);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Builds the key used to decide whether model files belong to one model. Example:
        /// "Chair_Corona_2019.max" gives "chair", and so does "Chair VRay.max". With "Sofa
        /// 123456.0a1b2c3d.max", the id is replaced by a space first and the key becomes "sofa".
        /// </summary>
        internal static string GetModelGroupKey(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName) ?? string.Empty;
            // a catalog id inside a longer file name is dropped, the rest of the name forms the key
            string idCut = CatalogIdInName.Replace(name, " ");
            // The id-free key is used only when an id was actually cut and something remains. For
            // "123456.0a1b2c3d.max" the cut name builds an empty key, so the full name is used and
            // gives "123456_0a1b2c3d".
            if (!string.Equals(idCut, name, StringComparison.Ordinal))
            {
                // An empty key means the rest of the name held only renderer marks or years, so
                // the full name is used instead.
                string beforeId = BuildModelGroupKey(idCut);
                if (beforeId.Length > 0) { return beforeId; }
            }
            return BuildModelGroupKey(name);
        }

        /// <summary>
        /// The order of replacements matters. The renderer letter goes first because its lookahead
        /// needs the parenthesised year to still be there: "Chair c(2017)" becomes "Chair (2017)",
        /// then "Chair  ", then the key "chair". Swapping the steps would leave a stray "c" token.
        /// </summary>
        private static string BuildModelGroupKey(string name)
        {

            // c(2017)/v(2017): renderer letter glued before a year is a renderer mark, not a model part
            name = RendererLetterBeforeYear.Replace(name, string.Empty);
            // a (2023) in parentheses: a catalog year, not a model part
            name = ParenYearToken.Replace(name, " ");
            // v-ray glued to the model name is not a separate suffix
            name = GluedRenderer.Replace(name, string.Empty);
            // "v ray"/"v-ray" is one renderer token
            string vray = VRayName.Replace(name, "vray");

            // After splitting, glued years are stripped from each token. Example: "Lamp_VRay2018"
            // becomes "Lamp_vray2018" through VRayName, then splits into "Lamp" and "vray2018".
            // GluedYear turns that into "vray", and RendererToken then drops it.
            List<string> tokens = NameSplitter.Split(vray)
                .Select(p => GluedYear.Replace(p, string.Empty))
                .Where(p => p.Length > 0)
                .ToList();

            // A lone "c" or "v" is dropped only when a corona or vray token is also present. So
            // "Table_c_Corona" becomes "table", while "Table_c" stays "table_c".
            bool hasCorona = tokens.Any(p => p.StartsWith("corona", StringComparison.OrdinalIgnoreCase));
            bool hasVRay = tokens.Any(p => p.StartsWith("vray", StringComparison.OrdinalIgnoreCase));

            // renderer marks, years and a lone renderer letter are not part of the model
            List<string> parts = tokens
                .Where(p => !RendererToken.IsMatch(p) && !YearToken.IsMatch(p))
                .Where(p => !hasCorona || !p.Equals("c", StringComparison.OrdinalIgnoreCase))
                .Where(p => !hasVRay || !p.Equals("v", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.ToLowerInvariant())
                .ToList();

            // Tokens are lower-cased and joined with "_". A name made only of renderer marks and
            // years, such as "vray_2019", gives an empty key.
            return string.Join("_", parts);
        }

        /// <summary>
        /// Preview matches for model files in the folder that got no preview by name.
        /// An image named like the model folder (next to it or in a preview folder above it) is used first,
        /// together with the images found through the texture lists of the model files; otherwise images
        /// outside the texture lists in the folder, its preview subfolders and parent folders up to 4 levels
        /// up are used. When nothing matches, images named like the folder itself are used, then a PDF
        /// catalog when enabled.
        /// </summary>
        internal static Dictionary<string, List<string>> Resolve(string directory, IList<string> allModelFiles,
                                                                 IList<string> orphanFiles, IEnumerable<string> imageExtensions,
                                                                 string? subfolderMask,
                                                                 Func<string, bool>? isExcluded, Func<bool> isCancelled, Action<string> log,
                                                                 bool useFreeImages = true, bool usePdfCatalog = false,
                                                                 Func<string, bool>? isModelFile = null,
                                                                 bool shareProductPreviews = false,
                                                                 bool preferPreviewFolders = false)
        {
            // Wraps the user predicate so it receives the path that GetPathBelowCommonFolder gives
            // for directory and the image, not the absolute path. Every helper below gets this
            // wrapped version.
            Func<string, bool> excludedByUser = isExcluded ?? (_ => false);
            isExcluded = path => excludedByUser(GetPathBelowCommonFolder(directory, path));
            // archives are never models or previews here
            allModelFiles = allModelFiles.Where(file => !IsArchive(file)).ToList();
            // Archives are removed from the orphans as well, so an archive-only orphan list ends
            // in the empty result below.
            orphanFiles = orphanFiles.Where(file => !IsArchive(file)).ToList();

            // With no orphan left there is nothing to assign. A fresh empty dictionary is
            // returned, and the PDF catalog is not tried.
            if (orphanFiles.Count == 0)
            {
                return new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            }

            Dictionary<string, List<string>> matches = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // With useFreeImages off, every image search is skipped, and only the PDF catalog
            // branch below can produce matches.
            if (useFreeImages)
            {
                // A non-null result is one image named like the model folder or one of its
                // ancestors that passed the model-group and texture checks.
                string? sibling = FindSiblingNamedImage(directory, allModelFiles, imageExtensions, subfolderMask, isExcluded, isCancelled, log, isModelFile, shareProductPreviews);
                if (sibling != null)
                {
                    // The texture search still runs so its other renders can follow the sibling
                    // image. If the scan was cancelled, an empty dictionary is used and each
                    // orphan gets only the sibling.
                    Dictionary<string, List<string>> texture =
                        isCancelled() ? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
                                      : ResolveByTextures(directory, allModelFiles, orphanFiles, imageExtensions, subfolderMask, isExcluded, isCancelled, log, shareProductPreviews, isModelFile, preferPreviewFolders);
                    // Every orphan gets the same sibling first, even when the texture search found
                    // nothing for it.
                    foreach (string orphan in orphanFiles)
                    {
                        // the image named like the model folder comes first, texture matches add the other renders
                        List<string> assigned = new List<string> { sibling };
                        log("[FreeImages] " + Path.GetFileName(orphan) + " <- " + sibling + " (named like the model folder, next to it)");
                        if (texture.TryGetValue(orphan, out List<string>? extra))
                        {
                            foreach (string other in extra)
                            {
                                // Duplicates are compared by path without case. A different path
                                // with byte-identical content is then caught by IsSameFileContent,
                                // so the same render stored in two folders is not listed twice.
                                if (!assigned.Contains(other, StringComparer.OrdinalIgnoreCase))
                                {
                                    // a copy of the same file found elsewhere is not another preview
                                    if (IsSameFileContent(sibling, other))
                                    {
                                        log("[FreeImages] " + Path.GetFileName(other) + ": same image as " + Path.GetFileName(sibling) + ", skipped");
                                        continue;
                                    }
                                    assigned.Add(other);
                                }
                            }
                        }
                        matches[orphan] = assigned;
                    }

                    return matches;
                }

                // Without a sibling image, the texture search result is returned as it is if it
                // matched anything.
                matches = ResolveByTextures(directory, allModelFiles, orphanFiles, imageExtensions, subfolderMask, isExcluded, isCancelled, log, shareProductPreviews, isModelFile, preferPreviewFolders);
                if (matches.Count > 0)
                {
                    return matches;
                }
            }

            // Only images in the folder itself are checked, and names from the texture lists of
            // the .max files are excluded.
            List<string> candidates = useFreeImages
                ? FindFolderNamedImages(directory, imageExtensions, isExcluded, ReadTextureNames(allModelFiles))
                : new List<string>();
            if (candidates.Count == 0)
            {
                // a PDF catalog folder may yet provide the rendered pages
                if (usePdfCatalog)
                {
                    // Reached only when every image search came up empty, so matches is still
                    // empty at this point.
                    return PdfCatalogPreviewResolver.Resolve(directory, allModelFiles, orphanFiles, isExcluded, isCancelled, log);
                }
                return matches;
            }

            foreach (string orphan in orphanFiles)
            {
                // Each orphan gets its own copy of the list, so later changes to one model's
                // previews do not reach the others.
                matches[orphan] = new List<string>(candidates);
                foreach (string candidate in candidates)
                {
                    log("[FreeImages] " + Path.GetFileName(orphan) + " <- " + candidate + " (named like the folder)");
                }
            }

            return matches;
        }

        internal static string GetPathBelowCommonFolder(string modelDirectory, string imagePath)
            => Prinotix.Classes.Extensions.StringExtensions.GetPathBelowCommonFolder(modelDirectory, imagePath);

        /// <summary>
        /// Clears this class's two listing caches and those of PreviewOrder, TextureImageFilter and
        /// PdfCatalogPreviewResolver. The caches are static and keyed by path, so without this call
        /// a listing stays in use for the rest of the process.
        /// </summary>
        internal static void ResetCaches()
        {
            AssignPreviews.PreviewOrder.ResetCache();
            // the folder may change between scans
            ModelFilesCache.Clear();
            PreviewSubfoldersCache.Clear();
            TextureImageFilter.ResetSolidCache();
            PdfCatalogPreviewResolver.ResetCaches();
        }

        // macOS utility folder inside archives: never part of a model, never a preview or texture folder
        internal static bool IsJunkDirectory(string path)
            => string.Equals(Path.GetFileName((path ?? string.Empty).TrimEnd('\\', '/')), "__MACOSX", StringComparison.OrdinalIgnoreCase);

        // rendered PDF catalogs are matched by page name, not searched as model previews
        private static bool IsPdfCatalogFolder(string path)
            => string.Equals(Path.GetFileName((path ?? string.Empty).TrimEnd('\\', '/')), "pdf-images", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The cache key is only the root, so the first isOtherModel predicate used for a root
        /// decides which files are cached for it until ResetCaches. A null result meaning "too
        /// many" is cached too; a result produced while cancelled is not.
        /// </summary>
        private static List<string>? FindModelFilesCached(string root, Func<bool> isCancelled, Func<string, bool>? isOtherModel)
        {
            if (ModelFilesCache.TryGetValue(root, out List<string>? cached)) { return cached; }
            List<string>? found = FindMaxFiles(root, isCancelled, isOtherModel);
            // null: too many folders/models, the caller decides
            if (!isCancelled()) { ModelFilesCache[root] = found!; }
            return found;
        }

        /// <summary>
        /// An image named like the model folder or one of its parent folders, next to that folder or in a
        /// preview folder above it, used when the folder holds a single model group or is named by a catalog id.
        /// </summary>
        private static string? FindSiblingNamedImage(string directory, IList<string> allModelFiles,
                                                     IEnumerable<string> imageExtensions, string? subfolderMask,
                                                     Func<string, bool>? isExcluded, Func<bool> isCancelled, Action<string> log,
                                                     Func<string, bool>? isModelFile,
                                                     bool shareProductPreviews = false)
        {
            // Normalises extensions so "jpg", "*.jpg" and ".jpg" all become ".jpg", and drops
            // case-insensitive duplicates. The list order sets which extension is tried first.
            List<string> extensions = imageExtensions
                .Select(ext => ext.StartsWith(".") ? ext : "." + ext.TrimStart('*'))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            // the model folder and its parents up to MaxParentLevels, one level per pass
            string current = directory.TrimEnd('\\', '/');
            // Pass 0 looks for "<folder name>.<ext>" next to the model folder. Each later pass
            // moves current one level up and repeats the test with that ancestor's name.
            for (int up = 0; up <= MaxParentLevels; up++)
            {
                if (isCancelled()) { return null; }
                string imageName = Path.GetFileName(current);
                string? parent = Path.GetDirectoryName(current);
                // Stops at a drive root, where there is no file-name part or no parent left.
                if (string.IsNullOrEmpty(imageName) || string.IsNullOrEmpty(parent)) { return null; }

                // An image only counts if it exists, is not excluded, has no texture suffix, and
                // is neither too small nor a solid colour.
                List<string> folderImages(string name)
                    => extensions.Select(extension => Path.Combine(parent, name + extension))
                                 .Where(candidate => File.Exists(candidate) && !isExcluded(candidate) && !TextureImageFilter.HasTextureSuffix(Path.GetFileName(candidate)) && !IsUnusableImage(candidate, log))
                                 .ToList();

                List<string> named = folderImages(imageName);
                string? foundIn = null;
                // preview folders in the remaining parent levels above the folder
                int remainingLevels = Math.Max(1, MaxParentLevels - up);
                if (named.Count == 0)
                {
                    // foundIn is set to the ancestor whose preview subfolder held the image, or
                    // stays null.
                    named = FindNamedImagesInPreviewFolders(current, imageName, remainingLevels, extensions, subfolderMask, isExcluded, isCancelled, out foundIn);
                }

                // a folder name starting with a catalog id is also named by the id alone
                string? idPrefix = GetCatalogIdPrefix(imageName);
                // Records that the image was found only through the id prefix. Such a folder is
                // then treated like a pure catalog-id folder.
                bool idPrefixMatch = false;
                if (named.Count == 0 && idPrefix != null)
                {
                    named = folderImages(idPrefix);
                    if (named.Count == 0)
                    {
                        named = FindNamedImagesInPreviewFolders(current, idPrefix, remainingLevels, extensions, subfolderMask, isExcluded, isCancelled, out foundIn);
                    }
                    idPrefixMatch = named.Count > 0;
                }

                // Catalog-id folders skip the "other models higher up" check and are allowed to
                // share one image across several model groups.
                bool isIdFolder = CatalogId.IsMatch(imageName) || idPrefixMatch;
                if (named.Count > 0)
                {
                    // These extensions decide what counts as a model during the folder walk, but
                    // only when the caller gave no isModelFile predicate.
                    HashSet<string> modelExtensions = new HashSet<string>(
                        allModelFiles.Where(file => !IsArchive(file)).Select(Path.GetExtension),
                        StringComparer.OrdinalIgnoreCase);
                    Func<string, bool> modelFilter = isModelFile ?? (file => modelExtensions.Contains(Path.GetExtension(file)));

                    // An image in a preview folder of the immediate parent counts as next to the
                    // folder. Only images found higher up need the check below.
                    bool foundInParent = string.Equals(parent, foundIn, StringComparison.OrdinalIgnoreCase);
                    // an image from a preview folder higher up: that folder must hold no other models
                    if (foundIn != null && !foundInParent && !isIdFolder)
                    {
                        // If the tree under the preview folder's owner is too large, the whole
                        // search ends. It does not just try the next level.
                        List<string>? upModels = FindModelFilesCached(foundIn, isCancelled, modelFilter);
                        if (upModels == null)
                        {
                            log("[FreeImages] " + current + ": image " + Path.GetFileName(named[0]) + " not used, too many folders/models under " + foundIn);
                            return null;
                        }

                        // The trailing separator keeps a folder "Chair2" from passing as inside
                        // "Chair".
                        string currentPrefix = current + Path.DirectorySeparatorChar;
                        string? otherUp = upModels.FirstOrDefault(file => !IsArchive(file)
                                                                        && !file.StartsWith(currentPrefix, StringComparison.OrdinalIgnoreCase));
                        // Another model shares that upper folder, so the image may belong to it.
                        // The loop moves one level up and tries the parent's own name.
                        if (otherUp != null)
                        {
                            log("[FreeImages] " + current + ": image " + Path.GetFileName(named[0]) + " not used, other models under " + foundIn + " (" + Path.GetFileName(otherUp) + ")");
                            current = parent;
                            continue;
                        }
                    }

                    // Recursive model list of the current folder, taken from the cache. Null means
                    // more than 300 folders or 20 models, and the search ends.
                    List<string>? models = FindModelFilesCached(current, isCancelled, modelFilter);
                    if (models == null)
                    {
                        log("[FreeImages] " + current + ": image " + Path.GetFileName(named[0]) + " not used, too many folders/models inside");
                        return null;
                    }

                    // Merges the caller's model files with the ones found on disk, without
                    // case-insensitive duplicates, so group counting sees both.
                    List<string> files = allModelFiles.ToList();
                    files.AddRange(models.Where(file => !files.Contains(file, StringComparer.OrdinalIgnoreCase)));
                    Dictionary<string, string> groupKeyByFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string file in files.Where(file => !IsArchive(file)))
                    {
                        groupKeyByFile[file] = GetModelGroupKey(Path.GetFileName(file));
                    }
                    // Texture merging is tried only when the names give more than one group. It
                    // can fold renderer variants with different names back into one model.
                    int distinct = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                    if (distinct > 1) { distinct = MergeGroupsByTextures(groupKeyByFile, isCancelled, log); }
                    // Several groups are accepted only for a catalog-id folder or, when sharing is
                    // on, for a product folder with its own explicit preview folder. Otherwise the
                    // image is not used and the search ends.
                    if (distinct > 1)
                    {
                        if (isIdFolder)
                        {
                            log($"[FreeImages] {current}: {distinct} model groups inside, image {Path.GetFileName(named[0])} is named like the catalog folder and used for all of them");
                        }
                        else if (shareProductPreviews && IsProductFolderWithOwnPreviews(current, distinct, subfolderMask, isCancelled, isModelFile))
                        {
                            // one product folder with several models and its own preview folder
                            log($"[FreeImages] {current}: {distinct} model groups in a product folder with its own preview folder, image {Path.GetFileName(named[0])} is used for all of them");
                        }
                        else
                        {
                            log($"[FreeImages] {current}: image {Path.GetFileName(named[0])} not used, {distinct} model groups inside");
                            return null;
                        }
                    }

                    // a folder named like a separate model next to it
                    string modelKeyInFolder = GetFolderModelKey(imageName);
                    // Example: a folder "Armchair" whose image is "Armchair.jpg", sitting next to
                    // "Armchair.max" while the folder itself holds "Table.max". The image then
                    // belongs to that separate model, so the loop moves up.
                    if (modelKeyInFolder.Length > 0
                        && !groupKeyByFile.Values.Contains(modelKeyInFolder, StringComparer.OrdinalIgnoreCase)
                        && HasModelWithKey(foundIn ?? parent, modelKeyInFolder, modelFilter))
                    {
                        log($"[FreeImages] {current}: image {Path.GetFileName(named[0])} not used, it is named like a separate model in {foundIn ?? parent}");
                        current = parent;
                        continue;
                    }

                    // an image that the models use as a texture is never their main preview
                    ISet<string> textureNames = ReadTextureNames(files);
                    // Extension order decides which image wins. The first one whose name is not in
                    // any texture list of these models is returned.
                    string? clean = named.FirstOrDefault(candidate => !textureNames.Contains(Path.GetFileName(candidate)));
                    if (clean != null)
                    {
                        return clean;
                    }
                    // Every named image is also a texture, so the next level up is tried.
                    log("[FreeImages] " + current + ": image " + Path.GetFileName(named[0]) + " is a texture of the model, skipped");
                }

                current = parent;
            }

            return null;
        }

        /// <summary>
        /// Returns the folder's key only when cleaning removed nothing: "Armchair" gives
        /// "armchair", but "Armchair_Corona" gives "" because "armchair" differs from
        /// "armchair_corona". ".max" is appended so a dot in the folder name is not cut off as an
        /// extension. Catalog-id folders give "".
        /// </summary>
        private static string GetFolderModelKey(string folderName)
        {
            if (CatalogId.IsMatch(folderName) || GetCatalogIdPrefix(folderName) != null) { return string.Empty; }
            string key = GetModelGroupKey(folderName + ".max");
            return key == string.Join("_", SplitName(folderName)) ? key : string.Empty;
        }

        /// <summary>
        /// Looks only at files directly in the directory. .max/.maxc files count when
        /// includeMaxFiles is set, other files count through isModelFile. An I/O error gives false.
        /// </summary>
        private static bool HasModelWithKey(string directory, string groupKey, Func<string, bool> isModelFile, bool includeMaxFiles = true)
        {
            try
            {
                return Directory.GetFiles(directory).Any(file => !IsArchive(file)
                    && (IsMaxFile(file) ? includeMaxFiles : isModelFile(file))
                    && string.Equals(GetModelGroupKey(Path.GetFileName(file)), groupKey, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Starts at the parent of current and checks the preview subfolders of each ancestor up to
        /// levels. It stops at the first level with any hit, and foundIn is that ancestor, not the
        /// preview folder.
        /// </summary>
        private static List<string> FindNamedImagesInPreviewFolders(string current, string name, int levels, IList<string> extensions,
                                                                    string? subfolderMask, Func<string, bool> isExcluded,
                                                                    Func<bool> isCancelled, out string? foundIn)
        {
            foundIn = null;
            List<string> found = new List<string>();
            // preview folders in the parent folders of the model folder
            string? folder = Path.GetDirectoryName(current);
            // The loop ends early at the root, where GetDirectoryName returns null.
            for (int level = 0; level < levels && !string.IsNullOrEmpty(folder); folder = Path.GetDirectoryName(folder), level++)
            {
                if (isCancelled()) { break; }
                foreach (string previewFolder in GetPreviewSubfolders(folder, subfolderMask))
                {
                    // a preview folder that is or holds the model folder itself is skipped
                    if (previewFolder.Equals(current, StringComparison.OrdinalIgnoreCase)
                        || current.StartsWith(previewFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    foreach (string extension in extensions)
                    {
                        string candidate = Path.Combine(previewFolder, name + extension);
                        if (File.Exists(candidate) && !isExcluded(candidate) && !TextureImageFilter.HasTextureSuffix(Path.GetFileName(candidate)) && !IsUnusableImage(candidate, null))
                        {
                            found.Add(candidate);
                        }
                    }
                }
                // Hits from several preview folders of one ancestor are all kept. No higher
                // ancestor is searched once one level has results.
                if (found.Count > 0) { foundIn = folder; break; }
            }
            return found;
        }

        /// <summary>
        /// An empty regex list (null, blank or "*" mask) admits every subfolder except __MACOSX and
        /// pdf-images. More than 300 matches, or an I/O error, gives an empty array, and that empty
        /// array is cached like any other result. The array is sorted so the search order stays the
        /// same between runs.
        /// </summary>
        private static string[] GetPreviewSubfolders(string directory, string? subfolderMask)
            => PreviewSubfoldersCache.GetOrAdd(directory + "|" + subfolderMask, _ =>
            {
                try
                {
                    List<Regex> regexes = ParseSubfolderMask(subfolderMask);
                    string[] folders = Directory.GetDirectories(directory)
                        .Where(subfolder => !IsJunkDirectory(subfolder) && !IsPdfCatalogFolder(subfolder)
                            && (regexes.Count == 0 || regexes.Any(regex => regex.IsMatch(Path.GetFileName(subfolder)))))
                        .ToArray();
                    // a folder with hundreds of matching subfolders is not a preview folder
                    if (folders.Length > MaxParentDirectories) { return Array.Empty<string>(); }
                    Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
                    return folders;
                }
                catch (Exception)
                {
                    return Array.Empty<string>();
                }
            });

        private static Dictionary<string, List<string>> ResolveByTextures(string directory, IList<string> allModelFiles,
                                                                          IList<string> orphanFiles, IEnumerable<string> imageExtensions,
                                                                          string? subfolderMask,
                                                                          Func<string, bool>? isExcluded, Func<bool> isCancelled, Action<string> log,
                                                                          bool shareProductPreviews,
                                                                          Func<string, bool>? isModelFile,
                                                                          bool preferPreviewFolders,
                                                                          bool previewFoldersAboveOnly = false)
        {
            // An empty result means no match. The caller in Resolve then falls through to the
            // later sources.
            Dictionary<string, List<string>> matches = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (orphanFiles.Count == 0 || allModelFiles.Count == 0)
            {
                return matches;
            }

            // only .max files decide the model groups; without any, all model files do
            List<string>? maxFiles = allModelFiles.Where(IsMaxFile).ToList();
            // Without .max/.maxc files the group count never stops the search. Every check below
            // that can refuse because of groups requires !noMaxFile.
            bool noMaxFile = maxFiles.Count == 0;
            if (noMaxFile) { maxFiles = allModelFiles.ToList(); }

            Dictionary<string, string> groupKeyByFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in maxFiles)
            {
                groupKeyByFile[file] = GetModelGroupKey(Path.GetFileName(file));
            }

            int groups = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Groups are merged in two steps: by shared textures or near-identical names, then
            // through EmbeddedPreviewGrouper. Each step runs only while more than one group
            // remains.
            if (!noMaxFile && groups > 1) { groups = MergeGroupsByTextures(groupKeyByFile, isCancelled, log); }
            if (!noMaxFile && groups > 1) { groups = EmbeddedPreviewGrouper.CountMergedGroups(groupKeyByFile, isCancelled, log); }

            // several model groups in the only model folder of a product share its preview folder
            bool sharedProduct = shareProductPreviews
                && !noMaxFile && groups > 1 && IsSingleProductFolder(directory, allModelFiles, groups, subfolderMask, isCancelled, isModelFile);
            if (sharedProduct) { log($"[FreeImages] {directory}: {groups} model groups in the only model folder of the product, sharing its renders"); }

            // Set when the product folder is this very folder. It lets the folder itself be
            // scanned and keeps level 1 of the parent search from being forced into one group.
            bool ownProductFolder = false;
            if (shareProductPreviews && !noMaxFile && groups > 1 && !sharedProduct
                && IsProductFolderWithOwnPreviews(directory, groups, subfolderMask, isCancelled, isModelFile))
            {
                // a product folder with several models and its own preview folder
                sharedProduct = true;
                ownProductFolder = true;
                log($"[FreeImages] {directory}: {groups} model groups in a product folder with its own preview folder, sharing its renders");
            }

            // Several groups with no sharing mode means any image here could belong to another
            // model, so nothing is matched.
            if (!noMaxFile && groups != 1 && !sharedProduct)
            {
                log($"[FreeImages] {directory}: skipped, {groups} model groups");
                return matches;
            }

            // textureNames holds every referenced file name. textureFolders maps each name to the
            // names of the folders it is referenced from, for example "oak.jpg" to {"wood"}.
            HashSet<string> textureNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, HashSet<string>> textureFolders = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            int maxFileCount = 0;
            int readableFileCount = 0;
            int emptyMetadataCount = 0;
            // Only .max and .maxc files carry a texture list here, so other model formats add no
            // names.
            foreach (string file in allModelFiles)
            {
                if (isCancelled())
                {
                    return matches;
                }

                string extension = Path.GetExtension(file);
                if (extension.Equals(".max", StringComparison.OrdinalIgnoreCase)
                    || extension.Equals(".maxc", StringComparison.OrdinalIgnoreCase))
                {
                    maxFileCount++;
                    List<Prinotix.AssetData.AssetMetaData>? metadata = null;
                    try
                    {
                        metadata = MaxStreamData.GetAssetMetadata(file);
                    }
                    catch (Exception ex)
                    {
                        log("[FreeImages] " + file + ": metadata read failed: " + ex.Message);
                    }

                    // an empty metadata stream counts as read: the model uses no external textures
                    if (metadata == null || metadata.Count == 0)
                    {
                        if (HasEmptyMetadataStream(file))
                        {
                            emptyMetadataCount++;
                        }
                        continue;
                    }
                    readableFileCount++;

                    foreach (Prinotix.AssetData.AssetMetaData meta in metadata)
                    {
                        // Render outputs are not textures. Skipping them keeps the model's own
                        // rendered images eligible as previews.
                        if (!meta.IsRenderOutput)
                        {
                            AddTexture(textureNames, textureFolders, meta.FileName);
                            AddTexture(textureNames, textureFolders, meta.ResolvedFileName);
                        }
                    }
                }
            }

            List<Regex> maskRegexes = ParseSubfolderMask(subfolderMask);
            bool previewFoldersOnly = false;
            // Example: 3 .max files, 2 with texture lists and 1 with an empty stream gives
            // readables = 3, so the full search runs. With 1 of 3 readable, only mask folders are
            // searched, and without a mask nothing is searched.
            int readables = readableFileCount + emptyMetadataCount;
            if (!noMaxFile && readables != maxFileCount)
            {
                // without a full texture list only the preview folders of the mask are searched
                if (maskRegexes.Count == 0)
                {
                    log(readables == 0
                        ? "[FreeImages] " + directory + ": skipped, no texture list in model files"
                        : $"[FreeImages] {directory}: skipped, texture list read for {readables} of {maxFileCount} .max files");
                    return matches;
                }
                previewFoldersOnly = true;
                log($"[FreeImages] {directory}: texture list read for {readables} of {maxFileCount} .max files, only preview folders are searched");
            }

            HashSet<string> extensions = new HashSet<string>(
                imageExtensions.Select(ext => ext.StartsWith(".") ? ext : "." + ext.TrimStart('*')),
                StringComparer.OrdinalIgnoreCase);

            // Collected in directory order. Counts above MaxCandidates mean a folder of stock
            // images, not this model's previews.
            List<string> candidates = new List<string>();
            // Images from an explicit render/preview/thumb branch inside a mask folder. FindUsable
            // gives them only the normal-map check, not the full texture check.
            HashSet<string> previewFolderCandidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Images from any mask folder. They are used to decide whether preview folders above
            // should be put in front.
            HashSet<string> maskFolderCandidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // When set, the top-level files of the scanned folder are skipped and only mask
            // subfolders are read. RestoreKeptFolderMatches uses this for parent levels.
            bool maskFoldersOnly = false;
            bool searchingParentFolders = false;
            // Computed on first use only, because it walks the model folder tree.
            bool? texturesOutsidePreviewFolders = null;

            // directories already walked
            HashSet<string> skipDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string? parentSearchCurrent = null;

            // images in the folder and in the masked subfolders below it
            void FindPreviewCandidates(string dir, int depth, bool inMaskedBranch, bool inExplicitPreviewBranch = false)
            {
                // Checked only on entry, so one folder can push the count past MaxCandidates.
                // Callers therefore test for greater than MaxCandidates.
                if (isCancelled() || candidates.Count > MaxCandidates)
                {
                    return;
                }

                string[] files;
                // In shared-product mode, only files inside explicit preview folders that also
                // match the mask are read. Otherwise the top folder's files are read unless a
                // restricted mode is on, plus any file in a mask branch. With an empty mask every
                // subfolder is a mask branch.
                if (sharedProduct ? inMaskedBranch && inExplicitPreviewBranch : (depth == 0 && !previewFoldersOnly && !maskFoldersOnly) || inMaskedBranch)
                {
                    try
                    {
                        files = Directory.GetFiles(dir);
                    }
                    catch (Exception)
                    {
                        files = Array.Empty<string>();
                    }
                    Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                    // With an empty mask every subfolder is a mask branch but none is "marked", so
                    // texture-named images there are always dropped.
                    bool markedSubfolder = inMaskedBranch && maskRegexes.Count > 0;
                    foreach (string file in files)
                    {
                        if (!extensions.Contains(Path.GetExtension(file)))
                        {
                            continue;
                        }

                        string name = Path.GetFileName(file);
                        // a name from a texture list is kept only in a marked subfolder when the model
                        // takes that texture from another folder
                        bool isTexture = textureNames.Contains(name);
                        // A texture-named image is kept only in a marked subfolder, and only when
                        // the texture list points to that name in a folder with another name. It
                        // also needs either the parent search to be running or the model to keep
                        // its textures outside preview folders.
                        if (isTexture && !(markedSubfolder && FolderIsOfAnotherModel(name, dir) && (searchingParentFolders || TexturesOutsidePreviewFolders())))
                        {
                            continue;
                        }

                        // Texture-suffix names, excluded paths, and too small or solid images are
                        // dropped even when they are not in any texture list.
                        if (!TextureImageFilter.HasTextureSuffix(name) && !isExcluded(file) && !IsUnusableImage(file, log))
                        {
                            candidates.Add(file);
                            if (markedSubfolder) { maskFolderCandidates.Add(file); }
                            if (isTexture)
                            {
                                log("[FreeImages] " + name + ": named like a texture that the model takes from another folder, kept as preview candidate");
                            }
                            else if (markedSubfolder && inExplicitPreviewBranch)
                            {
                                previewFolderCandidates.Add(file);
                            }
                        }
                    }
                }

                // Files are read at depths 0 to 2, while subfolders are listed only at depths 0
                // and 1.
                if (depth >= MaxSubfolderDepth)
                {
                    return;
                }

                try
                {
                    files = Directory.GetDirectories(dir);
                }
                catch (Exception)
                {
                    return;
                }
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);

                foreach (string subfolder in files)
                {
                    // skipDirectories holds folders already scanned at lower levels of the parent
                    // search, so they are not read twice.
                    if (skipDirectories.Contains(subfolder) || IsJunkDirectory(subfolder) || IsPdfCatalogFolder(subfolder))
                    {
                        continue;
                    }
                    string name = Path.GetFileName(subfolder);
                    bool match = maskRegexes.Count == 0 || maskRegexes.Any(regex => regex.IsMatch(name));
                    // product mode: only explicit preview folders below the model folder are searched
                    if (sharedProduct && depth == 0 && !(match && ExplicitPreviewFolder.IsMatch(name)))
                    {
                        continue;
                    }
                    // Used when only preview folders are wanted: a top-level subfolder with models
                    // in it, or a null result meaning "too many", is another model's folder, not a
                    // preview folder.
                    if (previewFoldersAboveOnly && depth == 0)
                    {
                        // subfolders holding models (or too many folders) are not the model's preview folders
                        List<string>? models = FindModelFilesCached(subfolder, isCancelled, isModelFile);
                        if (models == null || models.Count > 0)
                        {
                            log("[FreeImages] " + subfolder + ": skipped, contains other models");
                            continue;
                        }
                    }
                    // The mask flag and the explicit-preview flag pass down to all deeper folders
                    // once set on an ancestor.
                    FindPreviewCandidates(subfolder, depth + 1, inMaskedBranch || match, inExplicitPreviewBranch || ExplicitPreviewFolder.IsMatch(name));
                }
            }

            // parent folder search state: preview folders above the model folder
            int parentSearchLevel = 1;
            bool parentSearchDone = false;

            // Example: "C:\maps\wood\oak.jpg" adds "oak.jpg" to names and "wood" to
            // folders["oak.jpg"]. A bare "oak.jpg" adds only the name, because GetFolderName
            // returns "".
            void AddTexture(ISet<string> names, Dictionary<string, HashSet<string>> folders, string? path)
            {
                AddFileName(names, path);
                string folderName = GetFolderName(path);
                if (folderName.Length == 0)
                {
                    return;
                }
                string fileName = path!.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                if (fileName.Length == 0)
                {
                    return;
                }
                if (!folders.TryGetValue(fileName, out HashSet<string>? set))
                {
                    set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    folders[fileName] = set;
                }
                set.Add(folderName);
            }

            // the texture is referenced from folders other than this one
            bool FolderIsOfAnotherModel(string fileName, string folder)
            {
                // Only folder names are compared, not full paths. Example: "oak.jpg" referenced
                // from "maps" but found in "Previews" gives true. A texture with no recorded
                // folder gives false.
                return textureFolders.TryGetValue(fileName, out HashSet<string>? usedIn)
                    && !usedIn.Contains(Path.GetFileName(folder.TrimEnd('\\', '/')));
            }

            // textures of the model stored in the model folder or its unmasked subfolders
            bool TexturesOutsidePreviewFolders()
            {
                if (texturesOutsidePreviewFolders == null)
                {
                    texturesOutsidePreviewFolders = TexturesOutsidePreviewFoldersIn(directory, 0);
                }
                return texturesOutsidePreviewFolders.Value;
            }

            // True when the folder or any subfolder that does not match the mask, down to
            // MaxSubfolderDepth, holds a file named like a texture. That shows the model keeps its
            // textures outside preview folders.
            bool TexturesOutsidePreviewFoldersIn(string dir, int depth)
            {
                if (isCancelled())
                {
                    return false;
                }

                string[] files;
                try
                {
                    files = Directory.GetFiles(dir);
                }
                catch (Exception)
                {
                    files = Array.Empty<string>();
                }
                if (files.Any(file => textureNames.Contains(Path.GetFileName(file))))
                {
                    return true;
                }
                if (depth >= MaxSubfolderDepth)
                {
                    return false;
                }
                string[] directories;
                try
                {
                    directories = Directory.GetDirectories(dir);
                }
                catch (Exception)
                {
                    return false;
                }

                // masked subfolders do not count as texture storage
                foreach (string child in directories)
                {
                    if (IsJunkDirectory(child)) { continue; }
                    string name = Path.GetFileName(child);
                    // With an empty mask no subfolder is skipped, so the whole tree down to the
                    // depth limit counts.
                    if (maskRegexes.Any(regex => regex.IsMatch(name)))
                    {
                        continue;
                    }
                    if (TexturesOutsidePreviewFoldersIn(child, depth + 1))
                    {
                        return true;
                    }
                }
                return false;
            }

            // the folder is named like a separate model file in its parent folder
            bool FolderBelongsToAnotherModel(string folder, string parent)
            {
                // Needs a model predicate. Only non-.max model files in the parent are counted;
                // see includeMaxFiles: false below. Example: folder "Lamp" next to "Lamp.fbx"
                // while this folder's models are "Chair.max" means the parent belongs to that
                // lamp.
                if (isModelFile == null)
                {
                    return false;
                }

                string folderName = Path.GetFileName(folder.TrimEnd('\\', '/'));
                string folderKey = GetFolderModelKey(folderName);
                return folderKey.Length > 0
                    && !allModelFiles.Any(file => string.Equals(GetModelGroupKey(Path.GetFileName(file)), folderKey, StringComparison.OrdinalIgnoreCase))
                    && HasModelWithKey(parent, folderKey, isModelFile, includeMaxFiles: false);
            }

            // preview folders up to MaxParentLevels above the model folder; a parent folder holding
            // other model groups stops the search
            void SearchParentFolders()
            {
                // This search can be resumed. Each call goes on from parentSearchLevel and returns
                // after the first level that adds candidates, so the next call climbs further.
                // parentSearchDone marks that no level is left or the search was stopped.
                if (parentSearchDone) { return; }
                searchingParentFolders = true;

                parentSearchCurrent ??= directory;
                // The model folder was scanned already. Adding it keeps the parent scan from
                // descending into it again.
                skipDirectories.Add(directory);
                while (parentSearchLevel <= MaxParentLevels)
                {
                    int level = parentSearchLevel;
                    if (isCancelled())
                    {
                        return;
                    }

                    string parent = Path.GetDirectoryName(parentSearchCurrent.TrimEnd('\\', '/')) ?? string.Empty;
                    if (string.IsNullOrEmpty(parent))
                    {
                        parentSearchDone = true;
                        return;
                    }

                    if (FolderBelongsToAnotherModel(parentSearchCurrent, parent))
                    {
                        log("[FreeImages] " + parent + ": not searched, " + Path.GetFileName(parentSearchCurrent) + " is named like a separate model there");
                        parentSearchDone = true;
                        return;
                    }

                    // Only .max/.maxc files are counted here, because no other-model predicate is
                    // passed.
                    List<string>? parentModels = FindMaxFiles(parent, isCancelled);
                    if (isCancelled())
                    {
                        return;
                    }
                    // null: too many folders/models
                    if (parentModels == null)
                    {
                        log("[FreeImages] " + parent + ": not searched, too many folders/models");
                        parentSearchDone = true;
                        return;
                    }

                    // A folder with no models only holds other folders. It is skipped without
                    // scanning, and the search climbs.
                    if (parentModels.Count == 0)
                    {
                        // a container folder without models: go one level higher
                        skipDirectories.Add(parent);
                        parentSearchCurrent = parent;
                        parentSearchLevel++;
                        continue;
                    }

                    Dictionary<string, string> groupKeyByFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string file in parentModels)
                    {
                        groupKeyByFile[file] = GetModelGroupKey(Path.GetFileName(file));
                    }
                    int distinct = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                    // In shared-product mode the direct parent is the product folder, so its
                    // groups count as one. This does not apply when the product folder is the
                    // model folder itself.
                    if (sharedProduct && level == 1 && !ownProductFolder)
                    {
                        // the product folder itself is the grouping of its models
                        distinct = 1;
                    }
                    if (distinct > 1) { distinct = MergeGroupsByTextures(groupKeyByFile, isCancelled, log); }
                    if (distinct > 1) { distinct = EmbeddedPreviewGrouper.CountMergedGroups(groupKeyByFile, isCancelled, log); }
                    if (distinct > 1)
                    {
                        log($"[FreeImages] {parent}: not searched, {distinct} model groups inside");
                        parentSearchDone = true;
                        return;
                    }

                    // The other models' textures are added too, so their texture maps are not
                    // taken as previews.
                    foreach (string file in parentModels)
                    {
                        if (isCancelled())
                        {
                            return;
                        }
                        // This folder's own models were read already above.
                        if (allModelFiles.Contains(file, StringComparer.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        List<Prinotix.AssetData.AssetMetaData>? metadata = null;
                        try
                        {
                            metadata = MaxStreamData.GetAssetMetadata(file);
                        }
                        catch (Exception ex)
                        {
                            log("[FreeImages] " + file + ": metadata read failed: " + ex.Message);
                        }

                        // an unreadable texture list limits the search to the preview folders
                        if (metadata == null || metadata.Count == 0)
                        {
                            // An unreadable list, not an empty one, leaves this model's textures
                            // unknown. Without a mask the search stops; with one, only mask
                            // folders are scanned from now on.
                            if (!HasEmptyMetadataStream(file))
                            {
                                if (maskRegexes.Count == 0)
                                {
                                    log("[FreeImages] " + parent + ": not searched, no texture list in " + Path.GetFileName(file));
                                    parentSearchDone = true;
                                    return;
                                }
                                if (!previewFoldersOnly)
                                {
                                    previewFoldersOnly = true;
                                    log("[FreeImages] " + parent + ": no texture list in " + Path.GetFileName(file) + ", only preview folders are searched");
                                }
                            }
                            continue;
                        }

                        foreach (Prinotix.AssetData.AssetMetaData meta in metadata)
                        {
                            if (!meta.IsRenderOutput)
                            {
                                AddTexture(textureNames, textureFolders, meta.FileName);
                                AddTexture(textureNames, textureFolders, meta.ResolvedFileName);
                            }
                        }
                    }

                    // Reads the parent's own files, unless a restricted mode is on, and its
                    // subfolders to depth 2. Folders in skipDirectories are skipped.
                    FindPreviewCandidates(parent, 0, false);
                    skipDirectories.Add(parent);
                    parentSearchCurrent = parent;
                    // The level counter moves past this parent before returning, so a later call
                    // starts one level higher.
                    if (candidates.Count > 0)
                    {
                        log($"[FreeImages] {directory}: previews found {level} level(s) up in {parent}");
                        parentSearchLevel++;
                        return;
                    }

                    parentSearchLevel++;
                }

                parentSearchDone = true;
            }

            // drops the candidates that look like textures
            void FindUsable()
            {
                if (candidates.Count == 0)
                {
                    return;
                }

                // With only preview folders searched, every candidate gets the full texture check.
                // Otherwise images from explicit preview branches are exempt from it.
                List<string> checkedAsTextures = previewFoldersOnly
                    ? candidates.ToList()
                    : candidates.Where(candidate => !previewFolderCandidates.Contains(candidate)).ToList();
                HashSet<string> textures = checkedAsTextures.Count > 0
                    ? TextureImageFilter.FindTextures(checkedAsTextures, isCancelled, log)
                    : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<string> previewFolderImages = previewFoldersOnly
                    ? new List<string>()
                    : candidates.Where(previewFolderCandidates.Contains).ToList();
                if (previewFolderImages.Count > 0 && !isCancelled())
                {
                    // Normal maps can sit in preview folders, so explicit preview-folder images
                    // still get this narrower check.
                    textures.UnionWith(TextureImageFilter.FindNormalMaps(previewFolderImages, isCancelled, log));
                }
                if (isCancelled())
                {
                    return;
                }
                // All texture-like images are removed in one pass, and their order is kept. If
                // cancelled, the list is left unchanged.
                candidates.RemoveAll(textures.Contains);
            }

            // images from preview folders above the model folder go first, the current candidates follow
            void RestoreKeptFolderMatches()
            {
                // The current candidates are set aside. Parent levels are then read with
                // maskFoldersOnly, so only their mask subfolders count, until some usable image
                // appears or no level is left.
                List<string> kept = candidates.ToList();
                candidates.Clear();
                maskFoldersOnly = true;
                while (candidates.Count == 0 && !parentSearchDone && !isCancelled())
                {
                    SearchParentFolders();
                    // More than MaxCandidates at one parent level means stock images, so that
                    // result is discarded.
                    if (candidates.Count > MaxCandidates)
                    {
                        log($"[FreeImages] {directory}: preview folders above skipped, {candidates.Count} candidates (> {MaxCandidates})");
                        candidates.Clear();
                        break;
                    }
                    FindUsable();
                }
                maskFoldersOnly = false;
                if (candidates.Count > 0 && !isCancelled())
                {
                    log($"[FreeImages] {directory}: {candidates.Count} images from preview folders above the model placed first");
                }
                else
                {
                    // On cancellation, or when nothing usable was found above, only the set-aside
                    // candidates come back.
                    candidates.Clear();
                }
                // The kept images follow the ones found above, without case-insensitive
                // duplicates.
                candidates.AddRange(kept.Where(file => !candidates.Contains(file, StringComparer.OrdinalIgnoreCase)));
            }

            // This mode serves FindPreviewFoldersAbove. Only mask folders of the model folder and
            // of its parents are used, and top-level images are never candidates.
            if (previewFoldersAboveOnly)
            {
                // only preview folders of the model folder and above it are searched
                if (maskRegexes.Count == 0) { return matches; }
                maskFoldersOnly = true;
                // This reads as (!noMaxFile && !sharedProduct) || ownProductFolder. A folder
                // without .max files, or a shared product folder that is not this folder, is not
                // scanned itself.
                if (!noMaxFile && !sharedProduct || ownProductFolder)
                {
                    FindPreviewCandidates(directory, 0, false);
                }
                maskFoldersOnly = false;
                if (candidates.Count > MaxCandidates)
                {
                    log($"[FreeImages] {directory}: preview folders skipped, {candidates.Count} candidates (> {MaxCandidates})");
                    return matches;
                }
                FindUsable();
                // Nothing usable in the model folder's own preview folders, so the levels above
                // are tried.
                if (candidates.Count == 0) { RestoreKeptFolderMatches(); }
                else { log($"[FreeImages] {directory}: {candidates.Count} images from preview folders of the model folder placed before name matches"); }
                if (candidates.Count == 0 || isCancelled()) { return matches; }
                foreach (string orphan in orphanFiles)
                {
                    matches[orphan] = candidates.ToList();
                    foreach (string candidate in candidates)
                    {
                        log("[FreeImages] " + Path.GetFileName(orphan) + " <- " + candidate + " (preview folder, placed before name matches)");
                    }
                }
                return matches;
            }

            // Same rule as the previews-above-only branch: only a grouped .max folder or the
            // product folder itself is scanned directly.
            if (!noMaxFile && !sharedProduct || ownProductFolder)
            {
                FindPreviewCandidates(directory, 0, false);
            }
            bool searchedParentFolders = false;
            if (candidates.Count == 0)
            {
                SearchParentFolders();
                searchedParentFolders = true;
            }
            // Each pass ends, filters, or climbs one parent level. The loop stops with no
            // candidates, with too many after the parent search, on cancellation, with usable
            // images, or when no parent level is left.
            while (true)
            {
                if (candidates.Count == 0)
                {
                    log("[FreeImages] " + directory + ": no images outside of the texture list");
                    return matches;
                }
                // Too many images in the model folder: they are dropped and the parents are tried.
                // Too many after the parent search: the folder is skipped.
                if (candidates.Count > MaxCandidates)
                {
                    if (!searchedParentFolders)
                    {
                        log($"[FreeImages] {directory}: {candidates.Count} candidates (> {MaxCandidates}), searching parent folders");
                        candidates.Clear();
                        previewFolderCandidates.Clear();
                        searchedParentFolders = true;
                        SearchParentFolders();
                        continue;
                    }
                    log($"[FreeImages] {directory}: skipped, {candidates.Count} candidates (> {MaxCandidates})");
                    return matches;
                }
                FindUsable();
                if (isCancelled())
                {
                    return matches;
                }
                if (candidates.Count > 0)
                {
                    break;
                }
                // The first parent search happens here only if it did not already run because of
                // an empty model folder or a candidate overflow.
                if (!searchedParentFolders)
                {
                    log("[FreeImages] " + directory + ": all candidates look like textures, searching parent folders");
                    searchedParentFolders = true;
                    SearchParentFolders();
                    continue;
                }
                // parentSearchDone means no level is left, so an empty list is final.
                if (parentSearchDone)
                {
                    break;
                }
                log("[FreeImages] " + directory + ": all candidates look like textures, searching higher parent folders");
                SearchParentFolders();
            }

            if (candidates.Count == 0)
            {
                log("[FreeImages] " + directory + ": all candidates look like textures");
                return matches;
            }

            // no candidate from a preview folder: preview folders above the model folder are placed first
            if (preferPreviewFolders && maskRegexes.Count > 0 && !parentSearchDone && !candidates.Any(maskFolderCandidates.Contains))
            {
                // Preview-folder images from above go first, and the images found so far follow
                // them.
                RestoreKeptFolderMatches();
            }

            // Every orphan gets its own copy of the final list, in the same order.
            foreach (string orphan in orphanFiles)
            {
                matches[orphan] = candidates.ToList();
                foreach (string candidate in candidates)
                {
                    log("[FreeImages] " + Path.GetFileName(orphan) + " <- " + candidate);
                }
            }

            return matches;
        }

        // model groups whose texture sets belong to one model are merged; returns the group count after merging
        private static int MergeGroupsByTextures(IDictionary<string, string> groupKeyByFile, Func<bool> isCancelled, Action<string> log)
        {
            // Group count before any merging.
            int groups = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Texture merging compares every pair of groups. Above 100 groups that work is skipped
            // and the count is returned unchanged.
            if (groups > MaxGroupsToMerge)
            {
                log($"[FreeImages] textures: {groups} model groups, more than {MaxGroupsToMerge} — not merged");
                return groups;
            }
            // closely named groups sharing a folder are merged first
            MergeGroupsBySimilarNames(groupKeyByFile, isCancelled, log);
            // Texture sets per group come only from .max files. A group made only of other formats
            // has no set here and cannot be merged by textures.
            Dictionary<string, HashSet<string>> textureNamesByGroup = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> pair in groupKeyByFile)
            {
                if (isCancelled())
                {
                    return groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                }
                if (!IsMaxFile(pair.Key))
                {
                    continue;
                }

                if (!textureNamesByGroup.TryGetValue(pair.Value, out HashSet<string>? names))
                {
                    names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    textureNamesByGroup[pair.Value] = names;
                }
                names.UnionWith(ReadTextureNames(new[] { pair.Key }));
            }

            // Union-find over group keys. Each key starts as its own root, and Find follows parent
            // links to the root without compressing paths.
            Dictionary<string, string> parent = textureNamesByGroup.Keys.ToDictionary(key => key, key => key, StringComparer.OrdinalIgnoreCase);
            string Find(string key)
            {
                while (!parent[key].Equals(key, StringComparison.OrdinalIgnoreCase)) { key = parent[key]; }
                return key;
            }

            List<string> groupKeys = textureNamesByGroup.Keys.ToList();
            // Compares each pair once. At the 100-group limit that is 4950 comparisons, and
            // cancellation is checked before each one.
            for (int i = 0; i < groupKeys.Count; i++)
            {
                for (int j = i + 1; j < groupKeys.Count; j++)
                {
                    if (isCancelled())
                    {
                        return groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                    }
                    if (AreTextureSetsOfOneModel(textureNamesByGroup[groupKeys[i]], textureNamesByGroup[groupKeys[j]], out string reason))
                    {
                        log("[FreeImages] textures: group '" + groupKeys[i] + "' ~ '" + groupKeys[j] + "' merged (" + reason + ")");
                        string first = Find(groupKeys[i]);
                        string second = Find(groupKeys[j]);
                        if (!first.Equals(second, StringComparison.OrdinalIgnoreCase))
                        {
                            // The second root is linked under the first. A chain such as a~b and
                            // b~c ends with every key pointing back to a.
                            parent[second] = first;
                        }
                    }
                }
            }

            // Each file's key is replaced by its root. Files whose key had no texture set are not
            // in parent and keep their key.
            foreach (string file in groupKeyByFile.Keys.ToList())
            {
                string key = groupKeyByFile[file];
                if (parent.ContainsKey(key))
                {
                    groupKeyByFile[file] = Find(key);
                }
            }

            return groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
        }

        // long group keys that differ only slightly and share a folder are one model
        private static void MergeGroupsBySimilarNames(IDictionary<string, string> groupKeyByFile, Func<bool> isCancelled, Action<string> log)
        {
            // Only distinct keys of at least 20 characters take part. Shorter keys differ too
            // little in absolute terms to merge safely by edit distance.
            List<string> keys = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Where(key => key.Length >= MinKeyLengthForFuzzyMerge).ToList();
            if (keys.Count < 2)
            {
                return;
            }

            // Keys map to the folders holding their files. Two keys are merged only when they
            // share at least one folder.
            Dictionary<string, HashSet<string>> foldersByKey = keys.ToDictionary(key => key, _ => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> pair in groupKeyByFile)
            {
                if (foldersByKey.TryGetValue(pair.Value, out HashSet<string>? folders))
                {
                    folders.Add(Path.GetDirectoryName(pair.Key) ?? string.Empty);
                }
            }

            Dictionary<string, string> parent = keys.ToDictionary(key => key, key => key, StringComparer.OrdinalIgnoreCase);
            string Find(string key)
            {
                while (!parent[key].Equals(key, StringComparison.OrdinalIgnoreCase)) { key = parent[key]; }
                return key;
            }

            bool merged = false;
            for (int i = 0; i < keys.Count; i++)
            {
                for (int j = i + 1; j < keys.Count; j++)
                {
                    if (isCancelled())
                    {
                        return;
                    }
                    string first = Find(keys[i]);
                    string second = Find(keys[j]);
                    if (!first.Equals(second, StringComparison.OrdinalIgnoreCase)
                        && foldersByKey[keys[i]].Overlaps(foldersByKey[keys[j]])
                        && AreGroupKeysSimilar(keys[i], keys[j], out int distance))
                    {
                        log($"[FreeImages] names: group '{keys[i]}' ~ '{keys[j]}' merged (distance={distance})");
                        // Links the second root under the first, so files of both groups end up
                        // under one key below.
                        parent[second] = first;
                        merged = true;
                    }
                }
            }
            if (!merged)
            {
                return;
            }
            foreach (string file in groupKeyByFile.Keys.ToList())
            {
                string key = groupKeyByFile[file];
                if (parent.ContainsKey(key))
                {
                    groupKeyByFile[file] = Find(key);
                }
            }
        }

        // more model groups than this are not merged
        private const int MaxGroupsToMerge = 100;

        // shorter group keys are never merged by name similarity
        private const int MinKeyLengthForFuzzyMerge = 20;

        // edit distance allowed between similar group keys, relative to the longer key
        private const double MaxKeyDifferenceRatio = 0.1;

        // shared textures needed to merge two texture sets by overlap
        private const int MinSharedTexturesToMerge = 3;

        // shared textures needed when the smaller set lies completely inside the bigger one
        private const int MinSharedTexturesForSubset = 2;

        /// <summary>
        /// Minimum ratio of shared textures to all distinct textures of the two sets for a merge by
        /// overlap.
        /// </summary>
        private const double MinTextureJaccardToMerge = 0.8;

        /// <summary>
        /// Merges on either rule. Subset: at least 2 shared, the smaller set is fully inside the
        /// bigger one, and it is at least half its size. Overlap: at least 3 shared and Jaccard at
        /// least 0.8. Example: {a,b,c,d} and {a,b,c,d,e} share 4 of a union of 5, Jaccard 0.80,
        /// which passes both rules. {a,b} and {a,b,c,d,e} fail both, since 2*2 &lt; 5 and only 2
        /// are shared.
        /// </summary>
        internal static bool AreTextureSetsOfOneModel(ICollection<string> first, ICollection<string> second, out string reason)
        {
            reason = null;
            // Membership uses the second collection's own comparer. Callers pass case-insensitive
            // hash sets.
            int shared = first.Count(second.Contains);
            int union = first.Count + second.Count - shared;
            // Two empty sets are never one model.
            if (union == 0)
            {
                return false;
            }
            double jaccard = (double)shared / union;
            bool subset = shared >= MinSharedTexturesForSubset && shared == Math.Min(first.Count, second.Count) && shared * 2 >= Math.Max(first.Count, second.Count);
            if (!subset && (shared < MinSharedTexturesToMerge || jaccard < MinTextureJaccardToMerge))
            {
                return false;
            }
            reason = $"shared={shared}, jaccard={jaccard:F2}{(subset ? ", subset" : string.Empty)}";
            return true;
        }

        internal static bool AreGroupKeysSimilar(string first, string second, out int distance)
        {
            distance = -1;
            if (first == null || second == null || first.Length < MinKeyLengthForFuzzyMerge || second.Length < MinKeyLengthForFuzzyMerge)
            {
                return false;
            }
            // Example: keys of 25 and 24 characters give floor(25 * 0.1) = 2 allowed edits. The
            // length gap of 1 passes, and the keys merge if the edit distance is 2 or less. For
            // 20-character keys, 2 edits are allowed.
            int allowed = (int)(Math.Max(first.Length, second.Length) * MaxKeyDifferenceRatio);
            if (Math.Abs(first.Length - second.Length) > allowed)
            {
                return false;
            }
            // The edit distance is computed only after the cheap length test passes.
            distance = GetEditDistance(first, second);
            return distance <= allowed;
        }

        /// <summary>
        /// Levenshtein distance with two rolling rows, comparing characters case-insensitively.
        /// Example: "kitten" and "sitting" give 3.
        /// </summary>
        private static int GetEditDistance(string first, string second)
        {
            int[] previous = new int[second.Length + 1];
            int[] current = new int[second.Length + 1];
            for (int j = 0; j <= second.Length; j++) { previous[j] = j; }
            for (int i = 1; i <= first.Length; i++)
            {
                current[0] = i;
                char firstChar = char.ToLowerInvariant(first[i - 1]);
                for (int j = 1; j <= second.Length; j++)
                {
                    int cost = firstChar == char.ToLowerInvariant(second[j - 1]) ? 0 : 1;
                    current[j] = Math.Min(Math.Min(previous[j] + 1, current[j - 1] + 1), previous[j - 1] + cost);
                }
                (previous, current) = (current, previous);
            }
            // After the last swap, previous holds the final row, so its last cell is the distance.
            return previous[second.Length];
        }

        /// <summary>
        /// Only .max/.maxc keys are checked. Previews whose file name is in that model's own
        /// texture list are removed. A model with no readable texture names is left as it is. A
        /// model left with no previews loses its entry. Returns the number of previews removed.
        /// </summary>
        internal static int RemoveTextureMatches(IDictionary<string, List<string>> matches, Func<bool> isCancelled, Action<string> log)
        {
            int removed = 0;
            foreach (string model in matches.Keys.Where(IsMaxFile).ToList())
            {
                if (isCancelled())
                {
                    break;
                }
                List<string> previews = matches[model];
                ISet<string> textureNames = ReadTextureNames(new[] { model });
                if (textureNames.Count == 0)
                {
                    continue;
                }
                List<string> kept = previews.Where(preview => !textureNames.Contains(Path.GetFileName(preview))).ToList();
                if (kept.Count != previews.Count)
                {
                    foreach (string dropped in previews.Except(kept))
                    {
                        log("[FreeImages] " + Path.GetFileName(model) + " x " + Path.GetFileName(dropped) + " (texture of the model, removed from name match)");
                    }
                    removed += previews.Count - kept.Count;
                    if (kept.Count == 0)
                    {
                        matches.Remove(model);
                    }
                    else
                    {
                        matches[model] = kept;
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// Lower-cases and splits without removing renderer marks or years. GetFolderModelKey
        /// relies on this to detect folder names that cleaning would change.
        /// </summary>
        private static List<string> SplitName(string name)
            => NameSplitter.Split(name ?? string.Empty)
                .Where(p => p.Length > 0)
                .Select(p => p.ToLowerInvariant())
                .ToList();

        /// <summary>
        /// An exception reads as "not empty", so a failing file counts as unreadable, not as using
        /// no textures.
        /// </summary>
        private static bool HasEmptyMetadataStream(string file)
        {
            try
            {
                return MaxStreamData.IsAssetMetadataStreamEmpty(file);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the name of the file's direct parent folder. "C:\maps\wood\oak.jpg" gives
        /// "wood", "C:\oak.jpg" gives "C:", and "oak.jpg" or "\oak.jpg" gives "".
        /// </summary>
        internal static string GetFolderName(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            char[] separators = new[] { '\\', '/' };
            int lastSeparator = path.LastIndexOfAny(separators);
            if (lastSeparator <= 0)
            {
                return string.Empty;
            }

            int previousSeparator = path.LastIndexOfAny(separators, lastSeparator - 1);
            return path.Substring(previousSeparator + 1, lastSeparator - previousSeparator - 1);
        }

        /// <summary>
        /// Adds only the part after the last separator. A path ending in a separator adds nothing.
        /// </summary>
        private static void AddFileName(ISet<string> names, string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            int lastSeparator = path.LastIndexOfAny(new char[] { '\\', '/' });
            string fileName = lastSeparator >= 0 ? path.Substring(lastSeparator + 1) : path;
            if (fileName.Length > 0)
            {
                names.Add(fileName);
            }
        }

        /// <summary>
        /// Moves images in mask folders to the front in place and keeps the order within each part.
        /// Nothing changes with fewer than 2 previews, with no mask, or when none or all are in
        /// mask folders.
        /// </summary>
        internal static void MovePreviewFolderImagesFirst(List<string> previews, string modelDirectory, string? subfolderMask)
        {
            if (previews == null || previews.Count < 2)
            {
                return;
            }

            List<Regex> regexes = ParseSubfolderMask(subfolderMask);
            if (regexes.Count == 0)
            {
                return;
            }

            List<string> marked = previews.Where(path => IsInMaskFolder(modelDirectory, path, regexes)).ToList();
            if (marked.Count == 0 || marked.Count == previews.Count)
            {
                return;
            }

            HashSet<string> firstSet = new HashSet<string>(marked, StringComparer.OrdinalIgnoreCase);
            List<string> rest = previews.Where(path => !firstSet.Contains(path)).ToList();
            previews.Clear();
            previews.AddRange(marked);
            previews.AddRange(rest);
        }

        // logo-sized thumbnails almost never make a good preview
        private static bool IsTooSmall(string path, Action<string>? log)
        {
            // Size zero turns the check off. Rendered PDF catalog pages are exempt. A missing or
            // unreadable file does not count as too small here.
            if (MinPreviewFileSize <= 0 || string.IsNullOrEmpty(path)) { return false; }
            if (PdfCatalogPreviewResolver.IsInCatalogFolder(path)) { return false; }
            long size;
            try
            {
                FileInfo info = new FileInfo(path);
                if (!info.Exists) { return false; }
                size = info.Length;
            }
            catch (Exception)
            {
                return false;
            }
            if (size >= MinPreviewFileSize) { return false; }
            log?.Invoke($"[FreeImages] {Path.GetFileName(path)}: too small ({size} bytes < {MinPreviewFileSize}), skipped as preview");
            return true;
        }

        /// <summary>
        /// The size check runs first, so the solid-colour check only reads images that pass the
        /// size test.
        /// </summary>
        private static bool IsUnusableImage(string path, Action<string>? log)
        {
            if (IsTooSmall(path, log)) { return true; }
            if (!RejectSolidColorImages || !TextureImageFilter.IsSolidColor(path)) { return false; }
            log?.Invoke("[FreeImages] " + Path.GetFileName(path) + ": solid color image, skipped as preview");
            return true;
        }

        /// <summary>
        /// Returns how many previews were removed; a null or empty list gives 0.
        /// </summary>
        internal static int RemoveUnusableFiles(List<string> previews, Action<string> log)
            => previews is null || previews.Count == 0 ? 0 : previews.RemoveAll(path => IsUnusableImage(path, log));

        internal static int RemoveTooSmallFiles(List<string> previews, Action<string> log)
            => previews is null || previews.Count == 0 ? 0 : previews.RemoveAll(path => IsTooSmall(path, log));

        /// <summary>
        /// Compares lengths first, then the content in 64 KiB blocks. Any error, including a locked
        /// or missing file, gives false, so the two files count as different.
        /// </summary>
        private static bool IsSameFileContent(string first, string second)
        {
            try
            {
                FileInfo a = new FileInfo(first);
                FileInfo b = new FileInfo(second);
                if (!a.Exists || !b.Exists || a.Length != b.Length) { return false; }

                using (FileStream streamA = new FileStream(first, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 16))
                using (FileStream streamB = new FileStream(second, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 16))
                {
                    byte[] bufferA = new byte[1 << 16];
                    byte[] bufferB = new byte[1 << 16];
                    while (true)
                    {
                        int readA = streamA.Read(bufferA, 0, bufferA.Length);
                        // Both files have the same length, so once the first is exhausted the
                        // second is too.
                        if (readA == 0) { return true; }
                        int offset = 0;
                        // A single Read may return fewer bytes than asked, so the second file is
                        // read until exactly readA bytes line up with the first file's block.
                        while (offset < readA)
                        {
                            int readB = streamB.Read(bufferB, offset, readA - offset);
                            if (readB == 0) { return false; }
                            offset += readB;
                        }
                        for (int i = 0; i < readA; i++)
                        {
                            if (bufferA[i] != bufferB[i]) { return false; }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        // the image lies below a folder matching the subfolder mask
        private static bool IsInMaskFolder(string modelDirectory, string path, List<Regex> regexes)
        {
            // The path GetPathBelowCommonFolder returns is split into parts, and the last part,
            // the file name, is left out. Example: "Previews\img.jpg" checks only "Previews"
            // against the mask.
            string[] folders = GetPathBelowCommonFolder(modelDirectory, path).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return folders.Take(folders.Length - 1).Any(folder => regexes.Any(regex => regex.IsMatch(folder)));
        }

        // preview folders of and above the model folder for models whose previews all lie outside preview folders
        internal static Dictionary<string, List<string>> FindPreviewFoldersAbove(string directory, IList<string> allModelFiles,
                                                                                 IDictionary<string, List<string>> matchedPreviews,
                                                                                 IEnumerable<string> imageExtensions, string? subfolderMask,
                                                                                 Func<string, bool>? isExcluded, Func<bool> isCancelled, Action<string> log,
                                                                                 Func<string, bool>? isModelFile = null,
                                                                                 bool shareProductPreviews = true)
        {
            // Works only with a mask. The models handled are those that already have previews,
            // none of them in a mask folder.
            Dictionary<string, List<string>> matches = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<Regex> regexes = ParseSubfolderMask(subfolderMask);
            if (regexes.Count == 0 || matchedPreviews == null)
            {
                return matches;
            }

            // Archives, models without previews, and models with at least one preview already in a
            // mask folder are left out.
            List<string> orphanFiles = matchedPreviews
                .Where(pair => !IsArchive(pair.Key) && pair.Value?.Count > 0
                    && !pair.Value.Any(path => IsInMaskFolder(directory, path, regexes)))
                .Select(pair => pair.Key)
                .ToList();
            if (orphanFiles.Count == 0)
            {
                return matches;
            }

            Func<string, bool> excludedByUser = isExcluded ?? (_ => false);
            Func<string, bool> excluded = path => excludedByUser(GetPathBelowCommonFolder(directory, path));
            List<string> modelFiles = allModelFiles.Where(file => !IsArchive(file)).ToList();
            List<string> maxFiles = modelFiles.Where(IsMaxFile).ToList();
            // Without .max files every model file decides the groups, as in ResolveByTextures.
            if (maxFiles.Count == 0) { maxFiles = modelFiles; }

            Dictionary<string, string> groupKeyByFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in maxFiles)
            {
                groupKeyByFile[file] = GetModelGroupKey(Path.GetFileName(file));
            }
            int groups = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Groups are merged by textures only above 3. Up to 3 unmerged groups are passed on,
            // and ResolveByTextures then applies its own group rules.
            if (groups > MaxSmartPreviewFolderGroups) { groups = MergeGroupsByTextures(groupKeyByFile, isCancelled, log); }
            if (groups > MaxSmartPreviewFolderGroups)
            {
                log($"[FreeImages] {directory}: preview folders above not searched for name matches, {groups} model groups (> {MaxSmartPreviewFolderGroups})");
                return matches;
            }

            // Runs the texture search in the mode that uses only mask folders and puts those
            // images before name matches.
            return ResolveByTextures(directory, modelFiles, orphanFiles, imageExtensions, subfolderMask, excluded, isCancelled, log,
                                     shareProductPreviews, isModelFile, preferPreviewFolders: true, previewFoldersAboveOnly: true);
        }

        /// <summary>
        /// Example: "&lt;*preview*&gt;&lt;*thumb*&gt;" gives two regexes, "^.*preview.*$" and
        /// "^.*thumb.*$". "Renders" without angle brackets gives "^Renders$". "?" matches one
        /// character, and matching ignores case. A blank mask or "*" gives an empty list, which
        /// callers read as no mask.
        /// </summary>
        private static List<Regex> ParseSubfolderMask(string? mask)
        {
            List<Regex> regexes = new List<Regex>();
            if (string.IsNullOrWhiteSpace(mask) || mask!.Trim() == "*")
            {
                return regexes;
            }

            // tokens enclosed in "<" ">", or the whole mask as one token
            List<string> tokens = Regex.Matches(mask!, @"<([^<>]+)>").Cast<Match>()
                .Select(m => m.Groups[1].Value.Trim()).ToList();
            if (tokens.Count == 0)
            {
                tokens.Add(mask!.Trim());
            }

            foreach (string token in tokens.Where(t => t.Length > 0))
            {
                // Escapes the token so other characters are matched literally. Only the escaped *
                // and ? are turned back into wildcards.
                string pattern = "^" + Regex.Escape(token).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                regexes.Add(new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            }
            return regexes;
        }

        /// <summary>
        /// Walks the tree depth-first with no depth limit. It collects .max/.maxc files plus any
        /// non-archive file the predicate accepts, and skips __MACOSX. Returns null on
        /// cancellation, after more than 300 folders (the root included), or after more than 20
        /// model files. Folders that cannot be read are skipped silently.
        /// </summary>
        private static List<string>? FindMaxFiles(string root, Func<bool> isCancelled, Func<string, bool>? isOtherModel = null)
        {
            List<string> maxFiles = new List<string>();
            Stack<string> directories = new Stack<string>();
            directories.Push(root);
            int directoryCount = 0;

            while (directories.Count > 0)
            {
                string dir = directories.Pop();
                // null: too many folders/models in the tree, the caller decides what that means
                if (isCancelled() || ++directoryCount > MaxParentDirectories)
                {
                    return null;
                }
                try
                {
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        string extension = Path.GetExtension(file);
                        if (extension.Equals(".max", StringComparison.OrdinalIgnoreCase)
                            || extension.Equals(".maxc", StringComparison.OrdinalIgnoreCase)
                            || (isOtherModel != null && !IsArchive(file) && isOtherModel(file)))
                        {
                            maxFiles.Add(file);
                        }
                    }

                    // Checked after each folder's files are added, before its subfolders are
                    // queued.
                    if (maxFiles.Count > MaxParentModels)
                    {
                        return null;
                    }

                    foreach (string subfolder in Directory.GetDirectories(dir))
                    {
                        if (!IsJunkDirectory(subfolder))
                        {
                            directories.Push(subfolder);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return maxFiles;
        }

        // the folder is the only model folder of a product whose explicit preview folder lies next to it
        private static bool IsSingleProductFolder(string directory, IList<string> folderModels, int groupCount,
                                                  string? subfolderMask, Func<bool> isCancelled, Func<string, bool>? isModelFile)
        {
            // Requires at most 3 groups, and an explicit render/preview/thumb folder next to this
            // folder in the parent. Every .max file under the parent must sit directly in this
            // folder. Any other model file must be inside this folder's tree or share a group key
            // with this folder's models.
            if (groupCount > MaxSharedProductGroups) { return false; }

            string folder = directory.TrimEnd('\\', '/');
            string? parent = Path.GetDirectoryName(folder);
            if (string.IsNullOrEmpty(parent)) { return false; }

            // The preview folder must be a sibling. The model folder itself does not count, even
            // when its name matches.
            bool hasOutsidePreviewFolder = GetPreviewSubfolders(parent, subfolderMask)
                .Any(subfolder => !subfolder.Equals(folder, StringComparison.OrdinalIgnoreCase)
                    && ExplicitPreviewFolder.IsMatch(Path.GetFileName(subfolder)));
            if (!hasOutsidePreviewFolder) { return false; }

            // every other model under the parent must belong to this folder's models
            List<string>? parentModels = FindMaxFiles(parent, isCancelled, isModelFile);
            // A parent tree that is too large cannot be proven to hold a single product.
            if (parentModels == null) { return false; }

            HashSet<string> folderKeys = new HashSet<string>(folderModels.Select(file => GetModelGroupKey(Path.GetFileName(file))), StringComparer.OrdinalIgnoreCase);
            string folderPrefix = folder + Path.DirectorySeparatorChar;
            return parentModels.All(file => string.Equals(Path.GetDirectoryName(file), folder, StringComparison.OrdinalIgnoreCase)
                || (!IsMaxFile(file) && (file.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase)
                    || folderKeys.Contains(GetModelGroupKey(Path.GetFileName(file))))));
        }

        private static bool IsProductFolderWithOwnPreviews(string directory, int groupCount, string? subfolderMask,
                                                           Func<bool> isCancelled, Func<string, bool>? isModelFile)
        {
            // Requires at most 3 groups, an explicit render/preview/thumb subfolder inside this
            // folder, and every model file found under it sitting directly in the folder, not in a
            // subfolder. A null result meaning too many models fails the test.
            if (groupCount > MaxSharedProductGroups) { return false; }

            string folder = directory.TrimEnd('\\', '/');
            bool hasPreviewFolder = GetPreviewSubfolders(folder, subfolderMask)
                .Any(subfolder => ExplicitPreviewFolder.IsMatch(Path.GetFileName(subfolder)));
            if (!hasPreviewFolder) { return false; }

            List<string>? folderModels = FindModelFilesCached(folder, isCancelled, isModelFile);
            return folderModels != null && folderModels.All(file => string.Equals(Path.GetDirectoryName(file), folder, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only .rar, .zip and .7z count as archives, compared without case.
        /// </summary>
        internal static bool IsArchive(string file)
        {
            string extension = Path.GetExtension(file);
            return extension.Equals(".rar", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".zip", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".7z", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// .max and .maxc are the only formats whose texture lists are read.
        /// </summary>
        private static bool IsMaxFile(string file)
        {
            string extension = Path.GetExtension(file);
            return extension.Equals(".max", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".maxc", StringComparison.OrdinalIgnoreCase);
        }

        // images in the folder named like the folder itself, optionally followed by a number
        private static List<string> FindFolderNamedImages(string directory, IEnumerable<string> imageExtensions,
                                                          Func<string, bool>? isExcluded, ISet<string> textureNames)
        {
            // Only the folder's own files are checked. Example: folder "Oak Chair" gives the words
            // oak and chair. "Oak_Chair.jpg" and "oak-chair 2.png" match; "Oak Chair Back.jpg" and
            // "Chair Oak.jpg" do not.
            List<string> previews = new List<string>();
            List<string> folderWords = SplitName(Path.GetFileName(directory.TrimEnd('\\', '/')));
            if (folderWords.Count == 0)
            {
                return previews;
            }

            HashSet<string> extensions = new HashSet<string>(
                imageExtensions.Select(ext => ext.StartsWith(".") ? ext : "." + ext.TrimStart('*')),
                StringComparer.OrdinalIgnoreCase);

            string[] files;
            try
            {
                files = Directory.GetFiles(directory);
            }
            catch (Exception)
            {
                return previews;
            }
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);

            foreach (string file in files)
            {
                if (!extensions.Contains(Path.GetExtension(file)) || (isExcluded?.Invoke(file) ?? false)
                    || textureNames.Contains(Path.GetFileName(file)) || TextureImageFilter.HasTextureSuffix(Path.GetFileName(file)))
                {
                    continue;
                }

                List<string> imageWords = SplitName(Path.GetFileNameWithoutExtension(file));
                // The image must have the folder's word count, or one word more.
                if (imageWords.Count < folderWords.Count || imageWords.Count > folderWords.Count + 1)
                {
                    continue;
                }

                // an extra word after the folder name must be numeric
                if (imageWords.Skip(folderWords.Count).Any(part => !part.All(char.IsDigit)))
                {
                    continue;
                }
                // The leading words must equal the folder words in order. Both sides are
                // lower-cased by SplitName.
                if (!imageWords.Take(folderWords.Count).SequenceEqual(folderWords))
                {
                    continue;
                }

                // Size and colour checks run last, because they touch the file's content.
                if (IsUnusableImage(file, null))
                {
                    continue;
                }

                previews.Add(file);
            }

            return previews;
        }

        /// <summary>
        /// Only .max/.maxc files are read. A file that fails or returns null adds no names. Both
        /// the stored and the resolved path give their file name, so a texture moved to another
        /// folder is still recognised by name.
        /// </summary>
        private static ISet<string> ReadTextureNames(IEnumerable<string> modelFiles)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in modelFiles.Where(IsMaxFile))
            {
                try
                {
                    List<Prinotix.AssetData.AssetMetaData>? metadata = MaxStreamData.GetAssetMetadata(file);
                    if (metadata == null)
                    {
                        continue;
                    }
                    foreach (Prinotix.AssetData.AssetMetaData meta in metadata)
                    {
                        if (!meta.IsRenderOutput)
                        {
                            AddFileName(names, meta.FileName);
                            AddFileName(names, meta.ResolvedFileName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return names;
        }
    }
}
