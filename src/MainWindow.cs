/*
 * Builds the whole editor UI in code around one current board, which is replaced whenever the
 * layout changes or a design is opened. Every menu command, slider and key passes through to that
 * board and then calls Refresh. Refresh sizes the render host to the board's export size in pixels
 * and invalidates it so the page is drawn again. Switching layouts carries over the page size and
 * the photos. Designs are saved as a JSON dictionary, and on opening the stored title picks which
 * layout restores them. Export draws the same page as a snapshot into a bitmap and encodes it as
 * JPEG, PNG or TIFF.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// The editor window: a menu, the style controls and the page, which shows one layout board.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// This order sets both the Layout menu order and the order in which OpenDesign tries
        /// titles.
        /// </summary>
        private static readonly string[] Layouts = { AppConstants.GridLayout, AppConstants.MosaicLayout, AppConstants.CenterFrameLayout, AppConstants.ZigMosaicLayout, AppConstants.HexagonLayout };
        private const string DesignFilter = AppConstants.DesignFormatLabel + "|*." + AppConstants.DesignFileExtension;

        /// <summary>
        /// Handlers read this field at event time, so after SwitchLayout or OpenDesign replaces it
        /// they act on the new board.
        /// </summary>
        private BoardBase board;
        private RenderHost host;
        private Slider spacingSlider;
        private Slider cornerSlider;
        private CheckBox shadowBox;
        private MenuItem fixedGridItem;

        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }

        public MainWindow()
        {
            board = CreateBoard(AppConstants.GridLayout);
            host = new RenderHost();
            host.Renderer = this;
            host.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                // Capturing keeps move and up events coming to the host after the pointer leaves
                // it. The move and up handlers act only while captured, so a drag must begin on
                // the page.
                host.CaptureMouse();
                // The Viewbox scales the host, but positions relative to the host stay in its own
                // units, which Refresh sets to the board's page pixels.
                board.OnMouseDown(host, e.GetPosition(host), host.ActualWidth, host.ActualHeight);
                Refresh();
            };
            host.MouseMove += delegate (object sender, MouseEventArgs e)
            {
                if (host.IsMouseCaptured)
                {
                    board.OnMouseMove(host, e.GetPosition(host), host.ActualWidth, host.ActualHeight);
                    Refresh();
                }
            };
            host.MouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs e)
            {
                if (host.IsMouseCaptured)
                {
                    host.ReleaseMouseCapture();
                    board.OnMouseUp(host, e.GetPosition(host), host.ActualWidth, host.ActualHeight);
                    Refresh();
                }
            };
            KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Delete)
                {
                    board.DeleteSelected();
                    Refresh();
                }
            };

            Menu menu = new Menu();
            MenuItem file = AddItem(menu, "_File", null);
            AddItem(file, "Add Photos...", AddPhotos);
            AddItem(file, "Open Design...", OpenDesign);
            AddItem(file, "Save Design...", SaveDesign);
            AddItem(file, "Export...", Export);

            MenuItem layout = AddItem(menu, "_Layout", null);
            foreach (string name in Layouts)
            {
                string layoutName = name;
                // CreateBoard runs on every click, so even picking the current layout gives a
                // fresh board of that layout, carrying over the page size and photos.
                AddItem(layout, layoutName, delegate { SwitchLayout(CreateBoard(layoutName)); });
            }

            MenuItem edit = AddItem(menu, "_Edit", null);
            AddItem(edit, "Shuffle", delegate { board.Relayout(); });
            AddItem(edit, "Delete", delegate { board.DeleteSelected(); });
            AddItem(edit, "Replace...", delegate { board.EditSelected(); });
            AddItem(edit, "Landscape", delegate { board.ToggleOrientation(0); });
            AddItem(edit, "Portrait", delegate { board.ToggleOrientation(1); });
            edit.Items.Add(new Separator());
            // The row and column commands apply only to the grid board; on other layouts they do
            // nothing.
            AddItem(edit, "Add Row", delegate { ForGrid(grid => grid.AddRow()); });
            AddItem(edit, "Remove Row", delegate { ForGrid(grid => grid.RemoveRow()); });
            AddItem(edit, "Add Column", delegate { ForGrid(grid => grid.AddColumn()); });
            AddItem(edit, "Remove Column", delegate { ForGrid(grid => grid.RemoveColumn()); });
            edit.Items.Add(new Separator());
            // Only the GridMosaicLayout board supports this and the fixed grid; other boards
            // ignore both items.
            AddItem(edit, "Swap with Locked Tile", delegate
            {
                GridMosaicLayout centerFrame = board as GridMosaicLayout;
                if (centerFrame != null)
                    centerFrame.SwapWithFirstLocked();
            });
            fixedGridItem = AddItem(edit, "Fixed Grid", delegate
            {
                GridMosaicLayout centerFrame = board as GridMosaicLayout;
                if (centerFrame != null)
                {
                    // A checkable MenuItem toggles IsChecked before raising Click, so this reads
                    // the new state. The field is already assigned by the time a click can occur.
                    centerFrame.FixedGridEnabled = fixedGridItem.IsChecked;
                    centerFrame.Relayout();
                }
            });
            // Set after AddItem because AddItem creates the item. AddItem's wrapper also calls
            // Refresh after Relayout.
            fixedGridItem.IsCheckable = true;

            MenuItem page = AddItem(menu, "_Page", null);
            AddPageSize(page, AppConstants.StandardWidth, AppConstants.StandardHeight);
            AddPageSize(page, AppConstants.LargeWidth, AppConstants.StandardWidth);
            AddPageSize(page, AppConstants.MediumSize, AppConstants.MediumSize);

            // Both sliders start at 0, their default minimum. Their values are written straight
            // into the board's ratio fields.
            spacingSlider = new Slider { Maximum = 0.3, Width = 120 };
            spacingSlider.ValueChanged += delegate { board.spacingRatio = spacingSlider.Value; Refresh(); };
            cornerSlider = new Slider { Maximum = 0.15, Width = 120 };
            cornerSlider.ValueChanged += delegate { board.cornerRadiusRatio = cornerSlider.Value; Refresh(); };
            shadowBox = new CheckBox { Content = "Shadow", VerticalAlignment = VerticalAlignment.Center };
            // IsChecked is a nullable bool, so comparing with true turns an indeterminate state
            // into false.
            shadowBox.Click += delegate { board.hasShadow = shadowBox.IsChecked == true; Refresh(); };
            StackPanel style = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            style.Children.Add(new Label { Content = "Spacing" });
            style.Children.Add(spacingSlider);
            style.Children.Add(new Label { Content = "Corners" });
            style.Children.Add(cornerSlider);
            style.Children.Add(shadowBox);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel.SetDock(style, Dock.Top);
            root.Children.Add(menu);
            root.Children.Add(style);
            root.Children.Add(new Viewbox { Child = host, Margin = new Thickness(8) });
            root.Background = Brushes.Gray;
            Content = root;
            Width = 900;
            Height = 700;
            // This must run after the sliders, the check box and fixedGridItem exist, because
            // ShowBoard copies the board's settings into them.
            ShowBoard();
        }

        /// <summary>
        /// Clears visuals and adds a white page with the board drawn on it.
        /// </summary>
        public void RenderVisuals(VisualCollection visuals, double width, double height)
        {
            visuals.Clear();
            // False marks the on-screen drawing, as opposed to the snapshot used by Export.
            visuals.Add(DrawPage(width, height, false));
        }

        private ContainerVisual DrawPage(double width, double height, bool isSnapshot)
        {
            ContainerVisual page = new ContainerVisual();
            DrawingVisual paper = new DrawingVisual();
            using (DrawingContext dc = paper.RenderOpen())
            {
                // The white paper is added first, so the visuals the board adds afterwards draw on
                // top of it.
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            }
            page.Children.Add(paper);
            board.Render(page, width, height, isSnapshot);
            return page;
        }

        /// <summary>
        /// Any name not listed falls through to the hexagon board, including
        /// AppConstants.HexagonLayout itself.
        /// </summary>
        private static BoardBase CreateBoard(string layout)
        {
            switch (layout)
            {
                case AppConstants.GridLayout:
                    return new MemoryBoard();
                case AppConstants.MosaicLayout:
                    return new MosaicLayout();
                case AppConstants.CenterFrameLayout:
                    return new GridMosaicLayout();
                case AppConstants.ZigMosaicLayout:
                    return new CurveEditor();
                default:
                    return new HexBoard();
            }
        }

        /// <summary>
        /// A null command makes a plain submenu header. Every other item runs its command and then
        /// Refresh, so each menu action redraws the page.
        /// </summary>
        private MenuItem AddItem(ItemsControl parent, string header, Action command)
        {
            MenuItem item = new MenuItem { Header = header };
            if (command != null)
            {
                item.Click += delegate { command(); Refresh(); };
            }
            parent.Items.Add(item);
            return item;
        }

        private void AddPageSize(MenuItem page, int width, int height)
        {
            // The header text comes from LayoutDescription, so it describes the size at the
            // default dpi rather than showing raw pixel counts.
            string header = new LayoutDescription(width, height, AppConstants.DefaultDpi, null, true, false).Describe();
            AddItem(page, header, delegate { board.Resize(0, width, height); });
        }

        private void ForGrid(Action<MemoryBoard> command)
        {
            // The grid refills its cells by cycling through the photos, so it changes only while
            // it has some.
            MemoryBoard grid = board as MemoryBoard;
            if (grid != null && grid.imageIDs.Count > 0)
                command(grid);
        }

        /// <summary>
        /// Puts next in place of the board with the same page size and photos.
        /// </summary>
        private void SwitchLayout(BoardBase next)
        {
            // The page size is set before the photos are added. The id list is copied into a new
            // ArrayList so the old and new boards do not hold the same list object.
            next.Resize(0, board.exportWidth, board.exportHeight);
            next.AddImages(new ArrayList(board.imageIDs), board.cachedImages);
            board = next;
            ShowBoard();
        }

        private void ShowBoard()
        {
            Title = board.title;
            spacingSlider.Value = board.spacingRatio;
            cornerSlider.Value = board.cornerRadiusRatio;
            shadowBox.IsChecked = board.hasShadow;
            GridMosaicLayout centerFrame = board as GridMosaicLayout;
            fixedGridItem.IsEnabled = centerFrame != null;
            // The item is unchecked and disabled for every board except GridMosaicLayout.
            fixedGridItem.IsChecked = centerFrame != null && centerFrame.FixedGridEnabled;
            Refresh();
        }

        /// <summary>
        /// Sizes the page on screen to the board's page and draws it again.
        /// </summary>
        private void Refresh()
        {
            // The host takes the page size in pixels as its size, and the Viewbox scales that to
            // the window.
            host.Width = board.exportWidth;
            host.Height = board.exportHeight;
            host.InvalidateVisual();
        }

        private void AddPhotos()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = BoardBase.ImageFilter, Multiselect = true };
            if (dialog.ShowDialog(this) != true)
                return;

            ArrayList paths = new ArrayList();
            Dictionary<string, BitmapImage> images = new Dictionary<string, BitmapImage>();
            foreach (string path in dialog.FileNames)
            {
                // Paths the board already has are skipped, so adding the same photo twice neither
                // reloads nor duplicates it. Each new bitmap is keyed by its path.
                if (!board.imageIDs.Contains(path))
                {
                    paths.Add(path);
                    images[path] = BoardBase.LoadBitmap(path);
                }
            }
            board.AddImages(paths, images);
        }

        private void OpenDesign()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = DesignFilter };
            if (dialog.ShowDialog(this) != true)
                return;

            // The title tells which layout saved the file.
            Dictionary<object, object> state = JsonConvert.DeserializeObject<Dictionary<object, object>>(File.ReadAllText(dialog.FileName));
            // Each layout builds a throwaway board just to compare its title. If no title matches,
            // or the file has no title, the current board stays as it was.
            foreach (string layout in Layouts)
            {
                BoardBase candidate = CreateBoard(layout);
                if (state.ContainsKey(BoardBase.TitleKey) && candidate.title == (string)state[BoardBase.TitleKey])
                {
                    candidate.RestoreState(state);
                    board = candidate;
                    ShowBoard();
                    return;
                }
            }
        }

        private void SaveDesign()
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = DesignFilter, DefaultExt = AppConstants.DesignFileExtension };
            if (dialog.ShowDialog(this) == true)
            {
                // The board fills an empty dictionary, which is written as JSON that OpenDesign
                // can read back.
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(board.SaveState(new Dictionary<object, object>())));
            }
        }

        private void Export()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = AppConstants.JpegFormatLabel + "|*.jpg|" + AppConstants.PngFormatLabel + "|*.png|" + AppConstants.TiffFormatLabel + "|*.tiff";
            if (dialog.ShowDialog(this) != true)
                return;

            // The bitmap is exportWidth by exportHeight pixels, the same size Refresh gives the
            // host on screen.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(board.exportWidth, board.exportHeight, AppConstants.ScreenDpi, AppConstants.ScreenDpi, PixelFormats.Pbgra32);
            // True marks this as a snapshot for export, unlike the on-screen drawing in
            // RenderVisuals.
            bitmap.Render(DrawPage(board.exportWidth, board.exportHeight, true));
            BitmapEncoder encoder;
            // FilterIndex is 1-based and follows the filter order above: 1 is JPEG, 2 is PNG, and
            // anything else falls to TIFF.
            if (dialog.FilterIndex == 1)
                encoder = new JpegBitmapEncoder { QualityLevel = AppConstants.DefaultQuality };
            else if (dialog.FilterIndex == 2)
                encoder = new PngBitmapEncoder();
            else
                encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // File.Create overwrites an existing file at that path.
            using (FileStream stream = File.Create(dialog.FileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
