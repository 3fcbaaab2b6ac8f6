/*
 * Builds a collage board by repeatedly splitting the largest quadrilateral tile in two, placing
 * one image per tile, and draws the tiles with padding, rounded corners and an optional shadow.
 * AddImages and Relayout both grow the layout through FindLargestTileIndex and SplitTilePoints,
 * and AssignImagesByAspect then pairs tiles with images by sorting both lists. The mouse handlers
 * share mPtStart, mPtPrevious, mPtThis, DragState and the two handle flags. OnMouseDown picks a
 * tile or a handle, OnMouseMove pans or zooms the focused tile's ImageFrame, and OnMouseUp swaps
 * images when a drag ends on another tile. Render reads the same state to draw the drag ghost and
 * the handle icons.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// A board whose cells are all RoundedPolygon tiles; every cast from cells assumes this and
    /// throws InvalidCastException otherwise.
    /// </summary>
    class CurveEditor : BoardBase
    {
        /// <summary>
        /// Set when a mouse-down lands inside the move handle's bitmap rectangle. It is cleared
        /// again on every mouse-down and mouse-up, so it only holds for one press.
        /// </summary>
        public bool MoveHandleActive;
        /// <summary>
        /// Same lifetime as MoveHandleActive, for the scale handle; the two are never both true.
        /// </summary>
        public bool ScaleHandleActive;

        #region Construct

        public CurveEditor()
        {
            title = StringTable.GetStr(1477);
            // Feeds ComputePadding, so the gap between tiles is a share of the smallest tile side.
            spacingRatio = 0.06d;


            MoveHandleActive = false;
            ScaleHandleActive = false;
        }

        #endregion

        #region 텍스쳐 선택

        /// <summary>
        /// Uses the "LongSide" measure at export size to pick the tile to split next. The
        /// comparison is strict, so on a tie the earlier index wins. Returns -1 on an empty board,
        /// which callers use to start from the unit square.
        /// </summary>
        public virtual int FindLargestTileIndex()
        {
            if (cells.Count <= 0)
                return -1;

            int index = 0;
            RoundedPolygon tile = (RoundedPolygon)cells[0];
            double dMaxSize = tile.MeasureBounds(exportWidth, exportHeight)["LongSide"];
            for (int i = 1; i < cells.Count; i++)
            {
                tile = (RoundedPolygon)cells[i];
                double dSize = tile.MeasureBounds(exportWidth, exportHeight)["LongSide"];
                if(dSize > dMaxSize)
                {
                    dMaxSize = dSize;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Splits a tile in two: cells[index] is shrunk in place to one half, and the corners of
        /// the other half are returned for a new tile. The tile must have at least four points, and
        /// only the first four are read.
        /// </summary>
        public ArrayList SplitTilePoints(int index)
        {
            RoundedPolygon tile = (RoundedPolygon)cells[index];
            // For a non-negative Next() value the remainder is 0 to 16, so each ratio falls
            // between 0.42 and 0.58 and the cut stays near the middle of its edge.
            double dRandom1 = 0.42 + (RandomHelper.Next() % 17) / 100.0;
            double dRandom2 = 0.42 + (RandomHelper.Next() % 17) / 100.0;
            // The parity of this measure picks which pair of opposite edges is cut.
            int nSubdivide = (int)tile.MeasureBounds(exportWidth, exportHeight)["nSubdivide"];

            ArrayList listPoints = tile.points;
            Point pt1 = (Point)listPoints[0];
            Point pt2 = (Point)listPoints[1];
            Point pt3 = (Point)listPoints[2];
            Point pt4 = (Point)listPoints[3];

            Point ptMiddle1, ptMiddle2;
            // Even case: the cut joins a point on edge pt1-pt2 with one on edge pt3-pt4. For the
            // unit square with dRandom1 = 0.42 and dRandom2 = 0.5, ptMiddle1 = (0.58, 0) and
            // ptMiddle2 = (0.5, 1). The kept tile becomes (0,0),(0.58,0),(0.5,1),(0,1), and the
            // returned half is (0.58,0),(1,0),(1,1),(0.5,1).
            if (nSubdivide % 2 == 0)
            {
                ptMiddle1 = new Point(pt1.X * dRandom1 + pt2.X * (1 - dRandom1), pt1.Y * dRandom1 + pt2.Y * (1 - dRandom1));
                ptMiddle2 = new Point(pt3.X * dRandom2 + pt4.X * (1 - dRandom2), pt3.Y * dRandom2 + pt4.Y * (1 - dRandom2));
                ArrayList aListTemp1 = new ArrayList();
                aListTemp1.Add(pt1);
                aListTemp1.Add(ptMiddle1);
                aListTemp1.Add(ptMiddle2);
                aListTemp1.Add(pt4);
                // A new list is assigned rather than the old one edited, so the four points read
                // above stay valid for building the other half.
                tile.points = aListTemp1;

                ArrayList aListTemp2 = new ArrayList();
                aListTemp2.Add(ptMiddle1);
                aListTemp2.Add(pt2);
                aListTemp2.Add(pt3);
                aListTemp2.Add(ptMiddle2);
                return aListTemp2;
            }
            else
            {
                // Odd case: the cut joins edge pt2-pt3 with edge pt4-pt1, so pt1 and pt2 stay in
                // the kept half and pt3 and pt4 go to the returned half.
                Point ptMiddle3 = new Point(pt2.X * dRandom1 + pt3.X * (1 - dRandom1), pt2.Y * dRandom1 + pt3.Y * (1 - dRandom1));
                Point ptMiddle4 = new Point(pt4.X * dRandom2 + pt1.X * (1 - dRandom2), pt4.Y * dRandom2 + pt1.Y * (1 - dRandom2));

                ArrayList aListTemp1 = new ArrayList();
                aListTemp1.Add(pt1);
                aListTemp1.Add(pt2);
                aListTemp1.Add(ptMiddle3);
                aListTemp1.Add(ptMiddle4);
                tile.points = aListTemp1;
                ArrayList aListTemp2 = new ArrayList();
                // The corners are listed so that both halves keep the same winding as the original
                // quadrilateral.
                aListTemp2.Add(pt3);
                aListTemp2.Add(pt4);
                aListTemp2.Add(ptMiddle4);
                aListTemp2.Add(ptMiddle3);
                return aListTemp2;
            }
        }

        #endregion

        #region 가장 가까운 텍스쳐 선택 영역 찾기
        /// <summary>
        /// Scans every tile and keeps the smallest "ShortSide" at the given size, so padding and
        /// corner radius are the same for all tiles and fit the narrowest one.
        /// </summary>
        public double ComputeMinimumTileSize(double width, double height)
        {
            // Returns 0 when there are no tiles, which makes both the padding and the corner
            // radius 0.
            if (cells.Count <= 0)
                return 0;

            RoundedPolygon tile = (RoundedPolygon)cells[0];
            double dMinSide = tile.MeasureBounds(width, height)["ShortSide"];
            foreach (RoundedPolygon item in cells)
            {
                double dSide = item.MeasureBounds(width, height)["ShortSide"];
                if(dSide<dMinSide)
                {
                    dMinSide = dSide;
                }                
            }
            return dMinSide;
        }

        public double ComputePadding(double width, double height)
        {
            // For example, a shortest side of 100 and spacingRatio 0.06 give 100 * 0.7
            // * 0.06 = 4.2.
            return ComputeMinimumTileSize(width, height) * 0.7 * spacingRatio;
        }

        /// <summary>
        /// Same base as ComputePadding, scaled by cornerRadiusRatio instead.
        /// </summary>
        public double ComputeCornerRadius(double width, double height)
        {
            return ComputeMinimumTileSize(width, height) * cornerRadiusRatio;
        }

        /// <summary>
        /// Each tile's geometry is shrunk by the same padding used for drawing, so a click in the
        /// gap between tiles returns -1.
        /// </summary>
        public int HitTestTile(Point ptMouse, double width, double height)
        {
            double dPadding = ComputePadding(width, height);
            for (int i = 0; i < cells.Count; i++)
            {
                RoundedPolygon tile = (RoundedPolygon)cells[i];
                // The last argument is 0 here, while drawing passes the corner radius. On
                // overlap, the first tile in list order wins.
                System.Windows.Media.Geometry geoTile = tile.BuildRoundedGeometry(width, height, dPadding, 0);
                if (geoTile.FillContains(ptMouse))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region 컨트롤 호출위치 재설정
        /// <summary>
        /// Tile bounds are scaled by width and height to get the tile centre in pixels. Both
        /// handles sit to the right of the centre, at +80 and +120, unless the centre is within 160
        /// px of the right edge, in which case they are mirrored to the left. For example, at width
        /// 1000 a centre x of 900 fails 900 &lt; 840, so the move handle goes to 820 and the scale
        /// handle to 780.
        /// </summary>
        public void PositionHandles(double width, double height)
        {
            if(focusIndex<0)
                return;

            RoundedPolygon tile = (RoundedPolygon)cells[focusIndex];
            Rect rect = tile.GetBounds();

            Point ptPos = new Point((rect.X + rect.Width / 2.0) * width, (rect.Y + rect.Height / 2.0) * height);
            if (ptPos.X < (width-160))
            {
                // Subtracting half the bitmap height centres each icon vertically on the tile
                // centre.
                moveHandlePoint = new Point(ptPos.X + 80, ptPos.Y - moveHandleBitmap.Height / 2.0);
                scaleHandlePoint = new Point(ptPos.X + 120, ptPos.Y  - scaleHandleBitmap.Height / 2.0);
            }
            else
            {
                moveHandlePoint = new Point(ptPos.X - 80, ptPos.Y - moveHandleBitmap.Height / 2.0);
                scaleHandlePoint = new Point(ptPos.X - 120, ptPos.Y  - scaleHandleBitmap.Height / 2.0);
            }
        }

        /// <summary>
        /// Sorts tiles by aspect ratio from largest to smallest with ItemOrderComparer, and
        /// separately sorts their image ids with ImageAspectComparer over cachedImages. It then
        /// gives the i-th id to the i-th tile. The set of ids is only reordered, so each image
        /// still appears as often as before.
        /// </summary>
        public void AssignImagesByAspect()
        {
            if (cells.Count <= 0)
                return;

            ItemOrderComparer comparer = new ItemOrderComparer();
            cells.Sort(comparer);

            ArrayList listTemp = new ArrayList();
            foreach (RoundedPolygon CurItem in cells)
            {
                listTemp.Add(CurItem.id);
            }
            ImageAspectComparer imageComparer = new ImageAspectComparer();
            imageComparer.ImageSizes = cachedImages;
            listTemp.Sort(imageComparer);

            for (int i = 0; i < cells.Count; i++)
            {
                RoundedPolygon CurItem = (RoundedPolygon)cells[i];
                CurItem.id = (string)listTemp[i];
                // The old pan and zoom frame belonged to a different image, so it is dropped and
                // rebuilt from the image on the next edit.
                CurItem.state = null;
            }
        }
        #endregion
        #region Base Class Virtual Functions
        /// <summary>
        /// Adds nothing to the base state, so the handle flags are not saved.
        /// </summary>
        public override Dictionary<Object, Object> SaveState(Dictionary<Object, Object> daArray)
        {
            base.SaveState(daArray);
            return daArray;
        }
        public override void RestoreState(Dictionary<Object, Object> daArray)
        {
            base.RestoreState(daArray);
        }
        public override TileBase CreateTile()
        {
            return new RoundedPolygon();
        }

        /// <summary>
        /// The loop adds one tile per name: the split tile keeps its image, and the new half gets
        /// the new name.
        /// </summary>
        public override void AddImages(ArrayList listAddImages, Dictionary<string, BitmapImage> dicBitmap)
        {
            MakeValid();

            // 파라미터가 null 인지 여부 검사 & 추가할 아이템이 하나도 없는지 검사.
            if (listAddImages == null || listAddImages.Count == 0)
                return;

            // Aspect matching only runs when the board was empty beforehand. Later additions leave
            // the existing pairings alone.
            bool bIsFirstGenerate = false;
            if (cells.Count <= 0)
            {
                bIsFirstGenerate = true;
            }
            // Each new image splits the current largest tile, and the new half is added
            // before the next pick so it can be split again. The first image on an empty board
            // gets the unit square.
            foreach (String strImg in listAddImages)
            {
                int nLargest = FindLargestTileIndex();
                RoundedPolygon item = null;
                if (nLargest<0 )
                {
                    //데이터가 없을 경우 기본적으로 네모만 쌓임
                    ArrayList listSquare = new ArrayList();
                    listSquare.Add(new Point(0.0, 0.0));
                    listSquare.Add(new Point(1.0, 0.0));
                    listSquare.Add(new Point(1.0, 1.0));
                    listSquare.Add(new Point(0.0, 1.0));
                    item = new RoundedPolygon(strImg, listSquare);
                }
                else
                {
                    ArrayList listTempPoint = SplitTilePoints(nLargest);
                    item = new RoundedPolygon(strImg, listTempPoint);
                }
                cells.Add(item);
            }
            // Registration comes after the layout loop. Every name must be a key in dicBitmap, or
            // the indexer throws KeyNotFoundException after the tiles are already added.
            foreach (String ImgItem in listAddImages)
            {
                imageIDs.Add(ImgItem);
                // The indexer overwrites any cached bitmap already stored under the same name.
                cachedImages[ImgItem] = dicBitmap[ImgItem];
            }
            if (bIsFirstGenerate)
            {
                AssignImagesByAspect();
            }
        }

        /// <summary>
        /// The indexes refer to positions in imageIDs. Removed images do not change any tile shape;
        /// tiles that showed them get another remaining image instead.
        /// </summary>
        public override void RemoveImages(ArrayList listRemoveIndexes)
        {
            MakeValid();

            if (listRemoveIndexes == null || listRemoveIndexes.Count == 0 || imageIDs == null || imageIDs.Count <= 0)
                return;

            // Sorting ascending lets the first and last entries bound the whole list. An index
            // past the end makes the call return before anything changes.
            listRemoveIndexes.Sort();
            if ((int)listRemoveIndexes[0] >= imageIDs.Count)
                return;
            if ((int)listRemoveIndexes[listRemoveIndexes.Count - 1] >= imageIDs.Count)
                return;

            // Names are collected before anything is removed, because the indexes refer to
            // positions in imageIDs as it is now.
            ArrayList listRemoveImages = new ArrayList();
            foreach (int nIndex in listRemoveIndexes)
            {
                listRemoveImages.Add(imageIDs[nIndex]);
            }

            ArrayList listRemainImages = new ArrayList();
            foreach (String strImg in imageIDs)
            {
                if (!listRemoveImages.Contains(strImg))
                {
                    listRemainImages.Add(strImg);
                }
            }

            // With no images left, every tile goes too, and the board becomes empty.
            if (listRemainImages.Count <= 0)
            {
                cells.Clear();
            }
            else
            {
                // Tiles that showed a removed image get the remaining images in turn, starting at
                // a random one. With 3 images left and nNext = 2, the first such tile gets index 2
                // and the next gets 2 + 1 = 3, and 3 % 3 = 0.
                int nNext = RandomHelper.Next() % listRemainImages.Count;
                for (int i = 0; i < cells.Count; i++)
                {
                    RoundedPolygon item = (RoundedPolygon)cells[i];
                    if (listRemoveImages.Contains(item.id))
                    {
                        item.id = (string)listRemainImages[nNext % listRemainImages.Count];
                        item.state = null;
                        nNext++;
                    }
                }
            }

            // The name lists and the bitmap cache are changed last, after all tile ids have moved
            // off the removed names.
            foreach (String strImg in listRemoveImages)
            {
                imageIDs.Remove(strImg);
                cachedImages.Remove(strImg);
            }
        }

        /// <summary>
        /// Every tile is drawn into one tilesVisual, so the shadow effect falls on the group as a
        /// whole. Handle icons and the drag ghost are added to the container afterwards, so they
        /// are drawn on top and have no shadow.
        /// </summary>
        public override void Render(ContainerVisual container, double width, double height, bool bExportMode)
        {
            if (cells.Count <= 0)
                return;
            ContainerVisual tilesVisual = new ContainerVisual();

            if (hasShadow)
            {
                DropShadowEffect effShadowEffect = new DropShadowEffect();
                // Shadow sizes scale with the render width against a 2400 px base, so the shadow
                // keeps its share of the page on screen and in export. At width 1200, shadowBlur
                // 1 gives a blur of 15.
                effShadowEffect.BlurRadius = shadowBlur * 30 * (width / 2400);
                effShadowEffect.Opacity = 0.7;
                double dShadowXOffset = (shadowShiftX) * (width / 2400) * 30;
                double dShadowYOffset = (shadowShiftY) * (width / 2400) * 30;
                // Atan2 of the offsets gives the direction in degrees, and their length gives the
                // depth. For example, shifts of (1, 1) at width 2400 give offsets of 30 and 30, a
                // direction of 45 and a depth of about 42.4.
                effShadowEffect.Direction = System.Math.Atan2(dShadowYOffset, dShadowXOffset) * (180 / System.Math.PI);
                effShadowEffect.ShadowDepth = System.Math.Sqrt(dShadowXOffset * dShadowXOffset + dShadowYOffset * dShadowYOffset);
                // Export uses the slower quality bias, and on-screen redraws use the faster
                // performance bias.
                if (bExportMode)
                {
                    effShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
                }
                else
                {
                    effShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
                }
                tilesVisual.Effect = effShadowEffect;
            }
            double dCornerRadius = ComputeCornerRadius(width, height);
            double dPadding = ComputePadding(width, height);
            double dOpacity = 1;

            // While a handle is held on screen, the focused image is drawn first and unclipped
            // across its inset bounds. The tiles on top are then drawn at opacity 0.2, so the
            // whole image can be seen through them while it is panned or zoomed.
            if (focusIndex >= 0)
            {
                if (MoveHandleActive || ScaleHandleActive)
                {
                    if (!bExportMode)
                    {
                        RoundedPolygon item = (RoundedPolygon)cells[focusIndex];
                        Rect rectTile = item.GetInsetBounds(dPadding, width, height);
                        DrawBitmap(tilesVisual, GetBitmap(item.id, bExportMode, -1), rectTile, item.state, 1.0);
                        dOpacity = 0.2;
                    }
                }
            }

            Rect rectSelectedTile = new Rect();

            for (int i = 0; i < cells.Count; i++)
            {
                RoundedPolygon item = (RoundedPolygon)cells[i];
                // The same rounded geometry is used to clip the image and to draw the selection
                // outline, so the two line up.
                Geometry geoWorkingTile = item.BuildRoundedGeometry(width, height, dPadding, dCornerRadius);
                
                DrawingVisual tileVisual = new DrawingVisual();
                tileVisual.Clip = geoWorkingTile;
                Rect rectTile = item.GetInsetBounds(dPadding, width, height);
                // The focused tile's clipped image is skipped only while a handle is held on
                // screen, because it has already been drawn whole underneath.
                if (focusIndex != i || (!MoveHandleActive && !ScaleHandleActive) || bExportMode)
                {
                    DrawImage(tileVisual, item.id, bExportMode, false, rectTile, item.state, dOpacity);
                }
                tilesVisual.Children.Add(tileVisual);
                // The outline is drawn twice: a 2.5 px white pen, then a 1.5 px blue pen over it.
                // This gives a blue line with a white rim that stays visible on dark or light
                // images.
                if (!bExportMode && focusIndex == i)
                {
                    // Kept so the drag ghost below can be placed relative to the selected tile.
                    rectSelectedTile = rectTile;

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255)), 2.5), geoWorkingTile);
                        drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255)), 1.5), geoWorkingTile);
                    }
                    tilesVisual.Children.Add(drawingVisual);
                }
            }
            container.Children.Add(tilesVisual);

            if (focusIndex >= 0 && !bExportMode)
            {
                RoundedPolygon item = (RoundedPolygon)cells[focusIndex];
                if (DragState && !MoveHandleActive && !ScaleHandleActive)
                {
                    // The ghost is moved by the total drag since the press and drawn at 0.7
                    // opacity. The early return hides both handle icons while a whole tile is
                    // dragged.
                    Rect rectDragTile = new Rect(rectSelectedTile.X + (mPtThis.X - mPtStart.X), rectSelectedTile.Y + (mPtThis.Y - mPtStart.Y), rectSelectedTile.Width, rectSelectedTile.Height);
                    DrawImage(container, item.id, bExportMode, false, rectDragTile, item.state, 0.7);
                    return;
                }
                // With no drag, both icons are drawn. During a handle drag, only the held handle
                // is drawn, and it follows the cursor.
                if (!DragState || MoveHandleActive)
                {
                    Point ptMoveIconPos = moveHandlePoint;
                    if (DragState && MoveHandleActive)
                    {
                        // Point is a struct, so shifting this copy leaves moveHandlePoint at its
                        // resting place for the hit test on the next press.
                        ptMoveIconPos.X = ptMoveIconPos.X + (mPtThis.X - mPtStart.X);
                        ptMoveIconPos.Y = ptMoveIconPos.Y + (mPtThis.Y - mPtStart.Y);
                    }
                    DrawingVisual moveIconVisual = new DrawingVisual();
                    using (DrawingContext drawingContext1 = moveIconVisual.RenderOpen())
                    {
                        drawingContext1.DrawImage(moveHandleBitmap, new Rect(ptMoveIconPos.X, ptMoveIconPos.Y, moveHandleBitmap.Width, moveHandleBitmap.Height));
                    }
                    container.Children.Add(moveIconVisual);
                }
                if (!DragState || ScaleHandleActive)
                {
                    Point ptScaleIconPos = scaleHandlePoint;
                    if (DragState && ScaleHandleActive)
                    {
                        ptScaleIconPos.X = ptScaleIconPos.X + (mPtThis.X - mPtStart.X);
                        ptScaleIconPos.Y = ptScaleIconPos.Y + (mPtThis.Y - mPtStart.Y);
                    }
                    DrawingVisual scaleIconVisual = new DrawingVisual();
                    using (DrawingContext drawingContext2 = scaleIconVisual.RenderOpen())
                    {
                        drawingContext2.DrawImage(scaleHandleBitmap, new Rect(ptScaleIconPos.X, ptScaleIconPos.Y, scaleHandleBitmap.Width, scaleHandleBitmap.Height));
                    }
                    container.Children.Add(scaleIconVisual);
                }
            }
        }
        /// <summary>
        /// Rebuilds all tiles from scratch in shuffled image order. An empty board is left
        /// unchanged, because there is nothing to rebuild.
        /// </summary>
        public override void Relayout()
        {
            MakeValid();
            if (cells.Count <= 0)
                return;

            // Clearing first makes FindLargestTileIndex return -1 for the first image, so the
            // layout restarts from the unit square.
            cells.Clear();

            ArrayList listShuffledImages = GetShuffledImageIDs();

            foreach (String strImg in listShuffledImages)
            {
                int nLargest = FindLargestTileIndex();
                RoundedPolygon item = null;
                if (nLargest < 0)
                {
                    //데이터가 없을 경우 기본적으로 네모만 쌓임
                    ArrayList listSquare = new ArrayList();
                    listSquare.Add(new Point(0.0, 0.0));
                    listSquare.Add(new Point(1.0, 0.0));
                    listSquare.Add(new Point(1.0, 1.0));
                    listSquare.Add(new Point(0.0, 1.0));
                    item = new RoundedPolygon(strImg, listSquare);
                }
                else
                {
                    ArrayList listTempPoint = SplitTilePoints(nLargest);
                    item = new RoundedPolygon(strImg, listTempPoint);
                }
                cells.Add(item);
            }
            // Unlike AddImages, pairing by aspect always runs here, because every tile is new.
            AssignImagesByAspect();
        }
        /// <summary>
        /// Converts the focused tile's image id to its index in imageIDs, which is the form
        /// RemoveImages expects. The selection is cleared before Relayout, because focusIndex would
        /// point into the discarded tile list.
        /// </summary>
        public override void DeleteSelected()
        {
            if (focusIndex >= 0)
            {
                RoundedPolygon item = (RoundedPolygon)cells[focusIndex];
                int nSelectAImageName = imageIDs.IndexOf(item.id);
                ArrayList listTemp = new ArrayList();
                listTemp.Add(nSelectAImageName);
                RemoveImages(listTemp);
                ClearSelection();
                Relayout();
            }
        }

        public override void EditSelected()
        {
            if (focusIndex >= 0)
            {
                String strImageName = ((RoundedPolygon)cells[focusIndex]).id;
                // Passes the focused tile's image id to ChoosePic.
                ChoosePic(strImageName);
            }
        }

        /// <summary>
        /// A swap turns, for example, 800 by 1200 into 1200 by 800, and the whole layout is then
        /// rebuilt at the new shape. Any other direction value does nothing.
        /// </summary>
        public override void ToggleOrientation(int nDirection)
        {
            MakeValid();

            // Direction 0 makes exportHeight <= exportWidth, and direction 1 makes exportHeight >=
            // exportWidth. The layout is only rebuilt when a swap actually happens.
            if (nDirection == 0)
            {
                if (exportHeight > exportWidth)
                {
                    int nTemp = exportHeight;
                    exportHeight = exportWidth;
                    exportWidth = nTemp;
                    Relayout();
                    return;
                }
            }
            else if (nDirection == 1 && exportHeight < exportWidth)
            {
                int nTemp = exportHeight;
                exportHeight = exportWidth;
                exportWidth = nTemp;
                Relayout();
            }
        }
        #endregion
        #region GUI Mouse Event
        public override void OnMouseDown(RenderHost host, Point ptMouse, double width, double height)
        {
            // All three tracking points start at the press, so the first move's pan step and zoom
            // are measured from here.
            mPtStart = ptMouse;
            mPtPrevious = ptMouse;
            mPtThis = ptMouse;

            MoveHandleActive = false;
            ScaleHandleActive = false;
            

            if (focusIndex >= 0)
            {
                // Handle hit tests only run while a tile has focus, and they use the icon
                // rectangles set by PositionHandles. If the two rectangles overlap, the move
                // handle wins.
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

            // A press away from the handles always drops the current selection. A press in a gap
            // between tiles leaves nothing selected.
            if (!MoveHandleActive && !ScaleHandleActive)
            {
                ClearSelection();
                int nSelected = HitTestTile(ptMouse, width, height);
                if (nSelected >= 0)
                {
                    // Called while focusIndex is still cleared, before the new index is stored.
                    OnSelectionChanging();
                    focusIndex = nSelected;
                    // Places the handle icons for the new focus, so that the next press can hit
                    // them.
                    PositionHandles(width, height);
                    host.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }

            // The scale at mouse-down is kept so zooming during OnMouseMove is measured from it.
            if (focusIndex >= 0)
            {
                TileBase item = (TileBase)cells[focusIndex];
                if (item.state != null)
                {
                    currentScaleFactor = item.state.Scale;
                }
            }
        }
        public override void OnMouseMove(RenderHost host, Point ptMouse, double width, double height)
        {
            // DragState is set by any move, and Render reads it to draw either the ghost or a
            // single handle.
            DragState = true;
            mPtPrevious = mPtThis;
            mPtThis = ptMouse;
            if (focusIndex >= 0)
            {
                double dPadding = ComputePadding(width, height);
                RoundedPolygon item = (RoundedPolygon)cells[focusIndex];
                // The tile's inner size in pixels, after padding on both sides. The frame is
                // fitted and clamped against this size.
                double dTileWidth = item.GetBounds().Width * width - 2 * dPadding;
                double dTileHeight = item.GetBounds().Height * height - 2 * dPadding;
                if (MoveHandleActive || ScaleHandleActive)
                {
                    // Pan uses the step since the previous OnMouseMove call, not since the press, so each
                    // call moves the frame only by the latest increment.
                    double dMoveX = mPtThis.X - mPtPrevious.X;
                    double dMoveY = mPtThis.Y - mPtPrevious.Y;
                    ImageFrame frame = item.state;
                    BitmapImage image = cachedImages[item.id];
                    // A tile with no frame yet gets one fitted to its inner size, and the zoom
                    // baseline is reset to that fit.
                    if (frame == null)
                    {
                        frame = ImageFrame.CreateFitted(image, dTileWidth, dTileHeight);
                        currentScaleFactor = frame.Scale;
                    }
                    // When FitInside returns true, the frame's scale is copied into the zoom
                    // baseline.
                    if (frame.FitInside(image, dTileWidth, dTileHeight))
                    {
                        currentScaleFactor = frame.Scale;
                    }
                    if (MoveHandleActive)
                    {
                        frame.MoveBy(image, dTileWidth, dTileHeight, dMoveX, dMoveY);
                    }
                    else if (ScaleHandleActive)
                    {
                        Rect rectTile = item.GetInsetBounds(dPadding, width, height);
                        Point ptCenter = new Point(rectTile.X + rectTile.Width / 2.0, rectTile.Y + rectTile.Height / 2.0);
                        // Zoom compares distances from the tile centre: scale = baseline * start
                        // distance / current distance. With a baseline of 0.8, a press 100 px from
                        // the centre and a cursor now 200 px away, the scale is 0.4. Moving away
                        // from the centre lowers the scale, and the result is capped at 1.
                        double dFirstDistance = RandomHelper.Distance(ptCenter, mPtStart);
                        double dCurDistance = RandomHelper.Distance(ptCenter, mPtThis);
                        double dScale = currentScaleFactor * (dFirstDistance / dCurDistance);
                        if (dScale > 1)
                        {
                            dScale = 1;
                        }
                        frame.Scale = dScale;
                    }
                    // The frame is fitted again after the pan or zoom, and the baseline is
                    // refreshed whenever FitInside returns true.
                    if (frame.FitInside(image, dTileWidth, dTileHeight))
                    {
                        currentScaleFactor = frame.Scale;
                    }
                    ((TileBase)cells[focusIndex]).state = frame;
                }
            }
        }

        /// <summary>
        /// A drop on a different tile swaps the two tiles' images and frames, and focus moves with
        /// the dragged image. A drop on the same tile or in a gap changes nothing but the handle
        /// positions.
        /// </summary>
        public override void OnMouseUp(RenderHost host, Point ptMouse, double width, double height)
        {
            DragState = false;
            mPtPrevious = mPtThis;
            mPtThis = ptMouse;
            if (focusIndex >= 0)
            {
                host.Cursor = System.Windows.Input.Cursors.Arrow;
                if (!MoveHandleActive && !ScaleHandleActive)
                {
                    int nSelected = HitTestTile(ptMouse, width, height);
                    if (nSelected >= 0 && focusIndex != nSelected)
                    {
                        RoundedPolygon draggedItem = (RoundedPolygon)cells[focusIndex];
                        RoundedPolygon targetItem = (RoundedPolygon)cells[nSelected];

                        String strItemForSwap = draggedItem.id;
                        ImageFrame frameForSwap = draggedItem.state;
                        draggedItem.id = targetItem.id;
                        draggedItem.state = targetItem.state;

                        targetItem.id = strItemForSwap;
                        targetItem.state = frameForSwap;
                        focusIndex = nSelected;
                    }
                }

                // Handles are placed again, because focus may have moved to the drop target.
                PositionHandles(width, height);
            }

            // Clearing both flags ends the handle drag, so the next move with no new press pans or
            // zooms nothing.
            MoveHandleActive = false;
            ScaleHandleActive = false;
        }
        #endregion

    }

    /// <summary>
    /// Orders tiles from the largest to the smallest GetAspectRatio, through the non-generic
    /// interface that ArrayList.Sort uses. Equal ratios compare as 0, and ArrayList.Sort is not
    /// stable, so the order among equal tiles is not fixed.
    /// </summary>
    public class ItemOrderComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            if (((RoundedPolygon)x).GetAspectRatio() > ((RoundedPolygon)y).GetAspectRatio())
            {
                return -1;
            }
            else if (((RoundedPolygon)x).GetAspectRatio() < ((RoundedPolygon)y).GetAspectRatio())
            {
                return 1;
            }
            return 0;
        }
    }
}
