using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Ab3d.Assimp.Common
{
    /// <summary>
    /// Holds the polygon as a circular, doubly linked ring of vertices and marks each vertex convex
    /// or reflex relative to the winding. It also keeps the ear list used for ear clipping.
    /// RemoveVertex shrinks the ring and PointsCount together.
    /// </summary>
    internal class PolygonAnalyzer
    {
        private PolygonVertex[] _vertexArray; // List with all polygon vertices
        /// <summary>
        /// Analyze appends ears in ring order, AddEar inserts at the front, and
        /// GetNextEarAndRemoveIt takes the front. An ear created by a removal is therefore clipped
        /// next.
        /// </summary>
        private LinkedList<PolygonVertex> _earVertices; // a LinkedList with PolygonVertices from which the FirstVertex is the first ear

        public int PointsCount { get; private set; }

        /// <summary>
        /// If true, the polygon point list ends with the last element that is the same as the first element (the polygon is closed, last point is equal to the first point)
        /// </summary>
        public bool IsClosed { get; private set; }
        public bool IsClockwise { get; private set; }

        /// <summary>
        /// If the polygon is complex (has some vertices that bend in), this property holds true when all vertices are convex
        /// </summary>
        public bool IsPolygonConvex { get; private set; }

        public double PolygonArea { get; private set; }

        /// <summary>
        /// FirstVertex returns the polygon vertex that is used as the start of the vertex chain.
        /// By using the first vertex it is easy to detect the vertex's type (is it convex or not).
        /// </summary>
        public PolygonVertex FirstVertex { get; private set; }


        #region Constructor
        public PolygonAnalyzer(IList<Point> points)
        {
            if (points == null) throw new ArgumentNullException("points");
            if (points.Count < 3) throw new ArgumentOutOfRangeException("points", "points list must have at least 3 points");
                
            // Points are compared exactly. Only a last point identical to the first counts as
            // closing, and it never becomes a vertex.
            IsClosed = (points[0] == points[points.Count - 1]);
            PointsCount = points.Count;

            if (IsClosed)
                PointsCount -= 1; // last point is duplicated

            InitializeVertexArray(points);
            _earVertices = new LinkedList<PolygonVertex>();

            Analyze();
        }

        /// <summary>
        /// In this overload a vertex's OriginalIndex is its position in polygonIndices, not the
        /// point index. The triangle indices produced therefore refer to positions in
        /// polygonIndices.
        /// </summary>
        public PolygonAnalyzer(IList<Point> points, IList<int> polygonIndices)
        {
            if (points == null) throw new ArgumentNullException("points");
            if (polygonIndices == null) throw new ArgumentNullException("polygonIndices");

            if (points.Count < 3) throw new ArgumentOutOfRangeException("points", "points list must have at least 3 points");
            if (polygonIndices.Count < 3) throw new ArgumentOutOfRangeException("polygonIndices", "polygonIndices list must have at least 3 indices");
                
            IsClosed = (points[polygonIndices[0]] == points[polygonIndices[polygonIndices.Count - 1]]);
            PointsCount = polygonIndices.Count;

            if (IsClosed)
                PointsCount -= 1; // last point is duplicated

            InitializeVertexArray(points, polygonIndices);
            _earVertices = new LinkedList<PolygonVertex>();

            Analyze();
        }

        [Obfuscation(Feature = "control flow", Exclude = true)]
        private void InitializeVertexArray(IList<Point> points)
        {
            _vertexArray = new PolygonVertex[PointsCount];
            PolygonVertex previousVertex = null;

            for (int i = 0; i < PointsCount; i++)
            {
                var vertex = new PolygonVertex(points[i], i);

                if (previousVertex != null)
                {
                    previousVertex.Next = vertex;
                    vertex.Previous = previousVertex;
                }

                _vertexArray[i] = vertex;
                previousVertex = vertex;
            }

            // Closes the ring. From here on, every vertex in the ring has a non-null Previous and
            // Next.
            _vertexArray[0].Previous = _vertexArray[PointsCount - 1];
            _vertexArray[PointsCount - 1].Next = _vertexArray[0];

            FirstVertex = _vertexArray[0];
        }

        [Obfuscation(Feature = "control flow", Exclude = true)]
        private void InitializeVertexArray(IList<Point> points, IList<int> polygonIndices)
        {
            int verticesCount = polygonIndices.Count;

            _vertexArray = new PolygonVertex[verticesCount];
            PolygonVertex previousVertex = null;

            for (int i = 0; i < verticesCount; i++)
            {
                var vertex = new PolygonVertex(points[polygonIndices[i]], i);

                if (previousVertex != null)
                {
                    previousVertex.Next = vertex;
                    vertex.Previous = previousVertex;
                }

                _vertexArray[i] = vertex;
                previousVertex = vertex;
            }

            // The ring spans only the first PointsCount entries. For a closed polygon, the last
            // array entry (the duplicate point) stays outside the ring.
            _vertexArray[0].Previous = _vertexArray[PointsCount - 1];
            _vertexArray[PointsCount - 1].Next = _vertexArray[0];

            FirstVertex = _vertexArray[0];
        }
        #endregion

        /// <summary>
        /// Only detaches the ear from the list and clears IsEar. The vertex stays in the ring until
        /// RemoveVertex is called. Returns null when no ear is left.
        /// </summary>
        public PolygonVertex GetNextEarAndRemoveIt()
        {
            if (_earVertices.Count == 0)
                return null;


            PolygonVertex earVertex = _earVertices.First.Value;
            earVertex.IsEar = false;

            _earVertices.RemoveFirst();

            return earVertex;
        }

        public void AddEar(PolygonVertex polygonVertex)
        {
            polygonVertex.IsEar = true;
            // There is no duplicate check here; callers add a vertex only after seeing that IsEar
            // is false.
            _earVertices.AddFirst(polygonVertex);
        }

        public void RemoveEar(PolygonVertex polygonVertex)
        {
            polygonVertex.IsEar = false;
            _earVertices.Remove(polygonVertex);
        }

        /// <summary>
        /// index is the array position, which is the creation order and not the current ring order.
        /// </summary>
        public bool IsVertexConvex(int index)
        {
            return _vertexArray[index].IsConvex;
        }

        public int GetVertexOriginalIndex(int currentIndex)
        {
            return _vertexArray[currentIndex].OriginalIndex;
        }

        /// <summary>
        /// Create Vectors and calculate the cross product between them to see if the vertex is convex or not
        /// https://en.wikipedia.org/wiki/Cross_product - 2D cross product
        /// https://en.wikipedia.org/wiki/Cross_product#Computing_the_cross_product
        /// 
        /// Also the algorithm's overall running time is limited by the part of the algorithm that finds all ears. It must test all sets of 3 neighbouring vertices, and for each set it must check all vertices which aren't in the set to see if such a vertex is in the triangle defined by the set. This gives O(nr)  where r is the number of reflex vertices which could be as high as O(n).
        ///
        /// To test if a ear can be removed it is only needed to check if there are some other reflex points in the possible ear.
        /// When a real reflex point is removed then also the vertex before and after can become convex
        /// 
        /// The polygon area (and winding direction) is calculated as the sum of the cross products of the polygon sides divided by 2.
        /// Cross product operation: U x V = Ux * Vy - Uy * Vx
        /// When the area is positive the polygon is clockwise, otherwise it is counterclockwise.
        ///   
        /// That means that we should swap values when w is negative (when polygon is counterclockwise)
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        private void Analyze()
        {
            Point point0;
            double tmpArea = 0;

            IsPolygonConvex = true;

            // we calculate the first vector here because this vector will be used as the first vector for total _pointsCount calculations
            // if we do not do that then code that repeats PointsCount times would need an extra if to check if this is the first repetition
            Vector v1 = FirstVertex.Point - FirstVertex.Previous.Point;

            Point point1 = FirstVertex.Point;

            // Each step takes the incoming edge v1 and the outgoing edge v2 of FirstVertex and
            // adds its shoelace term. Example: the square (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0 =
            // 2, so the area is 1 and IsClockwise is true. At (0,0), v1 = (0,-1) and v2 = (1,0),
            // so the cross product is 1 and the vertex is convex.
            for (int i = 0; i < PointsCount; i++)
            {
                PolygonVertex nextVertex = FirstVertex.Next;
                point0 = nextVertex.Point;
                tmpArea += (point1.X * point0.Y - point0.X * point1.Y);


                Vector v2 = point0 - point1;
                double dotProduct = Vector.CrossProduct(v1, v2);

                FirstVertex.IsConvex = MathUtils.IsZeroOrBigger(dotProduct);

                v1 = v2;
                // After PointsCount steps, FirstVertex is back at vertex 0.
                FirstVertex = nextVertex;
                point1 = point0;
            }

            PolygonArea = tmpArea / 2.0;
            IsClockwise = PolygonArea > 0;


            // The flags were computed for a positive area. For the other winding each flag is
            // inverted, so IsConvex means the same turn relative to the winding either way. A
            // collinear vertex becomes reflex through this inversion, and a zero-area polygon also
            // takes this path.
            if (!IsClockwise)
            {
                PolygonVertex convexVertex = FirstVertex;

                for (int i = 0; i < PointsCount; i++)
                {
                    convexVertex.IsConvex = !convexVertex.IsConvex;
                    convexVertex = convexVertex.Next;
                }
            }

            // Find first (any other) ears
            _earVertices.Clear();

            FirstVertex = _vertexArray[0];
            PolygonVertex earVertex = FirstVertex;
            
            // Visits every ring vertex exactly once. It must run after the convexity flags are
            // final, because IsEar reads them.
            do
            {
                if (IsEar(earVertex))
                {
                    earVertex.IsEar = true;
                    _earVertices.AddLast(earVertex);
                }

                earVertex = earVertex.Next;

            } while (earVertex != FirstVertex);

            CheckIfPolygonIsConvex();
        }


        /// <summary>
        /// Removes a vertex and updates the affected vertices
        /// https://en.wikipedia.org/wiki/Triangulation_%28geometry%29
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        public void RemoveVertex(PolygonVertex vertexToRemove)
        {
            // https://en.wikipedia.org/wiki/Triangulation_%28geometry%29
            // remove the vertex that is no more needed for calculation
            // and update the previous and the next vertex

            PolygonVertex vertexBeforeRemoved = vertexToRemove.Previous;
            PolygonVertex vertexAfterRemoved = vertexToRemove.Next;

            vertexBeforeRemoved.Next = vertexAfterRemoved;
            vertexAfterRemoved.Previous = vertexBeforeRemoved;

            PointsCount--;

            if (vertexToRemove == FirstVertex)
                FirstVertex = FirstVertex.Next;

            // The links are cleared here, so callers must read Previous and Next before calling,
            // as ProcessEarClipping does.
            vertexToRemove.Next = null;
            vertexToRemove.Previous = null;

            // Only a reflex neighbor is recomputed; a convex flag is never revised here. The
            // vertex before uses its new next, vertexAfterRemoved.
            if (!vertexBeforeRemoved.IsConvex)
            {
                // update vertexBeforeRemoved.IsConvex
                var v1 = vertexBeforeRemoved.Point - vertexBeforeRemoved.Previous.Point;
                var v2 = vertexAfterRemoved.Point - vertexBeforeRemoved.Point;

                bool isConvex = MathUtils.IsZeroOrBigger(Vector.CrossProduct(v1, v2));
                if (!IsClockwise)
                    isConvex = !isConvex;

                vertexBeforeRemoved.IsConvex = isConvex;
            }

            // A convex neighbor's ear status can change either way, because its triangle now spans
            // different vertices.
            if (vertexBeforeRemoved.IsConvex)
            {
                // update vertexBeforeRemoved.IsEar               
                var vertexBeforeRemovedShouldBeEar = IsEar(vertexBeforeRemoved);

                if (!vertexBeforeRemoved.IsEar && vertexBeforeRemovedShouldBeEar)
                    AddEar(vertexBeforeRemoved);
                else if (vertexBeforeRemoved.IsEar && !vertexBeforeRemovedShouldBeEar)
                    RemoveEar(vertexBeforeRemoved);
            }


            if (!vertexAfterRemoved.IsConvex)
            {
                // update vertexAfterRemoved.IsConvex
                var v1 = vertexAfterRemoved.Point - vertexBeforeRemoved.Point;
                var v2 = vertexAfterRemoved.Next.Point - vertexAfterRemoved.Point;

                bool isConvex = MathUtils.IsZeroOrBigger(Vector.CrossProduct(v1, v2));
                if (!IsClockwise)
                    isConvex = !isConvex;

                vertexAfterRemoved.IsConvex = isConvex;
            }

            if (vertexAfterRemoved.IsConvex)
            {
                // update vertexAfterRemoved.IsEar
                var vertexAfterRemovedShouldBeEar = IsEar(vertexAfterRemoved);

                if (!vertexAfterRemoved.IsEar && vertexAfterRemovedShouldBeEar)
                    AddEar(vertexAfterRemoved);
                else if (vertexAfterRemoved.IsEar && !vertexAfterRemovedShouldBeEar)
                    RemoveEar(vertexAfterRemoved);
            }

            // Usually a no-op, because GetNextEarAndRemoveIt has already cleared IsEar.
            if (vertexToRemove.IsEar)
                RemoveEar(vertexToRemove);

            CheckIfPolygonIsConvex();
        }


        /// <summary>
        /// Checks the entire polygon if all vertexes are convex
        /// This check is used when entire polygon is convex --> then we can use Triangle fan method
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        private void CheckIfPolygonIsConvex()
        {
            IsPolygonConvex = true;

            PolygonVertex polygonVertex = FirstVertex;

            // use PointsCount as the length of cycle because the below function can be called also when polygon has some of its ears removed - then we just need to check if all the remaining vertices are convex
            for (int i = 0; i < PointsCount; i++)
            {
                if (!polygonVertex.IsConvex)
                {
                    IsPolygonConvex = false;
                    return;
                }

                polygonVertex = polygonVertex.Next;
            }
        }

        /// <summary>
        /// Tests if the vertex is ear. An ear is a triangle that doesn't have any other vertex in it.
        /// </summary>
        [Obfuscation(Feature = "control flow", Exclude = true)]
        public bool IsEar(PolygonVertex currentVertex)
        {
            if (!currentVertex.IsConvex)
                return false; // In this implementation ear must be convex

            PolygonVertex prev = currentVertex.Previous;

            Point prevP = prev.Point;
            Point currentP = currentVertex.Point;
            Point nextP = currentVertex.Next.Point;

            if (ArePointsOnTheSameLine(ref prevP, ref currentP, ref nextP))
                return false; // Triangle with area 0 is not an ear


            bool hasPointInside = false;

            // starting with next.next is correct since we do not have to check the points that make the ear
            PolygonVertex next = currentVertex.Next.Next;

            // PointsCount - 3 vertices lie outside the candidate triangle. Example: 6 vertices
            // leave 3 to test.
            for (int i = 0; i  < PointsCount - 3; i++) // because we do not have to check the points that make the ear
            {
                if (next.OriginalIndex == prev.OriginalIndex)
                    break; // break the loop because we have and we have visited all possible polygons (if we would not do this, the vertex after FirstVertex would be detected as a reflex point all the time

                if (!next.IsConvex) // test only reflex points
                {
                    Point vertexPoint = next.Point;

                    if (IsPointInTriangle(ref vertexPoint, ref prevP, ref currentP, ref nextP)) // test if the reflex point is inside the currentPolygon
                    {
                        hasPointInside = true;
                        break;
                    }
                }

                next = next.Next;
            }

            return !hasPointInside;
        }


        // Barycentric technique for determining if the specified point (p) is inside the triangle (a, b, c)
        // Returns true if p is inside triangle

        [Obfuscation(Feature = "control flow", Exclude = true)]
        private static bool IsPointInTriangle(ref Point p, ref Point a, ref Point b, ref Point c)
        {
            // v and w are the barycentric weights of c and b. d00 * d11 - d01 * d01 equals the
            // squared cross product of v0 and v1, and IsEar keeps it from being zero by rejecting
            // collinear triples first.
            Vector v0 = c - a;
            Vector v1 = b - a;
            Vector v2 = p - a;

            double d00 = v0 * v0;
            double d01 = v0 * v1;
            double d11 = v1 * v1;
            double d20 = v2 * v0;
            double d21 = v2 * v1;
            double denom = 1.0 / (d00 * d11 - d01 * d01);

            double v = (d11 * d20 - d01 * d21) * denom;
            double w = (d00 * d21 - d01 * d20) * denom;

            const double epsilon = 0.00000001; // when testing triangles with points on the same edge then we must use some small epsilon values for = comparisions. 
            const double epsilon2 = 1 + 0.00000000001;
            // Points on an edge or a corner count as inside. Example: p = a gives v = w = 0, so a
            // reflex vertex touching the triangle blocks the ear.
            return (v > -epsilon) && (w > -epsilon) && ((v + w) < epsilon2);
        }


        [Obfuscation(Feature = "control flow", Exclude = true)]
        private static bool ArePointsOnTheSameLine(ref Point a, ref Point b, ref Point c)
        {
            // The sum is twice the signed triangle area. Example: (0,0),(1,1),(2,2) gives 0. The
            // tolerance is absolute, not scaled by coordinate size.
            return MathUtils.IsZero(a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        }

        private class MathUtils
        {
            private const double EPSILON = 2.220446049250313e-15;

            public static bool IsZero(double value)
            {
                return Math.Abs(value) < EPSILON;
            }

            public static bool IsZeroOrBigger(double value)
            {
                // A value slightly below zero still counts, so near-collinear turns are classified
                // as convex before any winding inversion.
                return value > -EPSILON;
            }
        }
    }
}
