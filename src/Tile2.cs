using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace App
{
   /// <summary>
   /// 布局中的图片块，位置按版面的比例保存
   /// </summary>
   internal class Tile2 : TileBase
   {
      /// <summary>
      /// Bounds are page fractions from 0 to 1 on each axis; multiply by page width and height to
      /// get pixels.
      /// </summary>
      public Rect Bounds;

      public Tile2()
      {
      }

      public Tile2(string id, Rect bounds) : base(id)
      {
         Bounds = bounds;
      }

      /// <summary>
      /// 按版面尺寸返回块的长边长度
      /// </summary>
      public double ComputeFitSize(double width, double height)
      {
         // Example: bounds 0.5 by 1 on a 1200×800 page give 600 and 800, so 800 is returned.
         double scaledWidth = width * Bounds.Width;
         double scaledHeight = height * Bounds.Height;
         if (!(scaledWidth < scaledHeight))
            return scaledWidth;

         return scaledHeight;
      }

      public double GetAspectRatio()
      {
         // This is a ratio of page fractions, not pixels, so the page shape is ignored. A zero
         // height gives infinity.
         return Bounds.Width / Bounds.Height;
      }

      public override Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
      {
         base.SaveState(jsonDic);
         jsonDic.Add(StringTable.GetStr(2361), RandomHelper.RectToDictionary(Bounds));
         return jsonDic;
      }

      public override void RestoreState(Dictionary<object, object> jsonDic)
      {
         base.RestoreState(jsonDic);

         if (jsonDic.ContainsKey(StringTable.GetStr(2361)))
         {
            Bounds = RandomHelper.DictionaryToRect(((JObject)jsonDic[StringTable.GetStr(2361)]).ToObject<Dictionary<object, object>>());
         }
      }
   }
}
