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
    class CurveEditor : BoardBase
    {
        public bool IsDraggingStart;
        public bool IsDraggingEnd;

        #region Construct

        public CurveEditor()
        {
            AssignMethod = StringTable.Get(1477);
            CutOffDarkBackground = 0.06d;


            IsDraggingStart = false;
            IsDraggingEnd = false;
        }

        #endregion

        #region 텍스쳐 선택

        /// <summary>
        /// Returns -1 on an empty list. On ties the earliest tile wins, because only a strictly
        /// greater value replaces the maximum.
        /// </summary>
        public virtual int FindHighestIndex()
        {
            if (m_listTextures.Count <= 0)
                return -1;

            int index = 0;
            RoundedPolygon textureItem = (RoundedPolygon)m_listTextures[0];
            double dMaxSimilarity = textureItem.GetAngleExtremes(RangeEnd, RangeStart)["WF_result"];
            for (int i = 1; i < m_listTextures.Count; i++)
            {
                textureItem = (RoundedPolygon)m_listTextures[i];
                double dSimilarity = textureItem.GetAngleExtremes(RangeEnd, RangeStart)["WF_result"];
                if(dSimilarity > dMaxSimilarity)
                {
                    dMaxSimilarity = dSimilarity;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Assumes the tile has at least four points and uses the first four as a quad. Shrinks the
        /// tile at index in place to one half and returns the other half's points, so the caller
        /// must add them as a new tile.
        /// </summary>
        public ArrayList SplitSegment(int index)
        {
            RoundedPolygon textureItem = (RoundedPolygon)m_listTextures[index];
            // Split fraction along each cut edge: a remainder r in 0..16 gives 0.42 + r/100, so
            // 0.42 to 0.58. For example, r = 8 cuts at 0.50.
            double dRandom1 = 0.42 + (RandomHelper.GetNaturalRandom() % 17) / 100.0;
            double dRandom2 = 0.42 + (RandomHelper.GetNaturalRandom() % 17) / 100.0;
            int nSubdivide = (int)textureItem.GetAngleExtremes(RangeEnd, RangeStart)["nSubdivide"];

            ArrayList listPointOfTextureItem = textureItem.points;
            Point pt1 = (Point)listPointOfTextureItem[0];
            Point pt2 = (Point)listPointOfTextureItem[1];
            Point pt3 = (Point)listPointOfTextureItem[2];
            Point pt4 = (Point)listPointOfTextureItem[3];

            Point ptMiddle1, ptMiddle2;
            // Even nSubdivide cuts edges pt1-pt2 and pt3-pt4. Odd cuts edges pt2-pt3 and pt4-pt1.
            // Both halves keep the same point order as the source quad.
            if (nSubdivide % 2 == 0)
            {
                ptMiddle1 = new Point(pt1.X * dRandom1 + pt2.X * (1 - dRandom1), pt1.Y * dRandom1 + pt2.Y * (1 - dRandom1));
                ptMiddle2 = new Point(pt3.X * dRandom2 + pt4.X * (1 - dRandom2), pt3.Y * dRandom2 + pt4.Y * (1 - dRandom2));
                ArrayList aListTemp1 = new ArrayList();
                aListTemp1.Add((Point)pt1);
                aListTemp1.Add((Point)ptMiddle1);
                aListTemp1.Add((Point)ptMiddle2);
                aListTemp1.Add((Point)pt4);
                textureItem.points = aListTemp1;

                ArrayList aListTemp2 = new ArrayList();
                aListTemp2.Add((Point)ptMiddle1);
                aListTemp2.Add((Point)pt2);
                aListTemp2.Add((Point)pt3);
                aListTemp2.Add((Point)ptMiddle2);
                return aListTemp2;
            }
            else
            {
                Point ptMiddle3 = new Point(pt2.X * dRandom1 + pt3.X * (1 - dRandom1), pt2.Y * dRandom1 + pt3.Y * (1 - dRandom1));
                Point ptMiddle4 = new Point(pt4.X * dRandom2 + pt1.X * (1 - dRandom2), pt4.Y * dRandom2 + pt1.Y * (1 - dRandom2));

                ArrayList aListTemp1 = new ArrayList();
                aListTemp1.Add((Point)pt1);
                aListTemp1.Add((Point)pt2);
                aListTemp1.Add((Point)ptMiddle3);
                aListTemp1.Add((Point)ptMiddle4);
                textureItem.points = aListTemp1;
                ArrayList aListTemp2 = new ArrayList();
                aListTemp2.Add((Point)pt3);
                aListTemp2.Add((Point)pt4);
                aListTemp2.Add((Point)ptMiddle4);
                aListTemp2.Add((Point)ptMiddle3);
                return aListTemp2;
            }
        }

        #endregion

        #region 가장 가까운 텍스쳐 선택 영역 찾기
        public double MinimumValue(double width, double height)
        {
            // Returns 0 when there are no tiles, which makes both the hit tolerance and the
            // spacing 0.
            if (m_listTextures.Count <= 0)
                return 0;

            RoundedPolygon textureItem = (RoundedPolygon)m_listTextures[0];
            double dMinDis = (double)textureItem.GetAngleExtremes(width, height)["Distance"];
            foreach (RoundedPolygon item in m_listTextures)
            {
                double dDis = (double)item.GetAngleExtremes(width, height)["Distance"];
                if(dDis<dMinDis)
                {
                    dMinDis = dDis;
                }                
            }
            return dMinDis;
        }

        public double HitTolerance(double width, double height)
        {
            // For example, a minimum distance of 100 and CutOffDarkBackground 0.06 give 100 * 0.7
            // * 0.06 = 4.2.
            return MinimumValue(width, height) * 0.7 * CutOffDarkBackground;
        }

        public double ScaledMinimum(double width, double height)
        {
            return MinimumValue(width, height) * TextureInterval;
        }

        public int HitTestItem(Point ptMouse, double width, double height)
        {
            double dDistanceEpsilon = HitTolerance(width, height);
            for (int i = 0; i < m_listTextures.Count; i++)
            {
                RoundedPolygon textureItem = (RoundedPolygon)m_listTextures[i];
                // The last argument is 0 here, while drawing passes the scaled interval. On
                // overlap, the first tile in list order wins.
                System.Windows.Media.Geometry geoTexture = textureItem.BuildRoundedGeometry(width, height, dDistanceEpsilon, 0);
                if (geoTexture.FillContains(ptMouse))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region 컨트롤 호출위치 재설정
        public void PositionHandles(double width, double height)
        {
            if(m_nCurrentSelectedItemIIndex<0)
                return;

            RoundedPolygon textureItem = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
            Rect rect = textureItem.GetBounds();

            // Bounds are in unit coordinates, so they are scaled by the render size to get pixels.
            Point ptPos = new Point((rect.X + rect.Width / 2.0) * width, (rect.Y + rect.Height / 2.0) * height);
            // Icons go 80 and 120 px right of the tile centre unless the centre is within 160 px
            // of the right edge; then they mirror to the left. At width 1000, a centre at x 900
            // puts them on the left.
            if (ptPos.X < (width-160))
            {
                m_MoveIconPos = new Point(ptPos.X + 80, ptPos.Y - m_imgMoveIcon.Height / 2.0);
                m_ScaleIconPos = new Point(ptPos.X + 120, ptPos.Y  - m_imgScaleIcon.Height / 2.0);
            }
            else
            {
                m_MoveIconPos = new Point(ptPos.X - 80, ptPos.Y - m_imgMoveIcon.Height / 2.0);
                m_ScaleIconPos = new Point(ptPos.X - 120, ptPos.Y  - m_imgScaleIcon.Height / 2.0);
            }
        }

        public void RenumberItems()
        {
            if (m_listTextures.Count <= 0)
                return;

            ItemOrderComparer csTextureItemA = new ItemOrderComparer();
            m_listTextures.Sort(csTextureItemA);

            // Tiles are sorted by aspect ratio, widest first, and image names are sorted with the
            // image-size comparer. They are then paired by position, so each shape gets the image
            // at the same rank. Old framing belongs to the old image, so it is cleared.
            ArrayList listTemp = new ArrayList();
            foreach (RoundedPolygon CurItem in m_listTextures)
            {
                listTemp.Add(CurItem.ImageName);
            }
            ImageAspectComparer csRenderImage = new ImageAspectComparer();
            csRenderImage.ImageSizes = m_dicRenderImages;
            listTemp.Sort(csRenderImage);

            for (int i = 0; i < m_listTextures.Count; i++)
            {
                RoundedPolygon CurItem = (RoundedPolygon)m_listTextures[i];
                CurItem.ImageName = (string)listTemp[i];
                CurItem.RenderResult = null;
            }
        }
        #endregion
        #region Base Class Virtual Functions
        public override Dictionary<Object, Object> ExportState(Dictionary<Object, Object> daArray)
        {
            Dictionary<Object, Object> daArrayResult = base.ExportState(daArray);
            return daArray;
        }
        public override void ImportState(Dictionary<Object, Object> daArray)
        {
            base.ImportState(daArray);
        }
        public override TileBase CreateItem()
        {
            return new RoundedPolygon();
        }

        public override void LoadItems(ArrayList listAddImages, Dictionary<string, BitmapImage> dicBitmap)
        {
            SetFirstClick();

            // 파라미터가 null 인지 여부 검사 & 추가할 아이템이 하나도 없는지 검사.
            if (listAddImages == null || listAddImages.Count == 0)
                return;

            bool bIsFirstGenerate = false;
            if (m_listTextures.Count <= 0)
            {
                bIsFirstGenerate = true;
            }
            // Each new image splits the current highest-scoring tile, and the new half is added
            // before the next pick so it can be split again. The first image on an empty board
            // gets the unit square.
            foreach (String strImg in listAddImages)
            {
                int nist = FindHighestIndex();
                RoundedPolygon item = null;
                if (nist<0 )
                {
                    //데이터가 없을 경우 기본적으로 네모만 쌓임
                    ArrayList Temp = new ArrayList();
                    Temp.Add(new Point(0.0, 0.0));
                    Temp.Add(new Point(1.0, 0.0));
                    Temp.Add(new Point(1.0, 1.0));
                    Temp.Add(new Point(0.0, 1.0));
                    item = new RoundedPolygon(strImg, Temp);
                }
                else
                {
                    ArrayList listTempPoint = SplitSegment(nist);
                    item = new RoundedPolygon(strImg, listTempPoint);
                }
                m_listTextures.Add(item);
            }
            foreach (String ImgItem in listAddImages)
            {
                m_listUseTextures.Add(ImgItem);
                // Every name in listAddImages must be a key in dicBitmap, or the indexer throws.
                m_dicRenderImages[ImgItem] = dicBitmap[ImgItem];
            }
            // Tiles are only re-paired with images on the first load. Later loads leave existing
            // assignments alone.
            if (bIsFirstGenerate)
            {
                RenumberItems();
            }
        }

        public override void RemoveItems(ArrayList listRemoveIndexes)
        {
            SetFirstClick();

            if (listRemoveIndexes == null || listRemoveIndexes.Count == 0 || m_listUseTextures == null || m_listUseTextures.Count <= 0)
                return;

            // After sorting, checking the first and last index bounds the whole list from above.
            listRemoveIndexes.Sort();
            if ((int)listRemoveIndexes[0] >= m_listUseTextures.Count)
                return;
            if ((int)listRemoveIndexes[listRemoveIndexes.Count - 1] >= m_listUseTextures.Count)
                return;

            // Names are collected before anything is removed, because the indexes refer to
            // positions in m_listUseTextures as it is now.
            ArrayList listRemoveImages = new ArrayList();
            foreach (int nIndex in listRemoveIndexes)
            {
                listRemoveImages.Add(m_listUseTextures[nIndex]);
            }

            ArrayList listRemainImages = new ArrayList();
            foreach (String strImg in m_listUseTextures)
            {
                if (!listRemoveImages.Contains(strImg))
                {
                    listRemainImages.Add(strImg);
                }
            }

            // When every image is removed, no image is left to reassign, so all tiles are dropped.
            if (listRemainImages.Count <= 0)
            {
                m_listTextures.Clear();
            }
            else
            {
                // Tiles that showed a removed image take the remaining images in turn from a
                // random start, so the tile count stays the same. For example, with 3 remaining
                // and a start of 2, they get images 2, 0, 1, 2 and so on.
                int nNext = RandomHelper.GetNaturalRandom() % listRemainImages.Count;
                for (int i = 0; i < m_listTextures.Count; i++)
                {
                    RoundedPolygon item = (RoundedPolygon)m_listTextures[i];
                    if (listRemoveImages.Contains(item.ImageName))
                    {
                        item.ImageName = (string)listRemainImages[nNext % listRemainImages.Count];
                        item.RenderResult = null;
                        nNext++;
                    }
                }
            }

            foreach (String strImg in listRemoveImages)
            {
                m_listUseTextures.Remove(strImg);
                m_dicRenderImages.Remove(strImg);
            }
        }

        public override void RenderItems(ContainerVisual channel, double width, double height, bool bExportMode)
        {
            if (m_listTextures.Count <= 0)
                return;
            ContainerVisual columnChildVisual = new ContainerVisual();

            if (Shadows)
            {
                DropShadowEffect effShadowEffect = new DropShadowEffect();
                // Shadow sizes scale with the render width against a 2400 px base, so the shadow
                // keeps its share of the page on screen and in export. At width 1200, ShadowSpread
                // 1 gives a blur of 15.
                effShadowEffect.BlurRadius = ShadowSpread * 30 * (width / 2400);
                effShadowEffect.Opacity = 0.7;
                double dShadowXOffset = (ShadowXOffset) * (width / 2400) * 30;
                double dShadowYOffset = (ShadowYOffset) * (width / 2400) * 30;
                // Converts the x/y offsets to the angle in degrees and length that
                // DropShadowEffect uses. Offsets of 30 and 30 give 45 degrees and a depth of about
                // 42.4.
                effShadowEffect.Direction = System.Math.Atan2(dShadowYOffset, dShadowXOffset) * (180 / System.Math.PI);
                effShadowEffect.ShadowDepth = System.Math.Sqrt(dShadowXOffset * dShadowXOffset + dShadowYOffset * dShadowYOffset);
                if (bExportMode)
                {
                    effShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
                }
                else
                {
                    effShadowEffect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
                }
                columnChildVisual.Effect = effShadowEffect;
            }
            double dTextureInterval = ScaledMinimum(width, height);
            double dDistanceEpsilon = HitTolerance(width, height);
            double dOpacity = 1;

            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                // While the move or scale icon is dragged, the selected photo is drawn first,
                // unclipped and at full strength, so it sits below every tile. The other tiles
                // then drop to 0.2 opacity and its own slot is left empty, so the whole image
                // shows through while it is panned or zoomed. Export ignores all of this.
                if (IsDraggingStart || IsDraggingEnd)
                {
                    if (!bExportMode)
                    {
                        RoundedPolygon item = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
                        Rect rectTile = item.GetInsetBounds(dDistanceEpsilon, width, height);
                        DrawRenderedTile(columnChildVisual, GetTextureRenderItem(item.ImageName, bExportMode, -1), rectTile, item.RenderResult, 1.0);
                        dOpacity = 0.2;
                    }
                }
            }

            Rect rectFirstHandle;
            rectFirstHandle = new Rect();

            for (int i = 0; i < m_listTextures.Count; i++)
            {
                RoundedPolygon item = (RoundedPolygon)m_listTextures[i];
                Geometry geoWorkingTile = item.BuildRoundedGeometry(width, height, dDistanceEpsilon, dTextureInterval);
                
                DrawingVisual tileVisual = new DrawingVisual();
                tileVisual.Clip = geoWorkingTile;
                Rect rectTile = item.GetInsetBounds(dDistanceEpsilon, width, height);
                if (m_nCurrentSelectedItemIIndex != i || (!IsDraggingStart && !IsDraggingEnd) || bExportMode)
                {
                    DrawTile(tileVisual, item.ImageName, bExportMode, false, rectTile, item.RenderResult, dOpacity);
                }
                columnChildVisual.Children.Add(tileVisual);
                if (!bExportMode && m_nCurrentSelectedItemIIndex == i)
                {
                    rectFirstHandle = rectTile;

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // A wide white stroke under a narrow blue one keeps the outline visible on
                        // both dark and light photos.
                        drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255)), 2.5), geoWorkingTile);
                        drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255)), 1.5), geoWorkingTile);
                    }
                    columnChildVisual.Children.Add(drawingVisual);
                }
            }
            channel.Children.Add(columnChildVisual);

            if (m_nCurrentSelectedItemIIndex >= 0 && !bExportMode)
            {
                RoundedPolygon item = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
                // A plain tile drag draws a 0.7-opacity copy offset by the total mouse movement.
                // It returns early so the icons are hidden while a tile is carried.
                if (m_bDraged && !IsDraggingStart && !IsDraggingEnd)
                {
                    Rect rectDragTile = new Rect(rectFirstHandle.X + (m_ptCurMouseDownPoint.X - m_ptFirstMouseDownPoint.X), rectFirstHandle.Y + (m_ptCurMouseDownPoint.Y - m_ptFirstMouseDownPoint.Y), rectFirstHandle.Width, rectFirstHandle.Height);
                    DrawTile(channel, item.ImageName, bExportMode, false, rectDragTile, item.RenderResult, 0.7);
                    return;
                }
                if (!m_bDraged || IsDraggingStart)
                {
                    Point ptMoveIconPos = m_MoveIconPos;
                    if (m_bDraged && IsDraggingStart)
                    {
                        ptMoveIconPos.X = ptMoveIconPos.X + (m_ptCurMouseDownPoint.X - m_ptFirstMouseDownPoint.X);
                        ptMoveIconPos.Y = ptMoveIconPos.Y + (m_ptCurMouseDownPoint.Y - m_ptFirstMouseDownPoint.Y);
                    }
                    DrawingVisual magicVisual1 = new DrawingVisual();
                    using (DrawingContext drawingContext1 = magicVisual1.RenderOpen())
                    {
                        drawingContext1.DrawImage(m_imgMoveIcon, new Rect(ptMoveIconPos.X, ptMoveIconPos.Y, m_imgMoveIcon.Width, m_imgMoveIcon.Height));
                    }
                    channel.Children.Add(magicVisual1);
                }
                if (!m_bDraged || IsDraggingEnd)
                {
                    Point ptScaleIconPos = m_ScaleIconPos;
                    if (m_bDraged && IsDraggingEnd)
                    {
                        ptScaleIconPos.X = ptScaleIconPos.X + (m_ptCurMouseDownPoint.X - m_ptFirstMouseDownPoint.X);
                        ptScaleIconPos.Y = ptScaleIconPos.Y + (m_ptCurMouseDownPoint.Y - m_ptFirstMouseDownPoint.Y);
                    }
                    DrawingVisual magicVisual2 = new DrawingVisual();
                    using (DrawingContext drawingContext2 = magicVisual2.RenderOpen())
                    {
                        drawingContext2.DrawImage(m_imgScaleIcon, new Rect(ptScaleIconPos.X, ptScaleIconPos.Y, m_imgScaleIcon.Width, m_imgScaleIcon.Height));
                    }
                    channel.Children.Add(magicVisual2);
                }
            }
        }
        public override void RebuildItems()
        {
            SetFirstClick();
            if (m_listTextures.Count <= 0)
                return;

            // The list is cleared first, so the first shuffled image always starts from the unit
            // square.
            m_listTextures.Clear();

            ArrayList listChangedImages = GetShuffledTextures();

            foreach (String strImg in listChangedImages)
            {
                int nist = FindHighestIndex();
                RoundedPolygon item = null;
                if (nist < 0)
                {
                    //데이터가 없을 경우 기본적으로 네모만 쌓임
                    ArrayList Temp = new ArrayList();
                    Temp.Add(new Point(0.0, 0.0));
                    Temp.Add(new Point(1.0, 0.0));
                    Temp.Add(new Point(1.0, 1.0));
                    Temp.Add(new Point(0.0, 1.0));
                    item = new RoundedPolygon(strImg, Temp);
                }
                else
                {
                    ArrayList listTempPoint = SplitSegment(nist);
                    item = new RoundedPolygon(strImg, listTempPoint);
                }
                m_listTextures.Add(item);
            }
            RenumberItems();
        }
        public override void DeleteSelected()
        {
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                RoundedPolygon item = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
                int nSelectAImageName = m_listUseTextures.IndexOf(item.ImageName);
                ArrayList listTemp = new ArrayList();
                listTemp.Add(nSelectAImageName);
                RemoveItems(listTemp);
                ClearSelection();
                // Rebuilding re-lays out the board so the tile count matches the images that are
                // left.
                RebuildItems();
            }
        }

        public override void EditSelected()
        {
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                String strImageName = ((RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex]).ImageName;
                EditImage(strImageName);
            }
        }

        public override void FlipRange(int nDirection)
        {
            SetFirstClick();

            // Direction 0 makes RangeStart <= RangeEnd, and direction 1 makes RangeStart >=
            // RangeEnd. The layout is only rebuilt when a swap actually happens.
            if (nDirection == 0)
            {
                if (RangeStart > RangeEnd)
                {
                    int nTemp = RangeStart;
                    RangeStart = RangeEnd;
                    RangeEnd = nTemp;
                    RebuildItems();
                    return;
                }
            }
            else if (nDirection == 1 && RangeStart < RangeEnd)
            {
                int nTemp = RangeStart;
                RangeStart = RangeEnd;
                RangeEnd = nTemp;
                RebuildItems();
            }
        }
        #endregion
        #region GUI Mouse Event
        public override void BeginDrag(RenderHost gridTotalPalette, Point ptMouse, double width, double height)
        {
            m_ptFirstMouseDownPoint = ptMouse;
            m_ptLastMouseDownPoint = ptMouse;
            m_ptCurMouseDownPoint = ptMouse;

            IsDraggingStart = false;
            IsDraggingEnd = false;
            

            // A press on the move or scale icon takes priority over picking a tile, and the icons
            // are only live while a tile is selected.
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                if (new Rect(m_MoveIconPos.X, m_MoveIconPos.Y, m_imgMoveIcon.Width, m_imgMoveIcon.Height).Contains(m_ptFirstMouseDownPoint))
                {
                    IsDraggingStart = true;
                    IsDraggingEnd = false;
                    gridTotalPalette.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else if (new Rect(m_ScaleIconPos.X, m_ScaleIconPos.Y, m_imgScaleIcon.Width, m_imgScaleIcon.Height).Contains(m_ptFirstMouseDownPoint))
                {
                    IsDraggingStart = false;
                    IsDraggingEnd = true;
                    gridTotalPalette.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }

            if (!IsDraggingStart && !IsDraggingEnd)
            {
                ClearSelection();
                int nSelected = HitTestItem(ptMouse, width, height);
                if (nSelected >= 0)
                {
                    PrepareSelection();
                    m_nCurrentSelectedItemIIndex = nSelected;
                    PositionHandles(width, height);
                    gridTotalPalette.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }

            // The scale at mouse-down is kept so zooming during Drag is measured from it.
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                TileBase item = (TileBase)m_listTextures[m_nCurrentSelectedItemIIndex];
                if (item.RenderResult != null)
                {
                    m_dKeepScale = item.RenderResult.Scale;
                }
            }
        }
        public override void Drag(RenderHost gridTotalPalette, Point ptMouse, double width, double height)
        {
            m_bDraged = true;
            m_ptLastMouseDownPoint = m_ptCurMouseDownPoint;
            m_ptCurMouseDownPoint = ptMouse;
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                double dDistanceEpsilon = HitTolerance(width, height);
                RoundedPolygon item = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
                double dTileWidth = item.GetBounds().Width * width - 2 * dDistanceEpsilon;
                double dTileHeight = item.GetBounds().Height * height - 2 * dDistanceEpsilon;
                if (IsDraggingStart || IsDraggingEnd)
                {
                    // Pan uses the step since the previous Drag call, not since the press, so each
                    // call moves the frame only by the latest increment.
                    double dMoveX = m_ptCurMouseDownPoint.X - m_ptLastMouseDownPoint.X;
                    double dMoveY = m_ptCurMouseDownPoint.Y - m_ptLastMouseDownPoint.Y;
                    ImageFrame frame = item.RenderResult;
                    BitmapImage image = m_dicRenderImages[item.ImageName];
                    // A tile that has never been framed gets a fitted frame here. The kept scale
                    // starts from it so the first zoom step has a base.
                    if (frame == null)
                    {
                        frame = ImageFrame.CreateFitted(image, dTileWidth, dTileHeight);
                        m_dKeepScale = frame.Scale;
                    }
                    // When FitInside reports true, the kept scale follows the frame's scale so the
                    // next zoom step starts from the corrected value.
                    if (frame.FitInside(image, dTileWidth, dTileHeight))
                    {
                        m_dKeepScale = frame.Scale;
                    }
                    if (IsDraggingStart)
                    {
                        frame.MoveBy(image, dTileWidth, dTileHeight, dMoveX, dMoveY);
                    }
                    else if (IsDraggingEnd)
                    {
                        Rect rectTile = item.GetInsetBounds(dDistanceEpsilon, width, height);
                        Point ptCenter = new Point(rectTile.X + rectTile.Width / 2.0, rectTile.Y + rectTile.Height / 2.0);
                        double dFirstDistance = RandomHelper.Distance(ptCenter, m_ptFirstMouseDownPoint);
                        double dCurDistance = RandomHelper.Distance(ptCenter, m_ptCurMouseDownPoint);
                        // Zoom is a ratio of distances from the tile centre, taken from the press
                        // point and the current point. It is relative to the scale kept at
                        // mouse-down. For example, kept 0.8, first 100, current 200 gives 0.4.
                        // Dragging away from the centre lowers Scale, and results above 1 are
                        // capped at 1.
                        double dScale = m_dKeepScale * (dFirstDistance / dCurDistance);
                        if (dScale > 1)
                        {
                            dScale = 1;
                        }
                        frame.Scale = dScale;
                    }
                    if (frame.FitInside(image, dTileWidth, dTileHeight))
                    {
                        m_dKeepScale = frame.Scale;
                    }
                    ((TileBase)m_listTextures[m_nCurrentSelectedItemIIndex]).RenderResult = frame;
                }
            }
        }

        public override void EndDrag(RenderHost gridTotalPalette, Point ptMouse, double width, double height)
        {
            m_bDraged = false;
            m_ptLastMouseDownPoint = m_ptCurMouseDownPoint;
            m_ptCurMouseDownPoint = ptMouse;
            if (m_nCurrentSelectedItemIIndex >= 0)
            {
                gridTotalPalette.Cursor = System.Windows.Input.Cursors.Arrow;
                if (!IsDraggingStart && !IsDraggingEnd)
                {
                    int nSelected = HitTestItem(ptMouse, width, height);
                    // Dropping on another tile swaps both the image and its framing, and the
                    // selection follows the dragged image to its new tile.
                    if (nSelected >= 0 && m_nCurrentSelectedItemIIndex != nSelected)
                    {
                        RoundedPolygon operatedSelectedItem = (RoundedPolygon)m_listTextures[m_nCurrentSelectedItemIIndex];
                        RoundedPolygon selectedItem = (RoundedPolygon)m_listTextures[nSelected];

                        String strItemForSwap = operatedSelectedItem.ImageName;
                        ImageFrame frameForSwap = operatedSelectedItem.RenderResult;
                        operatedSelectedItem.ImageName = selectedItem.ImageName;
                        operatedSelectedItem.RenderResult = selectedItem.RenderResult;

                        selectedItem.ImageName = strItemForSwap;
                        selectedItem.RenderResult = frameForSwap;
                        m_nCurrentSelectedItemIIndex = nSelected;
                    }
                }

                PositionHandles(width, height);
            }

            // Icon-drag state is reset even when nothing is selected, so the next press starts
            // clean.
            IsDraggingStart = false;
            IsDraggingEnd = false;
        }
        #endregion

    }

    public class ItemOrderComparer : IComparer
    {
        /// <summary>
        /// Orders by aspect ratio, largest first. Equal ratios compare as 0, and ArrayList.Sort
        /// does not keep their original order.
        /// </summary>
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
