using System;
using System.IO;
using System.Runtime.ExceptionServices;
using Ab3d.Assimp;
using Prinotix.Proxy;

namespace Prinotix.Drawing
{
    public sealed partial class Render3D
    {
        /// <summary>
        /// Reads a 3D file's content (already copied into stream) with the importer, by the format
        /// that fileName's extension names. A file the importer cannot read gives null, and the
        /// failure is logged, so the asset viewer shows nothing instead of failing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static Assimp.Scene ReadSceneSafe(AssimpWpfImporter importer, Stream stream, string fileName)
        {
            try
            {
                return importer.ReadFileToAssimpScene(stream, Path.GetExtension(fileName));
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, fileName);
                return null;
            }
        }
    }
}
