using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using System.Windows.Media.Imaging;

namespace App
{
   /// <summary>
   /// 创建布局的界面
   /// </summary>
   internal class MosaicLayout : BoardBase
   {
      public bool MoveHandleActive;  // 是否拖动信息框移动图片
      public bool ScaleHandleActive; // 是否拖动手柄缩放图片

      public MosaicLayout()
      {
         title = StringTable.GetStr(2287);

         // spacingRatio sets the gap size: padding is 0.7 × 0.06 = 4.2% of the shortest tile
         // side.
         spacingRatio = 0.06;
         MoveHandleActive = false;  // 是否拖动信息框移动图片
         ScaleHandleActive = false; // 是否拖动手柄缩放图片
      }

      /// <summary>
      /// 获得最大的面积块
      /// </summary>
      public virtual int FindLargestTileIndex()
      {
         // Size here is the longer pixel side from ComputeFitSize, not the area. Ties keep the
         // lowest index because the test is strictly greater. An empty layout returns -1, and
         // callers then create a full-page tile.
         if (!(cells.Count > 0))
            return -1;

         int maxSizeIndex = 0;

         Tile2 cell = (Tile2)cells[0];
         double maxSize = cell.ComputeFitSize(exportWidth, exportHeight);

         int index = 1;
         while (index < cells.Count)
         {
            cell = (Tile2)cells[index];
            double size = cell.ComputeFitSize(exportWidth, exportHeight);
            if (size > maxSize)
            {
               maxSize = size;
               maxSizeIndex = index;
            }

            index++;
         }

         return maxSizeIndex;
      }

      /// <summary>
      /// 把最大的面积块分割为两块
      /// </summary>
      /// <param name="index">最大的面积块的index</param>
      public System.Windows.Rect SplitTileRect(int index)
      {
         Tile2 cell = (Tile2)cells[index];

         // The fixed grid always splits in half. Otherwise the cut is 0.4 plus
         // RandomHelper.Random(20)/100, so layouts differ between runs.
         double ratio = IsFixedGrid() ? 0.5 : 0.4 + RandomHelper.Random(20) / 100.0;

         // The tile at index shrinks in place to the first part, and the remainder is returned for
         // the new tile, so together they still cover the old rectangle. Example on a 1200×800
         // page: bounds (0,0,1,1) is wider in pixels, so with ratio 0.5 the old tile becomes
         // (0,0,0.5,1) and (0.5,0,0.5,1) is returned. The test uses pixel sides, so the same rect
         // can split the other way after ToggleOrientation.
         Rect bounds = cell.Bounds;

         // 横图竖分，竖图横分
         if (cell.Bounds.Width * exportWidth < cell.Bounds.Height * exportHeight)
         {
            cell.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * ratio);
            return new Rect(bounds.X, bounds.Y + bounds.Height * ratio, bounds.Width, (1.0 - ratio) * bounds.Height);
         }

         cell.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width * ratio, bounds.Height);
         return new Rect(bounds.X + bounds.Width * ratio, bounds.Y, (1.0 - ratio) * bounds.Width, bounds.Height);
      }

      /// <summary>
      /// 根据版面的尺寸返回图片块最短的边长
      /// </summary>
      public double ComputeMinimumTileSize(double width, double height)
      {
         // This is the shortest pixel side over all tiles, counting widths and heights. Example: a
         // 0.25-wide tile on a 1000-px page gives 250 unless some side is shorter. With no tiles
         // it returns 0, which makes padding and corner radius 0.
         if (cells.Count <= 0)
            return 0;

         // 最短的边长
         double minSide = width * ((Tile2)cells[0]).Bounds.Width;
         double side;
         foreach (Tile2 cell in cells)
         {
            side = width * cell.Bounds.Width;
            if (side < minSide)
               minSide = side;

            side = height * cell.Bounds.Height;
            if (side < minSide)
               minSide = side;
         }

         return minSide;
      }

      public double ComputePadding(double width, double height)
      {
         // Example: a shortest side of 250 with spacingRatio 0.06 gives 250 × 0.7 × 0.06 = 10.5
         // px per side.
         return ComputeMinimumTileSize(width, height) * 0.7 * spacingRatio;
      }

      public double ComputeCornerRadius(double width, double height)
      {
         return ComputeMinimumTileSize(width, height) * cornerRadiusRatio;
      }

      /// <summary>
      /// 取得实际图片块位置
      /// </summary>
      /// <param name="cell">图片块</param>
      /// <param name="margin">每个图片块的边距</param>
      /// <param name="width">宽度</param>
      /// <param name="height">高度</param>
      public Rect GetTileContentRect(Tile2 cell, double margin, double width, double height)
      {
         // 如果在上下左右，需要额外的外边距
         double leftMargin = cell.Bounds.X < 0.001 ? 2.0 * margin : margin;
         double rightMargin = cell.Bounds.X + cell.Bounds.Width > 0.999 ? 2.0 * margin : margin;
         double topMargin = cell.Bounds.Y < 0.001 ? 2.0 * margin : margin;
         double botMargin = cell.Bounds.Y + cell.Bounds.Height > 0.999 ? 2.0 * margin : margin;

         // A side on the page edge gets 2×margin. Two neighbours each give margin, so inner gaps
         // are also 2×margin and the outer border matches them. The 0.001 tolerance absorbs
         // rounding from repeated splits. Example: margin 10 and bounds X 0, width 0.5 on a
         // 1000-px page give x 20 and width 500 − 30 = 470.
         return new Rect(cell.Bounds.X * width + leftMargin, cell.Bounds.Y * height + topMargin,
            cell.Bounds.Width * width - (leftMargin + rightMargin), cell.Bounds.Height * height - (topMargin + botMargin));
      }

      /// <summary>
      /// 取得鼠标点击区域的cell,-1表示1个都没有
      /// </summary>
      /// <param name="point">鼠标在画布上点击的位置</param>
      /// <param name="width">画布的宽度</param>
      /// <param name="height">画布的高度</param>
      public int HitTestTile(Point point, double width, double height)
      {
         // This uses the same padded rect as Render, so clicks in the gaps return -1. The first
         // tile that contains the point wins.
         double margin = ComputePadding(width, height);

         int index = 0;
         while (index < cells.Count)
         {
            Tile2 cell = (Tile2)cells[index];
            Rect layout = GetTileContentRect(cell, margin, width, height);

            if (layout.Contains(point))
               return index;

            index++;
         }

         return -1;
      }

      /// <summary>
      /// 在鼠标按下后更新信息框与手柄的位置
      /// </summary>
      /// <param name="width">画布的宽度</param>
      /// <param name="height">画布的高度</param>
      public void PositionHandles(double width, double height)
      {
         // moveHandleBitmap and scaleHandleBitmap must be loaded. The move handle sits 80 px and the
         // scale handle 120 px right of the tile centre, both vertically centred. If the centre is
         // within 160 px of the right edge, both mirror to the left. OnMouseDown hit-tests these
         // positions, so call this again whenever focus or canvas size changes.
         if (focusIndex < 0)
            return;

         Tile2 cell = (Tile2)cells[focusIndex];

         Point ptFocusCenter = new Point((cell.Bounds.X + cell.Bounds.Width / 2.0) * width,
            (cell.Bounds.Y + cell.Bounds.Height / 2.0) * height);

         if (ptFocusCenter.X < (width - 160))
         {
            moveHandlePoint = new Point(ptFocusCenter.X + 80, ptFocusCenter.Y - moveHandleBitmap.Height / 2.0);
            scaleHandlePoint = new Point(ptFocusCenter.X + 120, ptFocusCenter.Y - scaleHandleBitmap.Height / 2.0);
         }
         else
         {
            moveHandlePoint = new Point(ptFocusCenter.X - 80, ptFocusCenter.Y - moveHandleBitmap.Height / 2.0);
            scaleHandlePoint = new Point(ptFocusCenter.X - 120, ptFocusCenter.Y - scaleHandleBitmap.Height / 2.0);
         }
      }

      /// <summary>
      /// 重新给id编号
      /// </summary>
      public void AssignImagesByAspect()
      {
         if (cells.Count <= 0)
            return;

         // 先按块的宽高比排序
         TileAspectComparer comparer = new TileAspectComparer();
         // The widest tile gets the widest image, the next tile the next image, and so on. Sorting
         // reorders cells, so any stored index into cells, such as focusIndex, may then refer to a
         // different tile.
         cells.Sort(comparer);

         ArrayList arrList1 = new ArrayList();

         // 1. 先读取id
         foreach (Tile2 cell in cells)
         {
            arrList1.Add(cell.id);
         }

         // 2. 按宽高比排序，宽高比大的编号小 
         ImageAspectComparer idComparer = new ImageAspectComparer();
         // Every tile id must be a key in cachedImages, so images have to be cached before this
         // runs.
         idComparer.ImageSizes = cachedImages;
         arrList1.Sort(idComparer);

         // 3. 写入id
         int i = 0;
         Tile2 coverCell;
         while (i < cells.Count)
         {
            coverCell = (Tile2)cells[i];
            coverCell.id = (string)arrList1[i];
            // Pan and zoom are reset because they were computed for the previous image.
            coverCell.state = null;
            i++;
         }
      }

      /// <summary>
      /// 是否为固定网格
      /// </summary>
      /// <returns></returns>
      public virtual bool IsFixedGrid()
      {
         return false;
      }

      public override Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
      {
         base.SaveState(jsonDic);

         return jsonDic;
      }

      public override void RestoreState(Dictionary<object, object> jsonDic)
      {
         base.RestoreState(jsonDic);
      }

      public override TileBase CreateTile()
      {
         return new Tile2();
      }

      public override void AddImages(ArrayList arrImageFileNames, Dictionary<string, System.Windows.Media.Imaging.BitmapImage> dicImages)
      {
         MakeValid();

         if (arrImageFileNames == null || arrImageFileNames.Count == 0)
            return;

         // Each new photo splits the currently largest tile, so n photos give n tiles, and the
         // first covers the whole page.
         bool isFirstTime = false;
         if (cells.Count <= 0)
         {
            isFirstTime = true;
         }

         //  第一张照片留下来的最大的地方装进去
         foreach (String fileName in arrImageFileNames)
         {
            int index = FindLargestTileIndex();

            Tile2 cell;
            Rect rectRight;
            if (index < 0)
            {
               Rect rect = new Rect(0, 0, 1, 1);
               cell = new Tile2(fileName, rect);
            }
            else
            {
               rectRight = SplitTileRect(index);
               cell = new Tile2(fileName, rectRight);
            }

            cells.Add(cell);
         }

         // 增加缓冲的bitmap
         foreach (String fileName in arrImageFileNames)
         {
            // Caching comes after the tiles exist but before AssignImagesByAspect, which reads
            // cachedImages. Every name must be a key in dicImages, and Dictionary.Add throws if a
            // name is already cached.
            imageIDs.Add(fileName);
            cachedImages.Add(fileName, dicImages[fileName]);
         }

         // 只有第一次加入图片的时候才会按宽高比分配
         // 在之后的步骤中总是添加图片进去
         if (isFirstTime)
         {
            AssignImagesByAspect();
         }
      }

      public override void RemoveImages(ArrayList arrImageIndice)
      {
         MakeValid();

         if (arrImageIndice == null || arrImageIndice.Count == 0 || imageIDs == null || imageIDs.Count <= 0)
            return;

         // Sorting lets the first and last entries bound the whole set. The indices refer to
         // imageIDs, not to cells.
         arrImageIndice.Sort();
         if ((int)arrImageIndice[0] >= imageIDs.Count)
            return;
         if ((int)arrImageIndice[arrImageIndice.Count - 1] >= imageIDs.Count)
            return;

         // 收集需要删除的Image的id
         ArrayList removeArr = new ArrayList();
         foreach (int index in arrImageIndice)
         {
            removeArr.Add(imageIDs[index]);
         }

         // 收集能留下的Image的id
         ArrayList keptArr = new ArrayList();
         foreach (String id in imageIDs)
         {
            if (!removeArr.Contains(id))
            {
               keptArr.Add(id);
            }
         }

         if (keptArr.Count <= 0)
         {
            // 全部删除
            cells.Clear();
         }
         else
         {
            // Tiles showing a removed image take kept images in turn, starting from a random one,
            // so the tile count does not change here.
            int seq = RandomHelper.Random(keptArr.Count);

            // 修改
            int i = 0;
            while (i < cells.Count)
            {
               Tile2 cell = (Tile2)cells[i];
               if (removeArr.Contains(cell.id))
               {
                  cell.id = (string)keptArr[seq % keptArr.Count];
                  cell.state = null;
                  seq++;
               }

               i++;
            }
         }

         // 从imageIDs和cachedImages中移除
         foreach (String id in removeArr)
         {
            // This runs after reassignment, which only needs removeArr. Remove drops only the
            // first matching entry.
            imageIDs.Remove(id);
            cachedImages.Remove(id);
         }
      }

      public override void Render(ContainerVisual parent, double width, double height, bool isSnapshot)
      {
         if (cells.Count <= 0)
            return;

         ContainerVisual layoutAndPicture = new ContainerVisual();

         // 给版面添加阴影
         if (hasShadow)
         {
            System.Windows.Media.Effects.DropShadowEffect shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            // Shadow sizes scale with width / 2400 so preview and export look alike; at width 1200
            // with shadowBlur 1 the blur radius is 15. Direction is the offset angle in degrees
            // and depth is its length: shift (1,1) at width 2400 gives depth ≈ 42.4 at 45°.
            shadowEffect.BlurRadius = this.shadowBlur * 30.0 * (width / 2400);
            shadowEffect.Opacity = 0.7;

            double shadeX = shadowShiftX * (width / 2400) * 30;
            double shadeY = shadowShiftY * (width / 2400) * 30;
            shadowEffect.Direction = Math.Atan2(shadeY, shadeX) * 180.0 / Math.PI;
            shadowEffect.ShadowDepth = Math.Sqrt(shadeX * shadeX + shadeY * shadeY);
            // Snapshots favour quality, while on-screen rendering favours speed.
            if (isSnapshot)
            {
               shadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
            }
            else
            {
               shadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
            }
            layoutAndPicture.Effect = shadowEffect;
         }

         // 添加图
         double margin = ComputePadding(width, height);
         double cornerRadius = ComputeCornerRadius(width, height);

         double opacity = 1.0;
         // 拖动手柄时先在原处画选中的图，其他图变淡
         if (focusIndex >= 0)
         {
            // During an on-screen handle drag, the focused photo is drawn first at full opacity
            // and the others at 0.2. The loop below skips the focused tile so it is not drawn
            // twice. Snapshots are never dimmed.
            if (MoveHandleActive || ScaleHandleActive)
            {
               if (!isSnapshot)
               {
                  Tile2 focusCell = (Tile2)cells[focusIndex];
                  Rect focusRect = GetTileContentRect(focusCell, margin, width, height);
                  DrawBitmap(layoutAndPicture, GetBitmap(focusCell.id, isSnapshot, -1), focusRect, focusCell.state, 1.0);
                  opacity = 0.2;
               }
            }
         }

         // 画其他的pic
         Rect selectedRect = new Rect();
         int index = 0;
         while (index < cells.Count)
         {
            Tile2 cell = (Tile2)cells[index];
            Rect layoutRect = GetTileContentRect(cell, margin, width, height);
            if (focusIndex != index || !(MoveHandleActive || ScaleHandleActive) || isSnapshot)
            {
               DrawImage(layoutAndPicture, cell.id, isSnapshot, false, layoutRect, cell.state, opacity, cornerRadius);
            }

            if (!isSnapshot)
            {
               // 给选中的格子画框
               if (focusIndex == index)
               {
                  // selectedRect keeps the focused tile rect for the drag ghost drawn after the loop.
                  selectedRect = layoutRect;
                  DrawingVisual dv = new DrawingVisual();
                  using (DrawingContext dc = dv.RenderOpen())
                  {
                     // A white 2.5 px frame sits under a blue 1.5 px one, so the frame shows on
                     // both dark and light photos.
                     dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255)), 2.5), layoutRect, cornerRadius, cornerRadius);
                     dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255)), 1.5), layoutRect, cornerRadius, cornerRadius);
                  }
                  layoutAndPicture.Children.Add(dv);
               }
            }

            index++;
         }
         // The ghost, move handle and scale handle go on parent, not layoutAndPicture, so the drop shadow
         // does not apply to them.
         parent.Children.Add(layoutAndPicture);

         if (focusIndex >= 0)
         {
            if (!isSnapshot)
            {
               Tile2 selectedCell = (Tile2)cells[focusIndex];

               // During a tile drag the ghost moves by the total mouse movement since the press.
               // Returning here hides both handles for the drag.
               if (DragState && !MoveHandleActive && !ScaleHandleActive)
               {
                  // 拖动图片时画跟随鼠标的半透明图
                  Rect rectTemp = new Rect(selectedRect.X + (mPtThis.X - mPtStart.X), selectedRect.Y + (mPtThis.Y - mPtStart.Y),
                     selectedRect.Width, selectedRect.Height);
                  DrawImage(parent, selectedCell.id, isSnapshot, false, rectTemp, selectedCell.state, 0.7);
                  return;
               }

               // When idle, both are drawn. During a handle drag, only the dragged one shows,
               // shifted by the total movement.
               if (!DragState || MoveHandleActive)
               {
                  // 画信息框
                  Point movePoint = moveHandlePoint;
                  if (DragState && MoveHandleActive)
                  {
                     // 拖动时信息框跟随鼠标一起动
                     movePoint.X += mPtThis.X - mPtStart.X;
                     movePoint.Y += mPtThis.Y - mPtStart.Y;
                  }

                  DrawingVisual dv = new DrawingVisual();
                  using (DrawingContext dc = dv.RenderOpen())
                  {
                     dc.DrawImage(moveHandleBitmap, new Rect(movePoint.X, movePoint.Y, moveHandleBitmap.Width, moveHandleBitmap.Height));
                  }
                  parent.Children.Add(dv);
               }

               if (!DragState || ScaleHandleActive)
               {
                  // 画拖动手柄
                  Point scalePoint = scaleHandlePoint;
                  if (DragState && ScaleHandleActive)
                  {
                     scalePoint.X += mPtThis.X - mPtStart.X;
                     scalePoint.Y += mPtThis.Y - mPtStart.Y;
                  }

                  DrawingVisual dv = new DrawingVisual();
                  using (DrawingContext dc = dv.RenderOpen())
                  {
                     dc.DrawImage(scaleHandleBitmap, new Rect(scalePoint.X, scalePoint.Y, scaleHandleBitmap.Width, scaleHandleBitmap.Height));
                  }
                  parent.Children.Add(dv);
               }
            }
         }
      }

      public override void Relayout()
      {
         MakeValid();

         // An empty layout stays empty. Otherwise tiles are rebuilt from scratch with fresh random
         // splits, and AssignImagesByAspect resets every pan and zoom.
         if (cells.Count <= 0)
            return;

         cells.Clear();

         // 增加图片块
         ArrayList arrImageFileNames = this.GetShuffledImageIDs();

         foreach (string imageFileName in arrImageFileNames)
         {
            int index = FindLargestTileIndex();

            Tile2 cell;
            if (index < 0)
            {
               Rect rect = new Rect(0, 0, 1, 1);
               cell = new Tile2(imageFileName, rect);
            }
            else
            {
               Rect rectRight = SplitTileRect(index);
               cell = new Tile2(imageFileName, rectRight);
            }
            cells.Add(cell);
         }

         AssignImagesByAspect();
      }

      public override void DeleteSelected()
      {
         if (focusIndex >= 0)
         {
            // 删除选中的图片
            int deleteIndex = imageIDs.IndexOf(((Tile2)cells[focusIndex]).id);

            // RemoveImages takes indices into imageIDs, so the focused tile's id is mapped back
            // first. Relayout then rebuilds the tiles from the remaining images.
            ArrayList arrDelete = new ArrayList();

            arrDelete.Add(deleteIndex);
            RemoveImages(arrDelete);
            ClearSelection();
            Relayout();
         }
      }

      public override void EditSelected()
      {
         if (focusIndex >= 0)
         {
            // 替换
            String hitPicFileName = ((Tile2)cells[focusIndex]).id;
            ChoosePic(hitPicFileName);
         }
      }

      /// <summary>
      /// 切换版面方向，0为横向，1为纵向
      /// </summary>
      public override void ToggleOrientation(int orientation)
      {
         MakeValid();

         // The page is swapped only when it is not already in the requested orientation; a square
         // page is never changed. Relayout is needed because SplitTileRect compares pixel sides.
         if (orientation == 0)
         {
            if (exportHeight > exportWidth)
            {
               int temp = exportHeight;
               exportHeight = exportWidth;
               exportWidth = temp;
               Relayout();
            }
         }
         else if (orientation == 1 && exportHeight < exportWidth)
         {
            int temp = exportHeight;
            exportHeight = exportWidth;
            exportWidth = temp;
            Relayout();
         }
      }

      public override void OnMouseDown(RenderHost host, Point pt, double width, double height)
      {
         // Handle情况
         mPtStart = pt;
         mPtThis = pt;
         mPtPrevious = pt;
         MoveHandleActive = false;
         ScaleHandleActive = false;

         // Handles are tested first, at the positions from the last PositionHandles, so a press on
         // a handle lying over another tile keeps the focus.
         if (focusIndex >= 0)
         {
            if (new Rect(moveHandlePoint.X, moveHandlePoint.Y, moveHandleBitmap.Width, moveHandleBitmap.Height).Contains(mPtStart))
            {
               MoveHandleActive = true;
               ScaleHandleActive = false;
               host.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else if (new Rect(scaleHandlePoint.X, scaleHandlePoint.Y, scaleHandleBitmap.Width, scaleHandleBitmap.Height).Contains(mPtStart))
            {
               MoveHandleActive = false;
               ScaleHandleActive = true;
               host.Cursor = System.Windows.Input.Cursors.Hand;
            }
         }

         if (!MoveHandleActive && !ScaleHandleActive)
         {
            // A press in a gap clears the focus.
            ClearSelection();

            // MouseDown后此时鼠标下的cell才为focus
            int index = HitTestTile(pt, width, height);
            if (index >= 0)
            {
               OnSelectionChanging();
               focusIndex = index;
               PositionHandles(width, height);
               host.Cursor = System.Windows.Input.Cursors.Hand;
            }
         }

         TileBase tile;
         // The zoom is seeded from the tile's stored scale so a handle drag continues from it.
         if (focusIndex >= 0)
         {
            tile = (TileBase)cells[focusIndex];
            if (tile.state != null)
            {
               currentScaleFactor = tile.state.Scale;
            }
         }
      }

      public override void OnMouseMove(RenderHost host, Point pt, double width, double height)
      {
         // 拖动时记录上一个点与当前点
         DragState = true;
         // mPtPrevious becomes the previous point, so panning moves by each event's step, while
         // zoom is measured from the press point.
         mPtPrevious = mPtThis;
         mPtThis = pt;

         if (focusIndex >= 0)
         {
            double margin = ComputePadding(width, height);

            Tile2 cell = (Tile2)cells[focusIndex];
            Rect layoutRect = GetTileContentRect(cell, margin, width, height);
            double pictureWidth = layoutRect.Width;
            double pictureHeight = layoutRect.Height;

            if (MoveHandleActive || ScaleHandleActive)
            {
               double outerOffsetX = this.mPtThis.X - this.mPtPrevious.X;
               double outerOffsetY = this.mPtThis.Y - this.mPtPrevious.Y;

               System.Windows.Media.Imaging.BitmapImage img = cachedImages[cell.id];

               ImageFrame state = cell.state;
               if (state == null)
               {
                  // A tile that was never edited gets a fitted frame on its first drag.
                  state = ImageFrame.CreateFitted(img, pictureWidth, pictureHeight);
                  currentScaleFactor = state.Scale;
               }

               if (state.FitInside(img, pictureWidth, pictureHeight))
               {
                  currentScaleFactor = state.Scale;
               }

               if (MoveHandleActive)
               {
                  state.MoveBy(img, pictureWidth, pictureHeight, outerOffsetX, outerOffsetY);
               }
               else if (ScaleHandleActive)
               {
                  // 按鼠标到块中心距离的比例缩放
                  Point ptCellCenter = new Point(layoutRect.X + layoutRect.Width / 2.0, layoutRect.Y + layoutRect.Height / 2.0);
                  double distStart = RandomHelper.Distance(ptCellCenter, this.mPtStart);
                  double distCur = RandomHelper.Distance(ptCellCenter, this.mPtThis);
                  // Zoom is absolute, not cumulative: start scale × press distance / current
                  // distance. Example: scale 0.8, pressed 100 px from the centre, now 200 px away
                  // gives 0.4. The result is capped at 1.0, and a pointer exactly on the centre
                  // gives infinity, which is capped too.
                  double sizeFactor = currentScaleFactor * (distStart / distCur);
                  if (sizeFactor > 1.0) sizeFactor = 1.0;

                  state.Scale = sizeFactor;
               }

               if (state.FitInside(img, pictureWidth, pictureHeight))
               {
                  currentScaleFactor = state.Scale;
               }
               ((TileBase)cells[focusIndex]).state = state;
            }
         }
      }

      public override void OnMouseUp(RenderHost host, Point pt, double width, double height)
      {
         DragState = false;
         mPtPrevious = mPtThis;
         mPtThis = pt;

         if (focusIndex >= 0)
         {
            host.Cursor = System.Windows.Input.Cursors.Arrow;

            if (!MoveHandleActive && !ScaleHandleActive)
            {
               // 松开的时候交换两个合适的位置
               int index = HitTestTile(pt, width, height);
               // Dropping on another tile swaps image and pan/zoom between the two, and focus
               // follows the dragged image. Dropping in a gap or on the same tile does nothing.
               if (index >= 0 && focusIndex != index)
               {
                  Tile2 cell1 = (Tile2)cells[focusIndex];
                  Tile2 cell2 = (Tile2)cells[index];

                  string iID = cell1.id;
                  ImageFrame state = cell1.state;

                  cell1.id = cell2.id;
                  cell1.state = cell2.state;

                  cell2.id = iID;
                  cell2.state = state;

                  focusIndex = index;
               }
            }
            // Handles follow the focus, and both flags are cleared after every release.
            PositionHandles(width, height);
         }

         MoveHandleActive = false;
         ScaleHandleActive = false;
      }
   }
}
