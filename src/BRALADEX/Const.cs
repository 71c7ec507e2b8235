/*
 * Holds shared constants for drawing: codes for which part of a selected box a mouse drag moves,
 * plus single pens and a font that all drawing code reuses.
 */
using System.Drawing;

namespace BRALADEX
{
    public static class Const
    {
        /// <summary>
        /// DrawObject选中之后 模型框哪个地方可以拖拽
        /// </summary>
        public static byte nothingDragged = 0; //鼠标起始/结束位置不在矩形框内 代表不可拖拽
        /// <summary>
        /// Drag codes are compared as plain bytes, so any new area needs a value that differs from
        /// 0, 2 and 3.
        /// </summary>
        public static byte contentAreaDragged = 2; //内容区域可拖拽 拖拽就会改变DrawObject.pos
        public static byte maximumAreaDragged = 3; //最大区域可拖拽 拖拽就会改变GraphicsArea.maximumAreaPos

        /// <summary>
        /// 常用颜色的画笔
        /// </summary>
        public static Pen penRed = new Pen(Color.Red, 1);
        /// <summary>
        /// Every caller shares these Pen objects, so disposing of one or changing its width would
        /// affect all drawing that uses it.
        /// </summary>
        public static Pen penGray = new Pen(Color.Gray, 1);
        public static Pen penBlue = new Pen(Color.Blue, 1);
        public static Pen penBlack = new Pen(Color.Black, 1);
        public static Pen penWhite = new Pen(Color.White, 1);
        public static Pen penGreen = new Pen(Color.Green, 1);
        public static Pen penLightGray = new Pen(Color.LightGray, 1);
        /// <summary>
        /// Like the pens, this Font is a single static object shared by all callers.
        /// </summary>
        public static Font myFontSize10 = new Font("Arial", 10, FontStyle.Regular);
    }
}
