// Stand-in for 3ds Max's MaxExplorerBindings assembly: what the scene explorer tells about the
// scene. The selected objects are those whose handles the Selection setting of the host's settings
// lists (stubs/Autodesk.Max HostSettings); there is no viewport, so the cursor is over neither.
using System.Linq;
using Autodesk.Max;
using ExplorerFramework;

namespace MaxExplorerBindings
{
    public static class ExplorerUtilities
    {
        public static TraversalNode[] GetSelectedNodesFromScene()
        {
            return HostSettings.GetHandles("Selection").Select(handle => new TraversalNode(handle)).ToArray();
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
