/*
 * Keeps a text string with its font and spacing and renders it as a preview or as G-code, filled
 * or as outlines depending on Fill. Draw paints the stored StringOutline into PaintR, while
 * OutputGcode rebuilds an outline from Text, font and the two spacing scales, so preview and
 * output agree only when StringOutline was built from those same values.
 */
using System;
using System.Drawing;
using System.IO;
using TrueTypeText.Drawing;
using TrueTypeText.TTF;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Library.Helper;

namespace BRALADEX
{
    [Serializable]
    public class ElementText : Element
    {
        public string Text;
        public Font font;
        public float charSpacingScale; //字符间距
        public float lineSpacingScale; //行距

        public bool Fill; //是否开启填充模式

        public StringOutline StringOutline;

        public override void Draw(Graphics g, double zoom, PointF offset)
        {
            UpdatePaintR(zoom, offset);
            if (Fill)
            {
                StringOutline.Draw(g, PaintR, true, false);
            }
            else
            {
                StringOutline.Draw(g, PaintR, false, false);
            }
        }

        public override void OutputGcode(StreamWriter writer, DevicePara devicePara, OutputPara outPara, RotarySetting rotary)
        {
            CultureInfoHelper.SetCurrentThreadCultureInfoToInvariant();

            //字符串本身的Outline
            StringOutline stringOutline = TrueTypeHelper.CreatOutlineFromString(Text, font, charSpacingScale, lineSpacingScale);
            if (Fill)
            {
                GcodeOutputHelper.StringFillToGcode(stringOutline, WorkR, writer, devicePara, outPara, rotary);
            }
            else
            {
                // The outline is moved into WorkR first, then its Bezier parts are flattened into
                // polylines with a 0.5 tolerance before writing; the fill branch above instead
                // hands the untransformed outline plus WorkR to its helper.
                stringOutline.Transform(WorkR);
                stringOutline.ConvertBezierlineToPolyLine(0.5f);
                GcodeOutputHelper.StringOutlineToGcode(stringOutline, writer, devicePara, outPara, rotary);
            }
            

            CultureInfoHelper.ResetLastCultureInfo();
        }
    }
}
