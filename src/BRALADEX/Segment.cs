/*
 * Defines the segment base type: public Start and End fields for the endpoints, and an abstract
 * Reverse that path reordering calls to run a segment from end to start.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;

namespace BRALADEX
{
    public abstract class Segment
    {
        public PointF Start;
        public PointF End;
        public abstract void Reverse();
    }
    
    public sealed class Bezier : Segment
    {
        public List<PointF> Points = new List<PointF>();
        public override void Reverse()
        {
        }

    }

    public sealed class Curve : Segment
    {
        public PointF[] Points;
        public Curve(PointF[] points)
        {
            Points = points;
        }
        public override void Reverse()
        {

        }
    }
}
