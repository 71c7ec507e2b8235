/*
 * Lets the user pick a rectangular region of a bitmap by dragging a frame over a scaled preview,
 * and returns that region cut from the full-resolution source. LoadImage must run first: it fits
 * the picture into the central 80% of the panel, renders it once into a background bitmap and
 * places the frame a little outside the picture. While no left button is down, mouse moves decide
 * which edges, or the whole frame, the pointer is over. A press snapshots the frame and pointer,
 * and left-button moves resize or move the frame from that snapshot. Release flips any negative
 * size, and GetImage maps the frame back through the zoom to crop the source.
 */
using Library.Helper;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// All rectangles kept here are in panel pixels; only GetImage converts to source-bitmap
    /// pixels.
    /// </summary>
    public class ImageCutter : Panel
    {
        /// <summary>
        /// Panel pixels per source pixel, never above 1, so a small picture is shown at its own
        /// size and never enlarged.
        /// </summary>
        private double zoom;

        /// <summary>
        /// Half-transparent black laid over everything outside the frame.
        /// </summary>
        private readonly Brush brush = new SolidBrush(Color.FromArgb(128, Color.Black));

        /// <summary>
        /// Panel-sized copy of the scaled picture on white, drawn whole on each paint so the source
        /// is not rescaled on every mouse move.
        /// </summary>
        private Bitmap bitmapBackground;

        private Bitmap bitmapSource;

        private Rectangle rectContent;

        /// <summary>
        /// The selection frame; while an edge is dragged past the opposite one, its width or height
        /// can be negative until the button is released.
        /// </summary>
        private Rectangle rectCutter;

        /// <summary>
        /// Panel size captured by LoadImage; painting uses these rather than the current Width and
        /// Height.
        /// </summary>
        private int dispW;

        private int dispH;

        private int imgW;

        private int imgH;

        /// <summary>
        /// Letters U, D, L, R for the edges near the pointer (combined in that order, e.g. "UL"),
        /// "ALL" when inside the frame, empty otherwise.
        /// </summary>
        private string whichEdges;

        /// <summary>
        /// Offsets between the pointer and the grabbed edge at the press, so the edge keeps that
        /// offset while dragged instead of jumping to the pointer.
        /// </summary>
        private int gapX;

        private int gapY;

        private Point startPoint;

        private Rectangle rectangleLast;

        public ImageCutter()
        {
            // The control repaints on every drag step, so painting is done in WM_PAINT only and
            // double-buffered to avoid flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            BackColor = Color.White;
        }

        public void LoadImage(Bitmap bitmap)
        {
            bitmapSource = bitmap;
            bitmapBackground?.Dispose();
            dispW = Width;
            dispH = Height;
            imgW = bitmap.Width;
            imgH = bitmap.Height;
            // Example: a 500x400 panel and a 1000x500 image give zoom = min(0.4, 0.64, 1.0) = 0.4,
            // so the picture shows as 400x200.
            zoom = MathHelper.Min(new double[] { dispW * 0.8 / imgW, dispH * 0.8 / imgH, 1.0 });
            int scaledW = (int)(imgW * zoom);
            int scaledH = (int)(imgH * zoom);
            // Centers the scaled picture in the central 80% area; continuing the example, x = 50 +
            // 0 = 50 and y = 40 + (320 - 200) / 2 = 100.
            int x = (int)(dispW * 0.1 + (dispW * 0.8 - scaledW) / 2.0);
            int y = (int)(dispH * 0.1 + (dispH * 0.8 - scaledH) / 2.0);
            rectContent = new Rectangle(x, y, scaledW, scaledH);
            bitmapBackground = new Bitmap(dispW, dispH);
            Graphics graphics = Graphics.FromImage(bitmapBackground);
            graphics.Clear(Color.White);
            graphics.DrawImage(bitmapSource, rectContent);
            graphics.Dispose();
            // The starting frame extends 2.5% of the panel width beyond the picture on every side,
            // vertical sides included; in the example it becomes (38, 88, 425, 225).
            rectCutter = new Rectangle(rectContent.X - (int)(dispW * 0.025), rectContent.Y - (int)(dispW * 0.025), rectContent.Width + (int)(dispW * 0.05), rectContent.Height + (int)(dispW * 0.05));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (bitmapSource == null)
            {
                return;
            }

            Graphics graphics = e.Graphics;
            graphics.DrawImage(bitmapBackground, 0, 0);
            // DrawRectangle covers one pixel beyond Right and Bottom, so the shaded bands below
            // start at Bottom + 1 and Right + 1 and span Height + 1 rows, leaving the blue outline
            // unshaded.
            graphics.DrawRectangle(Pens.Blue, rectCutter);
            Rectangle[] rects = new Rectangle[4]
            {
        new Rectangle(0, 0, dispW, rectCutter.Top),
        new Rectangle(0, rectCutter.Bottom + 1, dispW, dispH),
        new Rectangle(0, rectCutter.Top, rectCutter.Left, rectCutter.Height + 1),
        new Rectangle(rectCutter.Right + 1, rectCutter.Top, dispW - rectCutter.Right, rectCutter.Height + 1)
            };
            graphics.FillRectangles(brush, rects);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Runs for any button; the recorded values are used only by left-button moves in
            // OnMouseMove.
            switch (whichEdges)
            {
                case "U":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    // Copy of the frame at the press; each move recomputes from this snapshot and
                    // the total pointer shift, so rounding and clamping do not accumulate.
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "D":
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "L":
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "R":
                    gapX = e.X - rectCutter.Right;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "UL":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "UR":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.Right;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "DL":
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "DR":
                    gapX = e.X - rectCutter.Right;
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
                case "ALL":
                    startPoint = e.Location;
                    rectangleLast = new Rectangle(rectCutter.Location, rectCutter.Size);
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int distTop = Math.Abs(e.Y - rectCutter.Y);
            int distBottom = Math.Abs(e.Y - rectCutter.Bottom);
            int distLeft = Math.Abs(e.X - rectCutter.X);
            int distRight = Math.Abs(e.X - rectCutter.Right);
            // The grabbed edges are found only while the left button is up, so a drag keeps its
            // mode even after the pointer leaves the edge. Each test measures distance to the
            // edge's whole line, not just its segment.
            if (e.Button != MouseButtons.Left)
            {
                whichEdges = "";
                if (distTop < 10)
                {
                    whichEdges += "U";
                }

                if (distBottom < 10)
                {
                    whichEdges += "D";
                }

                if (distLeft < 10)
                {
                    whichEdges += "L";
                }

                if (distRight < 10)
                {
                    whichEdges += "R";
                }
            }

            // Strings such as "UD", produced when the frame is under 10 pixels tall or wide, match
            // no case: the cursor keeps its shape and a drag moves nothing.
            switch (whichEdges)
            {
                case "U":
                case "D":
                    Cursor = Cursors.SizeNS;
                    break;
                case "L":
                case "R":
                    Cursor = Cursors.SizeWE;
                    break;
                case "UL":
                case "DR":
                    Cursor = Cursors.SizeNWSE;
                    break;
                case "UR":
                case "DL":
                    Cursor = Cursors.SizeNESW;
                    break;
                case "":
                    if (rectCutter.Contains(e.Location))
                    {
                        whichEdges = "ALL";
                        Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                    }

                    break;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Ignores a move that would push the grabbed edge, offset by the press gap,
                // outside the panel.
                if (e.X - gapX < 0 || e.Y - gapY < 0 || e.X > Width - 1 + gapX || e.Y > Height - 1 + gapY)
                {
                    return;
                }

                switch (whichEdges)
                {
                    case "U":
                        // The bottom stays fixed. Example: top at 88, height 225, pressed at y 90
                        // (gapY 2), moved to y 70 gives top 68 and height 245, bottom still 313.
                        rectCutter.Y = e.Y - gapY;
                        rectCutter.Height = rectangleLast.Height + startPoint.Y - e.Y;
                        break;
                    case "D":
                        rectCutter.Height = rectangleLast.Height + e.Y - startPoint.Y;
                        break;
                    case "L":
                        rectCutter.X = e.X - gapX;
                        rectCutter.Width = rectangleLast.Width + startPoint.X - e.X;
                        break;
                    case "R":
                        rectCutter.Width = rectangleLast.Width + e.X - startPoint.X;
                        break;
                    case "UL":
                        rectCutter.Y = e.Y - gapY;
                        rectCutter.Height = rectangleLast.Height + startPoint.Y - e.Y;
                        rectCutter.X = e.X - gapX;
                        rectCutter.Width = rectangleLast.Width + startPoint.X - e.X;
                        break;
                    case "UR":
                        rectCutter.Y = e.Y - gapY;
                        rectCutter.Height = rectangleLast.Height + startPoint.Y - e.Y;
                        rectCutter.Width = rectangleLast.Width + e.X - startPoint.X;
                        break;
                    case "DL":
                        rectCutter.Height = rectangleLast.Height + e.Y - startPoint.Y;
                        rectCutter.X = e.X - gapX;
                        rectCutter.Width = rectangleLast.Width + startPoint.X - e.X;
                        break;
                    case "DR":
                        rectCutter.Width = rectangleLast.Width + e.X - startPoint.X;
                        rectCutter.Height = rectangleLast.Height + e.Y - startPoint.Y;
                        break;
                    case "ALL":
                        // Moving adds the pointer's total shift to the snapshot position and
                        // leaves the size unchanged.
                        rectCutter.X = rectangleLast.X + e.X - startPoint.X;
                        rectCutter.Y = rectangleLast.Y + e.Y - startPoint.Y;
                        break;
                }

                // Clamping shifts the frame back inside the panel rather than shrinking it.
                if (rectCutter.X < 0)
                {
                    rectCutter.X = 0;
                }

                if (rectCutter.Y < 0)
                {
                    rectCutter.Y = 0;
                }

                if (rectCutter.X + rectCutter.Width > Width - 1)
                {
                    rectCutter.X = Width - rectCutter.Width - 1;
                }

                if (rectCutter.Y + rectCutter.Height > Height - 1)
                {
                    rectCutter.Y = Height - rectCutter.Height - 1;
                }

                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Example: X 100, Width -30 after dragging the right edge past the left becomes X
                // 70, Width 30, covering the same pixels.
                if (rectCutter.Width < 0)
                {
                    rectCutter.X += rectCutter.Width;
                    rectCutter.Width = -rectCutter.Width;
                }

                if (rectCutter.Height < 0)
                {
                    rectCutter.Y += rectCutter.Height;
                    rectCutter.Height = -rectCutter.Height;
                }

                Invalidate();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            if (bitmapSource == null || Width == 0 || Height == 0)
            {
                return;
            }

            // Rebuilds the layout for the new size, which also resets the frame around the whole
            // picture. A panel without area, as when its form is minimized, keeps the old layout
            // until it has a size again.
            LoadImage(bitmapSource);
        }

        public Bitmap GetImage(bool disposeSource)
        {
            // The part of the frame outside the picture is dropped; a frame lying wholly off the
            // picture yields an empty intersection and no image.
            Rectangle rectangle = Rectangle.Intersect(rectCutter, rectContent);
            if (rectangle == Rectangle.Empty)
            {
                return null;
            }

            // Converts to source pixels by removing the picture's offset and dividing by zoom,
            // truncating. Example: zoom 0.4 and intersection (50, 100, 400, 200) with the picture
            // at (50, 100) give (0, 0, 1000, 500).
            rectangle.X = (int)((rectangle.X - rectContent.X) / zoom);
            rectangle.Y = (int)((rectangle.Y - rectContent.Y) / zoom);
            rectangle.Width = (int)(rectangle.Width / zoom);
            rectangle.Height = (int)(rectangle.Height / zoom);
            Bitmap bitmap = BitmapHelper.CreatBlankBitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(bitmap);
            // Copies the source region one to one into the new bitmap.
            graphics.DrawImage(bitmapSource, new Rectangle(0, 0, rectangle.Width, rectangle.Height), rectangle, GraphicsUnit.Pixel);
            graphics.Dispose();
            // The cropped bitmap and the disposeSource flag go to BitmapHelper.RemoveWhiteEdge,
            // and whatever it returns, including null, is this method's result.
            Bitmap result = BitmapHelper.RemoveWhiteEdge(bitmap, null, disposeSource, 2);
            // The images are freed only when a result exists. The fields are cleared with them,
            // so the control paints nothing until LoadImage is given a new bitmap.
            if (result != null && disposeSource)
            {
                bitmapSource?.Dispose();
                bitmapBackground?.Dispose();
                bitmapSource = null;
                bitmapBackground = null;
            }

            return result;
        }
    }
}
