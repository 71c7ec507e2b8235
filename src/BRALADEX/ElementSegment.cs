/*
 * Holds a vector drawing as a list of lines, arcs and curves in source units and renders it two
 * ways: Draw maps each segment into the on-screen rectangle PaintR, and OutputGcode maps it into
 * the work rectangle WorkR and writes laser G-code. Both paths use the same mapping: subtract the
 * SegmentsArea origin, multiply by a zoom equal to the target rectangle's width over
 * SegmentsArea's width, then add the target's X. SegmentsArea is set once at construction, so
 * WorkR alone decides where the output lands and how large it is. OutputGcode writes only lines
 * and arcs; curves appear only in the preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace BRALADEX
{
    [Serializable]
    public class ElementSegment : Element
    {
        /// <summary>
        /// When true, OutputGcode replaces Segments with the reordered list from
        /// GcodeUtil.PathOptimization before writing, so the element's own list changes and later
        /// draws use the new order.
        /// </summary>
        public bool PathOptimization = true;
        /// <summary>
        /// Both Draw and OutputGcode branch on Line, Arc and Curve; a Segment of any other subtype
        /// is passed over.
        /// </summary>
        public List<Segment> Segments;
        public RectangleF SegmentsArea; //这些线段的外形框

        /// <summary>
        /// WorkR starts equal to the source bounding box, so the initial scale is 1; an empty list
        /// makes later zoom divide by zero.
        /// </summary>
        public ElementSegment(List<Segment> segments)
        {
            Segments = segments;
            SegmentsArea = GcodeUtil.GetAreaFromSegmentList(segments);
            WorkR = SegmentsArea;
        }

        /// <summary>
        /// Lines and arcs are drawn in black and curves in red, all in the flipped coordinate
        /// system set up below.
        /// </summary>
        public override void Draw(Graphics g, double zoom, PointF offset)
        {
            UpdatePaintR(zoom, offset);
            // Zoom is recomputed from the on-screen rectangle; width sets it, so height is assumed
            // to scale by the same factor. Segments that are all vertical have no width, and then
            // height sets it.
            zoom = SegmentsArea.Width != 0 ? PaintR.Width / SegmentsArea.Width : PaintR.Height / SegmentsArea.Height;

            // The state is saved so the Y flip applied next is undone by Restore at the end and
            // does not carry into the caller's later drawing.
            GraphicsState gs = g.Save();

            // After this translate and the -1 scale, a drawn y lands at PaintR.Bottom - y, so
            // source Y grows upward and SegmentsArea's lowest point sits on PaintR's bottom edge;
            // only X needs PaintR.X added by hand.
            g.TranslateTransform(0, PaintR.Bottom);
            g.ScaleTransform(1, -1);

            foreach (Segment segment in Segments)
            {
                if (segment is Line l)
                {
                    // The int casts truncate line endpoints to whole pixels, while arcs and curves
                    // keep float precision. Example: zoom 2, SegmentsArea.X 10, PaintR.X 100 and
                    // start X 15 give (15 - 10) * 2 + 100 = 110.
                    Point p1 = new Point((int)((l.Start.X - SegmentsArea.X) * zoom + PaintR.X),
                        (int)((l.Start.Y - SegmentsArea.Y) * zoom));
                    Point p2 = new Point((int)((l.End.X - SegmentsArea.X) * zoom + PaintR.X),
                        (int)((l.End.Y - SegmentsArea.Y) * zoom));
                    g.DrawLine(Pens.Black, p1, p2);
                }
                else if (segment is Arc a)
                {
                    float width = (float)(a.Rectangle.Width * zoom);
                    float height = (float)(a.Rectangle.Height * zoom);
                    // Arcs whose bounding box has zero width or height after scaling are skipped
                    // rather than passed to DrawArc.
                    if (width != 0 && height != 0)
                    {
                        g.DrawArc(Pens.Black,
                        (float)((a.Rectangle.X - SegmentsArea.X) * zoom + PaintR.X),
                        (float)((a.Rectangle.Y - SegmentsArea.Y) * zoom),
                        width,
                        height,
                        a.StartAngle,
                        a.SweepAngle);
                    }
                }
                else if (segment is Curve c)
                {
                    PointF[] p = c.Points;

                    PointF[] d = new PointF[p.Length];
                    for (int i = 0; i < p.Length; i++)
                    {
                        d[i] = new PointF((float)((p[i].X - SegmentsArea.X) * zoom + PaintR.X),
                            (float)((p[i].Y - SegmentsArea.Y) * zoom));
                    }
                    // DrawCurve draws a cardinal spline through the mapped points.
                    g.DrawCurve(Pens.Red, d);
                }
            }

            g.Restore(gs);
        }

        public override void OutputGcode(StreamWriter writer, DevicePara devicePara, OutputPara outPara,
        RotarySetting rotary)
        {
            // Invariant culture makes the formatted numbers use '.' as the decimal separator;
            // ResetLastCultureInfo at the end restores the previous culture.
            CultureInfoHelper.SetCurrentThreadCultureInfoToInvariant();

            if (PathOptimization)
            {
                Segments = GcodeUtil.PathOptimization(Segments, 0.1f);
            }

            //坐标系初始化
            writer.Write("G90\n");
            // G90 selects absolute coordinates and G21 millimetres, so every X and Y written below
            // is an absolute position in mm.
            writer.Write("G21\n");

            // The S value is outPara.Power scaled by devicePara.sValueMax, e.g. Power 0.5 with
            // sValueMax 1000 gives M4 S500; the G1 line that follows sets the feed rate the later
            // moves use.
            writer.Write(string.Format("M4 S{0}\n", outPara.Power * devicePara.sValueMax)); 
            writer.Write(string.Format("G1 F{0}\n", outPara.Feed));

            // Same scale rule as Draw but against WorkR, so the output size follows WorkR rather
            // than the screen.
            double zoom = SegmentsArea.Width != 0 ? WorkR.Width / SegmentsArea.Width : WorkR.Height / SegmentsArea.Height; //放大倍数

            // Starts at a position no real point equals, so the first segment always begins with a
            // G0 rapid move.
            var currentPoint = new PointF(float.MaxValue, float.MaxValue);
            foreach (Segment segment in Segments)
            {
                // Y is shifted by devicePara.Size.Height - WorkR.Bottom, turning WorkR's top-down
                // placement into the machine's bottom-up Y. Example: device height 300, WorkR Y 50
                // and height 100 (Bottom 150): the lowest source point maps to Y 150 and the
                // highest to 250, which is 300 - 50.
                if (segment is Line l)
                {
                    //计算gcode坐标
                    PointF p1 = new PointF(
                        (float)((l.Start.X - SegmentsArea.X) * zoom + WorkR.X),
                        (float)((l.Start.Y - SegmentsArea.Y) * zoom + devicePara.Size.Height - WorkR.Bottom));
                    PointF p2 = new PointF(
                        (float)((l.End.X - SegmentsArea.X) * zoom + WorkR.X),
                        (float)((l.End.Y - SegmentsArea.Y) * zoom + devicePara.Size.Height - WorkR.Bottom));
                    // Points are compared exactly; the rapid move to the start is written only
                    // when it differs from where the previous segment ended, so joined segments
                    // run as one continuous cut. The Y part of each move comes from
                    // rotary.GetCode.
                    if (currentPoint != p1)
                    {
                        writer.Write(string.Format("G0X{0:0.###}{1}\n", p1.X, rotary.GetCode(p1.Y)));
                    }

                    writer.Write(string.Format("G1X{0:0.###}{1}\n", p2.X, rotary.GetCode(p2.Y)));
                    currentPoint = p2;
                }
                else if (segment is Arc a)
                {
                    PointF p1 = a.Start;
                    PointF p2 = a.End;
                    PointF p3 = a.Origin;
                    // Start, end and centre all pass through the same mapping as line endpoints.
                    p1 = new PointF(
                        (float)((p1.X - SegmentsArea.X) * zoom + WorkR.X),
                        (float)((p1.Y - SegmentsArea.Y) * zoom + devicePara.Size.Height - WorkR.Bottom));
                    p2 = new PointF(
                        (float)((p2.X - SegmentsArea.X) * zoom + WorkR.X),
                        (float)((p2.Y - SegmentsArea.Y) * zoom + devicePara.Size.Height - WorkR.Bottom));
                    p3 = new PointF(
                        (float)((p3.X - SegmentsArea.X) * zoom + WorkR.X),
                        (float)((p3.Y - SegmentsArea.Y) * zoom + devicePara.Size.Height - WorkR.Bottom));
                    if (currentPoint != p1)
                    {
                        writer.Write(string.Format("G0X{0:0.###}{1}\n", p1.X, rotary.GetCode(p1.Y)));
                    }

                    // ReverseArc chooses G2 (clockwise) over G3 (counter-clockwise); the Arc and
                    // Circle entries built in FileLoader pass false and so come out as G3.
                    string gCode = a.ReverseArc ? "G2" : "G3";
                    if (!rotary.Enable)
                    {
                        writer.Write(string.Format("{0}X{1:0.###}Y{2:0.###}I{3:0.###}J{4:0.###}\n", gCode, p2.X, p2.Y, p3.X - p1.X, p3.Y - p1.Y));
                    }
                    else
                    {
                        // With the rotary axis enabled no G2/G3 is written; a straight G1 runs
                        // from start to end instead, so the arc is replaced by its chord.
                        writer.Write(string.Format("G1X{0:0.###}{1}\n", p2.X, rotary.GetCode(p2.Y)));
                    }

                    currentPoint = p2;
                }
            }

            CultureInfoHelper.ResetLastCultureInfo();
        }
    }
}
