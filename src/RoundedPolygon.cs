using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace App
{
    /// <summary>
    /// A zigmosaic tile: a convex polygon whose points are page fractions from 0 to 1 on each axis.
    /// </summary>
    internal class RoundedPolygon : TileBase
    {
        public ArrayList points;

        public RoundedPolygon()
        {
            points = new ArrayList();
        }

        public RoundedPolygon(string id, ArrayList points) : base(id)
        {
            this.points = points;
        }

        public Rect GetBounds()
        {
            return RandomHelper.GetBounds(points);
        }

        public double GetAspectRatio()
        {
            // A ratio of page fractions, as Tile2.GetAspectRatio, so the page shape is ignored.
            Rect bounds = GetBounds();
            return bounds.Width / bounds.Height;
        }

        /// <summary>
        /// Measures the bounds in pixels: "LongSide" is the longer side, "ShortSide" the shorter
        /// one, and "nSubdivide" is 0 when they are at least as wide as tall and 1 otherwise, so
        /// that a wide tile is cut across its width.
        /// </summary>
        public Dictionary<string, double> MeasureBounds(double width, double height)
        {
            Rect bounds = GetBounds();
            double scaledWidth = width * bounds.Width;
            double scaledHeight = height * bounds.Height;
            bool isTall = scaledWidth < scaledHeight;

            Dictionary<string, double> result = new Dictionary<string, double>();
            result.Add("LongSide", isTall ? scaledHeight : scaledWidth);
            result.Add("nSubdivide", isTall ? 1 : 0);
            result.Add("ShortSide", isTall ? scaledWidth : scaledHeight);
            return result;
        }

        public Geometry BuildRoundedGeometry(double width, double height, double inset, double radius)
        {
            return GeometryHelper.CreateRoundedShape(GetInsetVertices(inset, width, height), radius);
        }

        public Rect GetInsetBounds(double inset, double width, double height)
        {
            return RandomHelper.GetBounds(GetInsetVertices(inset, width, height));
        }

        private ArrayList GetInsetVertices(double inset, double width, double height)
        {
            ArrayList vertices = new ArrayList();
            foreach (Point point in points)
            {
                vertices.Add(new Point(point.X * width, point.Y * height));
            }
            return GeometryHelper.GetInsetVertices(vertices, inset);
        }

        public override Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
        {
            base.SaveState(jsonDic);
            ArrayList savedPoints = new ArrayList();
            foreach (Point point in points)
            {
                savedPoints.Add(RandomHelper.PointToDictionary(point));
            }
            jsonDic.Add("points", savedPoints);
            return jsonDic;
        }

        public override void RestoreState(Dictionary<object, object> jsonDic)
        {
            base.RestoreState(jsonDic);
            if (jsonDic.ContainsKey("points"))
            {
                points = new ArrayList();
                foreach (JObject point in (JArray)jsonDic["points"])
                {
                    points.Add(RandomHelper.DictionaryToPoint(point.ToObject<Dictionary<object, object>>()));
                }
            }
        }
    }
}
