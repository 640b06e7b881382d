// Stand-in for AssimpNet, the .NET wrapper of the native Open Asset Import Library, which is not
// served here. No importer or exporter is present, so the library reports no format: nothing is
// read or written as a 3D scene.
using System;

namespace Assimp
{
    public sealed class ExportFormatDescription
    {
        public ExportFormatDescription(string formatId, string description, string fileExtension)
        {
            FormatId = formatId;
            Description = description;
            FileExtension = fileExtension;
        }

        public string FormatId { get; }
        public string Description { get; }
        public string FileExtension { get; }
    }
}

namespace Assimp.Unmanaged
{
    public sealed class AssimpLibrary
    {
        public static AssimpLibrary Instance { get; } = new AssimpLibrary();

        public ExportFormatDescription[] GetExportFormatDescriptions()
        {
            return Array.Empty<ExportFormatDescription>();
        }

        public bool IsExtensionSupported(string extension)
        {
            return false;
        }
    }
}
