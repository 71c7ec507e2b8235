using System;
using System.Windows.Forms;
using System.Drawing;

namespace Extension
{
    public static class RichTextBoxExtension
    {
        /// <summary>
        /// 给RichTextBox添加带颜色的文本
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="font">字体</param>
        public static void AppendTextColorful(this RichTextBox rtBox, String text, Color color, Font font)
        {
            // The caret goes to the end with no selection, so the colour and font set next apply
            // only to the appended text.
            rtBox.SelectionStart = rtBox.TextLength;
            rtBox.SelectionLength = 0;
            rtBox.SelectionColor = color;
            rtBox.SelectionFont = font;
            rtBox.AppendText(text + "\r\n");
        }

        public static Font fontOfRichTextBoxRegular = new Font("Courier New", 9, FontStyle.Regular);
        public static Font fontOfRichTextBoxBig = new Font("Courier New", 12, FontStyle.Regular);
    }
}
