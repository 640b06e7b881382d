// Stand-in for 3ds Max's MaxExplorerBindings assembly: what the scene explorer tells about the
// scene. The stand-in has no scene nodes and no viewport, so nothing is selected and the cursor
// is over neither.
using System;
using ExplorerFramework;

namespace MaxExplorerBindings
{
    public static class ExplorerUtilities
    {
        public static TraversalNode[] GetSelectedNodesFromScene()
        {
            return Array.Empty<TraversalNode>();
        }

        public static bool GetCursorOverViewport()
        {
            return false;
        }

        public static TraversalNode GetCursorOverObject()
        {
            return null;
        }
    }
}
