using System;
using System.Drawing;

namespace TrueTypeText.Outline
{
    /// <summary>
    /// 转换类型工具类
    /// </summary>
    public static class ConvertUtil
    {
        /// <summary>
        /// 将 FIXED 转换成 WINAPI Single类型
        /// </summary>
        public static float FixedToFloat(FIXED val)
        {
            // The fractional part is divided by 65536, so a fract of 0x8000 reads as exactly 0.5.
            return val.value + (float)val.fract / 65536;
        }

        /// <summary>
        /// 将WINAPI Single转换成 FIXED 类型
        /// </summary>
        public static FIXED FloatToFixed(float val)
        {
            FIXED result = new FIXED();
            //四舍五入
            Int64 temp = (Int64)Math.Round((val * 65536), MidpointRounding.AwayFromZero);
            // The whole part is taken toward minus infinity and the fraction, scaled by 65536 to
            // match FixedToFloat, stays positive: 1.75 gives value 1 and fract 49152, -1.75 gives
            // value -2 and fract 16384.
            result.value = (short)(temp >> 16);
            result.fract = (UInt16)(temp & 0xFFFF);
            return result;
        }

        /// <summary>
        /// Copies the integer x and y of a GDI POINT into a System.Drawing.Point.
        /// </summary>
        public static System.Drawing.Point POINTToPoint(POINT p)
        {
            return new Point(p.x, p.y);
        }

    }
}
