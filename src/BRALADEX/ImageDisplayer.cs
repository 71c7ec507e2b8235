/*
 * Shows a bitmap on a scaled work area inside a WinForms control, where the mouse wheel zooms and
 * dragging pans the view or moves the image. LoadImage builds full, half, quarter and eighth size
 * copies. ConnectToControl then hooks the mouse and paint events and derives the zoom and two
 * rectangles. maximumRect is the whole maxSize work area in control pixels, and contentRect is the
 * image placed at offset inside it. offset and lastLocationPoint hold work-area pixels. Each
 * handler that changes zoom, offset or position recomputes the rectangles it affects and
 * invalidates the control, and Paint composes one frame from that state. Call LoadImage before
 * ConnectToControl, because centering and sizing read imageW and imageH.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    public class ImageDisplayer
    {
        /// <summary>
        /// zoom is control pixels per work-area pixel, and the mouse wheel keeps it within
        /// [zoomMin, zoomMax].
        /// </summary>
        private const double zoomMax = 1d;
        private const double zoomMin = 0.05;
        private Font font = new Font("Arial", 13);
        private StringFormat format;
        private bool showProgressEnable;
        /// <summary>
        /// Top-left of the image within the work area, in work-area pixels. The (-1,-1) value means
        /// "not placed yet": ConnectToControl centers the image then, and keeps an existing
        /// position on later connects.
        /// </summary>
        public Point offset = new Point(-1, -1);
        /// <summary>
        /// Carving progress in image pixels; its Y is the row reached and its X the column within
        /// that row.
        /// </summary>
        private Point progressPoint;
        private LocationMode locationMode;
        private Size maxSize;
        /// <summary>
        /// Converts pixel counts to millimetres for the size labels drawn in Paint.
        /// </summary>
        private double mmPerPixel;
        private Control control;
        private double zoom;
        private Rectangle contentRect;
        private Rectangle maximumRect;
        private int imageW;
        private int imageH;
        /// <summary>
        /// Control size captured at connect time. The backing image and the pixel loops in Paint
        /// use it, so a later resize is only seen after ConnectToControl runs again.
        /// </summary>
        private int dispW;
        private int dispH;
        private Bitmap whiteImage;
        public Bitmap bitmap1X;
        private Bitmap bitmap2X;
        private Bitmap bitmap4X;
        private Bitmap bitmap8X;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// True while a delayed repaint is pending, so bursts of progress updates cause one
        /// repaint.
        /// </summary>
        private bool carveProgressIsRefreshing = false;
        /// <summary>
        /// Chosen location in work-area pixels, shown as a marker in anyPointLocation mode.
        /// </summary>
        private Point lastLocationPoint;

        public ImageDisplayer(Size maxSize, double mmPerPixel)
        {
            this.format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Far;
            this.maxSize = maxSize;
            this.mmPerPixel = mmPerPixel;

            this.contextMenu = new ContextMenuStrip();
            this.contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Add Favorite", Properties.Resources.contextMenu_favorite));
            this.contextMenu.ItemClicked += ContextMenu_ItemClicked;
        }
        /// <summary>
        /// Saves a random six-character-named PNG in the collection folder. Carve type 'P' saves
        /// the full-size copy, 'G' renders the segment list, and any other type saves nothing. The
        /// text test must match the label added in the constructor.
        /// </summary>
        private void ContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.contextMenu.Close();
            if (e.ClickedItem.Text == "Add Favorite")
            {
                if (Global.CARVE_TYPE == 'P')
                {
                    this.bitmap1X.Save(@"C:\BRALADEX\Collection\" + Tool.RandomHelper.GenerateRandomName(6) + ".png");
                    CustomView.Toast.Show(Global.formMain, CustomView.Toast.MsgType.Message, "SUCCESS!", 1);
                }
                if (Global.CARVE_TYPE == 'G')
                {
                    GcodeImage.SaveGCodeInPNG(Global.formMain.segmentList, @"C:\BRALADEX\Collection\" + Tool.RandomHelper.GenerateRandomName(6) + ".png");
                    CustomView.Toast.Show(Global.formMain, CustomView.Toast.MsgType.Message, "SUCCESS!", 1);
                }
            }
        }
        /// <summary>
        /// Each smaller copy is drawn from the previous one, not from the source. All copies use
        /// 16-bit RGB555, so alpha and some colour depth are lost. A 1000x601 source gives
        /// 1000x601, 500x300, 250x150 and 125x75.
        /// </summary>
        public void LoadImage(Bitmap bitmap)
        {
            this.imageW = bitmap.Width;
            this.imageH = bitmap.Height;

            // Each level is half the size of the previous one, and integer division drops odd
            // pixels. An image narrower than 8 pixels gives a zero-width level, which the Bitmap
            // constructor rejects. The levels of an earlier picture are freed first.
            this.bitmap1X?.Dispose();
            this.bitmap2X?.Dispose();
            this.bitmap4X?.Dispose();
            this.bitmap8X?.Dispose();
            this.bitmap1X = new Bitmap(imageW / 1, imageH / 1, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
            this.bitmap2X = new Bitmap(imageW / 2, imageH / 2, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
            this.bitmap4X = new Bitmap(imageW / 4, imageH / 4, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
            this.bitmap8X = new Bitmap(imageW / 8, imageH / 8, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);

            var g = Graphics.FromImage(bitmap1X); g.DrawImage(bitmap, new Rectangle(0, 0, imageW / 1, imageH / 1)); g.Dispose();
            var g2 = Graphics.FromImage(bitmap2X); g2.DrawImage(bitmap1X, new Rectangle(0, 0, imageW / 2, imageH / 2)); g2.Dispose();
            var g4 = Graphics.FromImage(bitmap4X); g4.DrawImage(bitmap2X, new Rectangle(0, 0, imageW / 4, imageH / 4)); g4.Dispose();
            var g8 = Graphics.FromImage(bitmap8X); g8.DrawImage(bitmap4X, new Rectangle(0, 0, imageW / 8, imageH / 8)); g8.Dispose();
        }
        /// <summary>
        /// Handlers are removed from the previous control first, so reconnecting never leaves two
        /// controls driving this instance.
        /// </summary>
        public void ConnectToControl(Control newControl, LocationMode locationMode)
        {
            if (this.control != null)
            {
                control.MouseWheel -= Control_MouseWheel;
                control.MouseDown -= Control_MouseDown;
                control.MouseMove -= Control_MouseMove;
                control.MouseUp -= Control_MouseUp;
                control.Paint -= Control_Paint;
            }
            this.control = newControl;
            this.locationMode = locationMode;
            this.dispW = control.Width;
            this.dispH = control.Height;

            whiteImage?.Dispose();
            this.whiteImage = new Bitmap(dispW, dispH, System.Drawing.Imaging.PixelFormat.Format32bppArgb); var g = Graphics.FromImage(whiteImage); g.Clear(Color.White); g.Dispose();

            control.MouseWheel += Control_MouseWheel;
            control.MouseDown += Control_MouseDown;
            control.MouseMove += Control_MouseMove;
            control.MouseUp += Control_MouseUp;
            control.Paint += Control_Paint;
            control.ContextMenuStrip = contextMenu;

            // Fits the work area's longer side into 95% of the control's shorter side. For
            // example, a 800x600 control and a 4000x3000 area give 600*0.95/4000 = 0.1425. The cap
            // below keeps small areas from being enlarged.
            zoom = Math.Min(control.Width, control.Height) * 0.95 / Math.Max(maxSize.Width, maxSize.Height);
            if (zoom > zoomMax) zoom = zoomMax;
            if (offset == new Point(-1, -1))
            {
                // Centers the image: an area 4000 wide and an image 1000 wide give offset.X =
                // 1500.
                offset.X = (maxSize.Width - imageW) / 2;
                offset.Y = (maxSize.Height - imageH) / 2;
            }
            // A 2.5% margin places the area at (20,15) in an 800x600 control. With zoom 0.1425 and
            // offset.X 1500, contentRect.X = 20 + 1500*0.1425 = 233.
            this.maximumRect = new Rectangle((int)(control.Width * 0.025), (int)(control.Height * 0.025), (int)(maxSize.Width * zoom), (int)(maxSize.Height * zoom));
            this.contentRect = new Rectangle((int)(maximumRect.X + offset.X * zoom), (int)(maximumRect.Y + offset.Y * zoom), (int)(imageW * zoom), (int)(imageH * zoom));
            control.Invalidate();
        }

        /// <summary>
        /// Point.Empty hides the progress band. The latest point is always stored, but at most one
        /// repaint is queued per 500 ms, and that repaint draws whatever point is stored when it
        /// runs. A control must already be connected.
        /// </summary>
        public void UpdateCarvingProgress(Point point)
        {
            this.showProgressEnable = point != Point.Empty;
            this.progressPoint = point;
            if (carveProgressIsRefreshing) return;
            if (carveProgressIsRefreshing == false)
            {
                carveProgressIsRefreshing = true;
                Tool.ThreadHelper.RunOnUiThreadDelayed(() =>
                {
                    this.control.Invalidate();
                    this.carveProgressIsRefreshing = false;
                }, 500, control.FindForm());
            }
        }
        /// <summary>
        /// Puts the location at the image centre in work-area pixels: offset.X 1500 and width 1000
        /// give 2000.
        /// </summary>
        public void ResetLocationPoint()
        {
            this.lastLocationPoint.X = this.offset.X + imageW / 2;
            this.lastLocationPoint.Y = this.offset.Y + imageH / 2;
        }
        /// <summary>
        /// The point is in control pixels. It is mapped back to work-area pixels by removing the
        /// area origin and dividing by zoom. With the area at (20,15) and zoom 0.1425, (77,15)
        /// becomes (400,0). A point outside the area only shows a message.
        /// </summary>
        public void UpdateLocation(Point point)
        {
            if (this.maximumRect.Contains(point))
            {
                this.lastLocationPoint.X = (int)((point.X - this.maximumRect.X) / this.zoom);
                this.lastLocationPoint.Y = (int)((point.Y - this.maximumRect.Y) / this.zoom);
                this.control.Invalidate();
            }
            else
            {
                MessageBox.Show("Please click inside of the red box.", "Location out of range.");
            }
        }
        public Point GetLocationPoint()
        {
            return this.lastLocationPoint;
        }
        /// <summary>
        /// Shifts the image and the location by the same work-area amount. The location is then
        /// clamped into [0, maxSize], and the image is clamped so that it lies fully inside the
        /// area.
        /// </summary>
        public void MoveLittle(Point offsetValue)
        {
            this.offset.Offset(offsetValue);
            this.lastLocationPoint.Offset(offsetValue);

            if (this.lastLocationPoint.X < 0) this.lastLocationPoint.X = 0;
            if (this.lastLocationPoint.Y < 0) this.lastLocationPoint.Y = 0;
            if (this.lastLocationPoint.X > this.maxSize.Width) this.lastLocationPoint.X = this.maxSize.Width;
            if (this.lastLocationPoint.Y > this.maxSize.Height) this.lastLocationPoint.Y = this.maxSize.Height;

            if (this.offset.X < 0) this.offset.X = 0;
            if (this.offset.Y < 0) this.offset.Y = 0;
            if (this.offset.X + this.imageW > this.maxSize.Width) this.offset.X = maxSize.Width - imageW;
            if (this.offset.Y + this.imageH > this.maxSize.Height) this.offset.Y = this.maxSize.Height - imageH;
            this.contentRect = new Rectangle((int)(this.maximumRect.X + this.offset.X * this.zoom), (int)(this.maximumRect.Y + this.offset.Y * this.zoom), (int)(this.imageW * this.zoom), (int)(this.imageH * this.zoom));
            this.control.Invalidate();
        }
        /// <summary>
        /// Frees the four scaled copies and the white backing image, and detaches from the control.
        /// Paint relies on these bitmaps, so no repaint may reach this instance afterwards.
        /// </summary>
        public void Dispose()
        {
            this.bitmap1X?.Dispose();
            this.bitmap2X?.Dispose();
            this.bitmap4X?.Dispose();
            this.bitmap8X?.Dispose();
            this.whiteImage?.Dispose();
            if (control != null)
            {
                control.MouseWheel -= Control_MouseWheel;
                control.MouseDown -= Control_MouseDown;
                control.MouseMove -= Control_MouseMove;
                control.MouseUp -= Control_MouseUp;
                control.Paint -= Control_Paint;
            }
        }
        /// <summary>
        /// Disabled in preview mode. Each notch scales by 1.1 or 0.9, and the area origin is moved
        /// so the work-area point under the cursor stays still. With the cursor at x=300, area X 20
        /// and scale 1.1, the new X is 300 - 280*1.1 = -8.
        /// </summary>
        private void Control_MouseWheel(object sender, MouseEventArgs e)
        {
            if (this.locationMode == LocationMode.previewLocation) return;
            double zoomValue = zoom * (e.Delta > 0 ? 1.1 : 0.9);
            if (zoomValue > zoomMax) zoomValue = zoomMax;
            if (zoomValue < zoomMin) zoomValue = zoomMin;
            double scale = zoomValue / zoom;
            this.maximumRect.X = (int)(e.Location.X - (e.Location.X - maximumRect.X) * scale);
            this.maximumRect.Y = (int)(e.Location.Y - (e.Location.Y - maximumRect.Y) * scale);
            this.maximumRect.Width = (int)(maxSize.Width * zoomValue);
            this.maximumRect.Height = (int)(maxSize.Height * zoomValue);
            this.contentRect = new Rectangle((int)(maximumRect.X + offset.X * zoomValue), (int)(maximumRect.Y + offset.Y * zoomValue), (int)(imageW * zoomValue), (int)(imageH * zoomValue));
            this.zoom = zoomValue;
            control.Invalidate();
        }
        private bool mouseDown;
        private Point lastMouseDownPoint;
        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            this.mouseDown = true;
            this.lastMouseDownPoint = e.Location;
        }
        /// <summary>
        /// lastMouseDownPoint is refreshed at the end of each move, so every delta is relative to
        /// the previous event rather than to the press.
        /// </summary>
        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                int offsetX = (e.X - lastMouseDownPoint.X);
                int offsetY = (e.Y - lastMouseDownPoint.Y);
                // Pans the whole view. Each delta is clamped so at least 50 pixels of the area
                // stay inside the control on each side. Both rectangles move together, so offset
                // is unchanged.
                if (this.locationMode == LocationMode.noLocation || this.locationMode == LocationMode.anyPointLocation)
                {
                    if (maximumRect.X + offsetX > (dispW - 50)) offsetX = (dispW - 50) - maximumRect.X;
                    if (maximumRect.Right + offsetX < 50) offsetX = 50 - maximumRect.X - maximumRect.Width;
                    if (maximumRect.Y + offsetY > (dispH - 50)) offsetY = (dispH - 50) - maximumRect.Y;
                    if (maximumRect.Bottom + offsetY < 50) offsetY = 50 - maximumRect.Y - maximumRect.Height;
                    this.contentRect.X += offsetX;
                    this.contentRect.Y += offsetY;
                    this.maximumRect.X += offsetX;
                    this.maximumRect.Y += offsetY;
                    this.control.Invalidate();
                }
                // Moves the image within a fixed area. The control-pixel delta is divided by zoom
                // and truncated, so at zoom 0.1425 a one-pixel drag moves 7 work-area pixels.
                if (this.locationMode == LocationMode.previewLocation)
                {
                    bool toRight = false;
                    bool toBottom = false;
                    this.offset.X += (int)(offsetX / zoom);
                    this.offset.Y += (int)(offsetY / zoom);
                    if (offset.X <= 0) this.offset.X = 0;
                    if (offset.Y <= 0) this.offset.Y = 0;
                    if (offset.X + imageW >= maxSize.Width) { this.offset.X = maxSize.Width - imageW; toRight = true; }
                    if (offset.Y + imageH >= maxSize.Height) { this.offset.Y = maxSize.Height - imageH; toBottom = true; }
                    this.contentRect = new Rectangle((int)(maximumRect.X + offset.X * zoom), (int)(maximumRect.Y + offset.Y * zoom), (int)(imageW * zoom), (int)(imageH * zoom));
                    // Snapping to the area edge keeps rounding in the rectangle maths from leaving
                    // a gap between the image and the border.
                    if (toRight) this.contentRect.X = maximumRect.Right - contentRect.Width;
                    if (toBottom) this.contentRect.Y = maximumRect.Bottom - contentRect.Height;
                    this.control.Invalidate();
                }
                this.lastMouseDownPoint = e.Location;
            }
        }
        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            this.mouseDown = false;
        }
        /// <summary>
        /// Each frame starts from a copy of the white image. The copy is chosen by zoom: (0.5,1]
        /// uses full size, (0.25,0.5] half, (0.125,0.25] quarter, and anything lower the eighth.
        /// Zoom 0.1425 therefore draws the quarter copy, and GDI+ scales it into contentRect.
        /// </summary>
        private void Control_Paint(object sender, PaintEventArgs e)
        {
            Bitmap printBitmap = (Bitmap)whiteImage.Clone();
            var g = Graphics.FromImage(printBitmap);
            if (zoom > zoomMax / 2 && zoom <= zoomMax) g.DrawImage(bitmap1X, contentRect);
            if (zoom > zoomMax / 4 && zoom <= zoomMax / 2) g.DrawImage(bitmap2X, contentRect);
            if (zoom > zoomMax / 8 && zoom <= zoomMax / 4) g.DrawImage(bitmap4X, contentRect);
            if (zoom > 0 && zoom <= zoomMax / 8) g.DrawImage(bitmap8X, contentRect);

            if (showProgressEnable)
            {
                int yStart = Math.Max(contentRect.Y, 0);
                // Rows from the visible top of the image down to progress row Y*zoom. With
                // contentRect.Y 50, progress row 200 and zoom 0.5, rows 50 to 149 are tinted.
                int yEnd = (int)(progressPoint.Y * zoom) + Math.Min(contentRect.Y, 0) + yStart;
                if (yEnd > dispH) yEnd = dispH;
                int xStart = Math.Max(contentRect.X, 0);
                int xEnd = Math.Min(contentRect.Right, dispW);
                if (xEnd - xStart > 0 && yStart < dispH && yEnd > 0)
                {
                    // The whole backing image is locked as 32bpp ARGB, where each row is exactly
                    // dispW uint values. This makes y*dispW+x a valid pixel index.
                    var data = printBitmap.LockBits(new Rectangle(0, 0, dispW, dispH), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    unsafe
                    {
                        uint* pixels = (uint*)data.Scan0;
                        for (int y = yStart; y < yEnd; y++)
                        {
                            for (int x = xStart; x < xEnd; x++)
                            {
                                // ORing 0xff0000 sets the red byte to full and leaves the other
                                // channels alone. Dark image pixels therefore turn red, while
                                // white pixels stay white.
                                uint* pixel = pixels + (y * dispW + x);
                                *pixel |= 0xff0000;
                            }
                        }
                        // Partly tints the current progress row. It is drawn only at zoom 1 or
                        // when X sits at the first or last column.
                        int pointFromTop = (int)(progressPoint.Y * zoom) + contentRect.Y;
                        if (pointFromTop >= 0 && pointFromTop < dispH)
                        {
                            if (zoom == zoomMax || progressPoint.X == 0 || progressPoint.X == imageW - 1)
                            {
                                int xFrom, xTo;
                                // Even rows tint from the image's left edge to the progress X, and
                                // odd rows from the progress X to the right edge.
                                if (progressPoint.Y % 2 == 0)
                                {
                                    xFrom = contentRect.X;
                                    xTo = (int)(progressPoint.X * zoom) + contentRect.X;
                                }
                                else
                                {
                                    xFrom = (int)(progressPoint.X * zoom) + contentRect.X;
                                    xTo = contentRect.Right;
                                }
                                if (xFrom < 0) xFrom = 0;
                                if (xTo >= dispW) xTo = dispW - 1;
                                for (int x = xFrom; x <= xTo; x++)
                                {
                                    uint* pixel = pixels + (pointFromTop * dispW + x);
                                    *pixel |= 0xff0000;
                                }
                            }
                        }
                    }
                    printBitmap.UnlockBits(data);
                }
            }
            // Inverse of the mapping in UpdateLocation: the work-area location is scaled by zoom
            // and offset by the area origin.
            if (this.locationMode == LocationMode.anyPointLocation)
            {
                int locationValueX = (int)(this.lastLocationPoint.X * this.zoom + this.maximumRect.X);
                int locationValueY = (int)(this.lastLocationPoint.Y * this.zoom + this.maximumRect.Y);
                g.DrawRectangle(Pens.Red, new Rectangle(locationValueX, locationValueY, 1, 1));
            }

            //绘制红色矩形线
            g.DrawRectangle(Pens.Red, maximumRect.X - 1, maximumRect.Y - 1, maximumRect.Width + 1, maximumRect.Height + 1);
            g.DrawRectangle(Pens.Blue, contentRect.X - 1, contentRect.Y - 1, contentRect.Width + 1, contentRect.Height + 1);
            // Far line alignment puts the bottom of the text at the given y, so the width label
            // sits just above the image's top edge. For example, a width of 1000 at 0.1 mm per
            // pixel reads "100.00mm".
            g.DrawString((imageW * mmPerPixel).ToString("0.00") + "mm", font, Brushes.Blue, contentRect.X + contentRect.Width / 2, contentRect.Y, format);
            // After a 90° rotation, drawing at (centreY, -Right) lands at (Right, centreY), so the
            // height label runs down the image's right edge.
            g.RotateTransform(90);
            g.DrawString((imageH * mmPerPixel).ToString("0.00") + "mm", font, Brushes.Blue, contentRect.Y + contentRect.Height / 2, -contentRect.Right, format);
            // The finished frame is copied to the control in one call. The temporary bitmap is
            // then freed, because each paint makes a new one.
            e.Graphics.DrawImage(printBitmap, 0, 0);
            printBitmap.Dispose();
            g.Dispose();
        }
    }
}
