using System.Collections.Generic;
using System.Drawing;

namespace Prinotix.ImageStorage
{
    /// <summary>
    /// One picture going into or coming out of the thumbnail store, keyed by its file path.
    /// </summary>
    public class ImageData
    {
        public string Path { get; set; }

        public Image Image { get; set; }

        /// <summary>
        /// Unix seconds when the store last saved or touched the entry; 0 when unknown.
        /// </summary>
        public long DbSavedUtc { get; set; }

        /// <summary>
        /// Values that AddOrUpdateMeta writes beside the picture; null writes none.
        /// </summary>
        public List<(Meta, object)> Meta { get; set; }
    }
}
