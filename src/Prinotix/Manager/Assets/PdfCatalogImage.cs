/*
 * Carries one image's page, order, model details, raw bytes and file extension as settable
 * properties with no logic of its own.
 */
namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Represents an image found in a catalog PDF.
    /// </summary>
    internal sealed class PdfCatalogImage
    {
        public int Page { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Nullable, so null can mark an absent model number apart from zero.
        /// </summary>
        public int? ModelNumber { get; set; }
        public string Prefix { get; set; }
        public string Label { get; set; }
        public string Variant { get; set; }
        public int? Group { get; set; }
        public bool IsWire { get; set; }
        public byte[] Data { get; set; }
        public string Extension { get; set; }
    }
}
