/*
 * Embeds a G-code program in a PNG preview image. The writer renders the segment list onto a
 * 1000x1000 white canvas under a logo, saves it as PNG, then appends the serialized G-code and a
 * fixed trailer after the image data. The reader finds that trailer from the file's end, checks
 * the version byte and byte-sum checksum, and rebuilds the segment list through GcodeUtil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace BRALADEX
{
    class GCodeInPNG
    {
        public static void SaveGCodeInPNG(List<Object> list, string path)
        {
            RectangleF area = GcodeUtil.GetAreaFromSegmentList(list);

            float longerSide = area.Width > area.Height ? area.Width : area.Height;

            // Maps the longer side of the area onto 900 pixels; for example, a 180 by 90 area
            // gives a scaler of 0.2.
            float scaler = longerSide / 900;

            Bitmap gcodeBitmap = GcodeUtil.GetImageFromSegment(list, scaler);

            Bitmap resultBitmap = new Bitmap(1000, 1000, PixelFormat.Format24bppRgb);

            Graphics graphics = Graphics.FromImage(resultBitmap);

            graphics.Clear(Color.White);

            // Centers the render with integer halving; a 900x450 image lands at (50, 275).
            graphics.DrawImage(gcodeBitmap, (resultBitmap.Width - gcodeBitmap.Width) / 2, (resultBitmap.Height - gcodeBitmap.Height) / 2);

            graphics.DrawImage(Properties.Resources.GcodeFileLogo, 0, 0);//输出拼图，直接绘制logo覆盖在gcode之上，如果乘gcode左上角为0，0则只为遮挡logo
            graphics.Dispose();

            gcodeBitmap.Dispose();

            MemoryStream ms = new MemoryStream();
            resultBitmap.Save(ms, ImageFormat.Png);
            resultBitmap.Dispose();

            byte[] gcodeBytes = GcodeUtil.GetBytesFromSegment(list);

            // Byte sum kept in an int; the reader recomputes it the same way, so any wraparound
            // matches.
            int sum = 0;
            foreach (byte v in gcodeBytes)
            {
                sum += v;
            }

            // Position now equals the PNG length, which is the offset where the G-code bytes
            // start.
            byte[] pos = BitConverter.GetBytes(ms.Position);
            byte[] length = BitConverter.GetBytes(gcodeBytes.Length);
            byte[] checksum = BitConverter.GetBytes(sum);
            byte[] logo = System.Text.Encoding.ASCII.GetBytes("BRALADEX");

            // Trailer after the G-code: offset, length and checksum (four bytes each), a version
            // byte of 1, then the four-byte marker, 17 bytes in all.
            ms.Write(gcodeBytes, 0, gcodeBytes.Length);
            ms.Write(pos, 0, 4);
            ms.Write(length, 0, 4);
            ms.Write(checksum, 0, 4);
            ms.WriteByte(1);
            ms.Write(logo, 0, 4);

            byte[] pngBytes = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(pngBytes, 0, (int)ms.Length);
            ms.Close();

            File.WriteAllBytes(path, pngBytes);
        }

        public static bool GetSegmentFromPNG(string fileName, out List<Object> list, out string errorString)
        {
            errorString = "";
            list = new List<object>();

            byte[] bs = File.ReadAllBytes(fileName);
            string logo = Encoding.ASCII.GetString(bs, bs.Length - 4, 4);
            // The writer keeps only the first four bytes of the marker.
            if (logo.Equals("BRAL"))
            {
                // The byte before the marker is the format version; only versions up to 1 are
                // read.
                if (bs[bs.Length - 5] > 1)
                {
                    errorString = "Can't support this GCode file, please upgrade your software.";
                    return false;
                }
            }
            else
            {
                // An unmarked file fails with an empty message, unlike the version and checksum
                // failures.
                errorString = "";
                return false;
            }

            // Offsets count back over the 17-byte trailer; for a 5217-byte file, the offset is
            // read at 5200, the length at 5204 and the checksum at 5208.
            int pos = BitConverter.ToInt32(bs, bs.Length - 4 - 1 - 4 - 4 - 4);
            int length = BitConverter.ToInt32(bs, bs.Length - 4 - 1 - 4 - 4);
            int checksum = BitConverter.ToInt32(bs, bs.Length - 4 - 1 - 4);

            byte[] gcodeByte = bs.Skip(pos).Take(length).ToArray();

            int sum = 0;
            foreach (byte v in gcodeByte)
            {
                sum += v;
            }

            if (sum != checksum)
            {
                errorString = "File check sum error.";
                return false;
            }

            list = GcodeUtil.GetSegmentFromBytes(gcodeByte);

            return true;
        }
    }
}
