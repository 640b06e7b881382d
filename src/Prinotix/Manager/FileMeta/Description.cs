/*
 * Reads and writes a file's comment metadata, choosing a metadata handler from the file's format.
 * GetDescription and UpdateDescription both check the path with AssetPath.IsLegalPath and then ask
 * GetFileMeta for an image, IES or model handler. Either check failing ends the call early.
 */
using Prinotix.IO;

namespace Prinotix.Manager.FileMeta
{
    public static class Description
    {
        /// <summary>
        /// Gets the meta description.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static string GetDescription(string file)
        {
            // An illegal path, or a file that no handler supports, gives an empty string rather
            // than null.
            var comment = string.Empty;
            if (!AssetPath.IsLegalPath(file))
                return comment;

            var fileMeta = GetFileMeta(file);
            if (fileMeta == null ) return comment;
            comment = fileMeta.Comment;
            return comment;
        }

        /// <summary>
        /// Updates the description.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="description">The description.</param>
        public static bool UpdateDescription(string file, string description)
        {
            // Returns false, and changes nothing, for an illegal path or an unsupported file.
            var result = false;
            if (!AssetPath.IsLegalPath(file))
                return result;
            
            var fileMeta = GetFileMeta(file);
            if (fileMeta == null) return result;
            // The comment is changed on the handler first; Save then persists it, and Save's
            // result is returned.
            fileMeta.UpdateMeta(Meta.Comment, description);
            result = fileMeta.Save();
            return result;
        }

        /// <summary>
        /// Gets the file meta.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static FileMetaBase GetFileMeta(string file)
        {
            // The checks run in this order, so a file that passes an earlier format test never
            // reaches a later one. A model file is handled through a sidecar: for 'scene.ext' the
            // metadata is read from 'scene.ext.dsk'. Any other file yields null, which both
            // callers treat as unsupported.
            if (ImageMeta.IsSupportFormat(file)) return new ImageMeta(file);
            if (IesMeta.IsSupportFormat(file)) return new IesMeta(file);
            return Prinotix.Manager.Settings.ExtensionsManager.IsModelExtension(file, false) ? new ModelMeta(file + ".dsk") : null;
        }
    }
}
