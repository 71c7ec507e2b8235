/*
 * Builds, converts and inspects System.Drawing bitmaps through pointer loops over locked pixel
 * buffers. Gray byte arrays indexed [x, y] come from CreatImageGrayData, can be smoothed by
 * CreateGossBypassData, and feed the binary, dither and edge renderers. Other methods crop,
 * binarize, invert and recolour bitmaps or pack them into row bit data. Several methods start from
 * CreatBlankBitmap so unpainted areas are white. GenerateImageFromString keeps a 1x1 bitmap and
 * its Graphics in static fields, created on its first call and reused for text measurement.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Library.Helper
{
    public static class BitmapHelper
    {

        private static Bitmap bitmapForGraphics;
        private static Graphics graphicsStatic;

        public static (bool success, string message, Bitmap bitmap) LoadBitmapFromFile(string fileName)
        {
            try
            {
                using Bitmap image = new Bitmap(fileName);
                // The file-loaded bitmap is copied and then disposed by the using, so the returned
                // copy does not keep the source file open.
                Bitmap bitmap = new Bitmap(image);
                return (true, "", bitmap);
            }
            catch(Exception ex)
            {
                // Failures come back as a false flag with the exception message and a null bitmap
                // instead of throwing.
                return (false, ex.Message, null);
            }
        }

        /// <summary>
        /// Every byte of the locked buffer, row padding included, is set to 0xFF by writing
        /// Stride*Height/4 32-bit words; GDI+ strides are multiples of 4, so the count is exact,
        /// and for RGB formats such as the 16bpp 565 used elsewhere this gives white.
        /// </summary>
        public static unsafe Bitmap CreatBlankBitmap(int w, int h, PixelFormat pixelFormat)
        {
            Bitmap bitmap = new Bitmap(w, h, pixelFormat);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, pixelFormat);
            int i = 0, len = bitmapData.Stride * bitmapData.Height / 4;
            uint* p = (uint*)bitmapData.Scan0;
            while (i < len)
            {
                p[i++] = 0xffffffff;
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
        /// <summary>
        /// Sizes are truncated, so a 101-pixel side at zoom 0.5 becomes 50 pixels; the source is
        /// stretched over the whole white target.
        /// </summary>
        public static Bitmap CreatBitmapWithBitmap(Bitmap source, float zoom = 1.0f, PixelFormat pixelFormat = PixelFormat.Format16bppRgb565)
        {
            //Format16bppRgb565目前需要，因为只有这种格式能存并取出
            //建立目标图像
            Bitmap target = CreatBlankBitmap((int)(source.Width * zoom), (int)(source.Height * zoom), pixelFormat);
            Graphics graphics = Graphics.FromImage(target);
            graphics.DrawImage(source, 0, 0, target.Width, target.Height);
            graphics.Dispose();
            return target;
        }
        /// <summary>
        /// Only null and PixelFormat.DontCare count as unusable.
        /// </summary>
        public static bool IsBitmapAvaiable(Bitmap bitmap)
        {
            if (bitmap == null) { return false; }
            if (bitmap.PixelFormat == PixelFormat.DontCare) { return false; }
            return true;
        }
        /// <summary>
        /// True only if every 32-bit word of the buffer, in the bitmap's own format and including
        /// row padding, is 0xFFFFFFFF; the lock is released on both return paths.
        /// </summary>
        public static unsafe bool IsBlankImage(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            BitmapData b = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            int i = 0, len = b.Stride * b.Height / 4;
            uint* p = (uint*)b.Scan0;
            while (i < len)
            {
                if (p[i] != 0xffffffff)
                {
                    bitmap.UnlockBits(b);
                    return false;
                }
                else { i++; }
            }
            bitmap.UnlockBits(b);
            return true;
        }
        /// <summary>
        /// Samples every fifth pixel both ways, skipping the last row and column, and counts the
        /// image as binary when more than 80% of samples fall in 0..9 or 246..255. A 100x100 array
        /// gives 20x20 = 400 samples, so over 320 must be near black or white; a width or height of
        /// 1 gives no samples, and 0/0 is NaN, which returns false.
        /// </summary>
        public static bool IsBinaryImage(byte[,] data)
        {
            int width = data.GetLength(0), height = data.GetLength(1);
            //纵横间隔5来取样，
            ulong count = 0;
            uint[] counts = new uint[256];
            for (int y = 0; y < height - 1; y += 5)
            {
                for (int x = 0; x < width - 1; x += 5)
                {
                    count++;
                    counts[data[x, y]]++;
                }
            }

            ulong nearBlackWhite = 0;
            for (int i = 0; i < 10; i++)
            {
                nearBlackWhite += counts[i] + counts[255 - i];
            }
            return ((nearBlackWhite / (double)count) > 0.8);
        }
        /// <summary>
        /// Returns one gray byte per pixel, indexed [x, y]. With Size.Empty the caller's bitmap is
        /// read at full size; otherwise a scaled 24bpp copy is made, read and disposed, leaving the
        /// caller's bitmap untouched.
        /// </summary>
        public static unsafe byte[,] CreatImageGrayData(Bitmap bitmap, Size limit)
        {
            Bitmap b;
            int width, height;
            byte[,] data;
            //对bitmap计数据传0，Size.Empty
            if (limit == Size.Empty)
            {
                b = bitmap;
                width = bitmap.Width;
                height = bitmap.Height;
            }
            else
            {
                // The scale is picked by MathHelper.Min from the width fit, the height fit and
                // 1.0; for a 1000x500 bitmap and a 200x200 limit the fits are 0.2 and 0.4.
                float zoom = MathHelper.Min<float>((float)limit.Width / bitmap.Width, (float)limit.Height / bitmap.Height, 1.0f);
                b = CreatBitmapWithBitmap(bitmap, zoom, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                width = b.Width;
                height = b.Height;
            }

            data = new byte[width, height];
            // Locking as 24bpp gives three bytes per pixel in blue, green, red order whatever
            // format the bitmap stores.
            System.Drawing.Imaging.BitmapData bitmapData = b.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            byte* p = (byte*)(bitmapData.Scan0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Weights are 11% blue, 59% green and 30% red, with +50 rounding the division
                    // by 100; R=G=B=200 gives 20050/100 = 200.
                    int m = p[y * bitmapData.Stride + x * 3] * 11;
                    int n = p[y * bitmapData.Stride + x * 3 + 1] * 59;
                    byte ret = (byte)((p[y * bitmapData.Stride + x * 3 + 2] * 30 + n + m + 50) / 100);
                    data[x, y] = ret;
                }
            }
            b.UnlockBits(bitmapData);
            //如果已缩小，那么释放掉
            if (limit != Size.Empty) { b.Dispose(); }
            return data;
        }
        //中心取16，四角取4
        public static short[,] CreateGossBypassData(byte[,] data)
        {
            // Applies the 3x3 kernel 1-2-1 / 2-4-2 / 1-2-1 divided by 16 to interior pixels.
            // Array.Copy first widens every byte to short, so the one-pixel border keeps its input
            // values. Every read comes from the unchanged input, so results never feed back; a
            // flat area of 100 stays 100 (1600/16).
            int width = data.GetLength(0), height = data.GetLength(1);

            short[,] shortArray = new short[width, height];
            Array.Copy(data, shortArray, data.Length);

            //只处理不包含边缘的区域
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int ret = 0;
                    ret += data[x - 1, y - 1];
                    ret += data[x - 1, y] * 2;
                    ret += data[x - 1, y + 1];
                    ret += data[x, y - 1] * 2;
                    ret += data[x, y] * 4;
                    ret += data[x, y + 1] * 2;
                    ret += data[x + 1, y - 1];
                    ret += data[x + 1, y] * 2;
                    ret += data[x + 1, y + 1];
                    ret /= 16;
                    // The weighted sum is at most 255*16, so after /16 it fits a byte and the cast
                    // keeps the value.
                    shortArray[x, y] = (byte)ret;
                }
            }
            return shortArray;
        }

        /// <summary>
        /// Writes index 255 only where a value is strictly above threshold; other pixels keep the
        /// new bitmap's starting value, and no palette is set here.
        /// </summary>
        public static unsafe Bitmap CreatBinaryImage(byte[,] data,int threshold)
        {
            int width = data.GetLength(0), height = data.GetLength(1);
            //使用的是index8位灰度格式
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            // Rows are addressed through Stride because each row is padded to a multiple of 4
            // bytes and can be longer than width.
            int stride = bitmapData.Stride;
            byte* p = (byte*)(bitmapData.Scan0);
            //有效输出
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (data[x, y] > threshold)
                    {
                        p[y * stride + x] = 0xFF;
                    }
                }
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
        /// <summary>
        /// Error-diffusion dithering that uses the output bitmap's own bytes, read as sbyte, as the
        /// error buffer. Each pixel adds its stored error before thresholding at 127, then passes
        /// 3/8 of the residual right, 3/8 down and 1/4 down-right. The last row and column are only
        /// thresholded with the error they received and spread nothing further.
        /// </summary>
        public static unsafe Bitmap CreatDitherImage(byte[,] data, int para)
        {
            int width = data.GetLength(0), height = data.GetLength(1);
            //使用的是index8位灰度格式
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            sbyte* p = (sbyte*)(bitmapData.Scan0);
            //有效输出
            for (int y = 0; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    // An input above 255 after adding para is taken as 255 before the stored error
                    // is added.
                    int temp = data[x, y] + para;
                    temp = temp > 255 ? (p[y * stride + x]) + 255 : temp + p[y * stride + x];
                    int tempB;
                    // Temp 100 writes 0 and passes +37, +37 and +25; temp 200 writes -1 (byte
                    // 0xFF, the "on" index) and passes -20, -20 and -13, since division truncates
                    // toward zero.
                    if (temp > 127)
                    {
                        p[y * stride + x] = -1;
                        tempB = temp - 255;
                    }
                    else
                    {
                        p[y * stride + x] = 0;
                        tempB = temp;
                    }
                    *(p + (y * stride + x + 1)) += (sbyte)(tempB * 3 / 8);
                    *(p + ((y + 1) * stride + x)) += (sbyte)(tempB * 3 / 8);
                    *(p + ((y + 1) * stride + x + 1)) += (sbyte)(tempB / 4);
                }
            }
            //最后一行
            for (int x = 0; x < width; x++)
            {
                p[(height - 1) * stride + x] = (data[x, height - 1] + para + p[(height - 1) * stride + x]) > 127 ? (sbyte)-1 : (sbyte)0;
            }
            //最后一列
            for (int y = 0; y < height; y++)
            {
                p[y * stride + width - 1] = (data[width - 1, y] + para + p[y * stride + width - 1]) > 127 ? (sbyte)-1 : (sbyte)0;
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// Roberts-cross edge test: the two diagonal differences of each 2x2 block are summed in
        /// absolute value, and anything above para becomes index 0, the rest 255. With 10 at (x,y),
        /// 50 at (x+1,y+1) and 20 on the other diagonal, pL=40 and pR=0, so para 30 marks an edge.
        /// The last row and column have no full block and are set to 255.
        /// </summary>
        public static unsafe Bitmap CreatEdgeImage(short[,] data, int para)
        {
            int width = data.GetLength(0), height = data.GetLength(1);
            //使用的是index8位灰度格式
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            byte* p = (byte*)(bitmapData.Scan0);
            //有效输出
            for (int y = 0; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    int pL = data[x + 1, y + 1] - data[x, y], pR = data[x, y + 1] - data[x + 1, y];
                    if (Math.Abs(pL) + Math.Abs(pR) > para)
                    {
                        p[y * stride + x] = 0;
                    }
                    else
                        p[y * stride + x] = 0xFF;
                }
            }
            for (int x = 0; x < width; x++)
            {
                p[(height - 1) * stride + x] = 0xFF;
            }
            for (int y = 0; y < height; y++)
            {
                p[y * stride + width - 1] = 0xFF;
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
        /// <summary>
        /// Thresholds on the first byte of each 24bpp pixel, which is blue: where it exceeds para
        /// the output pixel becomes white, and other pixels keep the new bitmap's starting value.
        /// </summary>
        public static unsafe Bitmap ConventBitmapToBinary(Bitmap source, byte para, bool disposeSource = false)
        {
            BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            Bitmap bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            // Both buffers are 24bpp with the same width, so the source stride also indexes the
            // target.
            int width = source.Width, height = source.Height, stride = data.Stride;
            byte* p = (byte*)data.Scan0, b = (byte*)bitmapData.Scan0;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int index = i * stride + j * 3;
                    if (p[index] > para)
                    {
                        b[index] = 0xFF;
                        b[index + 1] = 0xFF;
                        b[index + 2] = 0xFF;
                    }
                }
            }

            // Both locks are released before the source is disposed on request.
            source.UnlockBits(data);
            bitmap.UnlockBits(bitmapData);
            if (disposeSource)
            {
                source.Dispose();
            }
            return bitmap;
        }
        /// <summary>
        /// Measures the text with the shared static Graphics, draws it in black on a white 565
        /// bitmap of the measured size (truncated to int), then binarizes at 220 into a new 24bpp
        /// bitmap. The intermediate bitmap is disposed by ConventBitmapToBinary.
        /// </summary>
        public static Bitmap GenerateImageFromString(string s, Font font)
        {
            if (bitmapForGraphics == null)
            {
                bitmapForGraphics = new Bitmap(1, 1);
                graphicsStatic = Graphics.FromImage(bitmapForGraphics);
            }
            SizeF size = graphicsStatic.MeasureString(s, font);
            Bitmap b = CreatBlankBitmap((int)size.Width, (int)size.Height, PixelFormat.Format16bppRgb565);
            Graphics g = Graphics.FromImage(b);
            g.DrawString(s, font, Brushes.Black, 0, 0);
            Bitmap bi = ConventBitmapToBinary(b, 220, true);
            g.Dispose();
            return bi;
        }
        /// <summary>
        /// Extension method that inverts each colour byte in place, so 0 becomes 255. The
        /// read/write 24bpp lock makes every pixel three bytes and writes the result back on
        /// unlock.
        /// </summary>
        public static unsafe void ReverseBW(this Bitmap source)
        {
            int width = source.Width, height = source.Height;
            BitmapData data = source.LockBits(new Rectangle(0, 0, width, height),ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* p = (byte*)data.Scan0;
            for(int y = 0; y < height; y++)
            {
                for(int x = 0; x < width; x++)
                {
                    p[y * data.Stride + x * 3] = (byte)(0xff - p[y * data.Stride + x * 3]);
                    p[y * data.Stride + x * 3 + 1] = (byte)(0xff - p[y * data.Stride + x * 3 + 1]);
                    p[y * data.Stride + x * 3 + 2] = (byte)(0xff - p[y * data.Stride + x * 3 + 2]);
                }
            }
            source.UnlockBits(data);
        }
        /// <summary>
        /// Crops to the bounding box of pixels whose green byte is 225 or less, optionally shrinks
        /// the crop to fit sizeLimit, and adds leaveWhiteEdge white pixels on each side. Returns
        /// null when no such pixel exists, without disposing the source even if dispose is set.
        /// </summary>
        public static unsafe Bitmap RemoveWhiteEdge(Bitmap source, Size? sizeLimit = null, bool dispose = false, int leaveWhiteEdge = 0)
        {
            const int minusEdge = 225;
            BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, 0, 0);
            int width = source.Width, height = source.Height, stride = data.Stride;
            byte* p = (byte*)data.Scan0;
            #region 计算有花纹的rect
            // Row-major scan from the top-left; the first content pixel gives the top row. If
            // everything is background, y reaches Height and the loop breaks before reading past
            // the buffer.
            int x = 0, y = 0;
            while (p[y * stride + x * 3 + 1] > minusEdge)
            {
                x++;
                if (x > width - 1)
                {
                    x = 0;
                    y++;
                    if (y == source.Height)
                    { break; }
                }
            }
            rect.Y = y;
            // Reverse row-major scan from the bottom-right gives the bottom row; an all-background
            // image ends at y 0, so Height becomes 1 - Height, at most 0, and the null return is
            // taken.
            x = source.Width - 1; y = source.Height - 1;
            while (p[y * stride + x * 3 + 1] > minusEdge)
            {
                x--;
                if (x < 0)
                {
                    x = width - 1;
                    y--;
                    if (y < 0)
                    {
                        y = 0;
                        break;
                    }
                }
            }
            rect.Height = y - rect.Y + 1;

            // Column-major scan from the top-left finds the leftmost content column.
            x = 0; y = 0;
            while (p[y * stride + x * 3 + 1] > minusEdge)
            {
                y++;
                if (y > height - 1)
                {
                    y = 0;
                    x++;
                    if (x == source.Width) { break; }
                }
            }
            rect.X = x;
            // Reverse column-major scan from the bottom-right finds the rightmost content column.
            x = source.Width - 1; y = source.Height - 1;
            while (p[y * stride + x * 3 + 1] > minusEdge)
            {
                y--;
                if (y < 0)
                {
                    y = height - 1;
                    x--;
                    if (x < 0)
                    {
                        x = 0;
                        break;
                    }
                }
            }
            rect.Width = x - rect.X + 1;
            #endregion
            source.UnlockBits(data);
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
            // Without sizeLimit the scale is 1, so the crop keeps its pixel size.
            float scale = sizeLimit.HasValue ? MathHelper.Min<float>((float)sizeLimit.Value.Width / rect.Width, (float)sizeLimit.Value.Height / rect.Height, 1.0f) : 1.0f;
            // Content 400x200 with limit 100x100 and leaveWhiteEdge 5 gives fits of 0.25 and 0.5;
            // at 0.25 the canvas is 110x60 and the crop is drawn into (5, 5, 100, 50).
            Bitmap newBitmap = CreatBlankBitmap((int)(rect.Width * scale) + leaveWhiteEdge * 2, (int)(rect.Height * scale) + leaveWhiteEdge * 2, PixelFormat.Format16bppRgb565);
            Graphics graphics = Graphics.FromImage(newBitmap);
            graphics.DrawImage(source, new Rectangle(leaveWhiteEdge, leaveWhiteEdge, newBitmap.Width - 2 * leaveWhiteEdge, newBitmap.Height - 2 * leaveWhiteEdge), rect, GraphicsUnit.Pixel);
            graphics.Dispose();
            if (dispose)
            {
                source.Dispose();
            }
            return newBitmap;
        }

        /// <summary>
        /// Packs the bitmap into rows of ceil(width/8) bytes at one bit per pixel. Even rows run
        /// left to right with the most significant bit first, and odd rows are mirrored over the
        /// whole padded row. For width 10 (2 bytes per row), on row 1 x=0 sets byte 3 bit 0x01 and
        /// x=9 sets byte 2 bit 0x02, so that row's padding bits come first.
        /// </summary>
        public static unsafe byte[] CreatCarveDataFromBitmap(Bitmap bitmap)
        {
            int length = (bitmap.Width + 7) / 8;
            byte[] data = new byte[length * bitmap.Height];
            //产生数据
            int width = bitmap.Width, height = bitmap.Height;
            // The lock forces 16bpp 565, two bytes per pixel; only the first byte is tested, so a
            // pixel counts as set when that byte is zero, as it is for black.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format16bppRgb565);
            byte* p = (byte*)bitmapData.Scan0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (y % 2 == 0)
                    {
                        if (p[y * bitmapData.Stride + x * 2 + 0] == 0x00)
                        {
                            data[y * length + x / 8] |= (byte)(0x80 >> (x & 0x07));
                        }
                    }
                    else
                    {
                        if (p[y * bitmapData.Stride + x * 2 + 0] == 0x00)
                        {
                            data[(y + 1) * length - x / 8 - 1] |= (byte)(0x01 << (x & 0x07));
                        }
                    }
                }
            }
            bitmap.UnlockBits(bitmapData);
            return data;
        }

        #region get and set
        /// <summary>
        /// Keeps the aspect of ratio: ratio 4x3 and new height 6 give width 8; a zero ratio height
        /// yields infinity or NaN from float division.
        /// </summary>
        public static float GetNewWidthOnSameRatio(SizeF ratio, float new_height)
        {
            return (ratio.Width * new_height / ratio.Height);
        }
        /// <summary>
        /// The same relation the other way: ratio 4x3 and new width 8 give height 6.
        /// </summary>
        public static float GetNewHeightOnSameRatio(SizeF ratio, float new_width)
        {
            return (ratio.Height * new_width / ratio.Width);
        }
        #endregion

        /// <summary>
        /// Produces a 32bpp ARGB gray image whose alpha is 255 minus the gray, so white becomes
        /// fully transparent and black opaque; gray 55 gets alpha 200. The source is only read
        /// despite its read/write lock.
        /// </summary>
        public static unsafe Bitmap ConvertBitmapToGrayWithWhiteTransparent(Bitmap source, bool disposeSource = false)
        {
            int width = source.Width, height = source.Height;
            Bitmap target = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Rectangle rect = new Rectangle(0, 0, width, height);
            //锁定bitmap
            BitmapData f = source.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb),
                bitmapData = target.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte* p = (byte*)(f.Scan0), p2 = (byte*)(bitmapData.Scan0);
            //处理，输出
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int m = p[y * f.Stride + x * 4] * 11;
                    int n = p[y * f.Stride + x * 4 + 1] * 59;
                    byte ret = (byte)((p[y * f.Stride + x * 4 + 2] * 30 + n + m + 50) / 100);

                    p2[y * bitmapData.Stride + x * 4] = ret;
                    p2[y * bitmapData.Stride + x * 4 + 1] = ret;
                    p2[y * bitmapData.Stride + x * 4 + 2] = ret;


                    // A fully transparent source pixel is treated as white for alpha, giving alpha
                    // 0, while its colour bytes keep the computed gray.
                    if (p[y * f.Stride + x * 4 + 3] == 0)
                    {
                        ret = 255;
                    }
                    p2[y * bitmapData.Stride + x * 4 + 3] = (byte)(255 - ret);
                }
            }
            source.UnlockBits(f);
            target.UnlockBits(bitmapData);
            if (disposeSource)
            {
                source.Dispose();
            }
            return target;
        }
    }
}
