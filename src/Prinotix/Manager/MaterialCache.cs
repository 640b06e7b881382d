using System;
using System.IO;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager
{
    /// <summary>
    /// Material Cache
    /// </summary>
    public struct MaterialCache
    {
        /// <summary>
        /// Path
        /// </summary>
        public string Path;
        /// <summary>
        /// ModifiedTime
        /// </summary>
        public DateTime ModifiedTime;
        /// <summary>
        /// Material library
        /// </summary>
        public MaterialLibrary MatLib;

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="path">Material library's path</param>
        /// <param name="matLib">Material library's object</param>
        public MaterialCache(string path, MaterialLibrary matLib)
        {
            Path = path;
            // MinValue marks a file that was missing when the entry was created.
            ModifiedTime = DateTime.MinValue;
            if (File.Exists(Path)) ModifiedTime = new FileInfo(Path).LastWriteTime;
            MatLib = matLib;
        }

        /// <summary>
        /// Get material library anim handle 
        /// </summary>
        public long AnimHandle { get { return MatLib.AnimHandle; } }

        /// <summary>
        /// check that the file changed with saved information or not
        /// </summary>
        public bool IsChanged()
        {
            // A file that is missing now always counts as changed, even when it was also missing
            // when the entry was cached.
            if (!File.Exists(Path)) return true;
            // Any difference in the last write time, including an earlier one, counts as a change.
            return ModifiedTime != new FileInfo(Path).LastWriteTime;
        }
    }
}
