/*
 * Holds a glyph's raw GDI metrics and contours as parsed by WordGraph: black-box width and height,
 * cell increments, and the black-box origin as an integer point. The constructor sets these
 * values, and only Origin can change afterwards. The polygon list starts empty, is filled by the
 * parser, and is then read by BuildCharOutline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TrueTypeText.Outline.Data
{
    public class DOutline
    {
        private uint width;
        private uint height;
        private Int16 cellIncX;
        private Int16 cellIncY;
        public Point Origin;
        private IList<DPolygon> polygons;

        public DOutline(uint width, uint height, Int16 cellIncX, Int16 cellIncY, Point origin)
        {
            this.width = width;
            this.height = height;
            this.cellIncX = cellIncX;
            this.cellIncY = cellIncY;
            this.Origin = origin;
            this.polygons = new List<DPolygon>();
        }

        public uint Width
        {
            get { return width; }
        }

        public uint Height
        {
            get { return height; }
        }

        public Int16 CellIncX
        {
            get { return cellIncX; }
        }

        public Int16 CellIncY
        {
            get { return cellIncY; }
        }

        public IList<DPolygon> Polygons
        {
            get { return polygons; }
        }
    }
}
