/*
 * Holds one contour parsed from a glyph outline buffer: the header type, the start point and its
 * curve records in order. Start has a setter because the parser assigns it after construction.
 */
using System;
using System.Collections.Generic;

namespace TrueTypeText.Outline.Data
{
    /// <summary>
    /// 多边形
    /// </summary>
    public class DPolygon
    {
        private int type;
        private POINTFX start;
        private IList<DLine> lines;

        public DPolygon(int type)
        {
            this.type = type;
            this.lines = new List<DLine>();
        }

        public POINTFX Start
        {
            get { return start; }
            set { start = value; }
        }

        public int Type
        {
            get { return type; }
        }

        public IList<DLine> Lines
        {
            get { return lines; }
        }
    }
}
