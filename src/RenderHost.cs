/*
 * A FrameworkElement whose children are visuals that MainWindow.RenderVisuals fills on each render
 * pass, given the element's current size; the overrides expose that collection to WPF's visual
 * tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App
{
    public class RenderHost:FrameworkElement
    {
        public MainWindow Renderer;
        VisualCollection visuals;
        public RenderHost()
        {
            // Passing this makes the collection parent its visuals to this element.
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // With no Renderer set, a render pass leaves the visuals unchanged.
            if (Renderer!=null)
            {
                Renderer.RenderVisuals(visuals, ActualWidth, ActualHeight);
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }
    }
}
