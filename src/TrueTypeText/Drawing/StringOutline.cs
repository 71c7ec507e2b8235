/*
 * Groups the outlines of a string's characters under one bounding area and moves, scales, draws or
 * flattens them together. Offset, Resize and Transform change the stored coordinates of the area
 * and of each character's points. Draw maps the same coordinates onto a target rectangle only
 * while painting and leaves them as they are. The constructor does not create CharOutlines, so it
 * has to be assigned before any method runs. Area needs a nonzero width and height for the scale
 * factors.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;
using Library.Helper;

namespace TrueTypeText.Drawing
{
    [Serializable]
    public class StringOutline
    {
        public RectangleF Area;
        public List<CharOutline> CharOutlines;

        public StringOutline()
        {

        }

        /// <summary>
        /// 平移
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Offset(float x, float y)
        {
            // Area is a field, so Offset changes the stored rectangle in place before each
            // character is shifted by the same amount.
            Area.Offset(x, y);
            foreach (CharOutline charOutline in CharOutlines)
            {
                charOutline.Offset(x, y);
            }
        }

        /// <summary>
        /// 调整大小
        /// </summary>
        /// <param name="newWidth"></param>
        /// <param name="newHeight"></param>
        public void Resize(float newWidth, float newHeight)
        {
            // The factors are ratios of the new size to the current one; a zero Area width or
            // height gives an infinite or NaN factor in float division rather than an exception.
            float zoomW = newWidth / Area.Width;
            float zoomH = newHeight / Area.Height;
            Area = new RectangleF(Area.X * zoomW, Area.Y * zoomH, Area.Width * zoomW, Area.Height * zoomH);
            foreach (CharOutline charOutline in CharOutlines)
            {
                charOutline.Resize(zoomW, zoomH);
            }

        }

        /// <summary>
        /// 按给定的区域大小调整字符尺寸
        /// </summary>
        /// <param name="area"></param>
        public void Transform(RectangleF area)
        {
            //首先计算缩放系数
            float zoomW = area.Width / Area.Width;
            float zoomH = area.Height / Area.Height;
            //然后计算位移量
            float offsetX = area.X - Area.X * zoomW;
            // The offset makes the old corner land on the new one: Area (10,0,20,10) into area
            // (0,0,40,20) gives zoomW 2 and offsetX -20, so x 10 maps to 0 and x 30 maps to 40.
            float offsetY = area.Y - Area.Y * zoomH;
            //给页面矩形变量赋值
            Area = area;
            //抛动全部的文字轮廓线坐标点
            foreach (CharOutline charOutline in CharOutlines)
            {
                charOutline.Transform(offsetX, offsetY, zoomW, zoomH);
            }
        }

        /// <summary>
        /// 绘制StringOutline自适应
        /// </summary>
        /// <param name="g"></param>
        /// <param name="area"></param>
        /// <param name="fill">画实心</param>
        /// <param name="debug">画轮廓线，如果想看见则fill要为false</param>
        public void Draw(Graphics g, RectangleF area, bool fill, bool debug = false)
        {
            //首先计算缩放系数
            float zoomW = area.Width / Area.Width;
            float zoomH = area.Height / Area.Height;
            //然后计算位移量
            float offsetX = area.X - Area.X * zoomW;
            // This is the same mapping as Transform, but it is applied to copies of the points, so
            // the stored outline keeps its coordinates.
            float offsetY = area.Y - Area.Y * zoomH;
            //如果要画黑点加XOR
            List<Region> regions = new List<Region>();
            //绘制文字
            List<GraphicsPath> paths = new List<GraphicsPath>();
            foreach (CharOutline charOutline in CharOutlines)
            {
                // r gathers the XOR of all polygons of one character when filling.
                Region r = null;
                foreach (Polygon polygon in charOutline.Polygons)
                {
                    GraphicsPath path = new GraphicsPath();
                    foreach (Line l in polygon.Lines)
                    {
                        if (l is Polyline)
                        {
                            // ToArray makes a copy, so mapping the points for drawing does not
                            // change the stored line.
                            PointF[] pts = l.Points.ToArray();
                            for (int i = 0; i < pts.Count(); i++)
                            {
                                pts[i] = new PointF(pts[i].X * zoomW + offsetX, pts[i].Y * zoomH + offsetY);
                            }
                            path.AddLines(pts);
                            if (debug)
                            {
                                for (int i = 0; i < pts.Count(); i++)
                                {
                                    g.FillRectangle(Brushes.Red, pts[i].CreatRectangleCenter(new Size(3, 3)));
                                }
                            }
                        }
                        if (l is Bezierline)
                        {
                            PointF[] pFs = l.Points.ToArray();
                            for (int i = 0; i < pFs.Count(); i++)
                            {
                                pFs[i] = new PointF(pFs[i].X * zoomW + offsetX, pFs[i].Y * zoomH + offsetY);
                            }
                            // AddBeziers needs 1 + 3n points; each Bezierline starts with the
                            // previous end point followed by three points per curve.
                            path.AddBeziers(pFs);
                            if (debug)
                            {
                                // Stepping by 3 marks only the points where curves start and end,
                                // not the control points.
                                for (int i = 0; i < pFs.Count(); i += 3)
                                {
                                    g.FillRectangle(Brushes.Red, pFs[i].CreatRectangleCenter(new Size(3, 3)));
                                }
                            }
                        }
                    }

                    // Each polygon gets its own path; the paths are kept for outline drawing and
                    // for disposal.
                    paths.Add(path);

                    //看见填涂更点简单
                    if (fill)
                    {
                        if (r == null)
                        {
                            r = new Region(path);
                        }
                        else
                        {
                            // XOR lets an inner contour cut a hole out of the outer one, as in the
                            // inside of an "o".
                            r.Xor(path);
                        }
                    }
                }
                // A character without polygons, such as a space, leaves r null and adds no region.
                if (fill && r != null)
                {
                    regions.Add(r);
                }
            }
            if (fill)
            {
                //填充逻辑
                foreach (Region r in regions)
                {
                    // Clipping to the drawing bounds first lets characters that fall outside be
                    // skipped by the IsEmpty test.
                    r.Intersect(g.ClipBounds);
                    if (!r.IsEmpty(g))
                    {
                        //默认颜色为黑色
                        g.FillRegion(Brushes.Black, r);
                    }
                    // The regions are created in this method, so each one is disposed right after
                    // it is used.
                    r.Dispose();

                }

            }
            else
            {
                //绘制轮廓
                foreach (GraphicsPath path in paths)
                {
                    g.DrawPath(Pens.Black, path);
                }
            }
            // The paths are disposed in both fill and outline modes.
            foreach (GraphicsPath path in paths)
            {
                path.Dispose();
            }
        }

        /// <summary>
        /// 贝塞尔转为线
        /// </summary>
        public void ConvertBezierlineToPolyLine(float segmentMaxLength)
        {
            for (int i = 0; i < CharOutlines.Count; i++)
            {
                CharOutline cOutline = CharOutlines[i];
                for (int j = 0; j < cOutline.Polygons.Count; j++)
                {
                    Polygon polygon = cOutline.Polygons[j];
                    for (int k = 0; k < polygon.Lines.Count; k++)
                    {
                        var line = polygon.Lines[k];
                        if (line is Bezierline)
                        {
                            // 将Bezierline替换为Polyline
                            Polyline polyline = ((Bezierline)line).ToPolyline(segmentMaxLength);
                            // The Polyline replaces the Bezierline at the same index, so the order
                            // of lines in the contour is kept; Polyline entries are left
                            // unchanged.
                            polygon.Lines[k] = polyline;
                        }
                    }
                }
            }
        }

    }
}
