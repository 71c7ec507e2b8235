/*
 * Converts sizes between 96-DPI design units and the screen's horizontal DPI, computing the scale
 * factor once and caching it.
 */
using System;
using System.Drawing;

namespace Library.Helper
{
    public static class DpiHelper
    {
        static float factor;
        public static float GetFactor()
        {
            // Zero marks a factor not yet computed. At 144 DPI the factor is 1.5, so
            // GetScaledSize(11) turns 16.5 into 17 by adding 0.5 and truncating.
            if (factor == 0)
            {
                using var g = Graphics.FromHwnd(IntPtr.Zero);
                factor = g.DpiX / 96;
            }
            return factor;
        }

        public static int GetScaledSize(int origin)
        {
            return (int)(origin * GetFactor() + 0.5f);
        }

        public static int GetOriginSize(int sized)
        {
            return (int)(sized / GetFactor() + 0.5f);
        }
    }
}
