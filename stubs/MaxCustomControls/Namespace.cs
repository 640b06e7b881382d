// Stand-in for 3ds Max's MaxCustomControls assembly: the plug-in names its namespace in using
// directives but calls none of its members; a type makes the namespace exist.
namespace MaxCustomControls
{
    internal static class Namespace
    {
    }
}
