/*
 * Lays out a set of images as tiles on a grid of hexagonal cells, draws them, and lets the pointer
 * select, swap, move and rescale them. Cells are addressed by a pair of coordinates whose parities
 * must match, Columns and Rows bound the grid, and the cell edge length is derived from them and
 * the output size. Adding images, Relayout and RebuildLayout first grow the grid with GrowGrid
 * until CountCapacity covers the image count. They then place each image with PickRandomFreeCell,
 * which puts the first tile on a random cell and each later one next to a placed tile.
 * OnMouseDown, OnMouseMove and OnMouseUp share the press, previous and current pointer points,
 * focusIndex, DragState and the two handle flags, and Render reads that same state to draw the
 * selection, the handles and, during a drag, a snap layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App
{
    /// <summary>
    /// Tile.Row carries the first coordinate, which is checked against Columns, and Tile.Column
    /// carries the second, which is checked against Rows. IsTileAt, GetNeighbors and OnMouseUp all
    /// use them this way.
    /// </summary>
    internal class HexBoard : BoardBase
    {
        /// <summary>
        /// A cell (x, y) exists when 0 ≤ x &lt; Columns, 0 ≤ y &lt; Rows and x and y are both even
        /// or both odd, so a 3 x 2 grid has the cells (0,0), (2,0) and (1,1).
        /// </summary>
        public int Columns;//正六边形X方向个数
        public int Rows;//正六边形Y方向个数
        /// <summary>
        /// Set in OnMouseDown when the press lands on the move handle; OnMouseMove then pans the
        /// image. ScaleHandleActive does the same for the scale handle and scales the image. At most
        /// one is true, and OnMouseUp clears both.
        /// </summary>
        public bool MoveHandleActive;//检测是否移动了布局
        public bool ScaleHandleActive;
        public HexBoard():base()
        {
            title = "正六边形只切勿弃";

            // These are fractions of the edge length. An edge of 200 gives an inset of 12 and a
            // corner radius of 24.
            spacingRatio = 0.06;
            cornerRadiusRatio = 0.12;

            // 0 x 0 marks a grid not yet built. ComputeCellSize and CountCapacity return 0 for it,
            // and GrowGrid starts it at 2 x 2.
            Columns = 0;
            Rows = 0;

            MoveHandleActive = false;
            ScaleHandleActive = false;

            

        }
        /// <summary>
        /// Compares the export aspect ratio with 7 / (3√3) ≈ 1.347. At 1000 x 1000 the ratio is 1,
        /// so this returns true: the grid grows along Rows and the width fixes the cell size. At
        /// 1600 x 900 the ratio is 1.78, so the Columns branch is taken.
        /// </summary>
        public bool IsFlatOrientation()
        {
            double fXsizeTemp = exportWidth;
            double fYsizeTemp = exportHeight;

            return (fXsizeTemp / fYsizeTemp) < (7d / ( 3d * Math.Sqrt(3)));
        }
        /// <summary>
        /// Returns the hexagon edge length for a drawing area. In the true branch the width spans
        /// 1.5 edges per Rows step plus 0.5, so width 1000 with Rows 2 gives 1000 / 3.5 ≈ 285.7.
        /// Otherwise the height spans (1 + Columns) half-heights of √3/2 edges, so height 900 with
        /// Columns 2 gives 1800 / (√3 · 3) ≈ 346.4. The branch follows exportWidth and
        /// exportHeight, not the arguments.
        /// </summary>
        public double ComputeCellSize(double fWidth,double fHeight)
        {
            // An empty grid yields 0, and so do ComputeInset and ComputeCornerRadius.
            if(Columns == 0 || Rows == 0)
            {
                return 0;
            }

            if(IsFlatOrientation())
            {
                return (fWidth * 1d) / (1.5 * Rows + 0.5);
            }
            else
            {
                return (2 * fHeight) / (Math.Sqrt(3) * (1 + Columns));
            }
        }
        public double ComputeInset(double fWidth,double fHeight)
        {
            return ComputeCellSize(fWidth,fHeight) * spacingRatio;
        }

        public double ComputeCornerRadius(double fWidth ,double fHeight)
        {
            return ComputeCellSize(fWidth,fHeight) * cornerRadiusRatio;
        }

        /// <summary>
        /// Enlarges the grid by one step and refits the other dimension to the export size, never
        /// lowering it. In the flat case Rows grows, and Columns rises while (2 + Columns)
        /// half-heights stay below exportHeight. At 1000 x 1000 from 0 x 0 the edge is ≈285.7: the
        /// test passes at Columns 2 (≈989.7) and fails at 3 (≈1237), which leaves 3 x 2 with a
        /// capacity of 3.
        /// </summary>
        public void GrowGrid()
        {
            if(IsFlatOrientation())
            {
                if(Rows == 0)
                {
                    Rows = 2;
                    Columns = 2;
                }
                else
                {
                    Rows ++;
                }
                // The edge length is taken once, after Rows changes, because in this branch it
                // depends only on Rows and the loop changes only Columns.
                double fLength = ComputeCellSize(exportWidth,exportHeight);
                while(fLength * 0.5 *  Math.Sqrt(3) * (2 + Columns) < exportHeight)
                {
                    Columns ++ ;
                }
            }
            else
            {
                // Here Columns grows, and Rows rises while two edges plus 1.5 edges per row stay
                // below exportWidth. At 1600 x 900 from 0 x 0 the edge is ≈346.4, and Rows 2
                // already gives ≈1732, so the grid stays 2 x 2 with a capacity of 2.
                if(Columns == 0)
                {
                    Columns = 2;
                    Rows = 2;
                }
                else
                {
                    Columns ++;
                }
                double fLength = ComputeCellSize(exportWidth,exportHeight);
                while(2 * fLength +1.5 *Rows * fLength < exportWidth)
                {
                    Rows ++;
                }
            }
        }

        /// <summary>
        /// Counts the cells IsValidCell accepts. Each even second coordinate pairs with the even
        /// first coordinates below Columns, (Columns + 1) / 2 of them, and each odd one with the
        /// Columns / 2 odd ones. A 3 x 2 grid gives 2 + 1 = 3, and a 3 x 3 grid gives 2 + 1 + 2 =
        /// 5.
        /// </summary>
        public int CountCapacity()
        {
            if(Columns == 0 || Rows == 0)
            {
                return 0;
            }
            int iCount = 0;
            for(int i = 0; i < Rows; i++)
            {
  
                if(i % 2 == 0)
                {
                    iCount += (Columns + 1) / 2;

                }
                else
                {
                    iCount += (Columns) / 2;
                }
            }

            return iCount;
        }
        /// <summary>
        /// Returns a free cell for the next tile. The empty-board case divides by Columns and by
        /// Rows / 2, so both must be at least 2 when it runs; GrowGrid starts both at 2.
        /// </summary>
        public Point PickRandomFreeCell()
        {
            bool bIsEmpty = false;

            if(this.cells.Count <= 0)
            {
                bIsEmpty = true;
            }

            if(bIsEmpty)
            {
                // With no tiles, X is any column and Y a row of matching parity: (random % (Rows /
                // 2)) * 2, plus 1 when X is odd, since % and * bind left to right. With Rows 4 and
                // X 3, Y is 1 or 3. When Rows is odd, the last row is never chosen.
                int X = RandomHelper.Next() % Columns;
                int Y = 0;
                if(X % 2 == 0)
                {
                    Y = RandomHelper.Next() % (Rows /2) * 2;
                }
                else
                {
                    Y = RandomHelper.Next() % (Rows /2) *2 + 1;
                }                
   


                return new Point(X,Y);
            }

            // Otherwise the pool holds the free neighbours of every placed tile, gathered tile by
            // tile. A free cell next to two tiles appears twice and is twice as likely to be
            // drawn, and each new tile touches an existing one.
            ArrayList aVailablePositions = new ArrayList();
            foreach(Tile eHex in this.cells)
            {
                aVailablePositions.AddRange(GetNeighbors(eHex.Row ,eHex.Column));
            }



            return (Point)aVailablePositions[RandomHelper.Next() % aVailablePositions.Count];

        }

        /// <summary>
        /// Scans cells linearly, matching Row against the first coordinate and Column against the
        /// second. GetNeighbors calls this up to six times per tile, so the cost grows with the
        /// tile count.
        /// </summary>
        public bool IsTileAt(int iPositionX ,int iPositionY)
        {
            foreach(Tile eHex in this.cells)
            {
                if(eHex.Row == iPositionX)
                {
                    if(eHex.Column == iPositionY)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Performs the same coordinate test against the Points in a list; GetNeighbors uses it so
        /// each neighbour appears only once in its result.
        /// </summary>
        public bool ContainsCell(int iPositionX ,int iPositionY ,ArrayList aAdded)
        {
            foreach(Point eItem in aAdded)
            {
                if(eItem.X == iPositionX)
                {
                    if(eItem.Y == iPositionY)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Collects the free neighbours of a cell that lie inside the grid. Each of the six offsets
        /// (-1,-1), (-2,0), (-1,+1), (+1,+1), (+2,0) and (+1,-1) changes x and y by amounts of
        /// equal parity, so every candidate keeps the cell parity. A candidate is dropped if it is
        /// out of range, occupied or already listed. From (2,0) in a 3 x 2 grid, only (0,0) and
        /// (1,1) can be returned.
        /// </summary>
        public ArrayList GetNeighbors(int iPositionX , int iPositionY)
        {
            ArrayList aResult = new ArrayList();
            //六点
            //以下为1
            int iPositionXTemp = iPositionX - 1;
            int iPositionYTemp = iPositionY - 1;

 
            

            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            //以下为2
            iPositionXTemp = iPositionX - 2;
            iPositionYTemp = iPositionY ;
            
 
            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            //以下为3
            iPositionXTemp = iPositionX - 1;
            iPositionYTemp = iPositionY + 1;

            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            //以下为4
            iPositionXTemp = iPositionX + 1;
            iPositionYTemp = iPositionY + 1;

            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            //以下为5
            iPositionXTemp = iPositionX + 2;
            iPositionYTemp = iPositionY ;

 

            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            //以下为6
            iPositionXTemp = iPositionX + 1;
            iPositionYTemp = iPositionY - 1;

 

            if(IsValidCell(iPositionXTemp ,iPositionYTemp))
            {
                if(!IsTileAt(iPositionXTemp ,iPositionYTemp))
                {
                    if(!ContainsCell(iPositionXTemp,iPositionYTemp,aResult))
                        aResult.Add(new Point(iPositionXTemp , iPositionYTemp));
                }
            }

            return aResult;
        }

        /// <summary>
        /// The range test runs before the parity test. (1,1) and (2,0) are cells, while (1,0) and
        /// any negative coordinate are not.
        /// </summary>
        public bool IsValidCell(int iPositionX,int iPositionY)
        {
            if(iPositionX < 0 || iPositionX >= Columns
                || iPositionY < 0 || iPositionY >= Rows)
            {
                return false;
            }
            bool bIsXEven = (iPositionX % 2) == 0;
            bool bIsYEven = (iPositionY % 2) == 0;
            return (bIsXEven && bIsYEven)
                ||(!bIsXEven && !bIsYEven);
        }
        /// <summary>
        /// Returns the index in cells of the first tile whose outline contains the point, or
        /// -1. The outline uses a spacing of 0, unlike the clip drawn in Render.
        /// </summary>
        public int HitTestTile(Point pPoint  , double fWidth ,double fHeight)
        {
           //首先判断滑鼠所在物体
            double fTemp = ComputeInset(fWidth,fHeight);
            // Tiles are tested in list order, so where outlines overlap the earlier tile wins.
            // Each outline is built from the given width and height, so the point must use the
            // same coordinates as the rendered board.
            for(int i = 0; i < this.cells.Count;i++)
            {
                Tile eHex = (Tile)this.cells[i];

                Geometry gS = eHex.CreateRoundedShape(fTemp ,ComputeCellSize(fWidth,fHeight), 0,fWidth,fHeight,Columns ,Rows);
                if(gS.FillContains(pPoint))
                {
 
                    return i;
                }
            }

            return -1;
        }

        //开始初始化overlay的位置
        public void PositionHandles(double fWidth,double fHeight)
        {
            // Sets where the move and scale handle bitmaps sit beside the focused tile;
            // OnMouseDown hit-tests them at these points and Render draws them there. With no
            // focus, the old points stay.
            if(this.focusIndex < 0)
            {
                return;
            }
            Tile eHex = (Tile)cells[focusIndex];

            ArrayList aPositions = eHex.GetVertices(ComputeCellSize(fWidth , fHeight) ,fWidth ,fHeight,Columns ,Rows);

            Point pB = (Point)aPositions[0];
            Point pE = (Point)aPositions[3];

            // The centre is taken as the midpoint of vertices 0 and 3 of the tile's outline.
            Point pCenter = new Point((pB.X + pE.X)/2,(pB.Y +pE.Y) /2);

            // The handles' left edges sit 80 and 120 pixels right of the centre, vertically
            // centred on it. If the centre lies within 160 pixels of the right edge, they mirror
            // to the left: with width 1000 and a centre x of 900, the move handle starts at 820
            // and the scale handle at 780.
            if(pCenter.X < fWidth - 80*2)
            {
                this.moveHandlePoint = new Point (pCenter.X + 80 ,pCenter.Y - moveHandleBitmap.Height /2 );
                this.scaleHandlePoint = new Point (pCenter.X + 80 +40  ,pCenter.Y - scaleHandleBitmap.Height /2 );
            }
            else
            {
                this.moveHandlePoint = new Point (pCenter.X - 80,pCenter.Y - moveHandleBitmap.Height /2);
                this.scaleHandlePoint = new Point (pCenter.X - 80 -40,pCenter.Y - scaleHandleBitmap.Height /2);
            }
        }        
        public override Dictionary<object , object > SaveState(Dictionary<object , object> dKeyValues)
        {
            base.SaveState(dKeyValues);
            // Columns is saved under WIDTH and Rows under HEIGHT, the keys RestoreState reads.
            // Dictionary.Add throws ArgumentException if a key is already present.
            dKeyValues.Add("WIDTH",Columns);
            dKeyValues.Add("HEIGHT", Rows);
            return dKeyValues;
        }

        public override void RestoreState(Dictionary<object , object >  dTemplates)
        {
            base.RestoreState(dTemplates);
            // Each value must be a boxed long, because unboxing needs the exact type; a boxed int
            // here throws InvalidCastException before the cast to int. A missing key leaves the
            // current value in place.
            if(dTemplates.ContainsKey("WIDTH"))
               Columns = (int)((long)dTemplates["WIDTH"]);
            if(dTemplates.ContainsKey("HEIGHT"))
               Rows  = (int)((long)dTemplates["HEIGHT"]);
     


        }


        public override TileBase CreateTile()
        {
            return new Tile();
        }

        public override void AddImages(ArrayList aList ,Dictionary<string , BitmapImage> dBitMaps)
        {

            MakeValid();
            if(aList == null)
            {
                return;
            }
            if(aList.Count == 0)
            {
                return;
            }
            // With no tiles, the grid restarts from 0 x 0, so GrowGrid sizes it afresh for the
            // export area. With tiles present, the grid is kept and only grows, so their
            // coordinates stay inside it.
            if(cells.Count <= 0)
            {
                Columns = 0;
                Rows = 0;
            }
            // Capacity must cover the images already held plus the new ones. For example, 2 held
            // and 2 added need 4 cells, so a 3 x 2 grid with a capacity of 3 grows at least once
            // more.
            int iTemp = this.imageIDs.Count + aList.Count;
            while(CountCapacity() < iTemp)
            {
                GrowGrid();
            }
            // Each tile joins cells before the next pick, so IsTileAt excludes its cell and no two
            // new tiles share a cell.
            foreach(string sPath in aList)
            {
                
                Point pTemp = PickRandomFreeCell();

                Tile eHex = new Tile(sPath, (int)pTemp.X , (int)pTemp.Y);

                cells.Add(eHex);

            }
            // Every path must be a key of dBitMaps. Otherwise the indexer throws
            // KeyNotFoundException, and by then the tiles have already been added to cells.
            foreach(string sPath in aList)
            {
                imageIDs.Add(sPath);
                cachedImages[sPath] = dBitMaps[sPath];
            }



        }

        public override void RemoveImages(ArrayList aIndex)
        {
            MakeValid();

            // The indexes refer to imageIDs, not cells.
            if(aIndex == null || aIndex.Count == 0 || this.imageIDs == null || this.imageIDs.Count <= 0)
            {
                return;
            }

            // After sorting, the largest index is last. Any index at or past imageIDs.Count aborts
            // the whole call and removes nothing.
            aIndex.Sort();

            if((int)aIndex[0] >= this.imageIDs.Count)
            {
                return;
            }
            if((int)aIndex[aIndex.Count - 1] >= this.imageIDs.Count)
            {
                return;
            }

            // Paths are collected before any removal because removing from imageIDs shifts every
            // later index.
            ArrayList aTemp = new ArrayList();
            foreach(int iIndex in aIndex)
            {
                aTemp.Add(this.imageIDs[iIndex]);
            }

            foreach(string sPath in aTemp)
            {
                Tile eTemp = null;
                // Each pass removes one tile whose path is anywhere in the selection. The first
                // outer iteration therefore clears the tiles of all selected paths, and later
                // iterations find none. imageIDs.Remove drops only the first equal path.
                do
                {
                     eTemp = null;
                    foreach(Tile eHex in this.cells)
                    {
                        if(aTemp.Contains(eHex.id))
                        {
                            eTemp = eHex;
                            break;
                        }
                    }

                    if(eTemp != null)
                    {
                        this.cells.Remove(eTemp);
                    }
                }while(eTemp != null);

                this.imageIDs.Remove(sPath);
                cachedImages.Remove(sPath);


            }

        }

        public override void Render(ContainerVisual container , double actualWidth ,double actualHeight, bool isStatic)
        {

            // The board is built into a new ContainerVisual that is added to container. isStatic
            // marks a still rendering: it skips the selection outline, the handles, the snap
            // layout and the drag ghost, and it asks the shadow for quality.
            if(this.cells.Count <= 0)
            {
                return;
            }
            ContainerVisual cV = new ContainerVisual();

            if(this.hasShadow )
            {
                DropShadowEffect dse = new DropShadowEffect();
                // Shadow blur and offset scale with the output width against a 2400 pixel
                // reference. At width 1200 with shadowShiftX = shadowShiftY = 1, both offsets are
                // 15, which gives a Direction of 45 degrees and a ShadowDepth of about 21.2. The
                // effect sits on cV, so it covers the tiles as one group but not the handles or
                // the snap layout.
                dse.BlurRadius = (this.shadowBlur * 30) * (actualWidth / 2400);
                dse.Opacity = 0.7;
                double tempX = this.shadowShiftX *(actualWidth /2400) * 30;
                double tempY = this.shadowShiftY *(actualWidth /2400) * 30;
                dse.Direction = Math.Atan2(tempY , tempX) * 180d/Math.PI;
                dse.ShadowDepth = Math.Sqrt(tempX * tempX + tempY *tempY );
                if(isStatic)
                {
                    dse.RenderingBias = RenderingBias.Quality;
                }
                else
                {
                    dse.RenderingBias = RenderingBias.Performance;
                }

                cV.Effect = dse;
            }

            double fRadiusTemp = ComputeCornerRadius(actualWidth ,actualHeight);
            double fInsetTemp = ComputeInset(actualWidth , actualHeight);
            double fAlpha = 1d;
            double fEdgeLength = ComputeCellSize(actualWidth,actualHeight);

            // While a handle is pressed in an on-screen render, the focused tile's whole image is
            // drawn unclipped into its inset bounds first, beneath everything else. Every tile
            // drawn after it uses alpha 0.2, so the parts of the picture outside its cell show
            // through the faded tiles.
            if(focusIndex >= 0)
            {
                if(this.MoveHandleActive || this.ScaleHandleActive)
                {
                    if(!isStatic)
                    {

                    
                        //开始画
        
                        Tile tempHex = (Tile)cells[focusIndex];
                        Rect rTemp = tempHex.GetInsetBounds(fInsetTemp,fEdgeLength ,actualWidth , actualHeight,Columns ,Rows);
                    
                        DrawBitmap(cV ,GetBitmap(tempHex.id , isStatic , -1)  ,rTemp , tempHex.state ,1.0);
                        fAlpha = 0.2;
                    }
                }
            }
 
            Rect rSelectedHex = new Rect();
            
            for(int i = 0; i < cells.Count ;i++)
            {
                Tile tempHex = (Tile)cells[i];
                Geometry gTemp = tempHex.CreateRoundedShape(fInsetTemp ,fEdgeLength , fRadiusTemp ,actualWidth , actualHeight,Columns ,Rows);

                DrawingVisual dv = new DrawingVisual();
                dv.Clip = gTemp;
                Rect rImageTemp = tempHex.GetInsetBounds(fInsetTemp,fEdgeLength ,actualWidth , actualHeight,Columns ,Rows);

                // && binds tighter than ||. The clipped image is skipped only for the focused tile
                // while a handle is active on screen, because the unclipped copy above already
                // shows it.
                if(focusIndex != i || !MoveHandleActive && !this.ScaleHandleActive || isStatic)
                {
 
                     DrawImage(dv , tempHex.id , isStatic , false ,
                       rImageTemp, tempHex.state , fAlpha);
                }
 
               

                cV.Children.Add(dv);

                // rSelectedHex is filled only here, so the drag ghost below uses the focused
                // tile's inset bounds from this same pass.
                if(!isStatic && focusIndex ==i)
                {
                    rSelectedHex = rImageTemp;
                    DrawingVisual dv2 = new DrawingVisual();
                    using(DrawingContext dc =   dv2.RenderOpen())
                    {
                        // The white 2.5 pen drawn under the blue 1.5 pen leaves a white rim on
                        // each side of the blue line.
                        dc.DrawGeometry(null , new Pen(new SolidColorBrush(Color.FromArgb(255 ,255 ,255 , 255)),2.5) , gTemp);
                        dc.DrawGeometry(null , new Pen(new SolidColorBrush(Color.FromArgb(255 ,0 ,0 , 255)),1.5) , gTemp);
                    }
                    cV.Children.Add(dv2);
                }

            }




            container.Children.Add(cV);

            if(focusIndex >= 0 && !isStatic)
            {

                Tile tempHex = (Tile)cells[focusIndex];

                // During a drag of the tile itself, every cell of the grid is outlined, occupied
                // or not, with the IsValidCell parity rule written inline. A 0.7-alpha copy of the
                // focused image follows the pointer.
                if(DragState && !this.MoveHandleActive && !this.ScaleHandleActive )
                {
                    //画一个snap layout

                   ContainerVisual cVTemp = new ContainerVisual();

                   for(int i = 0 ; i < Columns ;i++)
                   {
                       for(int j = 0 ; j < Rows ;j++)
                       {
                            bool bIsXEven = (i % 2) == 0;
                            bool bIsYEven = (j % 2) == 0;
                            if((bIsXEven && bIsYEven)
                                ||(!bIsXEven && !bIsYEven))
                            {

                                Tile hexTemp = new Tile(null ,i ,j);
                                Geometry gSnapHex = hexTemp.CreateRoundedShape(fInsetTemp,fEdgeLength , 0 ,actualWidth ,actualHeight ,Columns,Rows);
                                DrawingVisual dvTemp = new DrawingVisual();
                                using(DrawingContext dc =   dvTemp.RenderOpen())
                                {
                                    dc.DrawGeometry(null , new Pen(new SolidColorBrush(Color.FromArgb(255 ,255 ,255 , 255)),4) , gSnapHex);
                                    dc.DrawGeometry(null , new Pen(new SolidColorBrush(Color.FromArgb(80 ,80 ,80 , 255)),2) , gSnapHex);
                                }

                                cVTemp.Children.Add(dvTemp);
                            }

                   
                       }
                 

                    }

                   container.Children.Add(cVTemp);
                   {
                        // The ghost is shifted by mPtThis − mPtStart, the total travel since the
                        // press: pressing at (100, 100) and moving to (130, 90) moves it 30 right
                        // and 10 up.
                        Rect rHex = new Rect(rSelectedHex.X + (mPtThis.X - mPtStart.X) ,
                            rSelectedHex.Y + (mPtThis.Y - mPtStart.Y) ,
                            rSelectedHex.Width , rSelectedHex.Height);
                
                        DrawImage(container , tempHex.id , isStatic , false ,
                            rHex ,tempHex.state ,0.7);
                        
                   }


                    

                }
                // The move handle is hidden during a snap layout except while it is the one being
                // dragged, when it follows the pointer. The scale handle below works the same
                // way with ScaleHandleActive.
                if(!DragState || this.MoveHandleActive)
                {
                    DrawingVisual dvTemp = new DrawingVisual();
                    Point pOverLayTemp = this.moveHandlePoint;
                    // A dragged handle is drawn offset by the total travel since the press.
                    // moveHandlePoint itself stays put until OnMouseUp calls PositionHandles.
                    if(DragState && this.MoveHandleActive)
                    {
                        pOverLayTemp.X += (mPtThis.X - mPtStart.X);
                        pOverLayTemp.Y += (mPtThis.Y - mPtStart.Y);
                    }
                    
                    using(DrawingContext dc =   dvTemp.RenderOpen())
                    {
       
                        dc.DrawImage(moveHandleBitmap ,new Rect(pOverLayTemp.X, pOverLayTemp.Y , moveHandleBitmap.Width ,moveHandleBitmap.Height));

                    }
                    container.Children.Add(dvTemp);
                }
                if(!DragState || ScaleHandleActive) 
                {
                    Point pOverLayTemp = this.scaleHandlePoint;
                    if(DragState && this.ScaleHandleActive)
                    {
                        pOverLayTemp.X += (mPtThis.X - mPtStart.X);
                        pOverLayTemp.Y += (mPtThis.Y - mPtStart.Y);
                    }                   
                    DrawingVisual dvTemp = new DrawingVisual();
                    using(DrawingContext dc =   dvTemp.RenderOpen())
                    {


                        dc.DrawImage(scaleHandleBitmap ,new Rect(pOverLayTemp.X, pOverLayTemp.Y , scaleHandleBitmap.Width ,scaleHandleBitmap.Height));

                    }
                    container.Children.Add(dvTemp);
                }
            }
        }
      
        /// <summary>
        /// Reshuffles all images over the grid and keeps each image's frame. Columns and Rows are
        /// not reset, so the grid may grow here but never shrinks; RebuildLayout does the same
        /// after resetting them.
        /// </summary>
        public override void Relayout()
        {
            this.MakeValid();
            if(this.cells.Count <= 0)
            {
                return;
            }

            // The old tiles are set aside so their state can be carried over. Clearing cells makes
            // the first pick a fresh random cell.
            ArrayList aTemp = new ArrayList();
            foreach(TileBase bTemplates in this.cells)
            {
                aTemp.Add(bTemplates);
            }
            this.cells.Clear();

            int iNeed = this.imageIDs.Count;
            while(CountCapacity() < iNeed)
            {
                GrowGrid();
            }

            ArrayList aShuffled = GetShuffledImageIDs();
            foreach(string sPath in aShuffled)
            {
                Point pTemp = PickRandomFreeCell();
                Tile hexTemp = new Tile(sPath ,(int) pTemp.X ,(int) pTemp.Y); 

                // Tiles are matched by path; if several old tiles share a path, the state of the
                // last one wins.
                foreach(Tile eItem in aTemp)
                {
                    if(eItem.id.Equals(sPath))
                    {
                        hexTemp.state = eItem.state;
                    }
                }
                cells.Add(hexTemp);
            }

     

        }

        

        public override void DeleteSelected()
        {
            if(this.focusIndex >= 0)
            {
                // RemoveImages takes indexes into imageIDs, so the selected tile's path is
                // mapped to its index there.
                int iIndex = this.imageIDs.IndexOf(((Tile)this.cells[this.focusIndex]).id);
                ArrayList aTemp = new ArrayList();
                aTemp.Add(iIndex);
                this.RemoveImages(aTemp);
                this.ClearSelection();
            }
        }

        public override void EditSelected()
        {
            if(this.focusIndex >= 0)
            {
                string sPath = ((Tile)this.cells[this.focusIndex]).id;
                this.ChoosePic(sPath);
            }
        }
        public override void ToggleOrientation(int iIndex)
        {
            this.MakeValid();
            // 0 forces width ≥ height and 1 forces height ≥ width. The layout is rebuilt only when
            // the sides are swapped, and other values change nothing after MakeValid.
            if(iIndex == 0)
            {
                if(exportHeight > exportWidth)
                {
                    int iTemp = exportHeight;
                    exportHeight = exportWidth;
                    exportWidth = iTemp ;
                    this.RebuildLayout();
                }
            }
            else if(iIndex == 1)
            {
                if(exportHeight < exportWidth)
                {
                    int iTemp = exportHeight;
                    exportHeight = exportWidth;
                    exportWidth = iTemp ;
                    this.RebuildLayout();

                }
            }
        }
        /// <summary>
        /// Every call ends in RebuildLayout, which resets the grid and reshuffles the tiles,
        /// keeping only their frames.
        /// </summary>
        public override void Resize(int iType, int iWidth , int iHeight)
        {
            base.Resize(iType ,iWidth , iHeight);
            this.RebuildLayout();

        }

        public void RebuildLayout()
        {
            // Resetting to 0 x 0 lets GrowGrid size the grid afresh for the current exportWidth and
            // exportHeight.
            Columns = 0;
            Rows = 0;
            //同样的方法，把两边的空位都随机掉
            ArrayList aTemp = new ArrayList();
            foreach(TileBase bTemplates in this.cells)
            {
                aTemp.Add(bTemplates);
            }
            this.cells.Clear();

            int iNeed = this.imageIDs.Count;
            while(CountCapacity() < iNeed)
            {
                GrowGrid();
            }

            // GetShuffledImageIDs sets the placement order. Each image still takes a random free
            // cell next to those already placed.
            ArrayList aShuffled = GetShuffledImageIDs();
            foreach(string sPath in aShuffled)
            {
                Point pTemp = PickRandomFreeCell();
                Tile hexTemp = new Tile(sPath ,(int) pTemp.X ,(int) pTemp.Y); 

                foreach(Tile eItem in aTemp)
                {
                    if(eItem.id.Equals(sPath))
                    {
                        hexTemp.state = eItem.state;
                    }
                }
                cells.Add(hexTemp);
            }
        }
        public override void OnMouseDown(RenderHost cCanvas , Point pPoint, double fWidth, double fHeight)
        {
            MoveHandleActive = false;
            ScaleHandleActive = false;
            // All three points start at the press point. mPtPrevious is the previous pointer position
            // and mPtStart the press.
            this.mPtStart = pPoint;
            this.mPtThis = pPoint;
            this.mPtPrevious = pPoint;

            if(focusIndex >= 0)
            {

                // Hit tests use handle positions from the last PositionHandles. The move
                // handle is checked first and wins where the two overlap.
                Rect rectTemp = new Rect(this.moveHandlePoint.X , this.moveHandlePoint.Y , this.moveHandleBitmap.Width , this.moveHandleBitmap.Height);
                if(rectTemp.Contains(this.mPtStart))
                {
                    MoveHandleActive = true;
                    ScaleHandleActive = false;
                    cCanvas.Cursor = Cursors.Hand;
                    
                }
                else
                {
                    rectTemp = new Rect(this.scaleHandlePoint.X , this.scaleHandlePoint.Y , this.scaleHandleBitmap.Width , this.scaleHandleBitmap.Height);
                    if(rectTemp.Contains(this.mPtStart))
                    {
                        MoveHandleActive = false;
                        ScaleHandleActive = true;
                        cCanvas.Cursor = Cursors.Hand;
                    }
                }

            }
            // A press away from both handles starts a tile interaction: the selection is cleared,
            // and the tile under the pointer, if any, becomes the focus with freshly placed
            // handles. A press on no tile sets no focus here.
            if(!MoveHandleActive && !ScaleHandleActive)
            {
                //预先把其他元素的selected 都去了
                this.ClearSelection();

                int iIndexTemp = HitTestTile(this.mPtStart ,fWidth , fHeight);
                if(iIndexTemp >= 0)
                {
                    this.OnSelectionChanging();
                    focusIndex = iIndexTemp;
                    PositionHandles(fWidth ,fHeight);
                    cCanvas.Cursor = Cursors.Hand;
                }
            }
            Tile eHex;

            if(focusIndex >= 0)
            {
                eHex = (Tile)cells[focusIndex];
                if(eHex.state != null)
                {
                    // currentScaleFactor keeps the frame's Scale at the press as the baseline for the
                    // scale drag.
                    this.currentScaleFactor = eHex.state.Scale;
                }
            }

     
        }
        public override void  OnMouseMove(RenderHost cCanvas , Point pPoint, double fWidth, double fHeight)
        {
            // Any move shows the snap layout, and OnMouseUp hides it again.
            this.DragState = true;

            this.mPtPrevious = mPtThis;
            this.mPtThis = pPoint;
            if(focusIndex >= 0)
            {
                double fInsetTemp = ComputeInset(fWidth , fHeight);
                double fEdgeLength = ComputeCellSize(fWidth, fHeight);
                Tile eHexTemp = (Tile)cells[focusIndex];
                Rect rHexTemp = eHexTemp.GetBounds(fEdgeLength , fWidth , fHeight ,Columns ,Rows);
                // The picture area is the tile's bounds less the inset on each side, so bounds 200
                // wide with an inset of 12 leave 176.
                double fWidthImageTemp =  rHexTemp.Width  - fInsetTemp * 2;
                double fHeightImageTemp = rHexTemp.Height  - fInsetTemp * 2;

                if(this.MoveHandleActive || this.ScaleHandleActive)
                {

                    //图片中距离
                    double fDistX = this.mPtThis.X - this.mPtPrevious.X;
                    double fDistY = this.mPtThis.Y - this.mPtPrevious.Y;

                    ImageFrame  frame = eHexTemp.state;
                    // The path must be a key of cachedImages, or the indexer throws
                    // KeyNotFoundException.
                    BitmapImage bTemp = this.cachedImages[eHexTemp.id] ;

                    // A tile with no frame yet gets one fitted to the picture area, and its Scale
                    // becomes the baseline for scaling. The frame is stored back on the tile at
                    // the end, which keeps a newly created one.
                    if( frame == null)
                    {
                        frame = ImageFrame.CreateFitted(bTemp ,fWidthImageTemp ,fHeightImageTemp); 
                        this.currentScaleFactor = frame.Scale;
                    }
                    // Whenever FitInside returns true, the baseline is reset to the frame's Scale,
                    // both before and after the change below, so later scale steps start from the
                    // adjusted value.
                    if(frame.FitInside(bTemp , fWidthImageTemp ,fHeightImageTemp))
                    {
                        this.currentScaleFactor = frame.Scale;
                    }
                    if(this.MoveHandleActive)
                    {
                        frame.MoveBy(bTemp , fWidthImageTemp ,fHeightImageTemp , fDistX  ,fDistY );

                    }
                    else if(this.ScaleHandleActive)
                    {
                        Rect rTemp = eHexTemp.GetInsetBounds(fInsetTemp,fEdgeLength, fWidth,  fHeight , Columns , Rows);
                        Point pCenterTemp = new Point(rTemp.X + rTemp.Width/2 ,rTemp.Y + rTemp.Height /2);
                        // Scale is measured from the press, not from the previous event: it is the
                        // baseline times the press distance over the current distance from the
                        // picture centre. A baseline of 0.8, a press 50 pixels away and the
                        // pointer now 100 away give 0.4. Moving in to 25 would give 1.6, which is
                        // capped at 1.
                        double fDistanceTemp1 = RandomHelper.Distance(pCenterTemp ,this.mPtStart);
                        double fDistanceTemp2 = RandomHelper.Distance(pCenterTemp ,this.mPtThis);

                        double fTempRatio = this.currentScaleFactor * (fDistanceTemp1 / fDistanceTemp2);
                        if(fTempRatio > 1)
                        {
                            fTempRatio = 1;
                        }
                        frame.Scale =fTempRatio;

                    }
                    if(frame.FitInside(bTemp , fWidthImageTemp ,fHeightImageTemp))
                    {
                        this.currentScaleFactor = frame.Scale;
                    }
                    ((Tile)this.cells[focusIndex]).state = frame;
                }
            }
        }

        public override void OnMouseUp(RenderHost cCanvas , Point pPoint ,double fWidth , double fHeight)
        {
            this.DragState = false;
            this.mPtPrevious = mPtThis;
            this.mPtThis = pPoint;
            if(this.focusIndex >= 0)
            {
                cCanvas.Cursor = Cursors.Arrow;
                // Without an active handle, the release decides where the focused image goes.
                // Dropping it on another tile swaps path and frame between the two tiles, leaving
                // cells and list order unchanged, and the focus follows the image. Releasing on
                // the same tile changes nothing.
                if(!ScaleHandleActive && !MoveHandleActive)
                {
                    int iTempIndex = HitTestTile(pPoint ,fWidth , fHeight);
                    if(iTempIndex >= 0 && focusIndex != iTempIndex)
                    {
                        Tile eHex = (Tile)cells[focusIndex];
                        Tile eHexTemp = (Tile)cells[iTempIndex];
                        string sTemp = eHex.id;
                        ImageFrame fC = eHex.state;
                        eHex.id = eHexTemp.id;
                        eHex.state = eHexTemp.state;                        
                        eHexTemp.id = sTemp;
                        eHexTemp.state = fC;
                        this.focusIndex = iTempIndex;

                    }
                    else if (iTempIndex < 0)
                    {
                        // Dropping on no tile moves the focused tile to a free cell whose outline
                        // contains the point, with Row taking the first coordinate and Column the
                        // second. If no free cell contains the point, the tile stays where it was.
                        double fInsetTemp = ComputeInset(fWidth , fHeight);
                        double fEdgeLength = ComputeCellSize(fWidth, fHeight);
    
                        
                        for(int i = 0 ; i < Columns ;i++)
                        {
                            for(int j = 0 ; j < Rows ;j++)
                            {
                                bool bIsXEven = (i % 2) == 0;
                                bool bIsYEven = (j % 2) == 0;
                                if((bIsXEven && bIsYEven)
                                    ||(!bIsXEven && !bIsYEven))
                                {
                                    if(!this.IsTileAt(i,j))
                                    {
                                        Tile hexTemp = new Tile(null ,i ,j);
                                        Geometry gSnapHex = hexTemp.CreateRoundedShape(fInsetTemp,fEdgeLength , 0 ,fWidth ,fHeight ,Columns,Rows);
                                        if(gSnapHex.FillContains(pPoint))
                                        {

                                            Tile eHexTemp = (Tile)this.cells[this.focusIndex];
                                            eHexTemp.Row = i;
                                            eHexTemp.Column = j;
                                        }
                                    }
                                }

                   
                            }
                 

                        }
                    }

                }
                // The handles are repositioned for the focused tile's new cell, or for its new
                // index after a swap.
                this.PositionHandles(fWidth , fHeight);
            }


            // Both handle flags are cleared on every release, whether or not a tile is focused.
            this.ScaleHandleActive = false;
            this.MoveHandleActive = false;
        }


    }
}
