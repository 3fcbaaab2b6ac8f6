using System.Collections;

namespace App
{
   /// <summary>
   /// 按块的宽高比排序，宽高比大的在前
   /// </summary>
   public class TileAspectComparer : IComparer
   {
      public TileAspectComparer()
      {
      }

      int IComparer.Compare(object x, object y)
      {
         // Order is descending, so the widest tile comes first; NaN ratios compare as equal.
         if (((Tile2)x).GetAspectRatio() > ((Tile2)y).GetAspectRatio())
            return -1;

         if (((Tile2)x).GetAspectRatio() < ((Tile2)y).GetAspectRatio())
            return 1;

         return 0;
      }
   }
}
