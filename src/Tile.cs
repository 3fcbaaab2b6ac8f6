/*
 * Places one flat-topped hexagon with side length size in a grid of rows and columns that is
 * centred in a width×height area. GetVertices computes its six corners from Row and Column. The
 * bounds, inset and rounded-shape methods all start from those corners, so they share one layout.
 * Row and Column are also saved and restored with the tile's other state.
 */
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
            // Bounds come from RandomHelper.GetBounds applied to the six corners from GetVertices.
            return RandomHelper.GetBounds(GetVertices(size, width, height, rows, columns));
        }

        public ArrayList GetVertices(double size, double width, double height, int rows, int columns)
        {
            // Columns advance 1.5·size and rows advance half the hexagon height, √3·size/2. The
            // totals span the whole grid, which is then centred. Example: size 10 with 4 columns
            // gives totalWidth 65. Column 0 spans 0–20 and column 3 spans 45–65 before centring.
            double totalHeight = Math.Sqrt(3.0) * (rows + 1) * size * 0.5;
            double totalWidth = size * (0.5 + 1.5 * columns);
            double left = size * (0.5 + 1.5 * this.Column) + (width - totalWidth) / 2.0;
            double top = Math.Sqrt(3.0) * this.Row * size * 0.5 + (height - totalHeight) / 2.0;

            // Corners run clockwise on screen (y down): top-left, top-right, right point,
            // bottom-right, bottom-left, left point. The hexagon is 2·size wide and √3·size tall.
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

        public Geometry CreateRoundedShape(double inset, double size, double radius, double width, double height, int rows, int columns)
        {
            // Both the rounded shape and the inset bounds start from the inset corners, so they
            // stay aligned with GetVertices.
            ArrayList arrayList = GetInsetVertices(inset, size, width, height, rows, columns);
            return GeometryHelper.CreateRoundedShape(arrayList, radius);
        }

        public ArrayList GetInsetVertices(double inset, double size, double width, double height, int rows, int columns)
        {
            ArrayList arrayList = GetVertices(size, width, height, rows, columns);
            return GeometryHelper.GetInsetVertices(arrayList, inset);
        }

        public Rect GetInsetBounds(double inset, double size, double width, double height, int rows, int columns)
        {
            ArrayList arrayList = GetInsetVertices(inset, size, width, height, rows, columns);
            return RandomHelper.GetBounds(arrayList);
        }

        public override System.Collections.Generic.Dictionary<object, object> SaveState(System.Collections.Generic.Dictionary<object, object> state)
        {
            // Base entries go in first. Dictionary.Add throws if the row or column key is already
            // in state.
            base.SaveState(state);
            state.Add(StringTable.GetStr(1731), Row);
            state.Add(StringTable.GetStr(1742), Column);
            return state;
        }
        public override void RestoreState(System.Collections.Generic.Dictionary<object, object> state)
        {
            base.RestoreState(state);
            if (state.ContainsKey(StringTable.GetStr(1731)))
            {
                // Read back as long, as in MemoryBoard.RestoreState.
                Row = (int)(long)state[StringTable.GetStr(1731)];
            }
            // A missing key leaves the current Column unchanged.
            if (state.ContainsKey(StringTable.GetStr(1742)))
            {
                Column = (int)(long)state[StringTable.GetStr(1742)];
            }
        }
    }
}
