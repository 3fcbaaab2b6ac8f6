/*
 * Checks the pixel geometry of three tile kinds against hand-worked numbers: hexagons placed in a
 * centred grid and inset, mosaic rectangles given as page fractions, and zigmosaic polygons. It
 * also checks the two comparers that order mosaic and zigmosaic tiles by aspect ratio. Points come
 * back as boxed Point values in an ArrayList, and AssertPoint unboxes them.
 */
using System;
using System.Collections;
using System.Windows;
using Xunit;

namespace App.Tests
{
    public class TileGeometryTests
    {
        private static readonly double Root3 = Math.Sqrt(3.0);

        [Fact]
        public void HexagonGridIsCentredOnThePage()
        {
            // Size 10 and 3 columns make the grid 50 wide, so on a 100-wide page it starts at 25;
            // 2 rows make it 1.5 hexagon heights tall.
            double top = (100 - 15 * Root3) / 2;

            // The arguments are hexagon size 10, a 100 by 100 page, 2 rows and 3 columns, giving a
            // grid 25 to 75 wide.
            ArrayList first = new Tile("a", 0, 0).GetVertices(10, 100, 100, 2, 3);
            ArrayList last = new Tile("a", 1, 2).GetVertices(10, 100, 100, 2, 3);

            // Vertex 0 is the top-left corner, half a side (5) in from the hexagon's left edge at
            // 25.
            AssertPoint(30, top, first[0]);
            // Vertex 5 is the left corner, at half the hexagon height (5√3) below the top.
            AssertPoint(25, top + 5 * Root3, first[5]);
            // Vertex 2 of the tile at row 1, column 2 is its right corner, lying on the grid's
            // right edge at x 75.
            AssertPoint(75, top + 10 * Root3, last[2]);
        }

        [Fact]
        public void HexagonInsetMovesEveryEdgeInward()
        {
            Tile tile = new Tile("a", 0, 0);
            Rect bounds = tile.GetBounds(10, 100, 100, 2, 3);

            ArrayList inset = tile.GetInsetVertices(1, 10, 100, 100, 2, 3);
            Rect insetBounds = tile.GetInsetBounds(1, 10, 100, 100, 2, 3);

            // Top and bottom edges are flat, so they move by the inset itself; the side corners
            // move along the bisector by inset / sin 60°.
            Assert.Equal(25, bounds.X, 9);
            Assert.Equal(20, bounds.Width, 9);
            Assert.Equal(10 * Root3, bounds.Height, 9);
            Assert.Equal(bounds.Y + 1, ((Point)inset[0]).Y, 9);
            Assert.Equal(bounds.Y + 1, ((Point)inset[1]).Y, 9);
            Assert.Equal(bounds.Height - 2, insetBounds.Height, 9);
            // Each side corner moves 1 / sin 60° = 2/√3 ≈ 1.155, so the width shrinks by 4/√3 to
            // about 17.69.
            Assert.Equal(bounds.Width - 4 / Root3, insetBounds.Width, 9);
        }

        [Fact]
        public void MosaicTilesMeasureTheLongerSideAndSortWidestFirst()
        {
            Tile2 tall = new Tile2("a", new Rect(0, 0, 0.5, 1));
            Tile2 wide = new Tile2("b", new Rect(0, 0, 1, 0.25));
            Tile2 square = new Tile2("c", new Rect(0, 0, 0.5, 0.5));

            ArrayList tiles = new ArrayList { tall, square, wide };
            tiles.Sort(new TileAspectComparer());

            // The tall tile is 600 by 800 pixels on this page, so 800 is its longer side; the wide
            // one is 1200 by 200, giving 1200.
            Assert.Equal(800, tall.ComputeFitSize(1200, 800));
            Assert.Equal(1200, wide.ComputeFitSize(1200, 800));
            // The ratio is taken from the fractional rect, 1 / 0.25 = 4, and not from pixels,
            // which would give 6.
            Assert.Equal(4, wide.GetAspectRatio());
            // The sort orders tiles by falling aspect ratio: 4, then 1, then 0.5.
            Assert.Equal(new object[] { wide, square, tall }, tiles.ToArray());
        }

        [Fact]
        public void ZigmosaicTilesMeasureInPixelsAndSortWidestFirst()
        {
            RoundedPolygon half = new RoundedPolygon("a", new ArrayList { new Point(0, 0), new Point(0.5, 0), new Point(0.5, 1), new Point(0, 1) });
            RoundedPolygon slanted = new RoundedPolygon("b", new ArrayList { new Point(0.2, 0.1), new Point(0.9, 0.3), new Point(0.8, 0.7), new Point(0.1, 0.6) });

            var onWidePage = half.MeasureBounds(1200, 400);
            var onTallPage = half.MeasureBounds(600, 800);
            ArrayList tiles = new ArrayList { half, slanted };
            tiles.Sort(new ItemOrderComparer());

            // On 1200 by 400 the half-page polygon is 600 by 400 pixels; on 600 by 800 it is 300
            // by 800. The long and short sides swap accordingly.
            Assert.Equal(600, onWidePage["LongSide"]);
            Assert.Equal(0, onWidePage["nSubdivide"]);
            Assert.Equal(400, onWidePage["ShortSide"]);
            Assert.Equal(800, onTallPage["LongSide"]);
            Assert.Equal(1, onTallPage["nSubdivide"]);
            Assert.Equal(300, onTallPage["ShortSide"]);
            Rect bounds = slanted.GetBounds();
            Assert.Equal(0.1, bounds.X, 9);
            Assert.Equal(0.1, bounds.Y, 9);
            Assert.Equal(0.8, bounds.Width, 9);
            Assert.Equal(0.6, bounds.Height, 9);
            // On a 100 by 50 page the polygon covers 50 by 50 pixels, and an inset of 5 leaves 40
            // by 40.
            Assert.Equal(new Rect(5, 5, 40, 40), half.GetInsetBounds(5, 100, 50));
            // The slanted tile's ratio, 0.8 / 0.6 ≈ 1.33, beats the half tile's 0.5, so it sorts
            // first.
            Assert.Equal(new object[] { slanted, half }, tiles.ToArray());
        }

        private static void AssertPoint(double x, double y, object actual)
        {
            Assert.Equal(x, ((Point)actual).X, 9);
            Assert.Equal(y, ((Point)actual).Y, 9);
        }
    }
}
