using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Ab3d.Assimp.Common
{
    /// <summary>
    /// Implementation of an algorithm that creates a list of triangle from the given polygon (List of Points). <br />
    /// Points in a polygon are expected to be ordered clockwise. When ordered counter clockwise the triangle will be created in a wrong order (it its normal will face inside the polygon instead of the outside).
    /// </summary>
    internal class Triangulator
    {
        public bool IsClosed
        {
            get { return _polygonAnalyzer.IsClosed; }
        }

        public bool IsClockwise
        {
            get { return _polygonAnalyzer.IsClockwise; }
        }

        /// <summary>
        /// If the polygon is complex (has some vertices that bend in), this property holds true when all vertices are convex
        /// </summary>
        public bool IsPolygonConvex
        {
            get { return _polygonAnalyzer.IsPolygonConvex; }
        }

        public double PolygonArea
        {
            get { return _polygonAnalyzer.PolygonArea; }
        }

        private PolygonAnalyzer _polygonAnalyzer;
        /// <summary>
        /// Triangulation consumes the analyzer's ring, so each later call rebuilds the analyzer
        /// from the stored inputs.
        /// </summary>
        private bool _isPolygonAnalyzerDirty;

        /// <summary>
        /// Kept by reference, so changes to these lists before a later call are picked up by that
        /// rebuild.
        /// </summary>
        private IList<Point> _originalPoints;
        private IList<int> _originalPolygonIndices;

        public Triangulator(IList<Point> points)
        {
            _originalPoints = points;
            _polygonAnalyzer = new PolygonAnalyzer(points);

            _isPolygonAnalyzerDirty = false;
        }

        public Triangulator(IList<Point> points, IList<int> polygonIndices)
        {
            _originalPoints = points;
            _originalPolygonIndices = polygonIndices;
            _polygonAnalyzer = new PolygonAnalyzer(points, polygonIndices);

            _isPolygonAnalyzerDirty = false;
        }

        /// <summary>
        /// Triangulates the current List with polygon points and returns List with triangle points
        /// </summary>
        public List<int> CreateTriangleIndices()
        {
            // when CreateTriangleIndices is called more then one time we must re-initi polygonAnalyzer
            if (_isPolygonAnalyzerDirty)
            {
                if (_originalPolygonIndices != null)
                    _polygonAnalyzer = new PolygonAnalyzer(_originalPoints, _originalPolygonIndices);
                else
                    _polygonAnalyzer = new PolygonAnalyzer(_originalPoints);

                _isPolygonAnalyzerDirty = false;
            }

            var triangleList = new List<int>(_polygonAnalyzer.PointsCount - 2);

            // A convex polygon is fanned from FirstVertex. Either path yields PointsCount - 2
            // triangles of three indices each; for example, 5 vertices give 9 indices.
            if (_polygonAnalyzer.IsPolygonConvex)
                CreateTriangleFan(_polygonAnalyzer.FirstVertex, _polygonAnalyzer, triangleList); // the polygon is convex
            else
                ProcessEarClipping(_polygonAnalyzer, triangleList); // complex polygon - process ear clipping

            // when CreateTriangleIndices is called one more time
            // we need to re-init the polygonAnalyzer because in the above code polygonAnalyzer.Vertices and _firstVertex can refer to some other vertices
            _isPolygonAnalyzerDirty = true;

            return triangleList;
        }

        /// <summary>
        /// Static helper method that can triangulate the polygon
        /// </summary>
        public static List<int> Triangulate(IList<Point> points)
        {
            var triangulator = new Triangulator(points);
            return triangulator.CreateTriangleIndices();
        }


        /// <summary>
        /// Clips ears until three vertices remain or the rest turns convex, then fans the
        /// remainder. When no ear is left, the remainder is fanned from FirstVertex.
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        private static void ProcessEarClipping(PolygonAnalyzer polygonAnalyzer, List<int> triangleIndices)
        {
            PolygonVertex currentVertex = polygonAnalyzer.FirstVertex;

            while (polygonAnalyzer.PointsCount > 3 && !polygonAnalyzer.IsPolygonConvex)
            {
                PolygonVertex earVertex = polygonAnalyzer.GetNextEarAndRemoveIt();

                if (earVertex == null)
                {
                    currentVertex = polygonAnalyzer.FirstVertex;
                    break;
                }

                // The indices are read before RemoveVertex, which clears the ear's links.
                triangleIndices.Add(earVertex.Previous.OriginalIndex);
                triangleIndices.Add(earVertex.OriginalIndex);
                triangleIndices.Add(earVertex.Next.OriginalIndex);

                // The previous neighbor stays in the ring, so it is a valid start for the final
                // fan.
                currentVertex = earVertex.Previous;

                polygonAnalyzer.RemoveVertex(earVertex);
            }

            CreateTriangleFan(currentVertex, polygonAnalyzer, triangleIndices);
        }

        /// <summary>
        /// Emits PointsCount - 2 triangles that share currentVertex. Example: the ring A, B, C, D
        /// started at A gives (A, B, C) and (A, C, D).
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        private static void CreateTriangleFan(PolygonVertex currentVertex, PolygonAnalyzer polygonAnalyzer, List<int> triangleIndices)
        {
            int firstIndex = currentVertex.OriginalIndex;
            currentVertex = currentVertex.Next;

            for (int i = 0; i < polygonAnalyzer.PointsCount - 2; i++)
            {
                triangleIndices.Add(firstIndex);
                triangleIndices.Add(currentVertex.OriginalIndex);
                triangleIndices.Add(currentVertex.Next.OriginalIndex);

                currentVertex = currentVertex.Next;
            }
        }


        /// <summary>
        /// Converts the given 3d points into list of 2d points by determining the dominant plane and then project all points to this plane in 2d space
        /// </summary>
        /// <param name="positions">List of 3d points</param>
        /// <param name="polygonIndices">list of indices that defines the polygon from the points in the positions List</param>
        /// <returns>List of 2d points that form a polygon in 2d space</returns>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        public static List<Point> Project3DPositionTo2D(IList<Point3D> positions, IList<int> polygonIndices)
        {
            if (positions == null || positions.Count < 3)
                throw new ArgumentException("positions is null or have less then 3 element");

            if (polygonIndices == null || polygonIndices.Count < 3)
                throw new ArgumentException("polygonIndices is null or have less then 3 element");


            int count = polygonIndices.Count;
            var list2FromDimensions = new List<Point>(count);

            Point3D a = positions[polygonIndices[0]];
            Point3D b = positions[polygonIndices[1]];
            Point3D c = positions[polygonIndices[2]];


            Vector3D edge0 = a - b;
            Vector3D edge1 = c - b;

            // Only the first three points fix the plane. The normal's largest absolute component
            // names the axis to drop; for example, a normal of (0, 0, 5) keeps X and Y.
            Vector3D norm = Vector3D.CrossProduct(edge0, edge1);


            // Determine Projection Plane

            // Determine the Dominant axes of the triangle.
            // Omit this axes to effectively place all three points
            // of the triangle into a 2D plane.


            double resX = Math.Abs(norm.X);
            double resY = Math.Abs(norm.Y);
            double resZ = Math.Abs(norm.Z);


            // Ties fall through. When X equals Y, Y is compared with Z, and a zero normal from
            // collinear first points keeps X and Y.
            if (resX > resY && resX > resZ)
            {
                for (int i = 0; i < count; i++)
                {
                    Point3D p = positions[polygonIndices[i]];
                    list2FromDimensions.Add(new Point(p.Y, p.Z));
                }
            }
            else if (resY > resZ)
            {
                for (int i = 0; i < count; i++)
                {
                    Point3D p = positions[polygonIndices[i]];
                    list2FromDimensions.Add(new Point(p.X, p.Z));
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    Point3D p = positions[polygonIndices[i]];
                    list2FromDimensions.Add(new Point(p.X, p.Y));
                }
            }

            return list2FromDimensions;
        }
    }
}
