/*
 * Converts G-code text into a list of Segment objects, then measures, reorders, draws or packs
 * that list. Parsing walks the text line by line and carries modal state across lines: the motion
 * type, absolute or relative mode, the last target and the last I/J offsets. G1 moves become Line
 * objects, and G2/G3 moves become Arc objects whose angles come from GetArcFromThreePoint. DXF
 * bulge arcs reach the same arc builder through a chord-and-rotation construction that uses one
 * shared, locked Matrix. The binary writer and reader share one record layout, so they must change
 * together.
 */
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BRALADEX
{
    public static class GcodeUtil
    {
        /// <summary>
        /// Reads the longest run of digits, '-' and '.' starting at start and parses it with the
        /// invariant culture, so '.' is always the decimal point. Example: the bytes of "X12.5Y3"
        /// with start 1 give "12.5" and so 12.5. Returns -1 when the first byte is none of these. A
        /// malformed run such as "1.2.3" or a lone "-" makes float.Parse throw.
        /// </summary>
        public static float CutFloatFromString(byte[] bytes, int start)
        {
            int Count = 0;
            for (int j = start; j < bytes.Length; j++)
            {
                if ((bytes[j] >= '0' && bytes[j] <= '9'))
                {
                    Count++;
                    continue;
                }
                if ((bytes[j] == '-' || bytes[j] == '.'))
                {
                    Count++;
                    continue;
                }
                break;
            }
            if (Count == 0)
            {
                return -1;
            }
            return float.Parse(Encoding.ASCII.GetString(bytes, start, Count), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Same scan as CutFloatFromString but accepting only digits and '-'. So "G01X5" read from
        /// index 1 gives "01" and then 1, and "G1.5" stops at the dot and gives 1. Returns -1 when
        /// no digit or '-' follows.
        /// </summary>
        public static int CutIntFromString(byte[] bytes, int start)
        {
            int Count = 0;
            for (int j = start; j < bytes.Length; j++)
            {
                if (bytes[j] >= '0' && bytes[j] <= '9')
                {
                    Count++;
                    continue;
                }
                if (bytes[j] == '-')
                {
                    Count++;
                    continue;
                }
                break;
            }
            if (Count == 0)
            {
                return -1;
            }
            return int.Parse(Encoding.ASCII.GetString(bytes, start, Count), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Returns ret false with a reason when the file is over the size limit or yields no
        /// segment; otherwise ret is true. A line that fails to decode does not stop the parse: it
        /// is reported in errors and the rest of the file is still read, so errors may be non-empty
        /// even when ret is true.
        /// </summary>
        public static (bool ret, List<Segment> data, StringBuilder errors, string reason) GetSegmentFromGcodeFile(string fileName)
        {
            string reason = "";
            List<Segment> result = new List<Segment>();
            StringBuilder sb = new StringBuilder();
            // The limit is 256 * 1024 * 1024 bytes; below it the whole file is read into one
            // string.
            if (Library.Helper.FileHelper.GetFileLength(fileName) > 256 * 1024 * 1024)
            {
                reason = "File length must be less than 256MB";
                return (false, result, sb, reason);
            }
            StreamReader reader = new StreamReader(fileName, Encoding.ASCII);
            // Upper-casing lets lower-case words such as "g1x5" match. Removing spaces and CR
            // turns "G1 X 5" into "G1X5", with every number directly after its letter. Lines are
            // then split on LF alone.
            string content = reader.ReadToEnd().ToUpper().Replace(" ", "").Replace("\r", "");
            reader.Close();
            string[] gLines = content.Split('\n');
            bool isRelativeMove = false;
            // startPoint is the current tool position, where the next Line or Arc begins; it
            // starts at the origin.
            PointF startPoint = new Point(0, 0);
            // TYPE is kept across lines, so a line with only coordinates repeats the previous
            // G0 to G3 command (modal behaviour).
            int TYPE = 0;
            // x and y hold the last target, and deltaI and deltaJ the last arc offsets. They live
            // outside the loop, so an axis or offset missing from a line keeps its previous value:
            // "G1X5" after "G1X0Y7" ends at (5,7).
            float x = 0, y = 0, deltaI = 0, deltaJ = 0;
            for (int i = 0; i < gLines.Count(); i++)
            {
                string gLine = gLines[i];
                try
                {
                    // Only lines whose first character is ';' are skipped; since spaces were
                    // removed, this includes comments with leading spaces.
                    if (gLine.StartsWith(";"))
                    {
                        continue;
                    }
                    byte[] bytes = Encoding.ASCII.GetBytes(gLine);
                    // IndexOf finds only the first occurrence of each letter, so at most one value
                    // per axis is read from a line.
                    int gIndex = gLine.IndexOf("G");
                    int xIndex = gLine.IndexOf("X");
                    int yIndex = gLine.IndexOf("Y");
                    int IIndex = gLine.IndexOf("I");
                    int JIndex = gLine.IndexOf("J");
                    float valueX = 0, valueY = 0;
                    // The first of G0 to G3 on the line sets TYPE; a G90 or G91 before it is kept in
                    // mode and a word such as G21 is passed over. A line with G words but no motion
                    // word does not move, so TYPE stays for the coordinate lines after a lone G90,
                    // and G90G0X10 still moves.
                    int mode = -1;
                    // move starts true when the line has no G word at all, so a bare line such as
                    // "X10Y5" moves with the last TYPE. When the line has G words, move stays
                    // false until a G0 to G3 is found.
                    bool move = gIndex == -1;
                    for (int g = gIndex; g != -1 && !move; g = gLine.IndexOf("G", g + 1))
                    {
                        // A G with no digits after it gives -1, which also passes the check below.
                        // TYPE then becomes -1, and no segment is made until a later G0 to G3 sets
                        // it again.
                        int code = CutIntFromString(bytes, g + 1);
                        if (code <= 3)
                        {
                            TYPE = code;
                            move = true;
                        }
                        if (code == 90 || code == 91)
                        {
                            mode = code;
                        }
                    }
                    if (xIndex != -1)
                    {
                        valueX = CutFloatFromString(bytes, xIndex + 1);
                    }
                    if (yIndex != -1)
                    {
                        valueY = CutFloatFromString(bytes, yIndex + 1);
                    }
                    if (IIndex != -1)
                    {
                        deltaI = CutFloatFromString(bytes, IIndex + 1);
                    }
                    if (JIndex != -1)
                    {
                        deltaJ = CutFloatFromString(bytes, JIndex + 1);
                    }
                    if (xIndex != -1)
                    {
                        // Relative mode adds to the last target: with x at 10 and "X5" under G91,
                        // x becomes 15. isRelativeMove still holds the mode from earlier lines
                        // here, because a G90 or G91 on this line is applied only at the end of
                        // the block and so takes effect from the next line.
                        x = isRelativeMove ? x + valueX : valueX;
                    }
                    if (yIndex != -1)
                    {
                        y = isRelativeMove ? y + valueY : valueY;
                    }
                    if (gIndex == -1 && xIndex == -1 && yIndex == -1)
                    {
                        continue;
                    }
                    if (TYPE != -1)
                    {
                        // G0 is a rapid move: it only relocates startPoint and adds no segment.
                        if (move && TYPE == 0)
                        {
                            startPoint = new PointF(x, y);
                        }
                        if (move && TYPE == 1)
                        {
                            var end = new PointF(x, y);
                            result.Add(new Line(startPoint, end));
                            startPoint = end;
                        }
                        if (move && TYPE == 2)
                        {
                            var arcCenter = new PointF(startPoint.X + deltaI, startPoint.Y + deltaJ);
                            var end = new PointF(x, y);
                            Arc arc = GcodeUtil.GetArcFromThreePoint(arcCenter, end, startPoint, false);
                            result.Add(arc);
                            startPoint = end;
                        }
                        if (move && TYPE == 3)
                        {
                            // For G3 the radius is measured from the centre to the start point,
                            // and reverseArc is passed as true.
                            var arcCenter = new PointF(startPoint.X + deltaI, startPoint.Y + deltaJ);
                            var end = new PointF(x, y);
                            Arc arc = GcodeUtil.GetArcFromThreePoint(arcCenter, startPoint, end, true);
                            result.Add(arc);
                            startPoint = end;
                        }
                        // These mode updates sit inside the TYPE check, so they are skipped while
                        // TYPE is -1.
                        if (mode == 90)
                        {
                            isRelativeMove = false;
                        }
                        if (mode == 91)
                        {
                            isRelativeMove = true;
                        }
                    }
                }
                catch
                {
                    // Any exception on the line, such as a failed number parse, lands here and is
                    // logged with a 1-based line number. Values already assigned on that line
                    // before the failure, such as TYPE or deltaI, are kept for later lines.
                    sb.Append(string.Format("FAILED@ LINE: {0} \t CONTENT: {1} \t REASON:{2}\r\n", i + 1, gLine, "Decoding failed"));
                }
            }
            if (result.Count == 0)
            {
                reason = "No Gcode found.";
                return (false, result, sb, reason);
            }
            return (true, result, sb, reason);
        }
        /// <summary>
        /// Draws Line and Arc segments in black on white at mmPerPixel millimetres per pixel.
        /// Everything is offset so the bounding box corner maps to pixel (0,0). Other segment types
        /// are not drawn.
        /// </summary>
        public static Bitmap GetImageFromSegment(List<Segment> list, float mmPerPixel)
        {
            RectangleF area = GetAreaFromSegmentList(list);
            // The size keeps one extra pixel: a 10 mm wide area at 0.1 mm per pixel gives
            // (int)(100 + 1.5) = 101 pixels, enough for columns 0 to 100. An empty list gives a 1
            // by 1 image.
            Bitmap mapNew = new Bitmap((int)(area.Width / mmPerPixel + 1.5), (int)(area.Height / mmPerPixel + 1.5), PixelFormat.Format16bppRgb565);
            Graphics g = Graphics.FromImage(mapNew);
            g.Clear(Color.White);
            foreach (object seg in list)
            {
                Line line = seg as Line;
                if (line != null)
                {
                    // Line endpoints are rounded to whole pixels by adding 0.5 before the cast.
                    g.DrawLine(Pens.Black,
                        (int)((line.Start.X - area.X) / mmPerPixel + 0.5),
                        (int)((line.Start.Y - area.Y) / mmPerPixel + 0.5),
                        (int)((line.End.X - area.X) / mmPerPixel + 0.5),
                        (int)((line.End.Y - area.Y) / mmPerPixel + 0.5)
                        );
                    continue;
                }
                Arc arc = seg as Arc;
                if (arc != null)
                {
                    // DrawArc takes the arc's bounding rectangle, scaled and offset like the
                    // lines, plus its start and sweep angles in degrees.
                    g.DrawArc(Pens.Black,
                    (arc.Rectangle.X - area.X) / mmPerPixel,
                    (arc.Rectangle.Y - area.Y) / mmPerPixel,
                    arc.Rectangle.Width / mmPerPixel,
                    arc.Rectangle.Height / mmPerPixel,
                    arc.StartAngle, arc.SweepAngle
                    );
                    continue;
                }
            }
            g.Dispose();
            // Drawing used pixel Y equal to machine Y, which GDI+ places downward. Rotate180FlipX
            // amounts to a vertical flip, so the returned image shows Y growing upward.
            mapNew.RotateFlip(RotateFlipType.Rotate180FlipX);
            return mapNew;
        }
        /// <summary>
        /// Bounding box of all Line endpoints, Arc extents and Curve points. A null or empty list
        /// gives a zero-size rectangle at the origin.
        /// </summary>
        public static RectangleF GetAreaFromSegmentList(List<Segment> list)
        {
            // Starting from the extreme float values lets the first point seen set all four
            // bounds.
            float MinX = float.MaxValue, MinY = float.MaxValue, MaxX = float.MinValue, MaxY = float.MinValue;
            if (list == null) { return new RectangleF(0, 0, 0, 0); }
            if (list.Count == 0) { return new RectangleF(0, 0, 0, 0); }
            foreach (Segment seg in list)
            {
                Line line = seg as Line;
                if (line != null)
                {
                    if (MinX > line.Start.X) { MinX = line.Start.X; }
                    if (MinY > line.Start.Y) { MinY = line.Start.Y; }
                    if (MaxX < line.Start.X) { MaxX = line.Start.X; }
                    if (MaxY < line.Start.Y) { MaxY = line.Start.Y; }
                    if (MinX > line.End.X) { MinX = line.End.X; }
                    if (MinY > line.End.Y) { MinY = line.End.Y; }
                    if (MaxX < line.End.X) { MaxX = line.End.X; }
                    if (MaxY < line.End.Y) { MaxY = line.End.Y; }
                    continue;
                }
                Arc arc = seg as Arc;
                if (arc != null)
                {
                    MinX = Math.Min(MinX, arc.minX);
                    MinY = Math.Min(MinY, arc.minY);
                    MaxX = Math.Max(MaxX, arc.maxX);
                    MaxY = Math.Max(MaxY, arc.maxY);
                    continue;
                }
                Curve curve = seg as Curve;
                if (curve != null)
                {
                    foreach (PointF p in curve.Points)
                    {
                        MinX = Math.Min(MinX, p.X);
                        MinY = Math.Min(MinY, p.Y);
                        MaxX = Math.Max(MaxX, p.X);
                        MaxY = Math.Max(MaxY, p.Y);
                    }
                    continue;
                }
            }
            return new RectangleF(MinX, MinY, MaxX - MinX, MaxY - MinY);
        }

        /// <summary>
        /// Greedy reordering that chains segments end to start to cut travel between them. Starting
        /// from listSource[0], each round looks from the current end for a segment whose start or
        /// end lies within error. The first such hit in list order is taken at once, reversed if
        /// its end matched. With no hit, the segment with the closest endpoint is taken instead.
        /// Every round rescans the list, so time grows with the square of the count.
        /// </summary>
        public static List<Segment> PathOptimization(List<Segment> listSource, double error = 0.1)
        {
            // Squared so it can be compared with PointSquaredDistance, which skips the square root;
            // the default 0.1 becomes 0.01.
            error *= error;
            List<Segment> listNew = new List<Segment>();
            listNew.Capacity = listSource.Count;
            // listSource must hold at least one segment. The caller's list is consumed: each taken
            // slot is set to null, and the loop ends once every slot has moved, that is when the
            // two counts match.
            listNew.Add(listSource[0]);
            listSource[0] = null;
            while (listSource.Count != listNew.Count)
            {
                PointF nowPoint = listNew.Last().End;
                int changeNum = 0;
                float minDistance = float.MaxValue;
                for (int i = 0; i < listSource.Count; i++)
                {
                    if (listSource[i] != null)
                    {
                        var temp = listSource[i];
                        var S_Start = PointSquaredDistance(temp.Start, nowPoint);
                        var S_End = PointSquaredDistance(temp.End, nowPoint);
                        // Example: with the current end at (5,5), a start at (5.05,5.05) is 0.005
                        // away squared, under the default 0.01, so that segment is appended
                        // without looking further.
                        if (S_Start < error)
                        {
                            listNew.Add(listSource[i]);
                            listSource[i] = null;
                            break;
                        }
                        else if (S_End < error)
                        {
                            listSource[i].Reverse();
                            listNew.Add(listSource[i]);
                            listSource[i] = null;
                            break;
                        }
                        else
                        {
                            var distance = Math.Min(S_Start, S_End);
                            if (minDistance > distance)
                            {
                                minDistance = distance;
                                changeNum = i;
                            }
                        }
                    }
                    // This check sits outside the null test, so it runs at the last index even
                    // when that slot is empty; reaching it means no segment was within error.
                    if (i == listSource.Count - 1)
                    {
                        // minDistance starts at float.MaxValue, so changeNum moves onto a
                        // remaining slot as soon as that slot has a finite distance.
                        var nearest = listSource[changeNum];
                        var startDistance = PointSquaredDistance(nearest.Start, nowPoint);
                        var endDistance = PointSquaredDistance(nearest.End, nowPoint);
                        // The nearer endpoint decides orientation: when the end is closer, Reverse
                        // is called so the segment starts near the current position.
                        if (endDistance < startDistance)
                        {
                            listSource[changeNum].Reverse();
                        }
                        listNew.Add(listSource[changeNum]);
                        listSource[changeNum] = null;
                        break;
                    }
                }
            }
            return listNew;
        }

        /// <summary>
        /// Packs segments into records, then passes the whole buffer through ZipHelper.Compress. A
        /// Line is tag 0x01 plus start X, start Y, end X and end Y as 4-byte floats, 17 bytes in
        /// all. An Arc is tag 0x02, or 0x03 when ReverseArc is set, plus centre X, centre Y,
        /// radius, start angle and sweep, 21 bytes in all. Other segment types are left out.
        /// BitConverter writes in the machine's byte order.
        /// </summary>
        public static byte[] GetBytesFromSegment(List<Segment> list)
        {
            MemoryStream ms = new MemoryStream();
            foreach (object seg in list)
            {
                Line line = seg as Line;
                if (line != null)
                {
                    ms.WriteByte(0x01);
                    ms.Write(BitConverter.GetBytes(line.Start.X), 0, 4);
                    ms.Write(BitConverter.GetBytes(line.Start.Y), 0, 4);
                    ms.Write(BitConverter.GetBytes(line.End.X), 0, 4);
                    ms.Write(BitConverter.GetBytes(line.End.Y), 0, 4);
                    continue;
                }
                Arc arc = seg as Arc;
                if (arc != null)
                {
                    ms.WriteByte(arc.ReverseArc ? (byte)0x03 : (byte)0x02);
                    // Centre and radius come from the bounding rectangle, with half its width
                    // taken as the radius, so only a square rectangle is stored without loss.
                    ms.Write(BitConverter.GetBytes(arc.Rectangle.X + arc.Rectangle.Width / 2), 0, 4);
                    ms.Write(BitConverter.GetBytes(arc.Rectangle.Y + arc.Rectangle.Height / 2), 0, 4);
                    ms.Write(BitConverter.GetBytes(arc.Rectangle.Width / 2), 0, 4);
                    ms.Write(BitConverter.GetBytes(arc.StartAngle), 0, 4);
                    ms.Write(BitConverter.GetBytes(arc.SweepAngle), 0, 4);
                }
            }
            // Copies the stream's contents into an array of exactly its length.
            byte[] result = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(result, 0, Convert.ToInt32(ms.Length));
            ms.Close();
            return Library.Helper.ZipHelper.Compress(result);
        }
        /// <summary>
        /// Decompresses, then walks the records of GetBytesFromSegment by their tag byte, advancing
        /// 17 bytes for a line and 21 for an arc. A record cut short makes BitConverter.ToSingle
        /// throw.
        /// </summary>
        public static List<Segment> GetSegmentFromBytes(byte[] bytes)
        {
            List<Segment> list = new List<Segment>();
            bytes = Library.Helper.ZipHelper.Decompress(bytes);
            int index = 0;
            while (index < bytes.Length)
            {
                switch (bytes[index])
                {
                    case 0x01:
                        {
                            PointF p0 = new PointF();
                            PointF p1 = new PointF();
                            p0.X = BitConverter.ToSingle(bytes, index + 1);
                            p0.Y = BitConverter.ToSingle(bytes, index + 5);
                            p1.X = BitConverter.ToSingle(bytes, index + 9);
                            p1.Y = BitConverter.ToSingle(bytes, index + 13);
                            list.Add(new Line(p0, p1));
                            index = index + 17;
                        }
                        break;
                    case 0x02:
                    case 0x03:
                        {
                            PointF p0 = new PointF();
                            p0.X = BitConverter.ToSingle(bytes, index + 1);
                            p0.Y = BitConverter.ToSingle(bytes, index + 5);
                            {
                                float r = BitConverter.ToSingle(bytes, index + 9);
                                // The square bounding rectangle is rebuilt from centre and radius:
                                // centre (0,0) and r 5 give (-5,-5,10,10).
                                RectangleF rectangle = new RectangleF(p0.X - r, p0.Y - r, r * 2, r * 2);
                                float StartAngle = BitConverter.ToSingle(bytes, index + 13);
                                float SweepAngle = BitConverter.ToSingle(bytes, index + 17);
                                // Tag 0x03 restores ReverseArc as true.
                                Arc arc = new Arc(rectangle, StartAngle, SweepAngle, bytes[index] == 0x03);
                                list.Add(arc);
                                index = index + 21;
                            }
                        }
                        break;
                    default:
                        continue;
                }
            }
            return list;
        }

        /// <summary>
        /// P0 is the centre; the radius is |P0P1|. Angles are in degrees, measured from +X
        /// (reference point (100,0)) and taken into 0..360 when the Y is below the centre. The
        /// sweep runs from P1 to P2, adding 360 when needed, so it lies above 0 and up to 360.
        /// Coincident points give NaN angles.
        /// </summary>
        public static Arc GetArcFromThreePoint(PointF P0, PointF P1, PointF P2, bool reverseArc = false)
        {
            // Only P1 sets the radius; P2 contributes just its direction from P0.
            double R = Math.Abs(Math.Sqrt((P0.X - P1.X) * (P0.X - P1.X) + (P0.Y - P1.Y) * (P0.Y - P1.Y))); //半径，勾股定理
            var rectangle = new RectangleF(P0.X - (float)R, P0.Y - (float)R, 2 * (float)R, 2 * (float)R); //获取轮廓矩形

            int PrimX = 100; //参考点坐标,可以取为正上方，也可以取为任意其它方向
            int PrimY = 0;



            //计算 P0P1 与参考线的夹角 α
            double dx1 = P1.X - P0.X;
            double dy1 = P1.Y - P0.Y;
            double dx2 = P2.X - P0.X;
            double dy2 = P2.Y - P0.Y;

            // With the reference (100,0), the dot product over the product of lengths is the
            // cosine of the angle from +X. For example, dx1 10 and dy1 0 give 1000/1000 and so 0
            // degrees. Acos yields only 0 to 180, so points below the centre are corrected next.
            double B1 = dx1 * PrimX + dy1 * PrimY;
            double B2 = Math.Sqrt(dx1 * dx1 + dy1 * dy1) * Math.Sqrt(PrimX * PrimX + PrimY * PrimY);
            double S1 = Math.Acos(B1 / B2) * 180.0 / Math.PI;
                                                               //计算P0P2 与参考线的夹角 beta
            double B3 = dx2 * PrimX + dy2 * PrimY;
            double B4 = Math.Sqrt(dx2 * dx2 + dy2 * dy2) * Math.Sqrt(PrimX * PrimX + PrimY * PrimY);
            double S2 = Math.Acos(B3 / B4) * 180.0 / Math.PI;

            // 如果p1.Y<p0.Y 夹角S1 为负值 , 如果p2.Y<p0.Y  夹角S2 为负值
            if (P1.Y < P0.Y)
                S1 = S1 + (180.0 - S1) * 2.0;

            // S + (180 - S) * 2 equals 360 - S, mirroring the angle: P2 at (0,-10) from the centre
            // gives acos 90, which becomes 270.
            if (P2.Y < P0.Y)
                S2 = S2 + (180.0 - S2) * 2.0;

            // Equal angles mean that the end is the start: a full circle.
            if (S2 <= S1)
                S2 = S2 + 360;

            // Example: S1 270 and S2 90 become 270 and 450, a 180 degree sweep from the bottom of
            // the circle through +X to the top.
            float startAngle = (float)S1;
            float swingAngle = (float)(S2 - S1);


            Arc arc = new Arc(rectangle, startAngle, swingAngle, reverseArc);
            return arc;
        }
        /// <summary>
        /// Writes one text line per GcodeF with TYPE 0 to 3, each ending in CR LF; items with any
        /// other TYPE add nothing. Numbers are formatted with the current culture.
        /// </summary>
        public static string GetGcodesString(List<GcodeF> gcodes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in gcodes)
            {
                if (item.TYPE == 0)
                {
                    sb.Append(string.Format("G0 X:{0} Y:{1} \r\n", item.X, item.Y));
                }
                if (item.TYPE == 1)
                {
                    sb.Append(string.Format("G1 X:{0} Y:{1} \r\n", item.X, item.Y));
                }
                if (item.TYPE == 2)
                {
                    sb.Append(string.Format("G2 X:{0} Y:{1} I:{2} J{3} \r\n", item.X, item.Y, item.I, item.J));
                }
                if (item.TYPE == 3)
                {
                    sb.Append(string.Format("G3 X:{0} Y:{1} I:{2} J{3} \r\n", item.X, item.Y, item.I, item.J));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns a DXF polyline bulge between P1 and P2 into an Arc. The bulge is the tangent of a
        /// quarter of the included angle, so Atan times 4 recovers that angle. The radius is half
        /// the chord over the sine of half the angle. The centre is found by stepping R along the
        /// chord from P1, then rotating that point about P1 by (pi - angle) / 2, the base angle of
        /// the isosceles triangle P1, P2, centre. A zero bulge makes the sine zero and R infinite.
        /// </summary>
        public static Arc GetArcFromDxfVertexes(PointF P1, PointF P2, double bulge)
        {
            double totalAngle = Math.Atan(bulge) * 4;
            double totalWidth = CalPointLen(P1, P2);// 两点之间宽度
            double R = totalWidth / 2 / Math.Sin(totalAngle / 2);

            // Example: chord 10 and bulge 1 give angle pi, R 5 and rate 0.5, so the point is the
            // chord midpoint. The base angle is then 0, RotationAt returns the point unchanged,
            // and it becomes the centre. A bulge of -1 gives R -5 and rate -0.5, a point 5 behind
            // P1, and a 180 degree turn brings it to the same midpoint.
            PointF MidPoint = GetMidPoint(P1, P2, R / totalWidth);
            double maxAngle = (Math.PI - totalAngle) / 2;
            PointF arcMidPoint = RotationAt(MidPoint, P1, maxAngle * 180 / (Math.PI), bulge > 0);

            // The centre goes in as P0 and the vertexes as P1 and P2, so the radius is measured to
            // P1; reverseArc is passed as true.
            return GcodeUtil.GetArcFromThreePoint(arcMidPoint, P1, P2, true);
        }
        /// <summary>
        /// 计算线段长度
        /// </summary>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        /// <returns></returns>
        private static double CalPointLen(PointF P1, PointF P2)
        {
            return Math.Sqrt((P2.X - P1.X) * (P2.X - P1.X) + (P2.Y - P1.Y) * (P2.Y - P1.Y));
        }
        /// <summary>
        /// Returns the point at fraction lenRate of the way from pt1 to pt2. Values outside 0 to 1
        /// extrapolate along the same line, so -0.5 lands half a chord behind pt1. Rates of exactly
        /// 0 or 1 return the endpoints themselves.
        /// </summary>
        private static PointF GetMidPoint(PointF pt1, PointF pt2, double lenRate) //lenRate 代表距离长度比
        {
            if (lenRate == 1) //距离是两直线长度
            {
                return pt2;
            }
            if (lenRate == 0) //距离是0
            {
                return pt1;
            }
            return new PointF { X = (float)(pt1.X + lenRate * (pt2.X - pt1.X)), Y = (float)(pt1.Y + lenRate * (pt2.Y - pt1.Y)) };
        }
        /// <summary>
        /// 绕某点旋转点
        /// </summary>
        /// <param name="pointMove">被移动点</param>
        /// <param name="center">中心点</param>
        /// <param name="rotateAngle">旋转角度</param>
        /// <param name="clockwise">是否顺时针旋转</param>
        /// <returns></returns>
        public static PointF RotationAt(PointF pointMove, PointF center, double rotateAngle, bool clockwise)
        {
            if (rotateAngle == 0)
            {
                return pointMove;
            }
            // matrix is one static instance shared by all callers, and Reset and Rotate change it,
            // so the lock keeps concurrent calls from mixing their angles.
            lock (matrix)
            {
                matrix.Reset();
                matrix.Rotate((float)(clockwise ? rotateAngle : -rotateAngle));   //顺时针旋转α度（逆时针为正,顺时针为负）  , 经试验得出
                PointF pr = new PointF(pointMove.X - center.X, pointMove.Y - center.Y);
                PointF[] pArr = { new PointF(pr.X, pr.Y) };
                matrix.TransformPoints(pArr);
                return new PointF(pArr[0].X + center.X, pArr[0].Y + center.Y);
            }
        }

        /// <summary>
        /// Mutable transform reused by RotationAt; use it only inside lock (matrix).
        /// </summary>
        private static Matrix matrix = new Matrix();
        public static (bool ret, List<object> data, string reason) GetSegmentFromDxfFile(string fileName)
        {
            string reason = "";
            return (false, null, reason);
        }

        /// <summary>
        /// Squared Euclidean distance. Callers compare it against squared thresholds, which keeps
        /// the ordering without a square root.
        /// </summary>
        private static float PointSquaredDistance(PointF p1, PointF p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }
    }
}
