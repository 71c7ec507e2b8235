/*
 * Holds the editable laser job and turns it into G-code. A Creation owns an ordered list of
 * Groups, and each Group holds Elements plus one shared OutputPara that applies to every element
 * in it. Creation.OutputGcode walks the enabled groups in list order, repeats each group's
 * elements once per pass, and lets every element write its own moves before the method adds a
 * common header and parking footer. Elements keep their position in work units (WorkR) and get a
 * screen rectangle (PaintR) from UpdatePaintR on each draw, which ElementImage uses to decide when
 * to rebuild its preview bitmap.
 */
using Library.Helper;
using BRALADEX.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using static Library.Helper.GrayDataHelper;

namespace BRALADEX
{
    /// <summary>
    /// Per-group output settings; Group's constructor fills the defaults, and GetShortDesc treats
    /// Power as a fraction, so 1 shows as 100%.
    /// </summary>
    public class OutputPara
    {
        public double Feed;
        public double Power;
        public int Passes;
        public double MinPower;
        public string StartGcode = "";
        public string EndGcode = "";
        public double OverScan;
        public double LineInterval;
        public bool SkipBlank;
        public bool EnableM7;
        public bool EnableM8;
        public double AdvanceOnTimeM7;
        public double AdvanceOnTimeM8;
        public double DelayOffTimeM7;
        public double DelayOffTimeM8;
        public double BurnTime = 5;
        public bool EnableZ;
        public double Zlocation;
        public double ZstepIn;
        public bool LegacyMode;
    }

    public class Creation
    {
        public List<Group> Groups = new List<Group>();

        public void Add(Group group)
        {
            Groups.Add(group);
        }

        public void Remove(Group group)
        {
            Groups.Remove(group);
        }

        /// <summary>
        /// Scans groups in list order and returns the first group holding this exact instance,
        /// compared with ==, or null when it is in none.
        /// </summary>
        public Group GetGroupByElement(Element e)
        {
            if (Groups.Count == 0)
                return null;

            for (int i = 0; i < Groups.Count; i++)
            {
                Group group = Groups[i];
                foreach (Element element in group.Elements)
                {
                    if (e == element)
                        return group;
                }
            }

            return null;
        }

        /// <summary>
        /// 替换元素，并不保持原有顺序
        /// </summary>
        public void ReplaceElement(Element oldElement, Element newElement)
        {
            // The new element takes the old one's index in the same group; nothing happens if the
            // old element is in no group.
            Group oldGroup = GetGroupByElement(oldElement);
            if (oldGroup != null)
            {
                int index = oldGroup.Elements.IndexOf(oldElement);
                oldGroup.Elements[index] = newElement;
            }
        }

        public void RemoveElement(Element element, bool removeEmptyGroup = true)
        {
            Group group = GetGroupByElement(element);
            if (group != null)
            {
                // Removing the last element can also drop the group itself, unless
                // removeEmptyGroup is false.
                group.Elements.Remove(element);

                if (removeEmptyGroup && group.Elements.Count == 0)
                    Groups.Remove(group);
            }
        }

        public void RemoveEmptyGroup()
        {
            for (int i = 0; i < Groups.Count; i++)
            {
                if (Groups[i].Elements.Count == 0)
                {
                    Groups.RemoveAt(i);
                    // RemoveAt shifts the next group into slot i, so stepping back makes the loop
                    // check that group too.
                    i--;
                }
            }
        }

        /// <summary>
        /// Bounding box of all elements in groups with output enabled, used as the preview area for
        /// G-code output.
        /// </summary>
        public RectangleF GetWorkArea()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;

            foreach (Group group in Groups)
            {
                if (group.EnableOutput)
                {
                    foreach (Element element in group.Elements)
                    {
                        left = Math.Min(left, element.WorkR.X);
                        top = Math.Min(top, element.WorkR.Y);
                        right = Math.Max(right, element.WorkR.Right);
                        bottom = Math.Max(bottom, element.WorkR.Bottom);
                    }
                }
            }

            // With no enabled elements the bounds keep their start values, so left is
            // float.MaxValue and the width is float.MinValue minus float.MaxValue.
            return new RectangleF(left, top, right - left, bottom - top);
        }

        public string CreatNewGroupName(Element element)
        {
            string desc = "Group";

            // The type checks run in sequence, so if more than one matches, the last match sets
            // the prefix.
            if (element is ElementText)
                desc = "Text";

            if (element is ElementImage)
                desc = "Image";

            if (element is ElementGcode)
                desc = "Gcode";

            if (element is ElementSegment)
                desc = "Vector";

            List<string> names = new List<string>();
            foreach (Group group in Groups)
            {
                names.Add(group.GroupName);
            }

            // Takes the lowest free number for the prefix, so with only "Text 2" present it
            // returns "Text 1". The loop always ends because the name list is finite.
            for (int i = 1; ; i++)
            {
                string name = string.Format("{0} {1}", desc, i);

                if (!names.Contains(name))
                    return string.Format("{0} {1}", desc, i);
            }

        }

        public byte[] OutputGcode(DevicePara devicePara, RotarySetting rotary)
        {
            // An empty creation gives null, but groups whose output is all disabled still give the
            // header, preview and footer.
            if (Groups.Count == 0)
                return null;

            using (MemoryStream ms = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(ms);

                // 添加基础设置命令
                writer.Write("G00 G17 G40 G21 G54\n");

                #region 添加预览代码
                // The preview trace over the enabled work area runs before any group's burn
                // commands.
                string previewGcode = FormPreview.GenPreviewGcode(GetWorkArea(), devicePara, FormPreview.GetPreviewSpeed(), true);
                writer.Write(previewGcode);
                #endregion

                bool enableZ = false;
                foreach (Group group in Groups)
                {
                    if (group.EnableOutput)
                    {
                        // 添加组级起始GCode
                        GcodeOutputHelper.WriteStartGcode(writer, group);

                        // 添加M7/M8预启动指令
                        GcodeOutputHelper.WriteM7M8CodeBeforeTask(writer, group);

                        // Passes run over the whole element list in turn, so with two passes the
                        // order is A, B, A, B. With Passes at 0, only the start, end and M7/M8
                        // code is written.
                        for (int i = 0; i < group.OutputPara.Passes; i++)
                        {
                            foreach (Element element in group.Elements)
                            {
                                if (group.OutputPara.EnableZ)
                                {
                                    enableZ = true;
                                    writer.Write("G90 G21\n");
                                    // Each pass moves Z down by ZstepIn. For example, Zlocation 2
                                    // and ZstepIn 0.5 on the second pass (i = 1) give "G0 Z-2.5".
                                    writer.Write(string.Format("G0 Z{0}\n", -(group.OutputPara.Zlocation + group.OutputPara.ZstepIn * i)));
                                }

                                element.OutputGcode(writer, devicePara, group.OutputPara, rotary);
                            }
                        }

                        // 添加M7/M8关闭指令
                        GcodeOutputHelper.WriteM7M8CodeAfterTask(writer, group);

                        // 添加组级结束GCode
                        GcodeOutputHelper.WriteEndGcode(writer, group);
                    }
                }

                writer.Write("M5\n"); // Default spindle stop

                writer.Write("G90\n");

                // Z is sent back to 0 only if some group moved it.
                if (enableZ)
                    writer.Write("G0 Z0\n");

                // The parking choice reads the saved rotary setting, not the rotary argument. With
                // rotary enabled only X goes home.
                if (!Settings.Default.RotarySetting.Enable)
                {
                    Device.BraladexSetting tempSetting = G.Conn.Device.braladexSetting;
                    writer.Write(string.Format("G0 X{0} Y{1}\n", tempSetting.parking_pos_x, tempSetting.parking_pos_y));
                }
                else
                    writer.Write(string.Format("G0 X0\n"));

                writer.Write("M2\n"); // Default program end

                // The flush pushes buffered text into the memory stream before ToArray copies its
                // bytes.
                writer.Flush();
                return ms.ToArray();
            }
        }
    }

    public class Group
    {
        public string GroupName;
        public bool EnableShow = true;
        public bool EnableOutput = true;
        public List<Element> Elements = new List<Element>();
        public OutputPara OutputPara = new OutputPara();

        /// <summary>
        /// Defaults for a new group: feed 6000, full power, one pass, overscan 5 and a line
        /// interval of 0.1.
        /// </summary>
        public Group(string GroupName)
        {
            this.GroupName = GroupName;

            this.OutputPara.Feed = 6000;
            this.OutputPara.Power = 1;
            this.OutputPara.MinPower = 0;
            this.OutputPara.Passes = 1;
            this.OutputPara.OverScan = 5;
            this.OutputPara.LineInterval = 0.1f;
        }

        /// <summary>
        /// The name is worked out from the creation's current group names, but the new group is not
        /// added to the creation here.
        /// </summary>
        public Group(Creation creation, Element element)
            : this("")
        {
            this.GroupName = creation.CreatNewGroupName(element);

            this.Elements.Add(element);
        }

        public Group(Creation creation, List<Element> elements)
            : this("")
        {
            // The name comes from the first element, so an empty list throws.
            this.GroupName = creation.CreatNewGroupName(elements[0]);

            this.Elements.AddRange(elements);
        }


        public void Add(Element e)
        {
            Elements.Add(e);
        }

        public void Remove(Element e)
        {
            Elements.Remove(e);
        }

        public string GetShortDesc()
        {
            string speedStr = Tool.GetPreferSpeedString(OutputPara.Feed);
            // Power is a fraction. For example, 0.75 is formatted as " 75%", where the space comes
            // from the format string.
            string powerStr = string.Format("{0: 0.#}%", OutputPara.Power * 100);
            return string.Format("{0}   {1}", speedStr, powerStr);
        }

        public bool ContainAnyFillElement()
        {
            foreach (Element e in Elements)
            {
                // Images always count as fill; text counts only when its Fill flag is set.
                if (e is ElementImage || ((e is ElementText && ((ElementText)e).Fill)))
                    return true;
            }

            return false;
        }
    }

    [Serializable]
    public class Element : ICloneable
    {
        public Rectangle PaintR;
        public RectangleF WorkR;


        /// <summary>
        /// A deep copy through a BinaryFormatter round trip. Every field reachable from the runtime
        /// type must be serializable, or Serialize throws.
        /// </summary>
        public object Clone()
        {
            using (Stream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return formatter.Deserialize(stream) as Element;
            }
        }

        public void UpdatePaintR(double zoom, PointF origin_offset)
        {
            // The cast truncates toward zero. For example, WorkR.X 10 at zoom 2.5 with an offset
            // of 5 gives x = 30.
            int x = (int)(WorkR.X * zoom + origin_offset.X);
            int y = (int)(WorkR.Y * zoom + origin_offset.Y);
            int width = (int)(WorkR.Width * zoom);
            int height = (int)(WorkR.Height * zoom);
            PaintR = new Rectangle(x, y, width, height);
        }

        public virtual void Draw(Graphics g, double zoom, PointF offset)
        {
        }

        public virtual void OutputGcode(StreamWriter writer, DevicePara devicePara, OutputPara outPara, RotarySetting rotary)
        {

        }
    }

    [Serializable]
    public class ElementImage : Element
    {
        public GrayData GrayData;
        public ImageTransform Transform;
        /// <summary>
        /// Set to true to force the next Draw to rebuild drawCache. Draw resets it after the
        /// rebuild.
        /// </summary>
        public bool RefreshChche;

        private Bitmap drawCache;
        /// <summary>
        /// The transform the cache was built with, compared by Type and Value to detect changes.
        /// </summary>
        private ImageTransform chche_of_transform;
        private int refreshCount = 0;

        public ElementImage(Bitmap source, bool disposeSource = false)
        {
            this.GrayData = new GrayData(source);

            Transform = new ImageTransform(ImageTransformType.Gray, 0);

            // Ten pixels per work unit. For example, a 500×300 image becomes 50×30, and at the
            // default line interval of 0.1 that maps one pixel to one scan line.
            this.WorkR.Size = new SizeF(GrayData.Width / 10.0f, GrayData.Height / 10.0f);

            if (disposeSource)
                source.Dispose();
        }

        public override void Draw(Graphics g, double zoom, PointF offset)
        {
            UpdatePaintR(zoom, offset);
            // The cache is rebuilt when it is missing or when the transform type or value has
            // changed. For dither, it is also rebuilt when the on-screen size changes while
            // smaller than the image, or when it grows back to full size.
            if (drawCache == null)
            {
                RefreshChche = true;
            }
            else if (chche_of_transform.Type != Transform.Type || chche_of_transform.Value != Transform.Value)//类型及阈值是否发生更改
            {
                RefreshChche = true;
            }
            else if (Transform.Type == ImageTransformType.Dither)
            {
                if (PaintR.Width < GrayData.Width || PaintR.Height < GrayData.Height)
                {
                    if (PaintR.Size != drawCache.Size)
                        RefreshChche = true;
                }
                else if (drawCache.Size != GrayData.Size)
                {
                    RefreshChche = true;
                }
            }

            if (RefreshChche)
            {
                RefreshChche = false;

                System.Console.WriteLine(string.Format("更新缓存:{0}", ++refreshCount));

                // The old bitmap is disposed before it is replaced.
                drawCache?.Dispose();

                if (Transform.Type == ImageTransformType.Gray)
                {
                    drawCache = CreatBitmapTransparent(TransformGray(GrayData.Data, Transform.Value));
                }
                if (Transform.Type == ImageTransformType.Edge)
                {
                    drawCache = CreatBitmapTransparent(TransformEdge(GrayData.Data, Transform.Value));
                }
                if (Transform.Type == ImageTransformType.Binary)
                {
                    drawCache = CreatBitmapTransparent(TransformBinary(GrayData.Data, Transform.Value));
                }
                if (Transform.Type == ImageTransformType.Dither)
                {
                    if (PaintR.Width < GrayData.Width || PaintR.Height < GrayData.Height)
                    {
                        drawCache = CreatBitmapTransparent(TransformDither(GrayData.Data, Transform.Value));
                    }
                    else
                    {
                        drawCache = CreatBitmapTransparent(TransformDither(GrayData.Data, Transform.Value));
                    }
                }

                chche_of_transform = Transform;
            }

            if (drawCache != null)
            {
                // The cached bitmap is scaled into PaintR, so zoom changes alone do not rebuild it
                // except in the dither case.
                g.DrawImage(drawCache, PaintR);
            }
        }

        public override void OutputGcode(StreamWriter writer, DevicePara devicePara, OutputPara outPara, RotarySetting rotary)
        {
            CultureInfoHelper.SetCurrentThreadCultureInfoToInvariant();

            // Rounds to whole scan lines per axis. For example, a width of 50 at a line interval
            // of 0.1 gives 500 columns, which matches a 500-pixel image, so no resize happens.
            int out_width = (int)(WorkR.Width / outPara.LineInterval + 0.5d);
            int out_height = (int)(WorkR.Height / outPara.LineInterval + 0.5d);

            byte[,] grayData = GrayData.Data;

            if (GrayData.Width != out_width || GrayData.Height != out_height)
            {
                grayData = Resize(GrayData.Data, out_width, out_height);
            }

            // The gray type falls to the default case and sends the resized gray levels unchanged.
            switch (Transform.Type)
            {
                case ImageTransformType.Edge: grayData = TransformEdge(grayData, Transform.Value,false); break;
                case ImageTransformType.Binary: grayData = TransformBinary(grayData, Transform.Value,false); break;
                case ImageTransformType.Dither: grayData = TransformDither(grayData, Transform.Value,false); break;
                default: break;
            }
            GcodeOutputHelper.GrayDataToGcode(grayData, writer, WorkR.Location, devicePara, outPara, rotary);

            // This pairs with the culture switch at the start of the method, so any new early
            // return must also reset it.
            CultureInfoHelper.ResetLastCultureInfo();
        }
    }
}
