using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace App
{
   /// <summary>
   /// 按图片的宽高比排序，宽高比大的在前
   /// </summary>
   public class ImageAspectComparer : IComparer
   {
      public Dictionary<string, BitmapImage> ImageSizes;

      public ImageAspectComparer()
      {
      }

      int IComparer.Compare(object x, object y)
      {
         // Every compared id must be a key in ImageSizes. Order is descending like
         // TileAspectComparer, so AssignImagesByAspect pairs images and tiles by position.
         double ratioX = this.ImageSizes[(string)x].Width / this.ImageSizes[(string)x].Height;
         double ratioY = this.ImageSizes[(string)y].Width / this.ImageSizes[(string)y].Height;

         if (ratioX > ratioY)
            return -1;

         if (ratioX < ratioY)
            return 1;

         return 0;
      }
   }
}
