/*
 * Holds one glyph's outline in float coordinates: its origin, its black-box area, its advance
 * values and a list of polygons whose lines carry the points. Offset, Resize and Transform walk
 * every point of every line of every polygon and change Origin and Area in the same step, so the
 * area, origin and points stay in one coordinate space. StringOutline calls these methods for each
 * character it holds, and WordGraph fills an instance from GDI glyph data.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace TrueTypeText.Drawing
{
    [Serializable]
    public class CharOutline
    {
        public PointF Origin = PointF.Empty;
        public RectangleF Area = RectangleF.Empty;
        /// <summary>
        /// CellIncX and CellIncY are copied from the glyph metrics and are left unchanged by
        /// Offset, Resize and Transform, so they stay in the units of the font.
        /// </summary>
        public short CellIncX = 0;
        public short CellIncY = 0;
        /// <summary>
        /// The constructor creates this as an empty list; each polygon is one contour of the glyph.
        /// </summary>
        public List<Polygon> Polygons;

        public CharOutline()
        {
            Polygons = new List<Polygon>();
        }

        /// <summary>
        /// 整体Offset
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Offset(float x, float y)
        {
            // Area is a field, not a property, so calling Offset on the struct changes the stored
            // rectangle in place.
            Area.Offset(x, y);
            Origin += new SizeF(x, y);
            for (int i = 0; i < Polygons.Count; i++)
            {
                for (int j = 0; j < Polygons[i].Lines.Count; j++)
                {
                    for (int k = 0; k < Polygons[i].Lines[j].Points.Count; k++)
                    {
                        // The list indexer returns a copy of the PointF struct, so the shifted
                        // point has to be written back through the indexer.
                        Polygons[i].Lines[j].Points[k] += new SizeF(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// 指定缩放系数整体进行resize
        /// </summary>
        /// <param name="zoomW"></param>
        /// <param name="zoomH"></param>
        public void Resize(float zoomW, float zoomH)
        {
            // Scaling is about the point (0,0), so positions scale too: with zoomW 2, an origin at
            // x 5 moves to x 10 as well as the glyph getting wider.
            Origin = new PointF(Origin.X * zoomW, Origin.Y * zoomH);
            Area = new RectangleF(Area.X * zoomW, Area.Y * zoomH, Area.Width * zoomW, Area.Height * zoomH);
            for (int i = 0; i < Polygons.Count; i++)
            {
                for (int j = 0; j < Polygons[i].Lines.Count; j++)
                {
                    for (int k = 0; k < Polygons[i].Lines[j].Points.Count; k++)
                    {
                        float x = Polygons[i].Lines[j].Points[k].X * zoomW;
                        float y = Polygons[i].Lines[j].Points[k].Y * zoomH;
                        Polygons[i].Lines[j].Points[k] = new PointF(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// 按给定的位移量和缩放系统进行变换
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="zoomW"></param>
        /// <param name="zoomH"></param>
        public void Transform(float offsetX, float offsetY, float zoomW, float zoomH)
        {
            //所有坐标数据都需要进行相应的缩放变换
            Origin = new PointF(Origin.X * zoomW + offsetX, Origin.Y * zoomH + offsetY);
            // Each coordinate is scaled first and then shifted, x * zoom + offset: x 10 with zoomW
            // 2 and offsetX -20 gives 0.
            Area = new RectangleF(Area.X * zoomW + offsetX, Area.Y * zoomH + offsetY, Area.Width * zoomW, Area.Height * zoomH);
            for (int i = 0; i < Polygons.Count; i++)
            {
                for (int j = 0; j < Polygons[i].Lines.Count; j++)
                {
                    for (int k = 0; k < Polygons[i].Lines[j].Points.Count; k++)
                    {
                        float x = Polygons[i].Lines[j].Points[k].X * zoomW + offsetX;
                        float y = Polygons[i].Lines[j].Points[k].Y * zoomH + offsetY;
                        Polygons[i].Lines[j].Points[k] = new PointF(x, y);
                    }
                }
            }
        }
    }
}
