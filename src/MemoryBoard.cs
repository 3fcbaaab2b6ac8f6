/*
 * MemoryBoard lays photos out as a Rows×Columns grid of equal rounded cards, kept row-major in
 * cells, with each photo's path in imageIDs and its bitmap in cachedImages under the same path.
 * AddImages grows the grid and spreads new photos over duplicate cards, while RemoveImages,
 * DeleteSelected, SetRows, SetColumns and Relayout reshape or reshuffle it. The mouse handlers
 * share focusIndex, the two handle flags and the points mPtStart, mPtPrevious and mPtThis.
 * OnMouseDown picks a handle or a card, OnMouseMove pans or zooms the selected card's ImageFrame,
 * and OnMouseUp swaps a dragged card. Render then draws the grid, outline, drag copy and handles
 * from that same state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media.Imaging;

namespace App
{
    class MemoryBoard : BoardBase
    {
        /// <summary>
        /// Grid size. Code that indexes cells[i * Columns + j] relies on cells.Count equalling Rows
        /// * Columns, and 0×0 means the board holds no photos.
        /// </summary>
        public int Rows;
        public int Columns;

        /// <summary>
        /// At most one of these is true at a time. OnMouseDown sets them when a press lands on a
        /// handle, and OnMouseUp clears both. OnMouseMove reads them to choose pan or zoom, and
        /// Render reads them to choose how to draw.
        /// </summary>
        public bool MoveHandleActive;
        public bool ScaleHandleActive;

        public MemoryBoard()
            : base()
        {
            title = StringTable.GetStr(1722);
            // The gap between cards is 6% of the smaller provisional cell side. Each geometric
            // method turns this into the same spacing.
            spacingRatio = 0.06;
            Rows = 0;
            Columns = 0;

            MoveHandleActive = false;
            ScaleHandleActive = false;
        }

        /// <summary>
        /// Discards every card, along with its pan/zoom frame, and refills the cells row-major by
        /// cycling through imageIDs. Example: 3 photos on 2×3 gives A B C A B C. With no photos the
        /// grid goes back to 0×0 with no cells, as RemoveImages leaves it.
        /// </summary>
        public void RebuildCells()
        {
            cells.Clear();

            // With no photos the grid is forced to 0×0, so the loop below runs zero times and the
            // modulo by imageIDs.Count, which is zero here, is never evaluated.
            if (imageIDs.Count == 0)
            {
                Rows = 0;
                Columns = 0;
            }

            for (int i = 0; i < Rows * Columns; i++)
            {
                TileBase card = new TileBase((string)imageIDs[i % imageIDs.Count]);
                cells.Add(card);
            }
        }

        /// <summary>
        /// Returns the row-major index of the cell under point, or -1 when the point is in a gap or
        /// on the outer margin. The row and column are found independently, and both must hit. On a
        /// 0×0 board the divisions give infinities, but both loops run zero times, so -1 comes
        /// back.
        /// </summary>
        public int HitTestCell(Point point, double width, double height)
        {
            double cellWidth = width / Columns;
            double cellHeight = height / Rows;

            // The spacing is fraction spacingRatio of the smaller provisional cell side, then the cells
            // shrink so Columns+1 gaps fit. Example: 1000×600 with 4 columns and 3 rows gives
            // 250×200, spacing 12, cells 235×184. Render, PositionHandles and OnMouseMove
            // repeat this formula, and all copies must match so that hits land on the drawn cells.
            double spacing = (cellWidth < cellHeight) ? cellWidth * spacingRatio : cellHeight * spacingRatio;

            cellWidth = (width - (Columns + 1) * spacing) / Columns;
            cellHeight = (height - (Rows + 1) * spacing) / Rows;

            int row = -1;

            for (int i = 0; i < Rows; i++)
            {
                // The tests are strict, so a point exactly on a cell edge misses. With the 235×184
                // cells and spacing 12 from the example below, column 0 spans 12–247 and column 1
                // spans 259–494, so x = 250 falls in the gap and gives -1.
                if (point.Y > i * cellHeight + (i + 1) * spacing)
                {
                    if (point.Y < (i + 1) * cellHeight + (i + 1) * spacing)
                    {
                        row = i;
                        break;
                    }
                }
            }

            int col = -1;

            for (int j = 0; j < Columns; j++)
            {
                if (point.X > j * cellWidth + (j + 1) * spacing)
                {
                    if (point.X < (j + 1) * cellWidth + (j + 1) * spacing)
                    {
                        col = j;
                        break;
                    }
                }
            }

            if (row != -1 && col != -1)
            {
                return row * Columns + col;
            }

            return -1;
        }

        /// <summary>
        /// Places the move handle (at moveHandlePoint) and the scale handle (at scaleHandlePoint) 40 and 80 units beyond the selected
        /// cell's edge. They go on the side facing the board centre, so that they stay on the
        /// board.
        /// </summary>
        public void PositionHandles(double width, double height)
        {
            // Without a selection the handle points are left as they were.
            if (focusIndex < 0)
            {
                return;
            }

            double cellWidth = width / Columns;
            double cellHeight = height / Rows;

            double spacing = (cellWidth < cellHeight) ? cellWidth * spacingRatio : cellHeight * spacingRatio;

            cellWidth = (width - (Columns + 1) * spacing) / Columns;
            cellHeight = (height - (Rows + 1) * spacing) / Rows;

            // Converts the row-major index back to a cell. Example: focusIndex 5 with 4 columns
            // gives row 1, column 1.
            int j = focusIndex % Columns;
            int i = focusIndex / Columns;

            Rect cell = new Rect(j * cellWidth + (j + 1) * spacing, i * cellHeight + (i + 1) * spacing, cellWidth, cellHeight);

            Point centerPoint = new Point(cell.X + cell.Width / 2.0, cell.Y + cell.Height / 2.0);

            // moveHandlePoint and scaleHandlePoint are the top-left corners of the handle bitmaps,
            // vertically centred on the cell. OnMouseDown hit-tests and Render draws them from the
            // same corners, using the bitmap sizes.
            if (centerPoint.X < width / 2.0)
            {
                moveHandlePoint = new Point(centerPoint.X + cellWidth / 2.0 + 40.0, centerPoint.Y - moveHandleBitmap.Height / 2.0);
                scaleHandlePoint = new Point(centerPoint.X + cellWidth / 2.0 + 80.0, centerPoint.Y - scaleHandleBitmap.Height / 2.0);
            }
            else
            {
                moveHandlePoint = new Point(centerPoint.X - cellWidth / 2.0 - 40.0, centerPoint.Y - moveHandleBitmap.Height / 2.0);
                scaleHandlePoint = new Point(centerPoint.X - cellWidth / 2.0 - 80.0, centerPoint.Y - scaleHandleBitmap.Height / 2.0);
            }
        }

        public override System.Collections.Generic.Dictionary<object, object> SaveState(System.Collections.Generic.Dictionary<object, object> state)
        {
            // Base entries go in first, and then Rows and Columns are added. Dictionary.Add throws
            // if either key is already in state, so the dictionary passed in must not hold them
            // yet.
            base.SaveState(state);
            state.Add(StringTable.GetStr(1708), Rows);
            state.Add(StringTable.GetStr(1715), Columns);
            return state;
        }
        public override void RestoreState(System.Collections.Generic.Dictionary<object, object> state)
        {
            // A key that is absent leaves the current value. A value that is present must come
            // back boxed as long, because unboxing a boxed int straight to long throws
            // InvalidCastException.
            base.RestoreState(state);
            if (state.ContainsKey(StringTable.GetStr(1708)))
            {
                Rows = (int)(long)state[StringTable.GetStr(1708)];
            }
            if (state.ContainsKey(StringTable.GetStr(1715)))
            {
                Columns = (int)(long)state[StringTable.GetStr(1715)];
            }
        }
        public override TileBase CreateTile()
        {
            return new TileBase();
        }
        public override void AddImages(System.Collections.ArrayList paths, System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage> images)
        {
            MakeValid();
            // MakeValid has already run even when there is nothing to add.
            if (paths == null || paths.Count <= 0)
            {
                return;
            }

            // size is the photo count after this call. imageIDs is only extended at the end, so
            // until then it still counts only the earlier photos.
            int size = imageIDs.Count + paths.Count;

            if (Rows * Columns < size)
            {
                // The smaller dimension grows first, and growth then alternates between rows and
                // columns. When they are equal, exportHeight > exportWidth decides.
                bool addRow = (Columns > Rows);

                // Example: an empty board given 5 photos, with exportWidth > exportHeight, starts
                // with addRow false and grows 0×1, 1×1, 1×2, 2×2, 2×3. It ends at 2 rows × 3
                // columns.
                if (Columns == Rows)
                {
                    addRow = (exportHeight > exportWidth);
                }

                while (Rows * Columns < size)
                {
                    if (addRow)
                    {
                        Rows = Rows + 1;
                        addRow = false;
                    }
                    else
                    {
                        Columns = Columns + 1;
                        addRow = true;
                    }
                }
            }

            ArrayList newPaths = new ArrayList();
            // Copies the incoming paths so they can be indexed by position. Each item must be a
            // string, or the foreach cast throws.
            foreach (string path in paths)
            {
                newPaths.Add(path);
            }

            // On a board with no earlier photos, every cell is filled by cycling the new paths.
            // Example: 5 new photos on 2×3 give A B C D E A.
            if (Rows * Columns > cells.Count && imageIDs.Count == 0)
            {
                for (int j = 0; j < Rows * Columns; j++)
                {
                    TileBase card = new TileBase((string)newPaths[j % newPaths.Count]);
                    cells.Add(card);
                }
            }
            else
            {
                // When the grid grew over earlier photos, the new cells are first filled by
                // cycling the old photos. That keeps cells.Count equal to Rows * Columns before
                // duplicates are replaced below.
                if (Rows * Columns > cells.Count && imageIDs.Count > 0)
                {
                    for (int existing = cells.Count, i = 0; i < Rows * Columns - existing; i++)
                    {
                        TileBase card = new TileBase((string)imageIDs[i % imageIDs.Count]);
                        cells.Add(card);
                    }
                }

                // copies is how many cells each photo gets, rounded down. Growth guarantees Rows *
                // Columns ≥ size, so it is at least 1.
                int copies = Rows * Columns / size;
                ArrayList duplicates = new ArrayList();
                ArrayList seen = new ArrayList();

                // A cell counts as a duplicate when its photo has already appeared in an earlier
                // cell, so the first occurrence of each photo is never replaced.
                for (int i = 0; i < cells.Count; i++)
                {
                    if (seen.Contains(((TileBase)cells[i]).id))
                    {
                        duplicates.Add(i);
                    }
                    else
                    {
                        seen.Add(((TileBase)cells[i]).id);
                    }
                }

                // New photos overwrite every step-th duplicate, spreading them over the board.
                // Example: A B C A on 2×2 plus one new photo D gives size 4 and copies 1. The only
                // duplicate is index 3, so replacements is 1 and step is 1, and the board becomes
                // A B C D.
                int replacements = paths.Count * copies;
                int step = duplicates.Count / replacements;

                for (int i = 0; i < replacements; i++)
                {
                    TileBase card = new TileBase((string)newPaths[i % newPaths.Count]);
                    cells[(int)duplicates[i * step]] = card;
                }
            }

            // Every path in paths must be a key in images, or the indexer throws
            // KeyNotFoundException. cachedImages.Add also throws if the path is already cached.
            foreach (string path in paths)
            {
                imageIDs.Add(path);
                cachedImages.Add(path, images[path]);
            }
        }

        /// <summary>
        /// indices point into imageIDs and are sorted in place, so the caller's list changes. Nothing
        /// happens unless both the first and last sorted index fall inside imageIDs. Removing every photo
        /// resets the board to 0×0.
        /// </summary>
        public override void RemoveImages(System.Collections.ArrayList indices)
        {
            MakeValid();

            if (indices != null && indices.Count != 0 && imageIDs != null && imageIDs.Count > 0)
            {
                indices.Sort();

                if ((int)indices[0] < imageIDs.Count)
                {
                    if ((int)indices[indices.Count - 1] < imageIDs.Count)
                    {
                        // Removal works by path rather than by position, so every card that shows
                        // a removed photo is affected, wherever it sits.
                        ArrayList removed = new ArrayList();
                        foreach (int index in indices)
                        {
                            removed.Add(imageIDs[index]);
                        }

                        ArrayList remaining = new ArrayList();
                        foreach (string path in imageIDs)
                        {
                            if (!removed.Contains(path))
                            {
                                remaining.Add(path);
                            }
                        }

                        // With no photos left the board empties. Otherwise Rows and Columns stay
                        // the same, and the affected cards are refilled in place.
                        if (remaining.Count <= 0)
                        {
                            Rows = 0;
                            Columns = 0;
                            cells.Clear();
                        }
                        else
                        {
                            // A random starting point, then cycling through the remaining photos,
                            // spreads the refills. Example: remaining B, C with next starting at 1
                            // refills the affected cells as C, B, C, and so on.
                            int next = RandomHelper.Next() % remaining.Count;
                            for (int i = 0; i < cells.Count; i++)
                            {
                                if (removed.Contains(((TileBase)cells[i]).id))
                                {
                                    TileBase card = new TileBase((string)remaining[next % remaining.Count]);
                                    cells[i] = card;
                                    next++;
                                }
                            }
                        }

                        // Photos leave imageIDs and cachedImages only after the cells are
                        // refilled, because the refill loop still needs removed to recognise the
                        // old cards.
                        foreach (string path in removed)
                        {
                            imageIDs.Remove(path);
                            cachedImages.Remove(path);
                        }
                    }
                }
            }
        }

        public override void Render(System.Windows.Media.ContainerVisual container, double width, double height, bool highQuality)
        {
            // A 0×0 board draws nothing, which also keeps the divisions below away from zero rows
            // or columns.
            if (Rows != 0 && Columns != 0)
            {
                // Cards and selection outlines go into board, so the drop shadow covers them as
                // one group. The drag copy and the handles are added straight to container, so
                // they carry no shadow.
                ContainerVisual board = new ContainerVisual();

                if (hasShadow)
                {
                    DropShadowEffect dropShadowEffect = new DropShadowEffect();
                    // Shadow blur and offset scale with width against a 2400-wide reference, so
                    // the shadow keeps its proportions at any render size. shadowShiftX and shadowShiftY give the offset
                    // direction, and the angle comes out in degrees. Example:
                    // width 1200, shadowShiftX = shadowShiftY = 1 gives offsets 15 and 15, direction 45° and depth ≈
                    // 21.2.
                    dropShadowEffect.BlurRadius = shadowBlur * 30.0 * (width / 2400.0);
                    dropShadowEffect.Opacity = 0.7;
                    double offsetX = shadowShiftX * (width / 2400.0) * 30.0;
                    double offsetY = shadowShiftY * (width / 2400.0) * 30.0;
                    dropShadowEffect.Direction = Math.Atan2(offsetY, offsetX) * 180.0 / Math.PI;
                    dropShadowEffect.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);

                    if (highQuality)
                    {
                        dropShadowEffect.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        dropShadowEffect.RenderingBias = RenderingBias.Performance;
                    }

                    board.Effect = dropShadowEffect;
                }

                double cellWidth = width / Columns;
                double cellHeight = height / Rows;
                // The corner radius, like the spacing, is taken from the provisional cell size
                // before the cells shrink to fit the gaps.
                double radius = (cellWidth < cellHeight) ? (cellWidth * cornerRadiusRatio) : (cellHeight * cornerRadiusRatio);
                double spacing = (cellWidth < cellHeight) ? (cellWidth * spacingRatio) : (cellHeight * spacingRatio);
                cellWidth = (width - (Columns + 1) * spacing) / Columns;
                cellHeight = (height - (Rows + 1) * spacing) / Rows;
                double opacity = 1.0;

                // While a handle is active in the preview, the selected card is drawn once through
                // DrawBitmap at full opacity and the others at 0.2. The loop below skips it so it is not
                // drawn twice.
                if (focusIndex >= 0)
                {
                    if (MoveHandleActive || ScaleHandleActive)
                    {
                        if (!highQuality)
                        {
                            int column = focusIndex % Columns;
                            int row = focusIndex / Columns;
                            Rect rect = new Rect(column * cellWidth + (column + 1) * spacing, row * cellHeight + (row + 1) * spacing, cellWidth, cellHeight);
                            DrawBitmap(board, GetBitmap(((TileBase)cells[focusIndex]).id, highQuality, -1), rect, ((TileBase)cells[focusIndex]).state, 1.0);
                            opacity = 0.2;
                        }
                    }
                }
                Rect selectedRect = default(Rect);

                for (int i = 0; i < Rows; i++)
                {
                    for (int j = 0; j < Columns; j++)
                    {
                        Rect rect = new Rect(j * cellWidth + (j + 1) * spacing, i * cellHeight + (i + 1) * spacing, cellWidth, cellHeight);
                        // Every card is drawn except the one already drawn above through
                        // DrawBitmap. That card is skipped only while a handle is active and
                        // highQuality is false.
                        if (focusIndex != i * Columns + j || (!MoveHandleActive && !ScaleHandleActive) || highQuality)
                        {
                            DrawImage(board, ((TileBase)cells[i * Columns + j]).id, highQuality, false, rect, ((TileBase)cells[i * Columns + j]).state, opacity, radius);
                        }
                        // The selection outline is drawn only when highQuality is false. A
                        // 2.5-wide white stroke goes under a 1.5-wide blue one, leaving a blue
                        // line with a white rim.
                        if (!highQuality && focusIndex == i * Columns + j)
                        {
                            selectedRect = rect;
                            DrawingVisual drawingVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                            {
                                drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), rect, radius, radius);
                                drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), rect, radius, radius);
                            }
                            board.Children.Add(drawingVisual);
                        }
                    }
                }
                // Adding board first places the drag copy and the handles added below on top of
                // the cards.
                container.Children.Add(board);

                // Dragging a card draws a copy at 0.7 opacity, moved by the total drag mPtThis − mPtStart,
                // and returns early so no handles show. Otherwise both handles show while idle,
                // and during a handle drag only that handle shows, following the pointer.
                if (focusIndex >= 0 && !highQuality)
                {
                    if (DragState && !MoveHandleActive && !ScaleHandleActive)
                    {
                        // selectedRect was set in the loop for the selected cell, so the copy
                        // starts there and moves by the total drag.
                        Rect draggedRect = new Rect(selectedRect.X + (mPtThis.X - mPtStart.X), selectedRect.Y + (mPtThis.Y - mPtStart.Y), selectedRect.Width, selectedRect.Height);
                        DrawImage(container, ((TileBase)cells[focusIndex]).id, highQuality, false, draggedRect, ((TileBase)cells[focusIndex]).state, 0.7);
                        return;
                    }

                    if (!DragState || MoveHandleActive)
                    {
                        Point movePoint = moveHandlePoint;

                        // A handle being dragged is drawn offset by the total drag, so it follows
                        // the pointer. The stored handle point changes only when OnMouseUp calls
                        // PositionHandles.
                        if (DragState && MoveHandleActive)
                        {
                            movePoint.X += mPtThis.X - mPtStart.X;
                            movePoint.Y += mPtThis.Y - mPtStart.Y;
                        }

                        DrawingVisual moveVisual = new DrawingVisual();
                        using (DrawingContext drawingContext2 = moveVisual.RenderOpen())
                        {
                            drawingContext2.DrawImage(moveHandleBitmap, new Rect(movePoint.X, movePoint.Y, moveHandleBitmap.Width, moveHandleBitmap.Height));
                        }

                        container.Children.Add(moveVisual);
                    }

                    if (!DragState || ScaleHandleActive)
                    {
                        Point scalePoint = scaleHandlePoint;

                        if (DragState && ScaleHandleActive)
                        {
                            scalePoint.X += mPtThis.X - mPtStart.X;
                            scalePoint.Y += mPtThis.Y - mPtStart.Y;
                        }

                        DrawingVisual scaleVisual = new DrawingVisual();
                        using (DrawingContext drawingContext3 = scaleVisual.RenderOpen())
                        {
                            drawingContext3.DrawImage(scaleHandleBitmap, new Rect(scalePoint.X, scalePoint.Y, scaleHandleBitmap.Width, scaleHandleBitmap.Height));
                        }

                        container.Children.Add(scaleVisual);
                    }
                }
            }
        }

        /// <summary>
        /// 0 makes exportHeight ≤ exportWidth and 1 makes exportHeight ≥ exportWidth. Rows and Columns swap together with exportHeight and exportWidth. Cards keep
        /// their order in cells, so the row-major positions reflow.
        /// </summary>
        public override void ToggleOrientation(int orientation)
        {
            MakeValid();

            // Rows and Columns swap along with the export size, and their product is unchanged, so
            // cells still holds exactly Rows * Columns cards. Orientation values other than 0 and
            // 1 change nothing.
            if (orientation == 0)
            {
                if (exportHeight > exportWidth)
                {
                    int swap = exportHeight;
                    exportHeight = exportWidth;
                    exportWidth = swap;
                    swap = Rows;
                    Rows = Columns;
                    Columns = swap;
                }
            }
            else if (orientation == 1 && exportHeight < exportWidth)
            {
                int swap2 = exportHeight;
                exportHeight = exportWidth;
                exportWidth = swap2;
                swap2 = Rows;
                Rows = Columns;
                Columns = swap2;
            }
        }

        /// <summary>
        /// Shrinking below the photo count widens the grid until rows·Columns ≥ imageIDs.Count. Example: 7
        /// photos on 3×3 with SetRows(2) becomes 2×4. rows must be positive while imageIDs is non-empty,
        /// or the loop never ends. The rebuild resets card order and frames.
        /// </summary>
        public void SetRows(int rows)
        {
            MakeValid();

            // Setting the current row count does nothing and does not rebuild.
            if (Rows != rows)
            {
                // Columns change only when the smaller grid would also be too small for the
                // photos. If it only drops duplicate cards, the column count stays and
                // RebuildCells fills fewer cells.
                if (rows * Columns < cells.Count)
                {
                    if (rows * Columns < imageIDs.Count)
                    {
                        int col = Columns;
                        while (rows * col < imageIDs.Count)
                        {
                            ++col;
                        }
                        Columns = col;
                    }
                }

                Rows = rows;
                RebuildCells();
            }
        }

        /// <summary>
        /// Mirror of SetRows: rows grow until every photo fits, and columns must be positive while
        /// imageIDs is non-empty.
        /// </summary>
        public void SetColumns(int columns)
        {
            MakeValid();

            if (Columns != columns)
            {
                // Same test as in SetRows, with the roles of rows and columns swapped.
                if (Rows * columns < cells.Count)
                {
                    if (columns * Rows < imageIDs.Count)
                    {
                        int row = Rows;
                        while (row * columns < imageIDs.Count)
                        {
                            ++row;
                        }
                        Rows = row;
                    }
                }

                Columns = columns;
                RebuildCells();
            }
        }

        public void AddRow()
        {
            // On an empty board this sets 1×0, and RebuildCells then resets it to 0×0, so adding a
            // row has no effect until photos exist.
            int rows = Rows + 1;
            SetRows(rows);
        }

        public void RemoveRow()
        {
            int rows = Rows - 1;
            // The grid never goes below one row.
            if (rows > 0)
            {
                SetRows(rows);
            }
        }

        public void AddColumn()
        {
            int columns = Columns + 1;
            SetColumns(columns);
        }

        public void RemoveColumn()
        {
            // The grid never goes below one column.
            int columns = Columns - 1;
            if (columns > 0)
            {
                SetColumns(columns);
            }
        }

        public override void Relayout()
        {
            // With no photos there is nothing to shuffle, and MakeValid is not called.
            if (imageIDs.Count > 0)
            {
                MakeValid();

                ArrayList cards = new ArrayList();

                foreach (object cell in cells)
                {
                    cards.Add(cell);
                }

                cells.Clear();

                // Cards are drawn at random, one at a time, from a copy. Each card object keeps
                // its pan and zoom frame, and only its position changes.
                while (cards.Count > 0)
                {
                    int index = RandomHelper.Next() % cards.Count;

                    TileBase card = (TileBase)cards[index];
                    cells.Add(card);

                    cards.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The selected photo leaves imageIDs completely. Every cell that showed it is refilled from the
        /// remaining photos, and the board is then shuffled.
        /// </summary>
        public override void DeleteSelected()
        {
            if (focusIndex >= 0)
            {
                // IndexOf gives the first position of the selected card's path in imageIDs.
                // RemoveImages then drops that photo from every cell.
                int i = imageIDs.IndexOf(((TileBase)cells[focusIndex]).id);

                ArrayList indices = new ArrayList();
                indices.Add(i);

                RemoveImages(indices);

                // The selection is cleared before the shuffle, since afterwards the old focusIndex
                // would point at a different card.
                ClearSelection();
                Relayout();
            }
        }

        public override void EditSelected()
        {
            if (focusIndex >= 0)
            {
                // Passes the selected card's photo path to ChoosePic.
                string text = ((TileBase)cells[focusIndex]).id;
                ChoosePic(text);
            }
        }

        /// <summary>
        /// mPtStart records the press point as the drag origin. A handle hit takes precedence over
        /// selecting a cell, and handles exist only while a card is selected. currentScaleFactor records the card's
        /// current scale as the zoom baseline.
        /// </summary>
        public override void OnMouseDown(RenderHost host, Point position, double width, double height)
        {
            // All three points start at the press, so the first OnMouseMove sees only its own step
            // and the total drag starts from zero.
            mPtStart = position;
            mPtPrevious = position;
            mPtThis = position;
            MoveHandleActive = false;
            ScaleHandleActive = false;
            // Handles are only hit-tested while a card is selected, using the same top-left points
            // and bitmap sizes that Render draws with.
            if (focusIndex >= 0)
            {
                Point movePoint = moveHandlePoint;
                Rect rect = new Rect(movePoint.X, movePoint.Y, moveHandleBitmap.Width, moveHandleBitmap.Height);
                if (rect.Contains(mPtStart))
                {
                    MoveHandleActive = true;
                    ScaleHandleActive = false;
                    host.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    Point scalePoint = scaleHandlePoint;
                    Rect rect2 = new Rect(scalePoint.X, scalePoint.Y, scaleHandleBitmap.Width, scaleHandleBitmap.Height);
                    if (rect2.Contains(mPtStart))
                    {
                        MoveHandleActive = false;
                        ScaleHandleActive = true;
                        host.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                }
            }
            // A press that misses both handles replaces the selection with the cell under the
            // pointer. When it hits no cell, nothing is selected.
            if (!MoveHandleActive && !ScaleHandleActive)
            {
                ClearSelection();
                int index = HitTestCell(position, width, height);
                if (index >= 0)
                {
                    OnSelectionChanging();
                    focusIndex = index;
                    // Handles are placed for the newly selected cell, so the next press can hit
                    // them.
                    PositionHandles(width, height);
                    host.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }
            // A card with no frame yet leaves currentScaleFactor alone, and OnMouseMove sets it
            // when it creates the frame.
            if (focusIndex >= 0)
            {
                TileBase tile = (TileBase)cells[focusIndex];
                if (tile.state != null)
                {
                    currentScaleFactor = tile.state.Scale;
                }
            }
        }

        public override void OnMouseMove(RenderHost host, Point position, double width, double height)
        {
            // DragState makes Render draw the drag copy or the moving handle, until OnMouseUp
            // clears it.
            DragState = true;
            mPtPrevious = mPtThis;
            mPtThis = position;
            if (focusIndex >= 0)
            {
                // The cell size is recomputed with the same formula as Render and HitTestCell, so
                // the frame is fitted to the drawn card.
                double cellWidth = width / Columns;
                double cellHeight = height / Rows;
                double spacing = (cellWidth < cellHeight) ? (cellWidth * spacingRatio) : (cellHeight * spacingRatio);
                cellWidth = (width - (Columns + 1) * spacing) / Columns;
                cellHeight = (height - (Rows + 1) * spacing) / Rows;
                if (MoveHandleActive || ScaleHandleActive)
                {
                    // Panning uses the step since the last move (mPtThis − mPtPrevious), not the total drag.
                    double deltaX = mPtThis.X - mPtPrevious.X;
                    double deltaY = mPtThis.Y - mPtPrevious.Y;
                    // frame is null for a card that has never been panned or zoomed. It is then
                    // created fitted to this cell.
                    ImageFrame frame = ((TileBase)cells[focusIndex]).state;
                    BitmapImage bitmapImage = cachedImages[((TileBase)cells[focusIndex]).id];
                    if (frame == null)
                    {
                        frame = ImageFrame.CreateFitted(bitmapImage, cellWidth, cellHeight);
                        currentScaleFactor = frame.Scale;
                    }
                    // The frame is fitted to the current cell before the change and again after
                    // it. Each time it reports an adjustment, currentScaleFactor re-bases so later zoom steps
                    // start from the adjusted scale.
                    if (frame.FitInside(bitmapImage, cellWidth, cellHeight))
                    {
                        currentScaleFactor = frame.Scale;
                    }
                    if (MoveHandleActive)
                    {
                        // Panning moves the frame by the step since the last event, so repeated
                        // moves add up to the total drag.
                        frame.MoveBy(bitmapImage, cellWidth, cellHeight, deltaX, deltaY);
                    }
                    else if (ScaleHandleActive)
                    {
                        // Centre of the selected cell, from which both the press distance and the
                        // current distance are measured.
                        int row = focusIndex / Columns;
                        int col = focusIndex % Columns;
                        Rect rect = new Rect(col * cellWidth + (col + 1) * spacing, row * cellHeight + (row + 1) * spacing, cellWidth, cellHeight);
                        Point point = new Point(rect.X + rect.Width / 2.0, rect.Y + rect.Height / 2.0);
                        double startDistance = RandomHelper.Distance(point, mPtStart);
                        double currentDistance = RandomHelper.Distance(point, mPtThis);
                        // Zoom is the baseline times the ratio of the press distance to the
                        // current distance from the cell centre, capped at 1. Example: pressed 100
                        // away and now 200 away gives currentScaleFactor·0.5. With the pointer exactly on the
                        // centre the ratio is infinite and the cap yields 1.
                        double scale = currentScaleFactor * (startDistance / currentDistance);
                        if (scale > 1.0)
                        {
                            scale = 1.0;
                        }
                        frame.Scale = scale;
                    }
                    if (frame.FitInside(bitmapImage, cellWidth, cellHeight))
                    {
                        currentScaleFactor = frame.Scale;
                    }
                    ((TileBase)cells[focusIndex]).state = frame;
                }
            }
        }

        public override void OnMouseUp(RenderHost host, Point position, double width, double height)
        {
            // Clearing DragState stops Render from drawing the drag copy.
            DragState = false;
            mPtPrevious = mPtThis;
            mPtThis = position;
            if (focusIndex >= 0)
            {
                host.Cursor = System.Windows.Input.Cursors.Arrow;
                // A card drag ends in a swap when it is released over a different cell, and the
                // selection follows the card. Example: dragging card 0 onto cell 5 swaps cells[0]
                // and cells[5] and sets focusIndex to 5.
                if (!MoveHandleActive && !ScaleHandleActive)
                {
                    int index = HitTestCell(position, width, height);
                    if (index >= 0 && focusIndex != index)
                    {
                        TileBase card = (TileBase)cells[focusIndex];
                        TileBase card2 = (TileBase)cells[index];
                        cells[focusIndex] = card2;
                        cells[index] = card;
                        focusIndex = index;
                    }
                }
                // The handles move next to the selected card's cell, which may have changed in the
                // swap above.
                PositionHandles(width, height);
            }
            // Both flags are cleared so that the next press decides afresh between handle and
            // cell.
            MoveHandleActive = false;
            ScaleHandleActive = false;
        }
    }
}
