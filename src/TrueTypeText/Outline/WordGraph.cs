/*
 * Reads a character's glyph from GDI for a given Font, either as an outline of straight and cubic
 * Bezier segments or as a one-bit bitmap. Both public methods borrow a screen DC and select an
 * HFONT made from the Font. They call GetGlyphOutlineW twice with an identity matrix, first for
 * the size and then for the data, and restore and release everything in finally blocks.
 * GetOutlineBuffer parses the raw buffer into DOutline, DPolygon and DLine records in fixed-point
 * units. BuildCharOutline turns those into a CharOutline in float coordinates, with y pointing
 * down and every contour closed.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using TrueTypeText.Drawing;
using System.Runtime.InteropServices;
using TrueTypeText.Outline.Data;
using log4net;
using Encoder = System.Drawing.Imaging.Encoder;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using TrueTypeText.Outline;

namespace TrueTypeText.Outline
{
    /// <summary>
    /// 获得文字图形
    /// </summary>
    public static class WordGraph
    {
        /// <summary>
        /// These are values for the fuFormat argument: GetOutlineBuffer passes GGO_BEZIER, which
        /// returns contours of straight and cubic Bezier records, and GetTextImage passes
        /// GGO_BITMAP.
        /// </summary>
        private const int GGO_METRICS = 0;
        private const int GGO_BITMAP = 1;
        private const int GGO_NATIVE = 2;
        private const int GGO_BEZIER = 3;
        private const int GGO_GRAY2_BITMAP = 4;
        private const int GGO_GRAY4_BITMAP = 5;
        private const int GGO_GRAY8_BITMAP = 6;
        private const int GGO_GLYPH_INDEX = 128;
        private const int GGO_UNHINTED = 0x0100;
        /// <summary>
        /// These are the curve record types in TTPOLYCURVEHEAD.wType; BuildCharOutline tests only
        /// for TT_PRIM_LINE and turns any other type into a Bezierline.
        /// </summary>
        private const int TT_PRIM_LINE = 1;
        private const int TT_PRIM_QSPLINE = 2;
        private const int TT_PRIM_CSPLINE = 3;

        /// <summary>
        /// 获取指定字符的轮廓线
        /// </summary>
        /// <param name="uChar">字符的整数的Unicode码</param>
        /// <param name="font">字符字体</param>
        /// <returns></returns>
        public static CharOutline GetOutline(uint uChar, Font font)
        {
            // A Graphics for the null window supplies a screen DC to select the font into; the DC
            // is released before the Graphics is disposed.
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr hdcG = g.GetHdc();
            IntPtr hFont = font.ToHfont();
            // The HFONT has to be selected into the DC before GetGlyphOutline, or the call reads
            // the DC's current font instead. The font it replaces goes back before the delete.
            IntPtr hOldFont = GdiNativeMethods.SelectObject(hdcG, hFont);

            try
            {
                DOutline outline = GetOutlineBuffer(hdcG, uChar);
                // A glyph with no outline data, such as a space, makes GetOutlineBuffer return
                // null, so GetOutline returns null as well. The offset of (0,0) keeps coordinates
                // relative to the character origin on the baseline.
                return BuildCharOutline(outline, new PointF(0, 0));
            }
            finally
            {
                // The HFONT from ToHfont is a separate GDI object that belongs to the caller, so
                // it is deselected and deleted here.
                GdiNativeMethods.SelectObject(hdcG, hOldFont);
                GdiNativeMethods.DeleteObject(hFont);
                g.ReleaseHdc(hdcG);
                g.Dispose();
            }
        }

        /// <summary>
        /// 获得字符轮廓线数据
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="uChar"></param>
        /// <returns></returns>
        private static DOutline GetOutlineBuffer(IntPtr hdc, uint uChar)
        {
            DOutline outline;
            // Only the diagonal is set, which gives the identity matrix, so the outline is neither
            // scaled nor rotated; the other entries stay zero from the struct default.
            MAT2 mat2 = new MAT2();
            mat2.eM11.value = 1;//设定单位矩阵
            mat2.eM22.value = 1;
            GLYPHMETRICS gm;
            //首先获得缓冲区大小
            int size = GdiNativeMethods.GetGlyphOutlineW(hdc, uChar, GGO_BEZIER, out gm, 0, IntPtr.Zero, ref mat2);
            // A result of zero, or the negative GDI_ERROR, means there is no outline, and the
            // method returns null.
            if (size > 0)
            {
                // The unmanaged buffer is freed in finally, so it is released even if parsing
                // throws.
                IntPtr pBuffer = Marshal.AllocHGlobal(size);
                try
                {
                    GdiNativeMethods.GetGlyphOutlineW(hdc, uChar, GGO_BEZIER, out gm, (uint)size, pBuffer, ref mat2);
                    // gmptGlyphOrigin is the upper-left corner of the black box relative to the
                    // character origin, with y growing upward.
                    Point blackBoxOrigin = ConvertUtil.POINTToPoint(gm.gmptGlyphOrigin);
                    outline = new DOutline(gm.gmBlackBoxX, gm.gmBlackBoxY, gm.gmCellIncX, gm.gmCellIncY, blackBoxOrigin);
                    int polygonHeaderSize = Marshal.SizeOf(typeof(TTPOLYGONHEADER));
                    int polyCurveHeadSize = Marshal.SizeOf(typeof(TTPOLYCURVEHEAD));
                    int pointFXSize = Marshal.SizeOf(typeof(POINTFX));
                    // The address is kept as Int64, so the pointer arithmetic holds in a 64-bit
                    // process too.
                    long currentBufferOffset = pBuffer.ToInt64();
                    int index = 0;
                    //逐字解析缓冲区数据
                    IList<DPolygon> polygons = outline.Polygons;
                    // The buffer is a run of polygon records. Each record starts with a
                    // TTPOLYGONHEADER whose cb counts the header and all of its curve records, so
                    // end is where the next polygon begins.
                    while (index < size)
                    {
                        TTPOLYGONHEADER polygonHeader = (TTPOLYGONHEADER)Marshal.PtrToStructure(new IntPtr(currentBufferOffset + index), typeof(TTPOLYGONHEADER));
                        DPolygon polygon = new DPolygon(polygonHeader.dwType);
                        polygon.Start = polygonHeader.pfxStart;
                        int end = index + polygonHeader.cb;
                        index += polygonHeaderSize;
                        while (index < end)
                        {
                            TTPOLYCURVEHEAD curveHeader = (TTPOLYCURVEHEAD)Marshal.PtrToStructure(new IntPtr(currentBufferOffset + index), typeof(TTPOLYCURVEHEAD));
                            index += polyCurveHeadSize;
                            DLine l = new DLine(curveHeader.wType);
                            // The cpfx points follow each curve header directly, and index moves
                            // past each one, so the next curve header is read right after the last
                            // point.
                            for (int i = 0; i < curveHeader.cpfx; i++)
                            {
                                POINTFX pfx = (POINTFX)Marshal.PtrToStructure(new IntPtr(currentBufferOffset + index), typeof(POINTFX));
                                l.Points.Add(pfx);
                                index += pointFXSize;
                            }
                            polygon.Lines.Add(l);
                        }
                        polygons.Add(polygon);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pBuffer);
                }
            }
            else
            {
                return null;
            }
            return outline;
        }

        /// <summary>
        /// 将从GDI32.DLL获得的轮廓线数据转换成内部数据
        /// </summary>
        /// <param name="outline"></param>
        /// <param name="offset">转换时的坐标平移量</param>
        /// <returns></returns>
        private static CharOutline BuildCharOutline(DOutline outline, PointF offset)
        {
            if (outline == null)
            {
                return null;
            }
            CharOutline charOutline = new CharOutline();
            // GDI outline y grows upward, so y is negated to match screen coordinates where y
            // grows downward: a black-box top at Origin.Y 12 becomes -12.
            charOutline.Origin = new PointF(outline.Origin.X, -outline.Origin.Y);
            charOutline.Area = new RectangleF(outline.Origin.X, -outline.Origin.Y, outline.Width, outline.Height);
            charOutline.CellIncX = outline.CellIncX;
            charOutline.CellIncY = outline.CellIncY;
            foreach (DPolygon dPolygon in outline.Polygons)
            {
                Polygon polygon = new Polygon();
                // The contour's start point gets the same y negation and is converted from FIXED
                // to float.
                PointF start = new PointF(offset.X + ConvertUtil.FixedToFloat(dPolygon.Start.x), offset.Y - ConvertUtil.FixedToFloat(dPolygon.Start.y));
                PointF current = start;
                foreach (DLine dLine in dPolygon.Lines)
                {
                    Line line = null;
                    //线段类型
                    if (dLine.Type == TT_PRIM_LINE)
                    {
                        line = new Polyline();
                    }
                    else
                    {
                        line = new Bezierline();
                    }
                    // Each line begins with the previous line's last point because a GDI curve
                    // record lists only the points after the current one. A cubic record of 3
                    // points therefore becomes 4 points, the 1 + 3n layout that AddBeziers and
                    // ToPolyline step through.
                    line.Points.Add(current);
                    foreach (POINTFX point in dLine.Points)
                    {
                        current = new PointF(offset.X + ConvertUtil.FixedToFloat(point.x), offset.Y - ConvertUtil.FixedToFloat(point.y));
                        line.Points.Add(current);
                    }
                    polygon.Lines.Add(line);
                }
                //闭合路径
                if (current != start)
                {
                    Polyline l = new Polyline();
                    l.Points.Add(current);
                    l.Points.Add(start);
                    polygon.Lines.Add(l);
                }
                charOutline.Polygons.Add(polygon);
            }
            return charOutline;
        }

        #region 获得文字图片

        /// <summary>
        /// 获取指定字符的图形
        /// </summary>
        /// <param name="uChar">字符的整数的Unicode码</param>
        /// <param name="font">字符字体</param>
        /// <returns></returns>
        public static Bitmap GetTextImage(uint uChar, Font font)
        {
            Bitmap bitmap = null;
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr hdcG = g.GetHdc();
            IntPtr hFont = font.ToHfont();
            IntPtr hOldFont = GdiNativeMethods.SelectObject(hdcG, hFont);

            try
            {
                MAT2 mat2 = new MAT2();
                mat2.eM11.value = 1;//设定单位矩阵
                mat2.eM22.value = 1;
                GLYPHMETRICS gm;
                //首先获得缓冲区大小
                int bufferSize = GdiNativeMethods.GetGlyphOutlineW(hdcG, uChar, GGO_BITMAP, out gm, 0, IntPtr.Zero, ref mat2);
                // A glyph with no pixels, such as a space, gives a size of zero, and the method
                // throws instead of returning an empty bitmap.
                if (bufferSize > 0)
                {
                    IntPtr pBuffer = Marshal.AllocHGlobal(bufferSize);
                    try
                    {
                        int copiedSize = GdiNativeMethods.GetGlyphOutlineW(hdcG, uChar, GGO_BITMAP, out gm, (uint)bufferSize, pBuffer, ref mat2);

                        int width = (int)gm.gmBlackBoxX;
                        int height = (int)gm.gmBlackBoxY;

                        // The bitmap is sized to the glyph's black box, so it holds only the inked
                        // part of the character and not the full cell.
                        bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                        var bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                        unsafe
                        {
                            // GGO_BITMAP rows are padded to 4-byte boundaries, like the rows of a
                            // locked 1bpp bitmap, so the bytes are copied in one run without
                            // per-row stride handling. copiedSize is the byte count that the
                            // second call wrote.
                            byte* destination = (byte*)bitmapData.Scan0;
                            byte* source = (byte*)pBuffer;
                            for (int i = 0; i < copiedSize; ++i)
                            {
                                // bit-wise inverse to reverse the color
                                destination[i] = (byte)~source[i];
                            }
                        }
                        // The bits must be unlocked before the bitmap is returned and used.
                        bitmap.UnlockBits(bitmapData);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pBuffer);
                    }
                }
                else
                {
                    throw new Exception("未能获取缓存区！");
                }
            }
            finally
            {
                GdiNativeMethods.SelectObject(hdcG, hOldFont);
                GdiNativeMethods.DeleteObject(hFont);
                g.ReleaseHdc(hdcG);
                g.Dispose();
            }
            return bitmap;
        }

        #endregion




    }
}
