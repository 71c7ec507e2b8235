using System;
using System.Collections.Generic;
using System.Drawing;

namespace TrueTypeText.Drawing
{
    [Serializable]
    public abstract class Line
    {
        /// <summary>
        /// Every Line holds its start point, so neighbouring lines in a polygon share an end point.
        /// </summary>
        public List<PointF> Points;
        public Line()
        {
            Points = new List<PointF>();
        }
    }

    [Serializable]
    public class Polyline : Line
    {
        public Polyline()
        {
        }
    }

    /// <summary>
    /// The points are cubic Bezier segments: a start point followed by groups of three (control,
    /// control, end), i.e. 1 + 3n points.
    /// </summary>
    [Serializable]
    public class Bezierline : Line
    {
        public Bezierline()
        {
        }

        /// <summary>
        /// 转换为直线段，segmentMaxLength 单位 mm
        /// </summary>
        /// <param name="segmentMaxLength"></param>
        /// <returns></returns>
        public Polyline ToPolyline(float segmentMaxLength)
        {
            // Converts each cubic segment into straight pieces; neighbouring pieces repeat their
            // shared end point.
            Polyline polyline = new Polyline();

            // 将曲线分解为线段
            for (int i = 0; i < Points.Count - 1; i += 3)
            {
                var P0 = Points[i];
                var P3 = Points[i + 3];

                // 计算切分的段数，通过控制点的位置决定
                var distance = PointDistance(P0, P3);
                // The segment count uses the chord length, not the arc length; a chord of 10 with
                // a maximum length of 3 gives 4 segments. A closed segment (P0 equal to P3) gives
                // 1 segment.
                int segments = Math.Max(1, (int)Math.Ceiling(distance / segmentMaxLength));

                // 将曲线分成多个线段
                var approximated = ApproximateCubicBezier(Points[i], Points[i + 1], Points[i + 2], Points[i + 3], segments);

                // 将近似的线段加入 Polyline 的点集合中
                polyline.Points.AddRange(approximated);
            }

            return polyline;
        }

        // 计算两点之间的距离
        public static double PointDistance(PointF p1, PointF p2)
        {
            return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }

        // 使用贝塞尔曲线插值法将一段三次贝塞尔曲线转化为线段
        public static List<PointF> ApproximateCubicBezier(PointF p0, PointF p1, PointF p2, PointF p3, int segments)
        {
            List<PointF> points = new List<PointF>();
            // Produces segments + 1 points, with t going from 0 to 1 inclusive.
            for (int i = 0; i <= segments; i++)
            {
                // When segments is 0, t becomes NaN and the single point returned is NaN.
                float t = i / (float)segments;  // 计算 t 值

                // 贝塞尔曲线方程求解 t 对应的点
                PointF point = GetPointOnCubicBezier(p0, p1, p2, p3, t);
                points.Add(point);  // 将计算出的点加入列表
            }

            return points;
        }

        // 贝塞尔曲线的公式：B(t) = (1-t)^3 * P0 + 3*(1-t)^2*t * P1 + 3*(1-t)*t^2 * P2 + t^3 * P3
        private static PointF GetPointOnCubicBezier(PointF p0, PointF p1, PointF p2, PointF p3, float t)
        {
            float tCubed = t * t * t;
            float oneMinusT = 1 - t;

            // 计算贝塞尔曲线上的点
            float x = oneMinusT * oneMinusT * oneMinusT * p0.X +
                      3 * oneMinusT * oneMinusT * t * p1.X +
                      3 * oneMinusT * t * t * p2.X +
                      tCubed * p3.X;

            float y = oneMinusT * oneMinusT * oneMinusT * p0.Y +
                      3 * oneMinusT * oneMinusT * t * p1.Y +
                      3 * oneMinusT * t * t * p2.Y +
                      tCubed * p3.Y;

            return new PointF(x, y);
        }

    }
}
