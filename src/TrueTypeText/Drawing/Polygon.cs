/*
 * One contour of a glyph, as an ordered list of joined polylines and Bezier lines.
 */
using System;
using System.Collections.Generic;

namespace TrueTypeText.Drawing
{
    [Serializable]
    public class Polygon
    {
        public List<Line> Lines;

        public Polygon()
        {
            this.Lines = new List<Line>();
        }
    }
}
