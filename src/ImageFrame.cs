/*
 * Describes a crop window over an image in coordinates normalized to 0..1 of the image. CenterX
 * and CenterY give the window's center, and Scale gives its width as a fraction of image width.
 * The height fraction is never stored: ComputeHeight derives it from Scale, the image aspect and
 * the viewport aspect (width/height). CreateFitted builds a centered starting frame, MoveBy pans
 * it with clamping to the image edges, and FitInside shrinks Scale when the frame spills past an
 * edge.
 */
using System.Windows.Media.Imaging;

namespace App
{
    class ImageFrame
    {
        public double CenterX, CenterY, Scale;
        public ImageFrame(double centerX, double centerY, double scale)
        {
            this.CenterX = centerX;
            this.CenterY = centerY;
            this.Scale = scale;
        }

        /// <summary>
        /// Height fraction = Scale × image aspect ÷ viewport aspect; e.g. Scale 0.5, image 200×100,
        /// viewport 100×100 gives 0.5×2÷1 = 1.
        /// </summary>
        public double ComputeHeight(BitmapImage image, double width, double height)
        {
            return ((this.Scale * image.Width) / (image.Height * (width / height)));
        }

        public bool IsOutsideBounds(BitmapImage image, double width, double height)
        {
            double frameHeight = this.ComputeHeight(image, width, height);
            double halfWidth = this.Scale / 2;
            double halfHeight = frameHeight / 2d;
            // The 1e-9 slack keeps rounding error from flagging a frame that exactly touches an
            // edge.
            if (this.CenterX + halfWidth > 1.000000001 || this.CenterX - halfWidth < -0.000000001 || this.CenterY + halfHeight > 1.000000001 || this.CenterY - halfHeight < -0.000000001)
            {
                return true;
            }
            return false;
        }

        public bool FitInside(BitmapImage image, double width, double height)
        {
            if (this.IsOutsideBounds(image, width, height))
            {
                double maxWidth, maxHeight;
                // Picks the nearer edge on each axis, so maxWidth and maxHeight are the largest
                // extents that fit around the unchanged center.
                if (this.CenterX <= 0.5 && this.CenterY <= 0.5)
                {
                    maxWidth = 2 * this.CenterX;
                    maxHeight = 2 * this.CenterY;
                }
                else if (this.CenterX <= 0.5 && this.CenterY >= 0.5)
                {
                    maxWidth = 2 * this.CenterX;
                    maxHeight = 2 * (1 - this.CenterY);
                }
                else if (this.CenterX >= 0.5 && this.CenterY <= 0.5)
                {
                    maxWidth = 2 * (1 - this.CenterX);
                    maxHeight = 2 * this.CenterY;
                }
                else
                {
                    maxWidth = 2 * (1 - this.CenterX);
                    maxHeight = 2 * (1 - this.CenterY);
                }

                // Compares pixel aspects: if the viewport is narrower than the largest allowed
                // box, height is the limit and Scale is solved so that ComputeHeight equals
                // maxHeight; otherwise width limits and Scale becomes maxWidth.
                if (width / height < ((maxWidth * image.Width) / (maxHeight * image.Height)))
                {
                    this.Scale = (width * maxHeight * image.Height) / (height * image.Width);
                }
                else
                {
                    this.Scale = maxWidth;
                }
                return true;
            }
            return false;
        }

        public static ImageFrame CreateFitted(BitmapImage image, double width, double height)
        {
            double scale;
            // A viewport narrower than the image shrinks the width so the full height fits; e.g.
            // image 200×100 in a 100×100 view gives 100×100 ÷ (200×100) = 0.5.
            if (width / height < (image.Width / image.Height))
            {
                scale = (image.Height * width) / (image.Width * height);
            }
            else
            {
                scale = 1d;
            }
            return new ImageFrame(0.5, 0.5, scale);
        }

        public void MoveBy(BitmapImage image, double width, double height, double deltaX, double deltaY)
        {
            // Converts pixel deltas to normalized offsets; e.g. Scale 0.5, width 100, deltaX 20
            // gives 0.1, moving CenterX from 0.5 to 0.4.
            double offsetX = (deltaX * this.Scale) / width;
            double frameHeight = this.ComputeHeight(image, width, height);
            double offsetY = (deltaY * frameHeight) / height;
            // A move that would cross an edge snaps the frame flush to that edge instead of moving
            // part way.
            if (this.CenterX - offsetX - this.Scale / 2 < 0)
            {
                this.CenterX = this.Scale / 2d;
            }
            else if (this.CenterX - offsetX + this.Scale / 2 > 1)
            {
                this.CenterX = 1d - this.Scale / 2;
            }
            else
            {
                this.CenterX -= offsetX;
            }

            if (this.CenterY - offsetY - frameHeight / 2 < 0)
            {
                this.CenterY = frameHeight / 2d;
            }
            else if (this.CenterY - offsetY + frameHeight / 2 > 1)
            {
                this.CenterY = 1d - frameHeight / 2;
            }
            else
            {
                this.CenterY -= offsetY;
            }
        }
    }
}
