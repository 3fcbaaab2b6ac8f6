using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace App
{
    /// <summary>
    /// Random numbers, distances and bounds of points, and the points and rects of the design file.
    /// </summary>
    static class RandomHelper
    {
        /// <summary>
        /// A single instance shared by every caller.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// A non-negative random int.
        /// </summary>
        public static int Next()
        {
            return random.Next();
        }

        /// <summary>
        /// A random int from 0 to n - 1.
        /// </summary>
        public static int Random(int n)
        {
            // n must not be negative. n = 0 returns 0.
            return random.Next(n);
        }

        public static double Distance(Point point1, Point point2)
        {
            // Subtracting two Points gives a Vector, whose Length is the straight-line distance
            // between them.
            return (point1 - point2).Length;
        }

        /// <summary>
        /// The bounding rect of a list of Points.
        /// </summary>
        public static Rect GetBounds(ArrayList points)
        {
            // The list must hold at least one point, since the bounds start from points[0]. A
            // single point gives a rect of zero width and height.
            Point first = (Point)points[0];
            double left = first.X, top = first.Y, right = first.X, bottom = first.Y;
            foreach (Point point in points)
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }
            // Example: the points (2,3) and (5,1) give a rect at (2,1) with width 3 and height 2.
            return new Rect(left, top, right - left, bottom - top);
        }

        public static Dictionary<object, object> PointToDictionary(Point point)
        {
            Dictionary<object, object> dic = new Dictionary<object, object>();
            dic.Add("x", point.X);
            dic.Add("y", point.Y);
            return dic;
        }

        public static Point DictionaryToPoint(Dictionary<object, object> dic)
        {
            return new Point(Convert.ToDouble(dic["x"]), Convert.ToDouble(dic["y"]));
        }

        public static Dictionary<object, object> RectToDictionary(Rect rect)
        {
            // The rect's location supplies the "x" and "y" entries, so DictionaryToRect can read
            // it back through DictionaryToPoint.
            Dictionary<object, object> dic = PointToDictionary(rect.Location);
            dic.Add(AppConstants.RectWidthKey, rect.Width);
            dic.Add(AppConstants.RectHeightKey, rect.Height);
            return dic;
        }

        public static Rect DictionaryToRect(Dictionary<object, object> dic)
        {
            return new Rect(DictionaryToPoint(dic), new Size(Convert.ToDouble(dic[AppConstants.RectWidthKey]), Convert.ToDouble(dic[AppConstants.RectHeightKey])));
        }
    }
}
