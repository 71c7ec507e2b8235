/*
 * Packs a gcode job into a PNG file and reads it back. A preview image is saved as PNG first, then
 * the gcode bytes and a 17-byte trailer are appended after it. The preview is either drawn from
 * the segments onto a 1000 by 1000 white canvas with a logo, or loaded from a cover file.
 * GetSegmentFromPNG works from the end of the file: it checks the marker and version byte, reads
 * the gcode offset, length and checksum from the trailer, verifies the byte sum and rebuilds the
 * segments. Both methods must agree on the trailer layout: offset, length and checksum as four
 * bytes each, then one version byte, then four marker bytes.
 */
using System.IO;
using Library.Helper;
using System.Drawing;
using System.Drawing.Imaging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace BRALADEX
{
    class GcodeImage
    {
        /// <summary>
        /// Returns (true, "") on success, or (false, message) when the cover bitmap cannot be
        /// loaded; an empty cover means the preview is drawn from the segments.
        /// </summary>
        public static (bool, string) SaveGCodeInPNG(List<Segment> list, string path, string cover = "")
        {
            Bitmap image = null;
            //取svg预览图和gcode区域大小更大的方向作为标准
            if (cover == "")
            {
                var area = GcodeUtil.GetAreaFromSegmentList(list);
                // The longer side of the gcode area divided by 900 is the scale handed to
                // GetImageFromSegment; an area 180 wide and 90 tall gives 0.2.
                var mmPerPixel = (area.Width > area.Height ? area.Width : area.Height) / 900; //图像四周需要大概50的空隙
                image = GcodeUtil.GetImageFromSegment(list, mmPerPixel);
                var newImage = new Bitmap(1000, 1000, PixelFormat.Format24bppRgb);
                var g = Graphics.FromImage(newImage);
                g.Clear(Color.White);
                // Centering the preview on the 1000-pixel canvas leaves the margin around it; the
                // logo is drawn afterwards so it sits on top at the top-left corner.
                g.DrawImage(image, (newImage.Width - image.Width) / 2, (newImage.Height - image.Height) / 2);
                g.DrawImage(Properties.Resources.gcode_file_logo, 0, 0);
                g.Dispose();
                image.Dispose();
                image = newImage;
            }
            else
            {
                var res = BitmapHelper.LoadBitmapFromFile(cover);
                if (!res.Item1)
                {
                    return (false, res.Item2);
                }
                image = res.Item3;
            }
            var ms = new MemoryStream();
            image.Save(ms, ImageFormat.Png);
            image.Dispose();
            // The checksum is the plain sum of the gcode bytes, and the reader recomputes it the
            // same way over the bytes it extracts.
            var bytes = GcodeUtil.GetBytesFromSegment(list);
            int checksum = 0;
            foreach (var item in bytes)
            {
                checksum += item;
            }
            // After saving, the stream position equals the PNG length, which is the offset where
            // the gcode bytes begin; only the first four bytes of this value are written, and the
            // reader reads them back as an Int32.
            var imageStartAddr = BitConverter.GetBytes(ms.Position);
            var gcodeLength = BitConverter.GetBytes(bytes.Length);
            var gcodeChecksum = BitConverter.GetBytes(checksum);
            var braladex = System.Text.Encoding.ASCII.GetBytes("BRALADEX");
            ms.Write(bytes, 0, bytes.Length);
            ms.Write(imageStartAddr, 0, 4);
            ms.Write(gcodeLength, 0, 4);
            ms.Write(gcodeChecksum, 0, 4);
            // This is the version byte; the reader rejects files whose value here is greater than
            // 1.
            ms.WriteByte(1);
            ms.Write(braladex, 0, 4);
            byte[] b = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(b, 0, (int)ms.Length);
            ms.Close();
            File.WriteAllBytes(path, b);
            return (true, "");
        }

        public static (bool, List<Segment>, string) GetSegmentFromPNG(string fileName)
        {
            var errorString = "";
            List<Segment> segmentList = new List<Segment>();
            try
            {

                var b = File.ReadAllBytes(fileName);
                var checkBRALADEX = Encoding.ASCII.GetString(b, b.Length - 4, 4);
                // The writer keeps only the first four bytes of the marker.
                if (checkBRALADEX == "BRAL")
                {
                    // The version byte sits just before the four marker bytes.
                    if (b[b.Length - 5] > 1)
                    {
                        errorString = "Can't support this GCode file, please upgrade your software.";
                        return (false, null, errorString);
                    }

                }
                else
                {
                    errorString = "";
                    return (false, null, errorString);
                }


                // The trailer offsets count back from the end: 17 bytes for the gcode offset, 13
                // for the length, 9 for the checksum, 5 for the version and 4 for the marker.
                var gcodeStartAddr = BitConverter.ToInt32(b, b.Length - 17);
                var gcodeLength = BitConverter.ToInt32(b, b.Length - 13);
                var checkSum = BitConverter.ToInt32(b, b.Length - 9);

                var gcode = b.Skip(gcodeStartAddr).Take(gcodeLength).ToArray();
                int checkSumGet = 0;

                foreach (var item in gcode)
                {
                    checkSumGet += item;
                }

                if (checkSumGet != checkSum)
                {
                    errorString = "File check sum error.";
                    return (false, null, errorString);
                }

                segmentList = GcodeUtil.GetSegmentFromBytes(gcode);
                return (true, segmentList, errorString);
            }
            catch (Exception e)
            {
                return (false, null, "Error happened:\r\n" + e.ToString());
            }

        }
    }
}
