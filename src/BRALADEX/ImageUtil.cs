/*
 * Bitmap helpers that turn colour images into black-and-white ones: grayscale conversion,
 * thresholding, error-diffusion dithering, Gaussian smoothing, edge detection, cropping of white
 * borders with scaling, and rendering text to a bitmap. Every pixel routine locks the whole bitmap
 * as 24-bit RGB and walks rows by the lock's Stride, which can exceed width*3 because of row
 * padding. It reads the bytes B, G, R at offsets 0, 1 and 2. The filters that take a grayscale
 * input read only the blue byte, so they expect output from GetGrayImage or another image whose
 * three channels match. Each method hands back a new bitmap for the caller to dispose; only
 * RemoveWhiteEdgeAndResize may dispose its input.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BRALADEX
{
    internal class ImageUtil
    {
        /// <summary>
        /// 彩图转灰度图
        /// </summary>
        /// <param name="colorImage">彩图（RGB核式，24bit）</param>
        /// <returns>灰度图（24bit）</returns>
        public static Bitmap GetGrayImage(Bitmap colorImage)
        {
            // LockBits with Format24bppRgb gives a 3-bytes-per-pixel view even when the source is
            // stored in another format; each lock must be released with UnlockBits before the
            // bitmap is used again.
            BitmapData data = colorImage.LockBits(new Rectangle(0, 0, colorImage.Width, colorImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            Bitmap dstBmp = new Bitmap(colorImage.Width, colorImage.Height, PixelFormat.Format24bppRgb);
            BitmapData dstBmpData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            int width = colorImage.Width;
            int height = colorImage.Height;

            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                byte* color = (byte*)dstBmpData.Scan0;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The luminance weights are integers: 30, 59 and 11 per cent for R, G and
                        // B, plus 50 to round to nearest. R=200, G=100, B=50 gives
                        // (6000+5900+550+50)/100 = 125, and the largest possible sum, 25550, still
                        // divides down to 255, which fits in a byte.
                        int blue = scan0[y * data.Stride + x * 3] * 11;
                        int green = scan0[y * data.Stride + x * 3 + 1] * 59;
                        byte gray = (byte)((scan0[y * data.Stride + x * 3 + 2] * 30 + green + blue + 50) / 100);
                        color[y * dstBmpData.Stride + x * 3] = gray;
                        color[y * dstBmpData.Stride + x * 3 + 1] = gray;
                        color[y * dstBmpData.Stride + x * 3 + 2] = gray;
                    }
                }
            }

            colorImage.UnlockBits(data);
            dstBmp.UnlockBits(dstBmpData);
            return dstBmp;
        }
        /// <summary>
        /// 裁减图片白边
        /// </summary>
        /// <param name="image">24bit的位图</param>
        /// <param name="max_width">裁后最大宽度</param>
        /// <param name="max_height">裁后最大高度</param>
        /// <param name="dispose">释放源位图</param>
        public static Bitmap RemoveWhiteEdgeAndResize(Bitmap image, int max_width, int max_height,bool dispose)
        {
            // A pixel counts as white border when its green byte is above this value; a value of
            // exactly 225 already counts as content.
            byte white_threshold = 225;//白色阈值
            BitmapData data = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Rectangle edge = new Rectangle(0,0,0,0);

            int width = image.Width;
            int height = image.Height;
            int stride = data.Stride;
            Bitmap temp;
            unsafe
            {
                byte* p_temp = (byte*)data.Scan0;

                int x = 0, y = 0;

                // For the top edge, the scan goes row by row from the top-left pixel until it
                // meets the first non-white one, whose row becomes edge.Y. If every pixel is
                // white, the break leaves y equal to the image height without reading past the
                // last row.
                while (p_temp[y * stride + x * 3 + 1] > white_threshold)
                {
                    x++;

                    if (x > width - 1)
                    {
                        x = 0;
                        y++;

                        if (y == image.Height)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                edge.Y = y;

                x = image.Width - 1;
                y = image.Height - 1;
                // For the bottom edge, the scan goes backwards from the bottom-right pixel, so the
                // first content pixel it meets lies on the last content row. On an all-white image
                // y is clamped to 0, which makes the height computed below zero or negative.
                while (p_temp[y * stride + x * 3 + 1] > white_threshold)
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
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // Spans are inclusive: content on rows 3 to 7 gives edge.Y 3 and Height 5.
                edge.Height = y - edge.Y + 1;

                x = 0;
                y = 0;
                // For the left edge, the scan runs column by column instead, so x stops at the
                // first column that holds any content.
                while (p_temp[y * stride + x * 3 + 1] > white_threshold)
                {
                    y++;

                    if (y > height - 1)
                    {
                        y = 0;
                        x++;

                        if (x == image.Width)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                edge.X = x;

                x = image.Width - 1;
                y = image.Height - 1;
                // For the right edge, a backward column-wise scan from the bottom-right finds the
                // last column with content; an all-white image clamps x to 0.
                while (p_temp[y * stride + x * 3 + 1] > white_threshold)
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
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                edge.Width = x - edge.X + 1;
            }
            image.UnlockBits(data);
            
            // An all-white image leaves a width or height of zero or less: there is nothing to
            // keep, so it gives null, and the source is not disposed.
            if (edge.Width <= 0 || edge.Height <= 0)
            {
                return null;
            }

            // A crop that fits within max_width by max_height keeps its size. A larger one is
            // scaled down along the side that exceeds its limit most, keeping the aspect ratio
            // with integer truncation. Example: a 400 by 100 crop with limits 200 by 200 has
            // ratios 2.0 and 0.5, so it becomes 200 by 100*200/400 = 50.
            if (edge.Width <= max_width && edge.Height <= max_height)
            {
                temp = new Bitmap(edge.Width, edge.Height, PixelFormat.Format24bppRgb);
            }
            else
            {
                if ((float)edge.Width / (float)max_width > (float)edge.Height / (float)max_height)
                {
                    temp = new Bitmap(max_width, edge.Height * max_width / edge.Width, PixelFormat.Format24bppRgb);
                }
                else
                {
                    temp = new Bitmap(edge.Width * max_height / edge.Height, max_height, PixelFormat.Format24bppRgb);
                }
            }

            Graphics g = Graphics.FromImage(temp);
            // Only the edge rectangle of the source is copied, scaled to fill the whole new
            // bitmap.
            g.DrawImage(image, new Rectangle(0, 0, temp.Width, temp.Height), edge, GraphicsUnit.Pixel);
            g.Dispose();

            // Disposal comes after DrawImage has finished reading the source, so when dispose is
            // true the caller must not use image again.
            if (dispose)
            {
                image.Dispose();
            }
            return temp;
        }
        /// <summary>
        /// 灰度图转位图
        /// </summary>
        /// <param name="grayImage">灰度图(24bit)</param>
        /// <param name="threshold">阈值</param>
        /// <returns>位图（24bit）</returns>
        public static Bitmap GetBlackPicture(Bitmap grayImage, byte threshold)
        {
            BitmapData data = grayImage.LockBits(new Rectangle(0, 0, grayImage.Width, grayImage.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            Bitmap dstBmp = new Bitmap(grayImage.Width, grayImage.Height, PixelFormat.Format24bppRgb);
            BitmapData dstBmpData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            int width = grayImage.Width;
            int height = grayImage.Height;
            int stride = data.Stride;

            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                byte* color = (byte*)dstBmpData.Scan0;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Source and destination share this offset because both were locked at the
                        // same width and format, which gives them the same stride.
                        int p = y * stride + x * 3;

                        // Only pixels whose blue byte is strictly above threshold are written, as
                        // white; the rest keep whatever the freshly created dstBmp held. With a
                        // threshold of 220, a gray of 221 turns white and 220 does not.
                        if (scan0[p] > threshold)
                        {
                            color[p] = 255;
                            color[p + 1] = 255;
                            color[p + 2] = 255;
                            continue;
                        }
                    }
                }
            }
            grayImage.UnlockBits(data);
            dstBmp.UnlockBits(dstBmpData);
            return dstBmp;
        }
        /// <summary>
        /// 抖动算法
        /// </summary>
        /// <param name="bitmapGray">灰度图(24位bitmap)</param>
        /// <param name="degree">强度（0-255）</param>
        public static Bitmap GetDitherPicture(Bitmap bitmapGray, byte degree)
        {
            int width = bitmapGray.Width;
            int height = bitmapGray.Height;

            BitmapData data = bitmapGray.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // The extra column and row catch the error pushed right of the last column and below
            // the last row, keeping every index in range; those spill cells are never drawn. short
            // is used because accumulated values can fall below 0 or rise above 255.
            short[,] dither = new short[width + 1, height + 1];

            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                int i, j;
                for (i = 0; i < height; i++)
                {
                    for (j = 0; j < width; j++)
                    {
                        // degree brightens every pixel before dithering, clamped at 255, so a
                        // larger degree yields more white dots: gray 200 with degree 100 becomes
                        // 255.
                        int k = scan0[i * data.Stride + j * 3] + degree;
                        if (k > 255)
                        {
                            dither[j, i] = 255;
                        }
                        else
                        {
                            dither[j, i] = (byte)k;
                        }
                    }
                }
            }

            bitmapGray.UnlockBits(data);

            Bitmap dstBmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData dstBmpData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            unsafe
            {
                short error;
                int stride = dstBmpData.Stride;
                byte* color = (byte*)dstBmpData.Scan0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Each accumulated value becomes white at 128 or more, else black, and the
                        // difference from the chosen level is kept as error to spread onward.
                        if (dither[x, y] >= 128)
                        {
                            color[y * stride + x * 3] = 255;
                            color[y * stride + x * 3 + 1] = 255;
                            color[y * stride + x * 3 + 2] = 255;
                            error = (short)(dither[x, y] - 255);
                        }
                        else
                        {
                            color[y * stride + x * 3] = 0;
                            color[y * stride + x * 3 + 1] = 0;
                            color[y * stride + x * 3 + 2] = 0;
                            error = dither[x, y];
                        }

                        // The error goes 3/8 to the pixel below, 3/8 to the right and 1/4
                        // diagonally, with C# division truncating toward zero. Example: a value of
                        // 200 turns white with error -55, spreading -20, -20 and -13, so the
                        // neighbours darken to balance it.
                        dither[x, y + 1] = (short)(error * 3 / 8 + dither[x, y + 1]);
                        dither[x + 1, y] = (short)(error * 3 / 8 + dither[x + 1, y]);
                        dither[x + 1, y + 1] = (short)(error / 4 + dither[x + 1, y + 1]);
                    }
                }
            }
            dstBmp.UnlockBits(dstBmpData);

            return dstBmp;
        }

        /// <summary>
        /// 高斯平滑
        /// </summary>
        public static Bitmap GetGaussianSmoothImage(Bitmap bitmapGray)
        {
            int height = bitmapGray.Height;
            int width = bitmapGray.Width;

            BitmapData data = bitmapGray.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // The blue byte of each pixel is copied into an [x, y] array so the kernel can read
            // neighbours by index.
            byte[,] pixes = new byte[width, height];
            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                int i, j;
                for (i = 0; i < height; i++)
                {
                    for (j = 0; j < width; j++)
                    {
                        pixes[j, i] = scan0[i * data.Stride + j * 3];
                    }
                }
            }
            bitmapGray.UnlockBits(data);

            byte[,] pixesResult = new byte[width, height];

            // A 3x3 kernel with weights 1-2-1, 2-4-2, 1-2-1 sums to 16, so a flat area of 100
            // stays 1600/16 = 100. The outermost rows and columns are skipped because their
            // neighbours would fall outside the image.
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int tempValue = 0;
                    tempValue += pixes[x - 1, y - 1];
                    tempValue += pixes[x - 1, y] * 2;
                    tempValue += pixes[x - 1, y + 1];
                    tempValue += pixes[x, y - 1] * 2;
                    tempValue += pixes[x, y] * 4;
                    tempValue += pixes[x, y + 1] * 2;
                    tempValue += pixes[x + 1, y - 1];
                    tempValue += pixes[x + 1, y] * 2;
                    tempValue += pixes[x + 1, y + 1];
                    tempValue /= 16;
                    pixesResult[x, y] = (byte)(tempValue);
                }
            }
            // Starting from a clone keeps the one-pixel border equal to the source, since only
            // interior pixels are overwritten below.
            Bitmap dstBmp = (Bitmap)bitmapGray.Clone();
            BitmapData dstBmpData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            unsafe
            {
                byte* color = (byte*)dstBmpData.Scan0;
                for (int y = 1; y < height - 1; y++)
                {
                    for (int x = 1; x < width - 1; x++)
                    {
                        int p = y * dstBmpData.Stride + x * 3;
                        color[p] = pixesResult[x, y];
                        color[p + 1] = pixesResult[x, y];
                        color[p + 2] = pixesResult[x, y];
                    }
                }
            }

            dstBmp.UnlockBits(dstBmpData);
            return dstBmp;
        }

        /// <summary>
        /// 边缘算法
        /// </summary>
        /// <param name="bitmapGray">灰度图(24位bitmap)</param>
        /// <param name="threshold">边缘阈值</param>
        /// <returns>黑白位图(24位)</returns>
        public static Bitmap GetEdgeImage(Bitmap bitmapGray, int threshold)
        {
            int height = bitmapGray.Height;
            int width = bitmapGray.Width;

            BitmapData data = bitmapGray.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            byte[,] pixes = new byte[width + 1, height + 1];//扩展1行，1列，右，下边界填白

            // Filling the pad with 255 makes the last column and last row compare against white,
            // so dark content touching the right or bottom border still yields an edge.
            for (int i = 0; i <= width; i++)
            {
                pixes[i, height] = 255;
            }
            for (int j = 0; j <= height; j++)
            {
                pixes[width, j] = 255;
            }

            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                int i, j;
                for (i = 0; i < height; i++)
                {
                    for (j = 0; j < width; j++)
                    {
                        pixes[j, i] = scan0[i * data.Stride + j * 3];
                    }
                }
            }
            bitmapGray.UnlockBits(data);

            Bitmap dstBmp = CreatWhiteBitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData dstBmpData = dstBmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            unsafe
            {
                byte* color = (byte*)dstBmpData.Scan0;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Roberts cross: these are the two diagonal differences in the 2x2 block
                        // starting at (x, y).
                        int temp1 = pixes[x + 1, y + 1] - pixes[x, y];
                        int temp2 = pixes[x, y + 1] - pixes[x + 1, y];

                        // The gradient magnitude, truncated to an integer, must be strictly above
                        // threshold to paint black. For example, black 0 next to diagonal white
                        // 255 gives 255, an edge for any threshold below 255.
                        if ((short)Math.Sqrt(temp1 * temp1 + temp2 * temp2) > threshold)
                        {
                            color[y * dstBmpData.Stride + x * 3] = 0;
                            color[y * dstBmpData.Stride + x * 3 + 1] = 0;
                            color[y * dstBmpData.Stride + x * 3 + 2] = 0;
                        }
                        else
                        {
                            color[y * dstBmpData.Stride + x * 3] = 255;
                            color[y * dstBmpData.Stride + x * 3 + 1] = 255;
                            color[y * dstBmpData.Stride + x * 3 + 2] = 255;
                        }
                    }
                }
            }

            dstBmp.UnlockBits(dstBmpData);

            return dstBmp;
        }

        /// <summary>
        /// 创建一张白色图
        /// </summary>
        public static Bitmap CreatWhiteBitmap(int w, int h, PixelFormat pixelFormat)
        {
            // Graphics.FromImage throws for indexed pixel formats, so pixelFormat must be a
            // non-indexed one; the same holds in BitmapPixelFormatConverter.
            Bitmap bitmap = new Bitmap(w, h, pixelFormat);
            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(Color.White);
            g.Dispose();
            return bitmap;
        }
        /// <summary>
        /// 文字转bitmap
        /// </summary>
        /// <param name="Str">文字内容</param>
        /// <param name="strFont">字体信息</param>
        public static Bitmap GenerateImageFromString(string Str, Font strFont)
        {
            // The 1x1 scratch bitmap only supplies a Graphics for measuring the text in this font.
            // The output size is that measurement truncated to whole pixels by ToSize.
            Bitmap measureImage = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
            Graphics measure = Graphics.FromImage(measureImage);
            SizeF dStringSize = measure.MeasureString(Str, strFont);
            measure.Dispose();
            measureImage.Dispose();
            Bitmap dImage = new Bitmap(dStringSize.ToSize().Width, dStringSize.ToSize().Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics draw = Graphics.FromImage(dImage);

            draw.Clear(System.Drawing.Color.White);//設定draw 為白色

            SolidBrush drawBrush = new SolidBrush(System.Drawing.Color.Black);
            // Text is drawn in black on the white background, offset by 1 and 2 pixels from the
            // top-left.
            draw.DrawString(Str, strFont, drawBrush, 1.0F, 2.0F);
            drawBrush.Dispose();
            draw.Dispose();
            // GetBlackPicture at 220 turns every pixel whose blue byte is above 220, such as the
            // light anti-aliased fringe, pure white. The intermediate image is then disposed, so
            // the caller owns only the result.
            Bitmap result = ImageUtil.GetBlackPicture(dImage, 220);
            dImage.Dispose();
            return result;
        }
        /// <summary>
        /// 转换格式
        /// </summary>
        public static Bitmap BitmapPixelFormatConverter(Bitmap oldBitmap, PixelFormat pixelFormat)
        {
            Bitmap newBitmap = new Bitmap(oldBitmap.Width, oldBitmap.Height, pixelFormat);
            Graphics draw = Graphics.FromImage(newBitmap);
            // Passing width and height draws pixel for pixel, since DrawImage given only a
            // position scales by the images' resolution.
            draw.DrawImage(oldBitmap, 0, 0, oldBitmap.Width, oldBitmap.Height);
            draw.Dispose();
            return newBitmap;
        }
        /// <summary>
        /// 是否白图
        /// </summary>
        public static bool IsPictureBlank(Bitmap bm)
        {
            int w = bm.Width;
            int h = bm.Height;
            BitmapData data = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            unsafe
            {
                byte* scan0 = (byte*)data.Scan0;
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // An image is blank only if every blue byte is at least 225. The first
                        // darker pixel ends the scan, and the bits are unlocked before that early
                        // return so the bitmap is not left locked.
                        if (scan0[y * data.Stride + x * 3] < 225)
                        {
                            bm.UnlockBits(data);
                            return false;
                        }
                    }
                }
            }
            bm.UnlockBits(data);
            return true;
        }
    }
}
