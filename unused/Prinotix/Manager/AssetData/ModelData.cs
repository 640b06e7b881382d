/*
 * Holds summary counts and flags for a 3D model and prints them one per line. The format name
 * comes from matching the model's extension against Assimp's export format descriptions.
 */
using Assimp.Unmanaged;
using System.Linq;


namespace Prinotix.Manager.AssetData
{
    public struct ModelData
    {
        public string Extension;

        public int Faces;
        public int Vertices;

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
                // The extension is lowercased and leading dots are trimmed, so ".OBJ" becomes
                // "obj"; a null Extension yields an empty description.
                return GetDescription(this.Extension?.ToLower().TrimStart('.'));
            }
        }

        public override string ToString()
        {
            return string.Join(
                System.Environment.NewLine,
                this.Faces,
                this.Vertices,
                this.DurationInSeconds,
                this.HasMaterials,
                this.HasTextures,
                this.Lights,
                this.Cameras,
                this.Objects,
                this.FormatDescription);
        }

        private static string GetDescription(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension)) return string.Empty;
            // Matching is exact, and an extension missing from the export list gives an empty
            // string.
            var match = AssimpLibrary
                .Instance
                .GetExportFormatDescriptions()
                .FirstOrDefault(format => extension.Equals(format.FileExtension));
            if (match != null) return match.Description;
            return string.Empty;
        }

    }
}
