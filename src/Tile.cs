using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Ink;

namespace App
{
    /// <summary>
    /// A hexagon cell placed by Row and Column on a grid centred in the drawing area.
    /// </summary>
    class Tile : TileBase
    {
        public int Row;
        public int Column;

        public Tile()
            : base()
        {
        }

        public Tile(string path, int row, int column)
            : base(path)
        {
            this.Row = row;
            this.Column = column;
        }

        public Rect GetBounds(double size, double width, double height, int rows, int columns)
        {
            return RandomHelper.C(GetVertices(size, width, height, rows, columns));
        }

        /// <summary>
        /// Builds a flat-topped hexagon of side size with screen y pointing down. The vertices run
        /// clockwise from the top-left corner. Columns step 1.5·size and rows step half a hexagon
        /// height (√3/2·size), so neighbouring columns are expected to use rows of alternating
        /// parity. The whole grid is centred in width × height.
        /// </summary>
        public ArrayList GetVertices(double size, double width, double height, int rows, int columns)
        {
            double totalHeight = Math.Sqrt(3.0) * (rows + 1) * size * 0.5;
            double totalWidth = size * (0.5 + 1.5 * columns);
            // Example: size 10 and 3 columns give totalWidth = 10·(0.5+4.5) = 50. Column 0's
            // leftmost vertex sits at left − 5 = (width − 50)/2, flush with the centred margin.
            // Height counts rows+1 half-heights because the last row's hexagon reaches one
            // half-height below its top.
            double left = size * (0.5 + 1.5 * this.Column) + (width - totalWidth) / 2.0;
            double top = Math.Sqrt(3.0) * this.Row * size * 0.5 + (height - totalHeight) / 2.0;

            Point point = new Point(left, top);
            Point point2 = new Point(left + size, top);
            Point point3 = new Point(left + 1.5 * size, top + 0.5 * Math.Sqrt(3.0) * size);
            Point point4 = new Point(left + size, top + Math.Sqrt(3.0) * size);
            Point point5 = new Point(left, top + Math.Sqrt(3.0) * size);
            Point point6 = new Point(left - 0.5 * size, top + 0.5 * Math.Sqrt(3.0) * size);

            ArrayList arrayList = new ArrayList();
            arrayList.Add(point);
            arrayList.Add(point2);
            arrayList.Add(point3);
            arrayList.Add(point4);
            arrayList.Add(point5);
            arrayList.Add(point6);
            return arrayList;
        }

        /// <summary>
        /// Replaces each corner with an arc of the given radius tangent to both edges. Each tangent
        /// point lies radius/tan(halfAngle) from the corner, which is radius/√3 ≈ 0.577·radius at a
        /// hexagon's 120° corners. That offset must stay under half a side, or adjacent tangent
        /// points cross.
        /// </summary>
        public Geometry CreateRoundedShape(double inset, double size, double radius, double width, double height, int rows, int columns)
        {
            ArrayList arrayList = GetInsetVertices(inset, size, width, height, rows, columns);
            ArrayList arrayList2 = new ArrayList();
            PathFigure pathFigure = new PathFigure();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            for (int i = 0; i < arrayList.Count; i++)
            {
                Point point = (Point)arrayList[i % arrayList.Count];
                Point point2 = (Point)arrayList[(i + 1) % arrayList.Count];
                Point point3 = (Point)arrayList[(i + 2) % arrayList.Count];
                double sideA = RandomHelper.B(point, point2);
                double sideB = RandomHelper.B(point2, point3);
                double diagonal = RandomHelper.B(point, point3);
                double halfAngle = Math.Acos((sideA * sideA + sideB * sideB - diagonal * diagonal) / (2.0 * sideA * sideB)) / 2.0;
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

            pathFigure.StartPoint = (Point)arrayList2[0];
            for (int j = 0; j < arrayList.Count; j++)
            {
                ArcSegment arcSegment = new ArcSegment((Point)arrayList2[(j * 2 + 1) % arrayList2.Count], new Size(radius, radius), 0.0, false, SweepDirection.Clockwise, true);
                arcSegment.IsSmoothJoin = true;
                pathSegmentCollection.Add(arcSegment);
                LineSegment lineSegment = new LineSegment();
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
        /// Moves each vertex along its inner bisector by inset/sin(halfAngle), which shifts every
        /// edge inward by exactly inset. For a hexagon the half angle is 60°, so inset 5 moves each
        /// vertex ≈ 5.77. The unit vectors toward both neighbours sum to a vector pointing inward
        /// only while the polygon stays convex. A negative inset grows the shape.
        /// </summary>
        public ArrayList GetInsetVertices(double inset, double size, double width, double height, int rows, int columns)
        {
            ArrayList arrayList = GetVertices(size, width, height, rows, columns);
            ArrayList arrayList2 = new ArrayList();
            for (int i = 0; i < arrayList.Count; i++)
            {
                Point point = (Point)arrayList[(i - 1 + arrayList.Count) % arrayList.Count];
                Point point2 = (Point)arrayList[(i + arrayList.Count) % arrayList.Count];
                Point point3 = (Point)arrayList[(i + 1 + arrayList.Count) % arrayList.Count];
                double sideA = RandomHelper.B(point, point2);
                double sideB = RandomHelper.B(point2, point3);
                double diagonal = RandomHelper.B(point, point3);
                double halfAngle = Math.Acos((sideA * sideA + sideB * sideB - diagonal * diagonal) / (2.0 * sideA * sideB)) / 2.0;
                double towardPreviousX = (point.X - point2.X) / sideA;
                double towardPreviousY = (point.Y - point2.Y) / sideA;
                double towardNextX = (point3.X - point2.X) / sideB;
                double towardNextY = (point3.Y - point2.Y) / sideB;
                double bisectorX = towardPreviousX + towardNextX;
                double bisectorY = towardPreviousY + towardNextY;
                double length = Math.Sqrt(bisectorX * bisectorX + bisectorY * bisectorY);
                bisectorX = bisectorX / length * (inset / Math.Sin(halfAngle));
                bisectorY = bisectorY / length * (inset / Math.Sin(halfAngle));
                arrayList2.Add(new Point(point2.X + bisectorX, point2.Y + bisectorY));
            }

            return arrayList2;
        }

        public Rect GetInsetBounds(double inset, double size, double width, double height, int rows, int columns)
        {
            ArrayList arrayList = GetInsetVertices(inset, size, width, height, rows, columns);
            return RandomHelper.C(arrayList);
        }

        public override System.Collections.Generic.Dictionary<object, object> WriteCellState(System.Collections.Generic.Dictionary<object, object> state)
        {
            base.WriteCellState(state);
            state.Add(StringTable.B(1731), Row);
            state.Add(StringTable.B(1742), Column);
            return state;
        }
        public override void ReadCellState(System.Collections.Generic.Dictionary<object, object> state)
        {
            base.ReadCellState(state);
            if (state.ContainsKey(StringTable.B(1731)))
            {
                // Read back as long, as in MemoryBoard.ReadState.
                Row = (int)(long)state[StringTable.B(1731)];
            }
            if (state.ContainsKey(StringTable.B(1742)))
            {
                Column = (int)(long)state[StringTable.B(1742)];
            }
        }
    }
}
