/*
 * Round-trips each tile kind through SaveState, Json.NET and RestoreState, then checks that every
 * saved field comes back. It also checks that restoring from an empty dictionary leaves current
 * values untouched. Subclasses add their own keys on top of the photo path and the optional
 * pan/zoom frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Tiles saved into a design file and read back, through JSON as the window writes it.
    /// </summary>
    public class TileStateTests
    {
        /// <summary>
        /// Serializes to a JSON string and back, so RestoreState sees what Json.NET yields rather
        /// than the saved objects. Nested objects arrive as JObject, not as the original
        /// dictionaries. The restored tile is passed in already constructed, so its starting values
        /// count.
        /// </summary>
        private static T RoundTrip<T>(TileBase saved, T restored) where T : TileBase
        {
            string json = JsonConvert.SerializeObject(saved.SaveState(new Dictionary<object, object>()));
            restored.RestoreState(JsonConvert.DeserializeObject<Dictionary<object, object>>(json));
            return restored;
        }

        [Fact]
        public void FlagObjectKeepsPhotoFrameTile2BoundsAndLock()
        {
            FlagObject saved = new FlagObject("a.jpg", new Rect(0.25, 0, 0.5, 1), true);
            saved.state = new ImageFrame(0.4, 0.6, 0.5);

            FlagObject restored = RoundTrip(saved, new FlagObject());

            Assert.Equal("a.jpg", restored.id);
            Assert.Equal(0.4, restored.state.CenterX);
            Assert.Equal(0.6, restored.state.CenterY);
            Assert.Equal(0.5, restored.state.Scale);
            Assert.Equal(new Rect(0.25, 0, 0.5, 1), restored.Bounds);
            Assert.True(restored.IsLocked);
        }

        [Fact]
        public void HexagonTileKeepsRowAndColumnAndNoFrame()
        {
            // A new Tile starts with a null frame, and SaveState writes no frame key when state is
            // null, so null must survive the trip.
            Tile restored = RoundTrip(new Tile("b.jpg", 3, 4), new Tile());

            Assert.Equal("b.jpg", restored.id);
            Assert.Equal(3, restored.Row);
            Assert.Equal(4, restored.Column);
            Assert.Null(restored.state);
        }

        [Fact]
        public void AnnotationKeepsOffsetRotationAndScale()
        {
            // The negative fractional offset checks that the sign and fraction are kept.
            Annotation restored = RoundTrip(new Annotation("c.jpg", 12, -3.5, 30, 2), new Annotation());

            Assert.Equal(new Point(12, -3.5), restored.Offset);
            Assert.Equal(30.0, restored.Rotation);
            Assert.Equal(2.0, restored.Scale);
        }

        [Fact]
        public void RoundedPolygonKeepsItsPoints()
        {
            ArrayList points = new ArrayList { new Point(0, 0), new Point(0.5, 0), new Point(0.5, 1), new Point(0, 1) };

            RoundedPolygon restored = RoundTrip(new RoundedPolygon("d.jpg", points), new RoundedPolygon());

            Assert.Equal("d.jpg", restored.id);
            // Points are compared in order, so the saved list order must be restored.
            Assert.Equal(points.ToArray(), restored.points.ToArray());
        }

        [Fact]
        public void MissingKeysKeepCurrentValues()
        {
            FlagObject flag = new FlagObject("a.jpg", new Rect(0, 0, 1, 1), true);
            flag.state = new ImageFrame(0.5, 0.5, 1);
            Tile hexagon = new Tile("b.jpg", 1, 2);
            Annotation annotation = new Annotation("c.jpg", 1, 2, 3, 4);
            RoundedPolygon polygon = new RoundedPolygon("d.jpg", new ArrayList { new Point(0, 0) });

            // Each override, not just the base, must skip the keys that are absent.
            foreach (TileBase tile in new TileBase[] { flag, hexagon, annotation, polygon })
            {
                tile.RestoreState(new Dictionary<object, object>());
            }

            Assert.Equal("a.jpg", flag.id);
            Assert.NotNull(flag.state);
            Assert.Equal(new Rect(0, 0, 1, 1), flag.Bounds);
            Assert.True(flag.IsLocked);
            Assert.Equal(1, hexagon.Row);
            Assert.Equal(2, hexagon.Column);
            Assert.Equal(new Point(1, 2), annotation.Offset);
            Assert.Equal(3.0, annotation.Rotation);
            Assert.Equal(4.0, annotation.Scale);
            // The single point shows the points list was left in place, not cleared or replaced.
            Assert.Single(polygon.points);
        }
    }
}
