/*
 * Converts pixel counts into physical page sizes and does the corner geometry for convex polygons.
 * The two polygon methods both walk each vertex with its two neighbours and use the law of cosines
 * on those three points to find the interior angle there. RoundedPolygon scales its page-fraction
 * points to pixels, pulls them inward with GetInsetVertices, and passes the result to
 * CreateRoundedShape. So the edges move in first and the corners are rounded on the smaller
 * polygon. Both polygon methods take and return ArrayLists of boxed Point values.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace App
{
    /// <summary>
    /// Page units and the polygon geometry that the hexagon and zigmosaic tiles share.
    /// </summary>
    static class GeometryHelper
    {
        /// <summary>
        /// Converts pixels at dpi to inches (unit 0) or centimetres (unit 1).
        /// </summary>
        public static double ConvertSize(int pixels, int unit, int dpi)
        {
            // Example: 300 pixels at 150 dpi is 2 inches, and with unit 1 that becomes 5.08 cm.
            // Any unit other than 1 returns inches.
            double inches = (double)pixels / dpi;
            return unit == 1 ? inches * 2.54 : inches;
        }

        /// <summary>
        /// Rounds the corners of a convex polygon whose vertices run clockwise on screen; see
        /// Tile.CreateRoundedShape.
        /// </summary>
        public static Geometry CreateRoundedShape(ArrayList arrayList, double radius)
        {
            // Holds two points per vertex, where the rounding arc meets the incoming edge and the
            // outgoing edge, so it ends up twice as long as the input.
            ArrayList arrayList2 = new ArrayList();
            PathFigure pathFigure = new PathFigure();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            for (int i = 0; i < arrayList.Count; i++)
            {
                Point point = (Point)arrayList[i % arrayList.Count];
                Point point2 = (Point)arrayList[(i + 1) % arrayList.Count];
                Point point3 = (Point)arrayList[(i + 2) % arrayList.Count];
                double sideA = RandomHelper.Distance(point, point2);
                double sideB = RandomHelper.Distance(point2, point3);
                double diagonal = RandomHelper.Distance(point, point3);
                // The law of cosines gives the angle at point2, which is halved here. Example: for
                // a unit square, (1 + 1 − 2) / 2 = 0, so Acos gives π/2 and halfAngle is π/4.
                double halfAngle = Math.Acos((sideA * sideA + sideB * sideB - diagonal * diagonal) / (2.0 * sideA * sideB)) / 2.0;
                // This is how far the arc's tangent points lie from the corner along each edge.
                // For the square, tan(π/4) = 1, so the offset equals radius.
                double offset = radius / Math.Tan(halfAngle);
                double x = point2.X + offset * ((point.X - point2.X) / sideA);
                double y = point2.Y + offset * ((point.Y - point2.Y) / sideA);
                double x2 = point2.X + offset * ((point3.X - point2.X) / sideB);
                double y2 = point2.Y + offset * ((point3.Y - point2.Y) / sideB);
                // Each iteration stores the entry and exit points for the corner at i+1. The path
                // therefore starts at the entry of vertex 1, and the 2j+1 / 2j+2 indices alternate
                // arc-to-exit and line-to-next-entry, wrapping back to the start.
                arrayList2.Add(new Point(x, y));
                arrayList2.Add(new Point(x2, y2));
            }

            // The figure starts at the entry of vertex 1, because iteration 0 stored the points
            // for the corner at index 1.
            pathFigure.StartPoint = (Point)arrayList2[0];
            for (int j = 0; j < arrayList.Count; j++)
            {
                // Clockwise sweep matches the clockwise vertex order on screen, so the arc bulges
                // outward at each corner. The small-arc flag keeps it to the short way round.
                ArcSegment arcSegment = new ArcSegment((Point)arrayList2[(j * 2 + 1) % arrayList2.Count], new Size(radius, radius), 0.0, false, SweepDirection.Clockwise, true);
                arcSegment.IsSmoothJoin = true;
                pathSegmentCollection.Add(arcSegment);
                LineSegment lineSegment = new LineSegment();
                // Example with 4 vertices: arrayList2 holds 8 points, and at j = 3 the arc ends at
                // index 7 and the line goes to 8 % 8 = 0, closing the outline at the start point.
                lineSegment.Point = (Point)arrayList2[(j * 2 + 2) % arrayList2.Count];
                pathSegmentCollection.Add(lineSegment);
            }

            pathFigure.Segments = pathSegmentCollection;
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;
            return pathGeometry;
        }

        /// <summary>
        /// Moves every edge of a convex polygon inward by inset; see Tile.GetInsetVertices.
        /// </summary>
        public static ArrayList GetInsetVertices(ArrayList arrayList, double inset)
        {
            ArrayList arrayList2 = new ArrayList();
            for (int i = 0; i < arrayList.Count; i++)
            {
                // Count is added before the modulo so that i = 0 yields the last vertex instead of
                // a negative index.
                Point point = (Point)arrayList[(i - 1 + arrayList.Count) % arrayList.Count];
                Point point2 = (Point)arrayList[(i + arrayList.Count) % arrayList.Count];
                Point point3 = (Point)arrayList[(i + 1 + arrayList.Count) % arrayList.Count];
                double sideA = RandomHelper.Distance(point, point2);
                double sideB = RandomHelper.Distance(point2, point3);
                double diagonal = RandomHelper.Distance(point, point3);
                double halfAngle = Math.Acos((sideA * sideA + sideB * sideB - diagonal * diagonal) / (2.0 * sideA * sideB)) / 2.0;
                double towardPreviousX = (point.X - point2.X) / sideA;
                double towardPreviousY = (point.Y - point2.Y) / sideA;
                double towardNextX = (point3.X - point2.X) / sideB;
                double towardNextY = (point3.Y - point2.Y) / sideB;
                // Summing the two unit edge vectors gives a vector along the bisector of the
                // corner, pointing into a convex polygon.
                double bisectorX = towardPreviousX + towardNextX;
                double bisectorY = towardPreviousY + towardNextY;
                double length = Math.Sqrt(bisectorX * bisectorX + bisectorY * bisectorY);
                // Moving inset / sin(halfAngle) along the bisector puts the new vertex exactly
                // inset away from both edges. Example: at a square corner sin(π/4) ≈ 0.707, so
                // inset 10 moves it about 14.14, which is 10 along each axis.
                bisectorX = bisectorX / length * (inset / Math.Sin(halfAngle));
                bisectorY = bisectorY / length * (inset / Math.Sin(halfAngle));
                arrayList2.Add(new Point(point2.X + bisectorX, point2.Y + bisectorY));
            }

            return arrayList2;
        }
    }
}
