// Stand-in for 3ds Max's Autodesk.Max assembly: the plug-in names these namespaces of the real
// assembly in using directives but calls nothing in them; a type makes each one exist.
namespace Autodesk.Max.Wrappers
{
    internal static class Namespace
    {
    }
}

namespace Autodesk.Max.IPathConfigMgr
{
    internal static class Namespace
    {
    }
}

namespace Autodesk.Max
{
    /// <summary>Imported with using static; none of its members is called.</summary>
    public static class MaxsdkMaterialExtension
    {
    }
}
