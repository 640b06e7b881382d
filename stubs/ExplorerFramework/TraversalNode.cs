// Stand-in for 3ds Max's ExplorerFramework assembly: a scene node as the scene explorer hands it
// out, known by its animatable handle.
namespace ExplorerFramework
{
    public class TraversalNode
    {
        private readonly ulong _animatableId;

        public TraversalNode(ulong animatableId)
        {
            _animatableId = animatableId;
        }

        public ulong AnimatableID()
        {
            return _animatableId;
        }
    }
}

// The plug-in names these namespaces of the real assembly in using directives but calls nothing
// in them; a type makes each namespace exist.
namespace ExplorerFramework.Nodes
{
    internal static class Namespace
    {
    }
}

namespace ExplorerFramework.Windows
{
    internal static class Namespace
    {
    }
}
