/*
 * Declares the gdi32 and kernel32 entry points that WordGraph uses to read glyph data from a
 * device context. WordGraph first calls SelectObject to put a font into the DC. It calls
 * GetGlyphOutlineW once with a zero size and a null buffer to learn the size needed, then again
 * with a buffer of that size. At the end it calls SelectObject again to put back the old font and
 * DeleteObject to free the font handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace TrueTypeText.Outline
{
    public class GdiNativeMethods
    {
        /// <summary>
        /// 对字体进行选择
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        /// <summary>
        /// 获得字体轮廓线数据
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="uChar"></param>
        /// <param name="fuFormat"></param>
        /// <param name="lpgm"></param>
        /// <param name="cbBuffer"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="lpmat2"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern int GetGlyphOutline(
            IntPtr hdc,
            uint uChar,
            uint fuFormat,
            out GLYPHMETRICS lpgm,
            uint cbBuffer,
            IntPtr lpBuffer,
            ref MAT2 lpmat2);

        /// <summary>
        /// This binds to the ANSI export by its exact name, where uChar is read as a character of
        /// the DC's code page.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetGlyphOutlineA(
            IntPtr hdc,
            uint uChar,
            uint fuFormat,
            out GLYPHMETRICS lpgm,
            uint cbBuffer,
            IntPtr lpBuffer,
            ref MAT2 lpmat2);

        /// <summary>
        /// EntryPoint binds this to the Unicode export, so uChar is taken as a UTF-16 code; this is
        /// the form WordGraph calls.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint="GetGlyphOutlineW")]
        public static extern int GetGlyphOutlineW(
            IntPtr hdc,
            uint uChar,
            uint fuFormat,
            out GLYPHMETRICS lpgm,
            uint cbBuffer,
            IntPtr lpBuffer,
            ref MAT2 lpmat2);

        /// <summary>
        /// WordGraph frees the HFONT from Font.ToHfont with this only after the previous font is
        /// selected back into the DC.
        /// </summary>
        [DllImport("GDI32.dll")]
        public static extern bool DeleteObject(IntPtr objectHandle);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern IntPtr CloseHandle(IntPtr hObject);  // 关闭一个内核对象
    }
}
