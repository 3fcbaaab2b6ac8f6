using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace App
{
   /// <summary>
   /// Holds offset, rotation and scale, saved along with the base tile data.
   /// </summary>
   internal class Annotation : TileBase
   {
      public Point Offset;
      public double Rotation;
      public double Scale;

      public Annotation()
      {
      }

      public Annotation(string id, double offsetX, double offsetY, double rotation, double scale) : base(id)
      {
         Offset = new Point(offsetX, offsetY);
         Rotation = rotation;
         Scale = scale;
      }

      public override Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
      {
         base.SaveState(jsonDic);
         jsonDic.Add(StringTable.GetStr(2334), RandomHelper.PointToDictionary(Offset));
         jsonDic.Add(StringTable.GetStr(2343), Rotation);
         jsonDic.Add(StringTable.GetStr(2352), Scale);
         return jsonDic;
      }

      public override void RestoreState(Dictionary<object, object> jsonDic)
      {
         base.RestoreState(jsonDic);

         // Missing keys keep their current values. The offset is a nested object that arrives as a
         // JObject and is converted back to a dictionary. Rotation and scale must be boxed
         // doubles.
         if (jsonDic.ContainsKey(StringTable.GetStr(2334)))
         {
            Offset = RandomHelper.DictionaryToPoint(((JObject)jsonDic[StringTable.GetStr(2334)]).ToObject<Dictionary<object, object>>());
         }
         if (jsonDic.ContainsKey(StringTable.GetStr(2343)))
         {
            Rotation = (double)jsonDic[StringTable.GetStr(2343)];
         }
         if (jsonDic.ContainsKey(StringTable.GetStr(2352)))
         {
            Scale = (double)jsonDic[StringTable.GetStr(2352)];
         }
      }
   }
}
