/*
 * Holds summary counts and flags for a loaded model and turns them into text. FormatDescription
 * strips leading dots from Extension, lowercases it, and looks it up among the Assimp library's
 * export format descriptions. ToString lists the values one per line.
 */
using System;
using System.Linq;
using Assimp.Unmanaged;
using Prinotix.Extensions;

namespace Prinotix.Manager.AssetData
{
    public struct ModelData
    {
        public string Extension;
        public long Faces;
        public long Vertices;
        public int DurationInSeconds;
        public bool HasMaterials;
        public bool HasTextures;
        public int Lights;
        public int Cameras;
        public int Objects;
        public string FormatDescription
        {
            get
            {
                // For example ".OBJ" becomes "obj". A null Extension stays null through ?. and
                // yields an empty string.
                return GetDescription(Extension?.ToLowerInvariant().TrimStart('.'));
            }
        }

        public override string ToString()
        {
            // Extension itself is not printed, only its looked-up description, last.
            var lines = new object[] {
                Faces,
                Vertices,
                DurationInSeconds,
                HasMaterials,
                HasTextures,
                Lights,
                Cameras,
                Objects,
                FormatDescription
            };
            return string.Join(Environment.NewLine, lines);
        }
        private static string GetDescription(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return string.Empty;
            }
            // Equals is case-sensitive, so it relies on the lowercasing above. An extension not
            // among the export formats gives an empty string.
            var result = AssimpLibrary.Instance
                .GetExportFormatDescriptions()
                .FirstOrDefault(format => extension.Equals(format.FileExtension));
            if (result != null)
            {
                return result.Description;
            }
            return string.Empty;
        }
    }
}
