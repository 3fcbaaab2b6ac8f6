using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace App
{
    /// <summary>
    /// What the five layout boards share: the page, the photos, the tiles, the selection, the
    /// design file and the drawing of a photo inside its tile.
    /// </summary>
    internal abstract class BoardBase
    {
        public const string TitleKey = "title";
        public const string ImageFilter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff";

        public string title;
        // Spacing and corner radius, each a fraction of the shortest tile side.
        public double spacingRatio;
        public double cornerRadiusRatio;
        public int exportWidth;
        public int exportHeight;
        public ArrayList cells;
        public ArrayList imageIDs;
        public Dictionary<string, BitmapImage> cachedImages;
        public int focusIndex;

        public bool hasShadow;
        public double shadowBlur;
        public double shadowShiftX;
        public double shadowShiftY;

        public bool DragState;
        // The press, the current and the previous pointer position.
        public Point mPtStart;
        public Point mPtThis;
        public Point mPtPrevious;
        // The move handle pans the photo and the scale handle zooms it.
        public Point moveHandlePoint;
        public BitmapImage moveHandleBitmap;
        public Point scaleHandlePoint;
        public BitmapImage scaleHandleBitmap;
        public double currentScaleFactor;

        protected BoardBase()
        {
            exportWidth = AppConstants.StandardWidth;
            exportHeight = AppConstants.StandardHeight;
            cells = new ArrayList();
            imageIDs = new ArrayList();
            cachedImages = new Dictionary<string, BitmapImage>();
            focusIndex = -1;
            shadowBlur = 1;
            shadowShiftX = 1;
            shadowShiftY = 1;
            string images = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images");
            moveHandleBitmap = LoadBitmap(Path.Combine(images, "move.png"));
            scaleHandleBitmap = LoadBitmap(Path.Combine(images, "scale.png"));
        }

        public static BitmapImage LoadBitmap(string path)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        public abstract TileBase CreateTile();
        public abstract void AddImages(ArrayList arrImageFileNames, Dictionary<string, BitmapImage> dicImages);
        public abstract void RemoveImages(ArrayList arrImageIndice);
        public abstract void Render(ContainerVisual parent, double width, double height, bool isSnapshot);
        public abstract void Relayout();
        public abstract void DeleteSelected();
        public abstract void EditSelected();
        public abstract void ToggleOrientation(int orientation);
        public abstract void OnMouseDown(RenderHost host, Point pt, double width, double height);
        public abstract void OnMouseMove(RenderHost host, Point pt, double width, double height);
        public abstract void OnMouseUp(RenderHost host, Point pt, double width, double height);

        public virtual Dictionary<object, object> SaveState(Dictionary<object, object> jsonDic)
        {
            jsonDic.Add(TitleKey, title);
            jsonDic.Add(AppConstants.WidthKey, exportWidth);
            jsonDic.Add(AppConstants.HeightKey, exportHeight);
            jsonDic.Add(AppConstants.SpacingKey, spacingRatio);
            jsonDic.Add(AppConstants.CornerRadiusKey, cornerRadiusRatio);
            jsonDic.Add("shadow", hasShadow);
            jsonDic.Add(AppConstants.ShadowBlurKey, shadowBlur);
            jsonDic.Add("shadowx", shadowShiftX);
            jsonDic.Add("shadowy", shadowShiftY);
            jsonDic.Add(AppConstants.ImageDataSourceKey, imageIDs);
            ArrayList tiles = new ArrayList();
            foreach (TileBase tile in cells)
            {
                tiles.Add(tile.SaveState(new Dictionary<object, object>()));
            }
            jsonDic.Add("cells", tiles);
            return jsonDic;
        }

        /// <summary>
        /// Reads what SaveState wrote after a JSON round trip: whole numbers come back as long,
        /// lists as JArray and tiles as JObject. Missing keys keep their current values, and every
        /// photo is loaded again from its path.
        /// </summary>
        public virtual void RestoreState(Dictionary<object, object> jsonDic)
        {
            object value;
            if (jsonDic.TryGetValue(TitleKey, out value))
                title = (string)value;
            if (jsonDic.TryGetValue(AppConstants.WidthKey, out value))
                exportWidth = (int)(long)value;
            if (jsonDic.TryGetValue(AppConstants.HeightKey, out value))
                exportHeight = (int)(long)value;
            if (jsonDic.TryGetValue(AppConstants.SpacingKey, out value))
                spacingRatio = (double)value;
            if (jsonDic.TryGetValue(AppConstants.CornerRadiusKey, out value))
                cornerRadiusRatio = (double)value;
            if (jsonDic.TryGetValue("shadow", out value))
                hasShadow = (bool)value;
            if (jsonDic.TryGetValue(AppConstants.ShadowBlurKey, out value))
                shadowBlur = (double)value;
            if (jsonDic.TryGetValue("shadowx", out value))
                shadowShiftX = (double)value;
            if (jsonDic.TryGetValue("shadowy", out value))
                shadowShiftY = (double)value;
            if (jsonDic.TryGetValue(AppConstants.ImageDataSourceKey, out value))
            {
                imageIDs.Clear();
                cachedImages.Clear();
                foreach (JToken path in (JArray)value)
                {
                    imageIDs.Add((string)path);
                    cachedImages[(string)path] = LoadBitmap((string)path);
                }
            }
            if (jsonDic.TryGetValue("cells", out value))
            {
                cells.Clear();
                foreach (JObject item in (JArray)value)
                {
                    TileBase tile = CreateTile();
                    tile.RestoreState(item.ToObject<Dictionary<object, object>>());
                    cells.Add(tile);
                }
            }
            ClearSelection();
        }

        public virtual void Resize(int type, int width, int height)
        {
            MakeValid();
            exportWidth = width;
            exportHeight = height;
        }

        /// <summary>
        /// Runs before every layout change: the tiles may move or go, so the selection is dropped
        /// and any drag ends.
        /// </summary>
        public void MakeValid()
        {
            focusIndex = -1;
            DragState = false;
        }

        public void ClearSelection()
        {
            focusIndex = -1;
        }

        /// <summary>
        /// Runs just before another tile takes the focus, and ends any drag left over.
        /// </summary>
        public void OnSelectionChanging()
        {
            DragState = false;
        }

        /// <summary>
        /// Asks for a photo that replaces id everywhere; the tiles that showed id lose their frame.
        /// </summary>
        public void ChoosePic(string id)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = ImageFilter;
            if (dialog.ShowDialog() != true)
                return;

            string path = dialog.FileName;
            // A photo is listed once: one already on the board leaves the board as it was.
            if (imageIDs.Contains(path))
                return;
            BitmapImage bitmap = LoadBitmap(path);
            imageIDs[imageIDs.IndexOf(id)] = path;
            cachedImages.Remove(id);
            cachedImages[path] = bitmap;
            foreach (TileBase tile in cells)
            {
                if (tile.id == id)
                {
                    tile.id = path;
                    tile.state = null;
                }
            }
        }

        /// <summary>
        /// A copy of imageIDs in random order.
        /// </summary>
        public ArrayList GetShuffledImageIDs()
        {
            ArrayList remaining = new ArrayList(imageIDs);
            ArrayList shuffled = new ArrayList();
            while (remaining.Count > 0)
            {
                int index = RandomHelper.Random(remaining.Count);
                shuffled.Add(remaining[index]);
                remaining.RemoveAt(index);
            }
            return shuffled;
        }

        public BitmapImage GetBitmap(string id, bool isSnapshot, int size)
        {
            return cachedImages[id];
        }

        /// <summary>
        /// Draws the photo of id as DrawBitmap does, clipped to rect with corners of radius, in a
        /// child visual of parent. Every caller passes false for unused.
        /// </summary>
        public void DrawImage(ContainerVisual parent, string id, bool isSnapshot, bool unused, Rect rect, ImageFrame state, double opacity, double radius = 0)
        {
            ContainerVisual clipped = new ContainerVisual();
            clipped.Clip = new RectangleGeometry(rect, radius, radius);
            DrawBitmap(clipped, GetBitmap(id, isSnapshot, -1), rect, state, opacity);
            parent.Children.Add(clipped);
        }

        /// <summary>
        /// Draws the whole photo, unclipped, so that the part the frame selects fills rect. The
        /// frame's Scale is the visible share of the photo's width, ComputeHeight the share of its
        /// height, and CenterX, CenterY the visible centre; a null frame fits the photo to rect, and
        /// the photo always fills rect.
        /// </summary>
        public void DrawBitmap(ContainerVisual parent, BitmapImage bitmap, Rect rect, ImageFrame state, double opacity)
        {
            if (state == null)
            {
                state = ImageFrame.CreateFitted(bitmap, rect.Width, rect.Height);
            }
            else
            {
                // A frame set for another tile shape is fitted inside the photo for rect, on a copy.
                state = new ImageFrame(state.CenterX, state.CenterY, state.Scale);
                state.FitInside(bitmap, rect.Width, rect.Height);
            }
            double photoWidth = rect.Width / state.Scale;
            double photoHeight = rect.Height / state.ComputeHeight(bitmap, rect.Width, rect.Height);
            Rect photoRect = new Rect(rect.X + rect.Width / 2.0 - state.CenterX * photoWidth, rect.Y + rect.Height / 2.0 - state.CenterY * photoHeight, photoWidth, photoHeight);

            DrawingVisual visual = new DrawingVisual();
            visual.Opacity = opacity;
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawImage(bitmap, photoRect);
            }
            parent.Children.Add(visual);
        }
    }
}
