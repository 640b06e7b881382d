/*
 * Holds per-file scene statistics and a list of render output paths as settable properties.
 */
using System.Collections.Generic;

namespace Prinotix.AssetData
{
    public class MaxFileData
    {
        public int Version { get; set; }
        public int SavedAsVersion { get; set; }
        public string Renderer { get; set; } = string.Empty;
        public string Description { get; set; }
        public int Objects { get; set; }
        public int Shapes { get; internal set; }
        public long Faces { get; set; }
        public long Vertices { get; set; }
        public int Lights { get; set; }
        public int Cameras { get; set; }

        public List<string> RenderOutputFiles { get; private set; } = new List<string>();

        public int GetNumObjects(bool includeShapes)
        {
            // Shapes are added only on request: with Objects 10 and Shapes 3 the result is 13,
            // otherwise 10.
            if (!includeShapes) return Objects;
            return Objects + Shapes;
        }
    }
}
