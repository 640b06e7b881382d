using System;
using System.IO;

namespace Prinotix.IO
{
    /// <summary>
    /// Folder operations that answer a failure with false or an empty result, or throw it when the
    /// caller asks to.
    /// </summary>
    public static class DirectoryEx
    {
        public static bool CreateDirectory(string path, bool throwIfFail = false)
        {
            try
            {
                if (!AssetDirectory.Exists(path))
                    AssetDirectory.CreateDirectory(path);
                return true;
            }
            catch (Exception) when (!throwIfFail)
            {
                return false;
            }
        }

        public static bool Delete(string path, bool recursive)
        {
            try
            {
                if (AssetDirectory.Exists(path))
                    AssetDirectory.Delete(path, recursive);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption, bool throwIfFail = false)
        {
            try
            {
                return AssetDirectory.Exists(path) ? AssetDirectory.GetFiles(path, searchPattern, searchOption) : Array.Empty<string>();
            }
            catch (Exception) when (!throwIfFail)
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Creates "New folder" (or "New folder (2)", …) inside the folder; its path, or empty when
        /// it could not be made.
        /// </summary>
        public static string MakeNewFolder(string parent)
        {
            var path = AssetPath.GetUniqueFileName(AssetPath.Combine(parent, "New folder"));
            return CreateDirectory(path) ? path : string.Empty;
        }
    }
}
