/*
 * Provides two byte-array helpers: one pads an array with zeros up to a multiple of an alignment,
 * and one checks whether every byte lies in the 7-bit ASCII range.
 */
using System;

namespace Library.Helper
{
    class BytesHelper
    {
        /// <summary>
        /// 将数据的长度调整为指字长度的倍数。
        /// 如果是倍数，返回原始引用。
        /// 如果不是倍数，则倍数对齐，返回一个新缓冲区
        /// </summary>
        /// <param name="src"></param>
        /// <param name="align"></param>
        /// <returns></returns>
        public static byte[] BytesAlign(byte[] src, int align)
        {
            if (src.Length % align == 0)
            {
                return src; //原样返回
            }

            //长度不符合要求，生成新的
            var newLen = (src.Length + align - 1) / align * align;
            var newBytes = new byte[newLen];
            Array.Copy(src, newBytes, src.Length);
            return newBytes;
        }

        public static bool IsBytesASCII(byte[] data)
        {
            // An empty array has no byte above 0x7F and so reports true.
            foreach (var item in data)
            {
                if (item > 0x7F)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
