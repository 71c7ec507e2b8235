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
            // The fractional part is divided by 65535, not 65536, so a fract of 0x8000 reads as
            // about 0.50001 rather than exactly 0.5.
            return (float)val.value + (float)val.fract / 65535; ;
        }

        /// <summary>
        /// 将WINAPI Single转换成 FIXED 类型
        /// </summary>
        public static FIXED FloatToFixed(float val)
        {
            FIXED result = new FIXED();
            // The cast truncates toward zero, so 1.75 gives value 1 and -1.75 gives value -1.
            result.value = (short)val;
            //四舍五入
            Int64 temp = (Int64)Math.Round((val * 65535), MidpointRounding.AwayFromZero);
            // The fraction is scaled by 65535 to match FixedToFloat; for 1.5, temp is 98303
            // (rounded from 98302.5) and fract is 98303 % 65535 = 32768.
            result.fract = (UInt16)(temp % 65535);
            return result;
        }

        /// <summary>
        /// Copies the integer x and y of a GDI POINT into a System.Drawing.Point.
        /// </summary>
        public static System.Drawing.Point POINTPoint(POINT p)
        {
            return new Point(p.x, p.y);
        }

    }
}
