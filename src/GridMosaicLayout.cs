using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App
{
   /// <summary>
   /// 固定网格的布局
   /// </summary>
   internal class GridMosaicLayout : MosaicLayout
   {
      /// <summary>
      /// This is saved and restored under StringTable key 2300. When it is true, splits are exact
      /// halves.
      /// </summary>
      public bool FixedGridEnabled;

      public GridMosaicLayout()
      {
         title = StringTable.GetStr(2311);

         spacingRatio = 0.06;
         FixedGridEnabled = true;
      }

      /// <summary>
      /// 获得最大的未锁定面积块
      /// </summary>
      public override int FindLargestTileIndex()
      {
         // Locked tiles are never split. Returns -1 when there are no cells or every tile is
         // locked.
         if (cells.Count <= 0)
            return -1;

         int maxSizeIndex = -1;
         double maxSize = -1.0;

         int index = 0;
         FlagObject cell;
         double size;
         while (index < cells.Count)
         {
            cell = (FlagObject)cells[index];
            if (!cell.IsLocked)
            {
               size = cell.ComputeFitSize(exportWidth, exportHeight);
               if (size > maxSize)
               {
                  maxSize = size;
                  maxSizeIndex = index;
               }
            }
            index++;
         }

         if (maxSizeIndex == -1)
            return maxSizeIndex;

         // Outside fixed-grid mode the first largest tile wins.
         if (!IsFixedGrid())
            return maxSizeIndex;

         // 收集面积相同的候选块
         ArrayList candidates = new ArrayList();
         int i = 0;
         FlagObject candidateCell;
         double candidateSize;
         while (i < cells.Count)
         {
            candidateCell = (FlagObject)cells[i];
            if (!candidateCell.IsLocked)
            {
               candidateSize = candidateCell.ComputeFitSize(exportWidth, exportHeight);
               // Tiles within ±0.1% of the largest size count as equal, which absorbs rounding
               // from halved rects.
               if (candidateSize > 0.999 * maxSize && candidateSize < 1.001 * maxSize)
               {
                  candidates.Add(i);
               }
            }
            i++;
         }

         // 优先选择镜像位置没有被单个块覆盖的候选块
         int c = 0;
         while (c < candidates.Count)
         {
            int candidateIndex = (int)candidates[c];
            FlagObject candidate = (FlagObject)cells[candidateIndex];
            Rect bounds = candidate.Bounds;
            // Each candidate is mirrored across the vertical centre line, so X 0 with width 0.3
            // maps to X 0.7. Corners are pulled in by 0.0001 so shared edges don't count. A
            // candidate is chosen when no single tile holds its whole mirror. Otherwise the first
            // candidate is used.
            Rect mirrored = new Rect(1.0 - bounds.Width - bounds.X, bounds.Y, bounds.Width, bounds.Height);
            Point topLeft = new Point(mirrored.X + 0.0001, mirrored.Y + 0.0001);
            Point bottomRight = new Point(mirrored.X + mirrored.Width - 0.0001, mirrored.Y + mirrored.Height - 0.0001);

            bool uncovered = true;
            int j = 0;
            while (j < cells.Count)
            {
               FlagObject other = (FlagObject)cells[j];
               if (other.Bounds.Contains(topLeft))
               {
                  if (other.Bounds.Contains(bottomRight))
                  {
                     uncovered = false;
                  }
               }
               j++;
            }

            if (uncovered)
               return candidateIndex;

            c++;
         }

         return (int)candidates[0];
      }

      /// <summary>
      /// 把图片分配到各个块中
      /// </summary>
      public void AssignImagesToTiles(ArrayList imageNames, Dictionary<string, BitmapImage> images)
      {
         int used = 0;
         Tile2 cell = null;
         string name = null;
         // idCounts counts how many tiles show each image.
         Dictionary<string, int> idCounts = new Dictionary<string, int>();

         foreach (TileBase tile in cells)
         {
            if (idCounts.ContainsKey(tile.id))
            {
               idCounts[tile.id] = 1 + idCounts[tile.id];
            }
            else
            {
               idCounts.Add(tile.id, 1);
            }
         }

         if (cells.Count <= 0)
         {
            // 初次布局：中间一行三块，上下各两块，中间的块锁定
            double middle = 0.4 + RandomHelper.Random(10) / 100.0;
            double bottomSplit = IsFixedGrid() ? 0.5 : 0.4 + RandomHelper.Random(20) / 100.0;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect(0, (1.0 + middle) / 2.0, bottomSplit, (1.0 - middle) / 2.0), false);
            cells.Add(cell);
            used++;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect(bottomSplit, (1.0 + middle) / 2.0, 1.0 - bottomSplit, (1.0 - middle) / 2.0), false);
            cells.Add(cell);
            used++;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect(0, (1.0 - middle) / 2.0, (1.0 - middle) / 2.0, middle), false);
            cells.Add(cell);
            used++;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect((1.0 - middle) / 2.0, (1.0 - middle) / 2.0, middle, middle), true);
            cells.Add(cell);
            used++;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect((1.0 + middle) / 2.0, (1.0 - middle) / 2.0, (1.0 - middle) / 2.0, middle), false);
            cells.Add(cell);
            used++;

            double topSplit = IsFixedGrid() ? 0.5 : 0.4 + RandomHelper.Random(20) / 100.0;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect(0, 0, topSplit, (1.0 - middle) / 2.0), false);
            cells.Add(cell);
            used++;

            name = (string)imageNames[used % imageNames.Count];
            cell = new FlagObject(name, new Rect(topSplit, 0, 1.0 - topSplit, (1.0 - middle) / 2.0), false);
            cells.Add(cell);
            used++;
         }
         else if (idCounts.Keys.Count < 7)
         {
            // 用新图片替换重复的图片
            int duplicates = cells.Count - idCounts.Keys.Count;
            int replaceCount = duplicates < imageNames.Count ? duplicates : imageNames.Count;
            for (int i = 0; i < replaceCount; i++)
            {
               used++;
               int j = 0;
               while (j < cells.Count)
               {
                  TileBase tile = (TileBase)cells[j];
                  if (idCounts.ContainsKey(tile.id))
                  {
                     if (idCounts[tile.id] > 1)
                     {
                        idCounts[tile.id] = idCounts[tile.id] - 1;
                        tile.id = (string)imageNames[i];
                        tile.state = null;
                        break;
                     }
                  }
                  j++;
               }
            }
         }

         // 剩下的图片装进最大的地方
         int k = used;
         // Each image not yet placed splits the largest unlocked tile. After the first layout
         // used is 7, so with seven or fewer images nothing is added here.
         while (k < imageNames.Count)
         {
            name = (string)imageNames[k % imageNames.Count];
            int index = FindLargestTileIndex();
            if (index < 0)
            {
               Rect rect = new Rect(0, 0, 1, 1);
               cell = new FlagObject(name, rect, false);
            }
            else
            {
               Rect rectRight = SplitTileRect(index);
               cell = new FlagObject(name, rectRight, false);
            }
            cells.Add(cell);
            k++;
         }
      }

      public override bool IsFixedGrid()
      {
         return FixedGridEnabled;
      }

      public override Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
      {
         base.SaveState(jsonDic);
         jsonDic.Add(StringTable.GetStr(2300), FixedGridEnabled);
         return jsonDic;
      }

      public override void RestoreState(Dictionary<object, object> jsonDic)
      {
         base.RestoreState(jsonDic);

         // A missing key keeps the current value, and the stored value must be a bool.
         if (jsonDic.ContainsKey(StringTable.GetStr(2300)))
         {
            FixedGridEnabled = (bool)jsonDic[StringTable.GetStr(2300)];
         }
      }

      public override TileBase CreateTile()
      {
         return new FlagObject();
      }

      public override void AddImages(ArrayList arrImageFileNames, Dictionary<string, BitmapImage> dicImages)
      {
         MakeValid();

         if (arrImageFileNames == null || arrImageFileNames.Count <= 0)
            return;

         bool isFirstTime = false;
         if (cells.Count <= 0)
         {
            isFirstTime = true;
         }

         ArrayList names = new ArrayList();
         foreach (string fileName in arrImageFileNames)
         {
            names.Add(fileName);
         }

         // Tiles are filled before caching, and AssignImagesByAspect needs the cache, so this
         // order must hold.
         AssignImagesToTiles(names, dicImages);

         // 增加缓冲的bitmap
         foreach (string fileName in arrImageFileNames)
         {
            imageIDs.Add(fileName);
            cachedImages.Add(fileName, dicImages[fileName]);
         }

         if (isFirstTime)
         {
            AssignImagesByAspect();
         }
      }

      public override void Relayout()
      {
         MakeValid();

         if (cells.Count <= 0)
            return;

         cells.Clear();

         // The layout is built from scratch, so the middle row height and the splits are drawn
         // again.
         AssignImagesToTiles(GetShuffledImageIDs(), cachedImages);
         AssignImagesByAspect();
      }

      /// <summary>
      /// 把选中的块与第一个锁定的块交换图片
      /// </summary>
      public void SwapWithFirstLocked()
      {
         // Only a focused unlocked tile swaps image and frame with the first locked tile.
         // MakeValid runs whenever a tile is focused.
         if (focusIndex >= 0)
         {
            FlagObject focusCell = (FlagObject)cells[focusIndex];
            if (!focusCell.IsLocked)
            {
               FlagObject target = null;
               int i = 0;
               while (i < cells.Count)
               {
                  target = (FlagObject)cells[i];
                  if (target.IsLocked)
                     break;
                  i++;
               }

               if (target.IsLocked)
               {
                  string id = target.id;
                  ImageFrame state = target.state;
                  target.id = focusCell.id;
                  target.state = focusCell.state;
                  focusCell.id = id;
                  focusCell.state = state;
               }
            }

            MakeValid();
         }
      }

      public bool GetFixedGridEnabled()
      {
         return FixedGridEnabled;
      }
   }
}
