/*
 * Loads user files into drawable elements: a bitmap file becomes an ElementImage, and a DXF file
 * is parsed into Line and Arc segments wrapped in one ElementSegment. LoadDxf parses on a worker
 * thread, counts entities by type as it goes, and afterwards turns those counts into list-view
 * rows telling the user which entity types were converted, approximated or ignored. Both loaders
 * report failure through the tuple's success flag and message, with null results.
 */
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using Library.Helper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace BRALADEX
{
    public class FileLoader
    {
        /// <summary>
        /// load image
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static (bool success, string failMessage, ElementImage elementImage) LoadImage(string fileName)
        {
            (bool success, string failMessage, Bitmap bitmap) = BitmapHelper.LoadBitmapFromFile(fileName);
            // A failed load passes BitmapHelper's message through unchanged and returns no
            // element.
            if (!success)
            {
                return (success,failMessage, null);
            }
            else
            {
                ElementImage elementImage = new ElementImage(bitmap, false);
                return (true, "",elementImage);
            }
        }

        /// <summary>
        /// Returns the element plus one report row per entity type found; on failure the element
        /// and the rows are null.
        /// </summary>
        public static async Task<(bool success, string failMessage, Element element, List<ListViewItem> listViewItems)> LoadDxf(string fileName)
        {
            // Only the exact extension string ".dxf" as returned by FileHelper is accepted;
            // anything else is refused before the file is opened.
            if (FileHelper.GetFileExtensionName(fileName) != ".dxf")
            {
                return (false, "File type not support, Support DXF file format only.",null,null);
            }
            try
            {
                List<Segment> segments = new List<Segment>();
                // Both counters have one slot per DxfEntityType value and are indexed by the
                // entity's enum value cast to int; EntityReport counts every entity seen,
                // NotSupportEntityReport only those skipped or approximated.
                var EntityReport = new int[Enum.GetValues(typeof(DxfEntityType)).Length];
                var NotSupportEntityReport = new int[Enum.GetValues(typeof(DxfEntityType)).Length];

                // Parsing runs on a thread-pool thread so the caller is not blocked; segments and
                // the counters are filled inside the lambda and read only after the await, once
                // the task has finished.
                await Task.Run(() =>
                {
                    //解析dxf数据到segment
                    DxfFile dxf = DxfFile.Load(fileName);
                    Console.WriteLine(string.Format("DXF Version:{0}   DrawingUnits:{1}       DefaultDrawingUnits:{2}", dxf.Header.Version, dxf.Header.DrawingUnits, dxf.Header.DefaultDrawingUnits));
                    foreach (var entity in dxf.Entities)
                    {
                        // Every entity is counted here, including types the switch ignores, so
                        // they still appear in the report.
                        EntityReport[(int)entity.EntityType]++;
                        switch (entity.EntityType)
                        {
                            case DxfEntityType.Line:
                                DxfLine dxfLine = (DxfLine)entity;
                                PointF start = new PointF((float)dxfLine.P1.X, (float)dxfLine.P1.Y);
                                PointF end = new PointF((float)dxfLine.P2.X, (float)dxfLine.P2.Y);
                                Line line = new Line(start, end);
                                segments.Add(line);
                                break;

                            case DxfEntityType.Arc:
                                DxfArc dxfArc = (DxfArc)entity;
                                // The arc is stored as the bounding square of its full circle plus
                                // angles, the same form Draw later passes to DrawArc.
                                RectangleF rectangle = new RectangleF(
                                    (float)(dxfArc.Center.X - dxfArc.Radius),
                                    (float)(dxfArc.Center.Y - dxfArc.Radius),
                                    (float)(dxfArc.Radius * 2),
                                    (float)(dxfArc.Radius * 2));
                                float startAngle = (float)dxfArc.StartAngle;
                                float sweepAngle;
                                // DXF arc angles are in degrees, counter-clockwise; the sweep is
                                // End - Start, plus 360 when the arc crosses 0°. Example: Start
                                // 350, End 10 gives 10 + 360 - 350 = 20; Start 30, End 120 gives
                                // 90.
                                if (dxfArc.StartAngle > dxfArc.EndAngle)
                                {
                                    sweepAngle = (float)dxfArc.EndAngle + 360 - (float)dxfArc.StartAngle;
                                }
                                else
                                {
                                    sweepAngle = (float)dxfArc.EndAngle - (float)dxfArc.StartAngle;
                                }
                                Arc arc = new Arc(rectangle, startAngle, sweepAngle, false);
                                segments.Add(arc);
                                break;

                            case DxfEntityType.Circle:
                                DxfCircle dxfCircle = (DxfCircle)entity;
                                RectangleF rectangle2 = new RectangleF(
                                    (float)(dxfCircle.Center.X - dxfCircle.Radius),
                                    (float)(dxfCircle.Center.Y - dxfCircle.Radius),
                                    (float)(dxfCircle.Radius * 2),
                                    (float)(dxfCircle.Radius * 2));
                                // A circle becomes four quarter arcs sharing one bounding square,
                                // starting at 0°, 90°, 180° and 270°.
                                segments.Add(new Arc(rectangle2, 0, 90, false));
                                segments.Add(new Arc(rectangle2, 90, 90, false));
                                segments.Add(new Arc(rectangle2, 180, 90, false));
                                segments.Add(new Arc(rectangle2, 270, 90, false));
                                break;

                            case DxfEntityType.LwPolyline:
                                DxfLwPolyline lwPolyline = (DxfLwPolyline)entity;
                                // A closed polyline gets its first vertex appended so the loop
                                // below also emits the closing edge; this alters the vertex list
                                // of the parsed entity, which is local to this load.
                                if (lwPolyline.IsClosed)
                                {
                                    lwPolyline.Vertices.Add(lwPolyline.Vertices[0]);
                                }
                                // Each pair of consecutive vertices yields one segment shaped by
                                // the first vertex's bulge: zero gives a straight line, anything
                                // else an arc. n vertices give n - 1 segments, so a single vertex
                                // gives none.
                                for (int i = 0; i < lwPolyline.Vertices.Count - 1; i++)
                                {
                                    PointF p1 = new PointF((float)lwPolyline.Vertices[i].X, (float)lwPolyline.Vertices[i].Y);
                                    PointF p2 = new PointF((float)lwPolyline.Vertices[i + 1].X, (float)lwPolyline.Vertices[i + 1].Y);
                                    if (lwPolyline.Vertices[i].Bulge == 0)
                                    {
                                        segments.Add(new Line(p1, p2));
                                    }
                                    else
                                    {
                                        if (lwPolyline.Vertices[i].Bulge > 0)
                                        {
                                            var a = GcodeUtil.GetArcFromDxfVertexes(p1, p2, lwPolyline.Vertices[i].Bulge);
                                            // Arcs whose bounding box comes back with zero width
                                            // or height are dropped.
                                            if (a.Rectangle.Width != 0 && a.Rectangle.Height != 0)
                                            {
                                                segments.Add(a);
                                            }
                                        }
                                        else
                                        {
                                            // A negative bulge bends the other way; swapping the
                                            // endpoints and negating the bulge means
                                            // GcodeUtil.GetArcFromDxfVertexes always receives a
                                            // positive bulge, with the arc built from p2 to p1.
                                            var a = GcodeUtil.GetArcFromDxfVertexes(p2, p1, -lwPolyline.Vertices[i].Bulge);
                                            if (a.Rectangle.Width != 0 && a.Rectangle.Height != 0)
                                            {
                                                segments.Add(a);
                                            }
                                        }
                                    }
                                }
                                break;

                            case DxfEntityType.Polyline:
                                DxfPolyline polyline = (DxfPolyline)entity;
                                if (polyline.IsClosed)
                                {
                                    polyline.Vertices.Add(polyline.Vertices[0]);//如果是闭合线段，那么加上闭合线段
                                }
                                //只处理直线和弧线，贝塞尔曲线的情况先不处理
                                if (polyline.SurfaceType == DxfPolylineCurvedAndSmoothSurfaceType.None)
                                {
                                    // Only polylines without surface fitting are converted, using
                                    // the same bulge rules as the LwPolyline case.
                                    for (int i = 0; i < polyline.Vertices.Count - 1; i++)
                                    {
                                        PointF p1 = new PointF((float)polyline.Vertices[i].Location.X, (float)polyline.Vertices[i].Location.Y);
                                        PointF p2 = new PointF((float)polyline.Vertices[i + 1].Location.X, (float)polyline.Vertices[i + 1].Location.Y);
                                        if (polyline.Vertices[i].Bulge == 0)
                                        {
                                            segments.Add(new Line(p1, p2));
                                        }
                                        else
                                        {
                                            if (polyline.Vertices[i].Bulge > 0)
                                            {
                                                var a = GcodeUtil.GetArcFromDxfVertexes(p1, p2, polyline.Vertices[i].Bulge);
                                                if (a.Rectangle.Width != 0 && a.Rectangle.Height != 0)
                                                {
                                                    segments.Add(a);
                                                }
                                            }
                                            else
                                            {
                                                var a = GcodeUtil.GetArcFromDxfVertexes(p2, p1, -polyline.Vertices[i].Bulge);
                                                if (a.Rectangle.Width != 0 && a.Rectangle.Height != 0)
                                                {
                                                    segments.Add(a);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Spline-fitted polylines add no segments; they are only counted
                                // as unsupported so the report can say how many were ignored.
                                if (polyline.SurfaceType == DxfPolylineCurvedAndSmoothSurfaceType.QuadraticBSpline)
                                {
                                    NotSupportEntityReport[(int)entity.EntityType]++;
                                    Console.WriteLine("发现二次贝塞尔曲线");
                                }
                                if (polyline.SurfaceType == DxfPolylineCurvedAndSmoothSurfaceType.CubicBSpline)
                                {
                                    NotSupportEntityReport[(int)entity.EntityType]++;
                                    Console.WriteLine("发现三次贝塞尔曲线");
                                }
                                break;

                            case DxfEntityType.Spline:
                                DxfSpline dxfSpline = (DxfSpline)entity;
                                Console.WriteLine(string.Format("IsClosed:{0}", dxfSpline.IsClosed));
                                Console.WriteLine(string.Format("ControlPoints:{0}", dxfSpline.ControlPoints.Count));
                                Console.WriteLine(string.Format("FitPoints:{0}", dxfSpline.FitPoints.Count));


                                //贝塞尔曲线暂时处理为直线
                                if (dxfSpline.IsClosed)
                                {
                                    dxfSpline.ControlPoints.Add(dxfSpline.ControlPoints[0]);//如果是闭合线段，那么加上闭合线段
                                }
                                
                                // Every spline counts as unsupported; its points are joined by
                                // straight lines between control points, so the cut follows the
                                // control polygon rather than the curve, and fit points are only
                                // printed.
                                NotSupportEntityReport[(int)entity.EntityType]++;
                                for (int i = 0; i < dxfSpline.ControlPoints.Count - 1; i++)
                                {
                                    PointF p1 = new PointF((float)dxfSpline.ControlPoints[i].Point.X, (float)dxfSpline.ControlPoints[i].Point.Y);
                                    PointF p2 = new PointF((float)dxfSpline.ControlPoints[i + 1].Point.X, (float)dxfSpline.ControlPoints[i + 1].Point.Y);
                                    segments.Add(new Line(p1, p2));
                                }
                                break;

                            // Any other entity type is counted above but adds no segment.
                            default:
                                break;
                        }
                    }
                });


                // An empty list would leave ElementSegment nothing to scale against, so it is
                // reported as a failure instead.
                if (segments.Count == 0)
                {
                    //文件打开失败，不能显示
                    return (false,"Empty dxf file or all segments are not support, please change another file.", null, null);
                }
                else
                {
                    //文件加载完毕，返回一个segment element
                    Element element = new ElementSegment(segments);

                    List<ListViewItem> listView = new List<ListViewItem> { };
                    for (int i = 0; i < EntityReport.Length; i++)
                    {
                        if (EntityReport[i] != 0)
                        {
                            // Enum.Parse on the numeric string returns the DxfEntityType with that
                            // value, whose name labels the row.
                            DxfEntityType d = (DxfEntityType)Enum.Parse(typeof(DxfEntityType),String.Format("{0}", i));
                            // Each row holds the type name, a support status, the count and a
                            // note; the status defaults to "Not Support" and the checks below
                            // replace the row for the types the switch converts.
                            ListViewItem item = new ListViewItem(new string[] { $"{d}", $"Not Support", $"{EntityReport[i]}", "" });

                            if (d == DxfEntityType.Line)
                            {
                                item = new ListViewItem(new string[] { $"{d}", $"YES", $"{EntityReport[i]}", "" });
                            }
                            if (d == DxfEntityType.Arc)
                            {
                                item = new ListViewItem(new string[] { $"{d}", $"YES", $"{EntityReport[i]}", "" });
                            }
                            if (d == DxfEntityType.Circle)
                            {
                                item = new ListViewItem(new string[] { $"{d}", $"YES", $"{EntityReport[i]}", "" });
                            }
                            if (d == DxfEntityType.LwPolyline)
                            {
                                item = new ListViewItem(new string[] { $"{d}", $"YES", $"{EntityReport[i]}", "" });
                            }
                            if (d == DxfEntityType.Polyline)
                            {
                                if (NotSupportEntityReport[i] == 0)
                                {
                                    item = new ListViewItem(new string[] { $"{d}", $"YES", $"{EntityReport[i]}", "" });
                                }
                                else
                                {
                                    // Polyline reads YES only when none were spline-fitted;
                                    // otherwise LIMIT with the number that were skipped.
                                    item = new ListViewItem(new string[] { $"{d}", $"LIMIT", $"{EntityReport[i]}", $"{NotSupportEntityReport[i]} Bezier curves were ignored." });
                                }

                            }
                            if (d == DxfEntityType.Spline)
                            {
                                // Spline always reads LIMIT, since every spline is approximated by
                                // lines.
                                item = new ListViewItem(new string[] { $"{d}", $"LIMIT", $"{EntityReport[i]}", $"Handle as lines, Please note!" });
                            }
                            listView.Add(item);
                        }
                    }
                    return (true, "",element, listView);
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening or parsing, including one thrown inside Task.Run and
                // rethrown by the await, comes back as the failure message.
                return (false, ex.Message, null,null);
            }
        }
    }
}
