using System.Linq;
using Autodesk.Max;
using ExplorerFramework;
using MaxExplorerBindings;

namespace Prinotix.MaxLayers
{
    /// <summary>
    /// Provides static methods that perform various utility functions in Max Explorer.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Gets the status of the cursor over the viewport.
        /// </summary>
        /// <returns>1 if the cursor is over the viewport, otherwise -2.</returns>
        public static int GetCursorOverViewport()
        {
            // Callers test for -2 rather than false, so keep these two values if the return type
            // stays int.
            if (!ExplorerUtilities.GetCursorOverViewport())
                return -2;

            return 1;
        }

        /// <summary>
        /// Gets the handle of the node under the cursor in the form of a ulong.
        /// </summary>
        /// <returns>The handle of the node under the cursor.</returns>
        public static ulong GetObjectAnimatableHandle()
        {
            // fetch the node under the cursor from Max Explorer
            TraversalNode node = ExplorerUtilities.GetCursorOverObject();
            // Zero means nothing is under the cursor, so callers cannot tell it apart from a node
            // whose ID is zero.
            if (node == null)
                return 0;

            return node.AnimatableID();
        }

        /// <summary>
        /// Returns null for a null library or an index outside 0 to Count - 1, e.g. index 3 in a
        /// library of 3.
        /// </summary>
        public static IMtlBase GetMtlFromMatlib(IMtlBaseLib matLibrary, int matIndex)
        {
            // make sure library is not null and the requested index is valid
            if (matLibrary != null && matLibrary.Count > matIndex && matIndex >= 0)
            {
                // get the material at the requested index
                return matLibrary[matIndex];
            }

            return null;
        }

        public static string GetMaterialFullName(IMtlBase mat)
        {
            // An empty name stands for a missing material, so callers need no null check.
            if (mat == null)
                return string.Empty;

            return mat.GetFullName(false);
        }

        /// <summary>
        /// Block must not be null; the index is converted to an ID first because the name lookup is
        /// keyed by ID.
        /// </summary>
        public static short GetParamBlock2Name(IIParamBlock2 block, int p, out string name)
        {
            // fetch the id from the index
            short id = block.IndextoID(p);

            // fetch the name from the id
            name = block.GetLocalName(id, 0, false);
            return id;
        }
    }
}
