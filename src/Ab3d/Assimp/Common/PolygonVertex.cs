using System.Windows;

namespace Ab3d.Assimp.Common
{
    /// <summary>
    /// A node of the PolygonAnalyzer ring. Previous and Next are null until the ring is built, and
    /// again after RemoveVertex.
    /// </summary>
    internal class PolygonVertex
    {
        public Point Point;
        public int Index;

        // When algorithm start, vertices can be reordered in FirstVertex-based vertex chain
        // OriginalIndex is set only when PolygonVertex is created
        // It is used to return the OriginalIndex.
        public int OriginalIndex;

        public PolygonVertex Previous;
        public PolygonVertex Next;

        public bool IsConvex;
        public bool IsEar;

        public PolygonVertex(Point point, int index)
        {
            Point = point;
            Index = index;

            OriginalIndex = index;

            Previous = null;
            Next = null;

            // A new vertex starts convex and not an ear; Analyze sets both flags.
            IsConvex = true;
            IsEar = false;
        }


        public override string ToString()
        {
            return string.Format("{0}: ({1}) IsConvex: {2}; IsEar: {3}", OriginalIndex, Point, IsConvex, IsEar);
        }

    }
}
