using System;
using System.IO;
using System.Linq;

namespace Prinotix.Manager.Assets
{
    public abstract partial class BasePreviewMatcher
    {
        /// <summary>
        /// True when the path holds one of the gallery's exclusion rules (ignoring case), as the
        /// dialog's free-image pass tests them; answers are cached until Clear.
        /// </summary>
        public bool IsExcluded(string path)
        {
            if (Exclusions == null || Exclusions.Length == 0 || string.IsNullOrEmpty(path)) return false;
            return _excludedCache.GetOrAdd(path, p => Exclusions.Any(rule => !string.IsNullOrWhiteSpace(rule) && p.IndexOf(rule.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// Whether the preview is excluded for a model of the folder: only the part of its path
        /// below that folder is tested (its name when it lies elsewhere), so a rule that names the
        /// model's own folder does not exclude every preview in it.
        /// </summary>
        private bool IsExcludedFor(string assetDirectory, PreviewFile preview)
        {
            var root = string.IsNullOrEmpty(assetDirectory) ? null : assetDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var path = preview.FullPath ?? preview.FileName;
            var relative = root != null && path != null && path.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                ? path.Substring(root.Length)
                : preview.FileName;
            return IsExcluded(relative);
        }
    }
}
