/*
 * Device work-area and capability settings; Size always mirrors WorkR, which defaults to 150 by
 * 150.
 */
using System.Drawing;

namespace BRALADEX
{
    public class DevicePara
    {
        public SizeF Size => WorkR.Size;
        public RectangleF WorkR = new RectangleF(0, 0, 150, 150);
        public bool SupportGcodeCluster;
        public double sValueMax = 1000;
    }
}
