/*
 * Holds one curve record parsed from a GDI glyph outline buffer: its primitive type and its points
 * in fixed-point form, before they become Line objects.
 */
using System;
using System.Collections.Generic;

namespace TrueTypeText.Outline.Data
{
    /// <summary>
    /// 线段类型
    /// </summary>
    public class DLine
    {
        private int type;
        private IList<POINTFX> points;

        public DLine(int type)
        {
            this.type = type;
            this.points = new List<POINTFX>();
        }

        public int Type
        {
            get { return type; }
        }

        public IList<POINTFX> Points
        {
            get { return points; }
        }
    }
}
