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
        public int Rows;
        public int Columns;

        public bool IsOverLeftHandle;
        public bool IsOverRightHandle;

        public MemoryBoard()
            : base()
        {
            A = StringTable.B(1722);
            N = 0.06;
            Rows = 0;
            Columns = 0;

            IsOverLeftHandle = false;
            IsOverRightHandle = false;
        }

        /// <summary>
        /// Discards every card, along with its pan/zoom frame, and refills the cells row-major by
        /// cycling through B. Example: 3 photos on 2×3 gives A B C A B C. B must be non-empty while
        /// the grid has cells, since i % B.Count would divide by zero.
        /// </summary>
        public void RebuildCells()
        {
            U.Clear();

            for (int i = 0; i < Rows * Columns; i++)
            {
                Card card = new Card((string)B[i % B.Count]);
                U.Add(card);
            }
        }

        /// <summary>
        /// Returns the row-major cell index, or -1 for a point in a gap or outside the grid. The
        /// bounds are strict, so a point exactly on a cell edge misses. With Rows or Columns at
        /// zero the loops never run and the result is -1.
        /// </summary>
        public int HitTestCell(Point point, double width, double height)
        {
            double cellWidth = width / Columns;
            double cellHeight = height / Rows;

            // The spacing is fraction N of the smaller provisional cell side, then the cells
            // shrink so Columns+1 gaps fit. Example: 1000×600 with 4 columns and 3 rows gives
            // 250×200, spacing 12, cells 235×184. Render, PositionHandles and HandleMouseMove
            // repeat this formula, and all copies must match so that hits land on the drawn cells.
            double spacing = (cellWidth < cellHeight) ? cellWidth * N : cellHeight * N;

            cellWidth = (width - (Columns + 1) * spacing) / Columns;
            cellHeight = (height - (Rows + 1) * spacing) / Rows;

            int row = -1;

            for (int i = 0; i < Rows; i++)
            {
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
        /// Places handle JB (at GB) and handle LB (at IB) 40 and 80 units beyond the selected
        /// cell's edge. They go on the side facing the board centre, so that they stay on the
        /// board.
        /// </summary>
        public void PositionHandles(double width, double height)
        {
            if (f < 0)
            {
                return;
            }

            double cellWidth = width / Columns;
            double cellHeight = height / Rows;

            double spacing = (cellWidth < cellHeight) ? cellWidth * N : cellHeight * N;

            cellWidth = (width - (Columns + 1) * spacing) / Columns;
            cellHeight = (height - (Rows + 1) * spacing) / Rows;

            int j = f % Columns;
            int i = f / Columns;

            Rect cell = new Rect(j * cellWidth + (j + 1) * spacing, i * cellHeight + (i + 1) * spacing, cellWidth, cellHeight);

            Point centerPoint = new Point(cell.X + cell.Width / 2.0, cell.Y + cell.Height / 2.0);

            if (centerPoint.X < width / 2.0)
            {
                GB = new Point(centerPoint.X + cellWidth / 2.0 + 40.0, centerPoint.Y - JB.Height / 2.0);
                IB = new Point(centerPoint.X + cellWidth / 2.0 + 80.0, centerPoint.Y - LB.Height / 2.0);
            }
            else
            {
                GB = new Point(centerPoint.X - cellWidth / 2.0 - 40.0, centerPoint.Y - JB.Height / 2.0);
                IB = new Point(centerPoint.X - cellWidth / 2.0 - 80.0, centerPoint.Y - LB.Height / 2.0);
            }
        }

        public override System.Collections.Generic.Dictionary<object, object> WriteState(System.Collections.Generic.Dictionary<object, object> state)
        {
            base.WriteState(state);
            state.Add(StringTable.B(1708), Rows);
            state.Add(StringTable.B(1715), Columns);
            return state;
        }
        public override void ReadState(System.Collections.Generic.Dictionary<object, object> state)
        {
            base.ReadState(state);
            if (state.ContainsKey(StringTable.B(1708)))
            {
                // Stored integers come back boxed as long; unboxing straight to int would throw
                // InvalidCastException. A missing key leaves the current value unchanged.
                Rows = (int)(long)state[StringTable.B(1708)];
            }
            if (state.ContainsKey(StringTable.B(1715)))
            {
                Columns = (int)(long)state[StringTable.B(1715)];
            }
        }
        public override TileBase CreateTile()
        {
            return new Card();
        }
        /// <summary>
        /// Grows the grid until it has one cell per photo, old and new together. An empty board is
        /// filled by cycling the new paths. Otherwise missing cells are filled with old photos, and
        /// evenly spaced duplicate cells are overwritten with new ones. images must contain every
        /// path, or the indexer throws KeyNotFoundException.
        /// </summary>
        public override void AddPages(System.Collections.ArrayList paths, System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage> images)
        {
            SC();
            if (paths == null || paths.Count <= 0)
            {
                return;
            }

            int size = B.Count + paths.Count;

            if (Rows * Columns < size)
            {
                // The smaller dimension grows first, and growth then alternates between rows and
                // columns. When they are equal, D > E decides.
                bool addRow = (Columns > Rows);

                if (Columns == Rows)
                {
                    addRow = (D > E);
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
            foreach (string path in paths)
            {
                newPaths.Add(path);
            }

            if (Rows * Columns > U.Count && B.Count == 0)
            {
                for (int j = 0; j < Rows * Columns; j++)
                {
                    Card card = new Card((string)newPaths[j % newPaths.Count]);
                    U.Add(card);
                }
            }
            else
            {
                if (Rows * Columns > U.Count && B.Count > 0)
                {
                    for (int existing = U.Count, i = 0; i < Rows * Columns - existing; i++)
                    {
                        Card card = new Card((string)B[i % B.Count]);
                        U.Add(card);
                    }
                }

                // Example: a 2×2 board showing A B A B, plus 2 new photos. size is 4, copies 1,
                // replacements 2; the duplicates are cells 2 and 3, so step is 1 and they become
                // the two new photos.
                int copies = Rows * Columns / size;
                ArrayList duplicates = new ArrayList();
                ArrayList seen = new ArrayList();

                for (int i = 0; i < U.Count; i++)
                {
                    if (seen.Contains(((Card)U[i]).A))
                    {
                        duplicates.Add(i);
                    }
                    else
                    {
                        seen.Add(((Card)U[i]).A);
                    }
                }

                int replacements = paths.Count * copies;
                int step = duplicates.Count / replacements;

                for (int i = 0; i < replacements; i++)
                {
                    Card card = new Card((string)newPaths[i % newPaths.Count]);
                    U[(int)duplicates[i * step]] = card;
                }
            }

            foreach (string path in paths)
            {
                B.Add(path);
                C.Add(path, images[path]);
            }
        }

        /// <summary>
        /// indices point into B and are sorted in place, so the caller's list changes. Nothing
        /// happens unless both the first and last sorted index fall inside B. Removing every photo
        /// resets the board to 0×0.
        /// </summary>
        public override void RemovePages(System.Collections.ArrayList indices)
        {
            SC();

            if (indices != null && indices.Count != 0 && B != null && B.Count > 0)
            {
                indices.Sort();

                if ((int)indices[0] < B.Count)
                {
                    if ((int)indices[indices.Count - 1] < B.Count)
                    {
                        ArrayList removed = new ArrayList();
                        foreach (int index in indices)
                        {
                            removed.Add(B[index]);
                        }

                        ArrayList remaining = new ArrayList();
                        foreach (string path in B)
                        {
                            if (!removed.Contains(path))
                            {
                                remaining.Add(path);
                            }
                        }

                        if (remaining.Count <= 0)
                        {
                            Rows = 0;
                            Columns = 0;
                            U.Clear();
                        }
                        else
                        {
                            // Starting at a random offset and advancing once per replaced cell
                            // spreads the replacements over the remaining photos. The replacement
                            // cards are new, so their pan/zoom is reset.
                            int next = RandomHelper.V() % remaining.Count;
                            for (int i = 0; i < U.Count; i++)
                            {
                                if (removed.Contains(((Card)U[i]).A))
                                {
                                    Card card = new Card((string)remaining[next % remaining.Count]);
                                    U[i] = card;
                                    next++;
                                }
                            }
                        }

                        foreach (string path in removed)
                        {
                            B.Remove(path);
                            C.Remove(path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cards go into a child visual so the drop shadow covers the whole board. The dragged
        /// copy and the handles are added to container directly and so carry no shadow.
        /// </summary>
        public override void Render(System.Windows.Media.ContainerVisual container, double width, double height, bool highQuality)
        {
            if (Rows != 0 && Columns != 0)
            {
                ContainerVisual board = new ContainerVisual();

                if (P)
                {
                    DropShadowEffect dropShadowEffect = new DropShadowEffect();
                    // Shadow blur and offset scale with width against a 2400-wide reference, so
                    // the shadow keeps its proportions at any render size. Q and R give the offset
                    // direction: 57.2957… is 180/π, so the angle comes out in degrees. Example:
                    // width 1200, Q = R = 1 gives offsets 15 and 15, direction 45° and depth ≈
                    // 21.2.
                    dropShadowEffect.BlurRadius = S * 30.0 * (width / 2400.0);
                    dropShadowEffect.Opacity = 0.7;
                    double offsetX = Q * (width / 2400.0) * 30.0;
                    double offsetY = R * (width / 2400.0) * 30.0;
                    dropShadowEffect.Direction = Math.Atan2(offsetY, offsetX) * 57.29577951308232;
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
                double radius = (cellWidth < cellHeight) ? (cellWidth * O) : (cellHeight * O);
                double spacing = (cellWidth < cellHeight) ? (cellWidth * N) : (cellHeight * N);
                cellWidth = (width - (Columns + 1) * spacing) / Columns;
                cellHeight = (height - (Rows + 1) * spacing) / Rows;
                double opacity = 1.0;

                // While a handle is active in the preview, the selected card is drawn once through
                // CD at full opacity and the others at 0.2. The loop below skips it so it is not
                // drawn twice.
                if (f >= 0)
                {
                    if (IsOverLeftHandle || IsOverRightHandle)
                    {
                        if (!highQuality)
                        {
                            int column = f % Columns;
                            int row = f / Columns;
                            Rect rect = new Rect(column * cellWidth + (column + 1) * spacing, row * cellHeight + (row + 1) * spacing, cellWidth, cellHeight);
                            CD(board, ED(((Card)U[f]).A, highQuality, -1), rect, ((Card)U[f]).B, 1.0);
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
                        if (f != i * Columns + j || (!IsOverLeftHandle && !IsOverRightHandle) || highQuality)
                        {
                            BD(board, ((Card)U[i * Columns + j]).A, highQuality, false, rect, ((Card)U[i * Columns + j]).B, opacity, radius);
                        }
                        if (!highQuality && f == i * Columns + j)
                        {
                            selectedRect = rect;
                            DrawingVisual drawingVisual = new DrawingVisual();
                            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                            {
                                // The wider white pen under the blue one keeps the outline visible
                                // on both dark and light photos.
                                drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), rect, radius, radius);
                                drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), rect, radius, radius);
                            }
                            board.Children.Add(drawingVisual);
                        }
                    }
                }
                container.Children.Add(board);

                // Dragging a card draws a copy at 0.7 opacity, moved by the total drag EB − DB,
                // and returns early so no handles show. Otherwise both handles show while idle,
                // and during a handle drag only that handle shows, following the pointer.
                if (f >= 0 && !highQuality)
                {
                    if (Y && !IsOverLeftHandle && !IsOverRightHandle)
                    {
                        Rect draggedRect = new Rect(selectedRect.X + (EB.X - DB.X), selectedRect.Y + (EB.Y - DB.Y), selectedRect.Width, selectedRect.Height);
                        BD(container, ((Card)U[f]).A, highQuality, false, draggedRect, ((Card)U[f]).B, 0.7);
                        return;
                    }

                    if (!Y || IsOverLeftHandle)
                    {
                        Point leftHandle = GB;

                        if (Y && IsOverLeftHandle)
                        {
                            leftHandle.X += EB.X - DB.X;
                            leftHandle.Y += EB.Y - DB.Y;
                        }

                        DrawingVisual leftVisual = new DrawingVisual();
                        using (DrawingContext drawingContext2 = leftVisual.RenderOpen())
                        {
                            drawingContext2.DrawImage(JB, new Rect(leftHandle.X, leftHandle.Y, JB.Width, JB.Height));
                        }

                        container.Children.Add(leftVisual);
                    }

                    if (!Y || IsOverRightHandle)
                    {
                        Point rightHandle = IB;

                        if (Y && IsOverRightHandle)
                        {
                            rightHandle.X += EB.X - DB.X;
                            rightHandle.Y += EB.Y - DB.Y;
                        }

                        DrawingVisual rightVisual = new DrawingVisual();
                        using (DrawingContext drawingContext3 = rightVisual.RenderOpen())
                        {
                            drawingContext3.DrawImage(LB, new Rect(rightHandle.X, rightHandle.Y, LB.Width, LB.Height));
                        }

                        container.Children.Add(rightVisual);
                    }
                }
            }
        }

        /// <summary>
        /// 0 makes D ≤ E and 1 makes D ≥ E. Rows and Columns swap together with D and E. Cards keep
        /// their order in U, so the row-major positions reflow.
        /// </summary>
        public override void SetOrientation(int orientation)
        {
            SC();

            if (orientation == 0)
            {
                if (D > E)
                {
                    int swap = D;
                    D = E;
                    E = swap;
                    swap = Rows;
                    Rows = Columns;
                    Columns = swap;
                }
            }
            else if (orientation == 1 && D < E)
            {
                int swap2 = D;
                D = E;
                E = swap2;
                swap2 = Rows;
                Rows = Columns;
                Columns = swap2;
            }
        }

        /// <summary>
        /// Shrinking below the photo count widens the grid until rows·Columns ≥ B.Count. Example: 7
        /// photos on 3×3 with SetRows(2) becomes 2×4. rows must be positive while B is non-empty,
        /// or the loop never ends. The rebuild resets card order and frames.
        /// </summary>
        public void SetRows(int rows)
        {
            SC();

            if (Rows != rows)
            {
                if (rows * Columns < U.Count)
                {
                    if (rows * Columns < B.Count)
                    {
                        int col = Columns;
                        while (rows * col < B.Count)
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
        /// B is non-empty.
        /// </summary>
        public void SetColumns(int columns)
        {
            SC();

            if (Columns != columns)
            {
                if (Rows * columns < U.Count)
                {
                    if (columns * Rows < B.Count)
                    {
                        int row = Rows;
                        while (row * columns < B.Count)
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
            int rows = Rows + 1;
            SetRows(rows);
        }

        public void RemoveRow()
        {
            int rows = Rows - 1;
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
            int columns = Columns - 1;
            if (columns > 0)
            {
                SetColumns(columns);
            }
        }

        /// <summary>
        /// Draws cards at random without replacement. Cards move as objects, so each keeps its
        /// pan/zoom frame.
        /// </summary>
        public override void Shuffle()
        {
            if (B.Count > 0)
            {
                SC();

                ArrayList cells = new ArrayList();

                foreach (object cell in U)
                {
                    cells.Add(cell);
                }

                U.Clear();

                while (cells.Count > 0)
                {
                    int index = RandomHelper.V() % cells.Count;

                    Card card = (Card)cells[index];
                    U.Add(card);

                    cells.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The selected photo leaves B completely. Every cell that showed it is refilled from the
        /// remaining photos, and the board is then shuffled.
        /// </summary>
        public override void RemoveMatch()
        {
            if (f >= 0)
            {
                int i = B.IndexOf(((Card)U[f]).A);

                ArrayList indices = new ArrayList();
                indices.Add(i);

                RemovePages(indices);

                TC();
                Shuffle();
            }
        }

        public override void ShowCurrentImage()
        {
            if (f >= 0)
            {
                string text = ((Card)U[f]).A;
                MD(text);
            }
        }

        /// <summary>
        /// DB records the press point as the drag origin. A handle hit takes precedence over
        /// selecting a cell, and handles exist only while a card is selected. QB records the card's
        /// current scale as the zoom baseline.
        /// </summary>
        public override void HandleMouseDown(RenderHost host, Point position, double width, double height)
        {
            DB = position;
            FB = position;
            EB = position;
            IsOverLeftHandle = false;
            IsOverRightHandle = false;
            if (f >= 0)
            {
                Point leftHandle = GB;
                Rect rect = new Rect(leftHandle.X, leftHandle.Y, JB.Width, JB.Height);
                if (rect.Contains(DB))
                {
                    IsOverLeftHandle = true;
                    IsOverRightHandle = false;
                    host.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    Point rightHandle = IB;
                    Rect rect2 = new Rect(rightHandle.X, rightHandle.Y, LB.Width, LB.Height);
                    if (rect2.Contains(DB))
                    {
                        IsOverLeftHandle = false;
                        IsOverRightHandle = true;
                        host.Cursor = System.Windows.Input.Cursors.Hand;
                    }
                }
            }
            if (!IsOverLeftHandle && !IsOverRightHandle)
            {
                TC();
                int index = HitTestCell(position, width, height);
                if (index >= 0)
                {
                    UC();
                    f = index;
                    PositionHandles(width, height);
                    host.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }
            if (f >= 0)
            {
                TileBase tile = (TileBase)U[f];
                if (tile.B != null)
                {
                    QB = tile.B.Scale;
                }
            }
        }

        public override void HandleMouseMove(RenderHost host, Point position, double width, double height)
        {
            Y = true;
            FB = EB;
            EB = position;
            if (f >= 0)
            {
                double cellWidth = width / Columns;
                double cellHeight = height / Rows;
                double spacing = (cellWidth < cellHeight) ? (cellWidth * N) : (cellHeight * N);
                cellWidth = (width - (Columns + 1) * spacing) / Columns;
                cellHeight = (height - (Rows + 1) * spacing) / Rows;
                if (IsOverLeftHandle || IsOverRightHandle)
                {
                    // Panning uses the step since the last move (EB − FB), not the total drag.
                    double deltaX = EB.X - FB.X;
                    double deltaY = EB.Y - FB.Y;
                    ImageFrame frame = ((Card)U[f]).B;
                    BitmapImage bitmapImage;
                    bitmapImage = C[((Card)U[f]).A];
                    if (frame == null)
                    {
                        frame = ImageFrame.CreateFitted(bitmapImage, cellWidth, cellHeight);
                        QB = frame.Scale;
                    }
                    // The frame is fitted to the current cell before the change and again after
                    // it. Each time it reports an adjustment, QB re-bases so later zoom steps
                    // start from the adjusted scale.
                    if (frame.FitInside(bitmapImage, cellWidth, cellHeight))
                    {
                        QB = frame.Scale;
                    }
                    if (IsOverLeftHandle)
                    {
                        frame.MoveBy(bitmapImage, cellWidth, cellHeight, deltaX, deltaY);
                    }
                    else if (IsOverRightHandle)
                    {
                        int row = f / Columns;
                        int col = f % Columns;
                        Rect rect = new Rect(col * cellWidth + (col + 1) * spacing, row * cellHeight + (row + 1) * spacing, cellWidth, cellHeight);
                        Point point = new Point(rect.X + rect.Width / 2.0, rect.Y + rect.Height / 2.0);
                        double startDistance = RandomHelper.B(point, DB);
                        double currentDistance = RandomHelper.B(point, EB);
                        // Zoom is the baseline times the ratio of the press distance to the
                        // current distance from the cell centre, capped at 1. Example: pressed 100
                        // away and now 200 away gives QB·0.5. With the pointer exactly on the
                        // centre the ratio is infinite and the cap yields 1.
                        double scale = QB * (startDistance / currentDistance);
                        if (scale > 1.0)
                        {
                            scale = 1.0;
                        }
                        frame.Scale = scale;
                    }
                    if (frame.FitInside(bitmapImage, cellWidth, cellHeight))
                    {
                        QB = frame.Scale;
                    }
                    ((Card)U[f]).B = frame;
                }
            }
        }

        /// <summary>
        /// Dropping on another cell swaps the two cards, and the selection follows the moved card.
        /// Dropping in a gap or on the same cell keeps the order.
        /// </summary>
        public override void HandleMouseUp(RenderHost host, Point position, double width, double height)
        {
            Y = false;
            FB = EB;
            EB = position;
            if (f >= 0)
            {
                host.Cursor = System.Windows.Input.Cursors.Arrow;
                if (!IsOverLeftHandle && !IsOverRightHandle)
                {
                    int index = HitTestCell(position, width, height);
                    if (index >= 0 && f != index)
                    {
                        Card card = (Card)U[f];
                        Card card2 = (Card)U[index];
                        U[f] = card2;
                        U[index] = card;
                        f = index;
                    }
                }
                PositionHandles(width, height);
            }
            IsOverLeftHandle = false;
            IsOverRightHandle = false;
        }
    }
}
