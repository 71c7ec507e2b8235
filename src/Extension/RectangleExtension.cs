/*
 * Moves a rectangle in place so its centre sits on the given point, keeping its size.
 */
using System.Drawing;

namespace Extension
{
    public static class RectangleExtension
    {
        public static void SetCenter(this ref Rectangle rect, Point center)
        {
            rect.X = center.X - rect.Width / 2;
            rect.Y = center.Y - rect.Height / 2;
        }
    }
}
