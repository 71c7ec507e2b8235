/*
 * Converts between bitmaps and gray arrays indexed [x, y], and transforms those arrays by
 * brightness shift, threshold, error-diffusion dither or edge detection, each reading its int para
 * in its own way. The Transform methods can return a shared static cache array instead of a new
 * one. That array is replaced when the size changes and overwritten by the next call that uses it,
 * and TransformDither always uses it as its error buffer. Resize does nearest-neighbour scaling
 * into an optional reusable target.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Library.Helper
{
    public static class GrayDataHelper
    {

        /// <summary>
        /// Anything returned from this array is valid only until the next Transform call that uses
        /// it.
        /// </summary>
        private static byte[,] cache;

        /// <summary>
        /// Locks as 32bpp ARGB and uses the same 30/59/11 gray weighting as the bitmap helper.
        /// Pixels that aren't fully opaque are blended toward white by their alpha, so gray 0 at
        /// alpha 128 becomes 127. The alpha array is filled for every pixel but returned only when
        /// some pixel was not opaque; otherwise it is null.
        /// </summary>
        public static unsafe (byte[,] gray, byte[,] alpha) CreatGrayData(Bitmap bitmap, bool disposeSource = false)
        {
            bool transparent = false;
            int width = bitmap.Width, height = bitmap.Height;
            byte[,] data = new byte[width, height];
            byte[,] alpha = new byte[width, height];
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte* p = (byte*)(bitmapData.Scan0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int m = p[y * bitmapData.Stride + x * 4] * 11;
                    int n = p[y * bitmapData.Stride + x * 4 + 1] * 59;
                    int j = p[y * bitmapData.Stride + x * 4 + 2] * 30;
                    int a = p[y * bitmapData.Stride + x * 4 + 3];
                    byte ret = (byte)((j + n + m + 50) / 100);
                    if (a != 255)
                    {
                        transparent = true;
                        ret = (byte)((ret * a / 255) + (255 * (255 - a) / 255));//简单，全白全黑计算
                    }
                    alpha[x, y] = (byte)a;
                    data[x, y] = ret;
                }
            }
            bitmap.UnlockBits(bitmapData);
            if (disposeSource) { bitmap.Dispose(); }

            return (data, transparent ? alpha : null);
        }

        /// <summary>
        /// A width or height of 0 uses the array's size; explicit sizes must not exceed the array's
        /// dimensions, since data[x, y] is read for every pixel.
        /// </summary>
        public static unsafe Bitmap CreatBitmap(byte[,] data, int width = 0, int height = 0)
        {
            if (width == 0 || height == 0)
            {
                width = data.GetLength(0);
                height = data.GetLength(1);
            }
            //使用的是index8位灰度格式
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            //有效输出
            byte* p = (byte*)(bitmapData.Scan0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    p[y * bitmapData.Stride + x] = data[x, y];
                }
            }
            bitmap.UnlockBits(bitmapData);
            //设定调色盘
            ColorPalette p0 = bitmap.Palette;
            for (int i = 0; i < 256; i++)
            {
                p0.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Bitmap.Palette hands out a copy, so the edited palette takes effect only when
            // assigned back; entry i becomes gray (i, i, i), making each byte its own gray level.
            bitmap.Palette = p0;
            return bitmap;
        }
        /// <summary>
        /// RGB takes the gray value and alpha its inverse, so 255 (white) is fully transparent and
        /// 0 (black) opaque; sizes default as in CreatBitmap.
        /// </summary>
        public static unsafe Bitmap CreatBitmapTransparent(byte[,] data, int width = 0, int height = 0)
        {
            if (width == 0 || height == 0)
            {
                width = data.GetLength(0);
                height = data.GetLength(1);
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte* p = (byte*)bitmapData.Scan0;
            //有效输出
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    p[y * bitmapData.Stride + x * 4] = data[x, y];
                    p[y * bitmapData.Stride + x * 4 + 1] = data[x, y];
                    p[y * bitmapData.Stride + x * 4 + 2] = data[x, y];
                    p[y * bitmapData.Stride + x * 4 + 3] = (byte)(0xff - data[x, y]);
                }
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// A zero target size keeps the source size. A supplied target is reused when it is at
        /// least as large as needed, and only its top-left newWidth x newHeight area is written; a
        /// smaller one is replaced by a new array with a console note, so callers must use the
        /// returned array.
        /// </summary>
        public static byte[,] Resize(byte[,] source, int newWidth, int newHeight, byte[,] target = null)
        {
            int width = source.GetLength(0), height = source.GetLength(1);
            if (newWidth == 0 || newHeight == 0)
            {
                newWidth = width;
                newHeight = height;
            }
            if (target == null)
            {
                target = new byte[newWidth, newHeight];
            }
            else if (target.GetLength(0) < newWidth || target.GetLength(1) < newHeight)
            {
                Console.WriteLine("请注意，返回了新数组");
                target = new byte[newWidth, newHeight];
            }
            //无须缩小，直接返回
            if (width == newWidth && height == newHeight)
            {
                for (int y = 0; y < newHeight; y++)
                {
                    for (int x = 0; x < newWidth; x++)
                    {
                        target[x, y] = source[x, y];
                    }
                }
                return target;
            }
            //工序1，创建从灰度值矩阵中提取的像素
            double xChangeRate = (double)(width - 1) / (newWidth - 1), yChangeRate = (double)(height - 1) / (newHeight - 1);
            // The rates (old-1)/(new-1) map the first and last output pixels onto the first and
            // last source pixels; shrinking width 5 to 3 gives rate 2 and source columns 0, 2 and
            // 4.
            for (int y = 0; y < newHeight; y++)
            {
                for (int x = 0; x < newWidth; x++)
                {
                    int xt = (int)Math.Round((x * xChangeRate));
                    int yt = (int)Math.Round((y * yChangeRate));
                    target[x, y] = source[xt, yt];
                }
            }
            return target;
        }
        /// <summary>
        /// Shifts every value by para and clamps to 0..255; 250 with para 10 gives 255, and 5 with
        /// para -10 gives 0.
        /// </summary>
        public static byte[,] TransformGray(byte[,] source, int para, bool returnVolatileSharedCacheArray = false)
        {
            int width = source.GetLength(0), height = source.GetLength(1);
            byte[,] data = null;
            if (returnVolatileSharedCacheArray)
            {
                if (cache == null || cache.GetLength(0) != width || cache.GetLength(1) != height)
                {
                    cache = new byte[width, height];
                }
                data = cache;
            }
            else
            {
                data = new byte[width, height];
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int temp = source[x, y] + para;
                    if (temp > 255)
                    {
                        temp = 255;
                    }
                    if (temp < 0)
                    {
                        temp = 0;
                    }
                    data[x, y] = (byte)temp;
                }
            }
            return data;
        }
        /// <summary>
        /// Turns para into the threshold (255 - para) / 2 with integer truncation, so para 0 gives
        /// 127, 55 gives 100 and 255 gives 0. Values strictly above it become 255 and the rest 0,
        /// so a larger para makes more pixels white.
        /// </summary>
        public static byte[,] TransformBinary(byte[,] source, int para, bool returnVolatileSharedCacheArray = false)
        {
            int width = source.GetLength(0), height = source.GetLength(1);
            byte[,] data = null;
            if (returnVolatileSharedCacheArray)
            {
                if (cache == null || cache.GetLength(0) != width || cache.GetLength(1) != height)
                {
                    cache = new byte[width, height];
                }
                data = cache;
            }
            else
            {
                data = new byte[width, height];
            }
            para = -((para - 255) / 2);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    data[x, y] = (byte)((source[x, y] > para) ? 255 : 0);
                }
            }
            return data;
        }
        /// <summary>
        /// Dithers with the shared cache as a signed error buffer, zeroed on each call. Each pixel
        /// is shifted by para, clamped, given its stored error and thresholded at 127, then the
        /// residual goes 3/8 right, 3/8 down and 2/8 down-right. Errors are stored as bytes and
        /// read back as sbyte, so each cell holds -128..127. The cache is cleared and used even
        /// when a new output array is requested.
        /// </summary>
        public static byte[,] TransformDither(byte[,] source, int para, bool returnVolatileSharedCacheArray = false)
        {
            int width = source.GetLength(0), height = source.GetLength(1);
            byte[,] data = null;
            if (cache == null || cache.GetLength(0) != width || cache.GetLength(1) != height)
            {
                cache = new byte[width, height];
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    cache[x, y] = 0;
                }
            }
            if (returnVolatileSharedCacheArray)
            {
                data = cache;
            }
            else
            {
                data = new byte[width, height];
            }

            //有效输出
            for (int y = 0; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    int temp = source[x, y] + para;
                    if (temp > 255)
                    {
                        temp = 255;
                    }
                    if (temp < 0)
                    {
                        temp = 0;
                    }
                    // Temp 100 outputs 0 and passes +37, +37 and +25; temp 200 outputs 255 and
                    // passes -20, -20 and -13, since division truncates toward zero.
                    temp += (sbyte)(cache[x, y]);
                    int tempB;
                    if (temp > 127)
                    {
                        data[x, y] = 255;
                        tempB = temp - 255;
                    }
                    else
                    {
                        data[x, y] = 0;
                        tempB = temp;
                    }
                    //交给侍处理的值，亮点肯定增加
                    cache[x + 1, y] = (byte)((sbyte)(cache[x + 1, y]) + (tempB * 3 / 8));
                    cache[x, y + 1] = (byte)((sbyte)(cache[x, y + 1]) + (tempB * 3 / 8));
                    cache[x + 1, y + 1] = (byte)((sbyte)(cache[x + 1, y + 1]) + (tempB * 2 / 8));
                }
            }
            //最后一行
            for (int x = 0; x < width; x++)
            {
                // There are no neighbours below, so this row is only thresholded with the error it
                // received, and para is added without clamping.
                data[x, height - 1] = (source[x, height - 1] + para + ((sbyte)(cache[x, height - 1]))) > 127 ? (byte)255 : (byte)0;
            }
            //最后一列
            for (int y = 0; y < height; y++)
            {
                data[width - 1, y] = (source[width - 1, y] + para + ((sbyte)(cache[width - 1, y]))) > 127 ? (byte)255 : (byte)0;
            }
            return data;
        }
        /// <summary>
        /// Maps para to the threshold (para + 255) / 2, so 0 gives 127 and 255 gives 255, then sets
        /// pixels whose Roberts-cross sum |pL| + |pR| exceeds it to 0 and the others to 255. The
        /// last row and column lack a 2x2 block and are set to 255.
        /// </summary>
        public static byte[,] TransformEdge(byte[,] source, int para, bool returnVolatileSharedCacheArray = false)
        {
            int width = source.GetLength(0), height = source.GetLength(1);

            byte[,] data = null;
            if (returnVolatileSharedCacheArray)
            {
                if (cache == null || cache.GetLength(0) != width || cache.GetLength(1) != height)
                {
                    cache = new byte[width, height];
                }
                data = cache;
            }
            else
            {
                data = new byte[width, height];
            }

            para = (para + 255) / 2;
            //有效输出
            for (int y = 0; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    int pL = source[x + 1, y + 1] - source[x, y], pR = source[x, y + 1] - source[x + 1, y];
                    if (Math.Abs(pL) + Math.Abs(pR) > para)
                    {
                        data[x, y] = 0;
                    }
                    else
                        data[x, y] = 0xFF;
                }
            }
            for (int x = 0; x < width; x++)
            {
                data[x, height - 1] = 0xFF;
            }
            for (int y = 0; y < height; y++)
            {
                data[width - 1, y] = 0xFF;
            }
            return data;
        }
    }
}
