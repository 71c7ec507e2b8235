/*
 * Holds a grey-level image with an optional alpha plane as byte arrays and transforms it in place:
 * inverting the grey values, rotating by a quarter turn, and mirroring horizontally. Each
 * transform builds new arrays and keeps Width, Height and both planes in step.
 */
using System;
using System.Drawing;

namespace Library.Helper
{
    /// <summary>
    /// Pixel arrays are indexed [x, y], so the first dimension runs over Width and the second over
    /// Height. Rotate and Flip keep that layout.
    /// </summary>
    [Serializable]
    public class GrayData
    {
        public int Width;
        public int Height;
        /// <summary>
        /// Grey value per pixel, 0 to 255, indexed [x, y].
        /// </summary>
        public byte[,] Data;
        /// <summary>
        /// Opacity per pixel; when null, every pixel is treated as fully opaque.
        /// </summary>
        public byte[,] Alpha;

        public GrayData(Bitmap source)
        {
            this.Width = source.Width;
            this.Height = source.Height;
            (Data, Alpha) = GrayDataHelper.CreatGrayData(source, false);
        }

        public void Reverse()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // The null test comes first so Alpha is never indexed when absent; opaque
                    // pixels are simply inverted, 200 becoming 55.
                    if (Alpha == null || Alpha[x, y] == 255)
                    {
                        Data[x, y] = (byte)(255 - Data[x, y]);
                        continue;
                    }

                    var data = this.Data[x, y];
                    var alpha = this.Alpha[x, y];
                    if (alpha == 0)
                    {
                        // A fully transparent pixel is set to white.
                        Data[x, y] = 255;
                        continue;
                    }

                    // Treats the grey value as the pixel blended over white, recovers the
                    // unblended value, inverts it and blends over white again. With alpha 128 and
                    // grey 255: n = (255 - 127) * 255 / 128 = 255, inverted to 0, then 0 + 127
                    // gives 127.
                    var n = (byte)((data - (255 - alpha) * 255 / 255) * 255 / alpha); //取原始值
                    var v = (byte)((byte)(255 - n) * alpha / 255 + (255 - alpha) * 255 / 255); //与透明背景混合后的反色
                    Data[x, y] = v;
                }
            }
        }

        /// <summary>
        /// 数据旋转
        /// </summary>
        public void Rotate()
        {
            var data = new byte[Height, Width];
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    // Maps (x, y) to (Height - 1 - y, x), a clockwise quarter turn with y pointing
                    // down: in a 3-wide, 2-tall image, pixel (0, 0) moves to (1, 0). Width and
                    // Height are swapped only after both planes are rebuilt, since the loops need
                    // the old sizes.
                    data[Height - 1 - y, x] = Data[x, y];
                }
            Data = data;

            if (Alpha != null)
            {
                var alpha = new byte[Height, Width];
                for (int x = 0; x < Width; x++)
                    for (int y = 0; y < Height; y++)
                    {
                        alpha[Height - 1 - y, x] = Alpha[x, y];
                    }
                Alpha = alpha;
            }

            //交换宽高
            (Height, Width) = (Width, Height);
        }

        public void Flip()
        {
            var data = new byte[Width, Height];
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                {
                    // Mirrors left to right: in a 4-wide image column 0 swaps with column 3, and
                    // rows stay where they are.
                    data[Width - 1 - x, y] = Data[x, y];
                }
            Data = data;

            if (Alpha != null)
            {
                var alpha = new byte[Width, Height];
                for (int x = 0; x < Width; x++)
                    for (int y = 0; y < Height; y++)
                    {
                        alpha[Width - 1 - x, y] = Alpha[x, y];
                    }
                Alpha = alpha;
            }
        }
    }
}
