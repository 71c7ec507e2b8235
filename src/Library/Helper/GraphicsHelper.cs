namespace Library.Helper
{

    public static class GraphicsHelper
    {
        /// <summary>
        /// One StringFormat is shared by all overloads, and each call resets it to centre alignment
        /// before drawing. Drawing from several threads at once would share this instance.
        /// </summary>
        private static System.Drawing.StringFormat stringFormat = new();

        /// <summary>
        /// 在一个给定的矩形区域内，将指定的字符串文本以居中的方式绘制到该区域的中心。
        /// </summary>
        /// <param name="g">用于绘制的Graphics对象</param>
        /// <param name="content">要绘制的文本内容</param>
        /// <param name="font">绘制文本所使用的字体</param>
        /// <param name="brush">用于填充文本的画笔</param>
        /// <param name="area">文本绘制的目标矩形区域</param>
        public static void DrawCenterString(System.Drawing.Graphics g, string content, System.Drawing.Font font, System.Drawing.Brush brush, System.Drawing.RectangleF area)
        {
            stringFormat.Alignment = System.Drawing.StringAlignment.Center;
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            // With both alignments centred, the point passed to DrawString is the text's centre:
            // area (10, 20, 100, 40) gives (60, 40). Text is not clipped to the area.
            float x = area.X + (area.Width / 2);
            float y = area.Y + (area.Height / 2);
            g.DrawString(content, font, brush, x, y, stringFormat);
        }

        /// <summary>
        /// 在指定点居中绘制字符串（基于 (x, y) 坐标）
        /// </summary>
        /// <param name="g">用于绘制的Graphics对象</param>
        /// <param name="content">要绘制的文本内容</param>
        /// <param name="font">绘制文本所使用的字体</param>
        /// <param name="brush">用于填充文本的画笔</param>
        /// <param name="center">期望文本中心点</param>
        public static void DrawCenterString(System.Drawing.Graphics g, string content, System.Drawing.Font font, System.Drawing.Brush brush, System.Drawing.PointF center)
        {
            stringFormat.Alignment = System.Drawing.StringAlignment.Center; // 水平居中
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center; // 垂直居中

            // center is the text's midpoint, not its top-left corner, because of the two
            // alignments.
            g.DrawString(content, font, brush, center.X, center.Y, stringFormat);
        }

        /// <summary>
        /// 在指定点居中绘制字符串（基于 (x, y) 坐标）
        /// </summary>
        /// <param name="g">用于绘制的Graphics对象</param>
        /// <param name="content">要绘制的文本内容</param>
        /// <param name="font">绘制文本所使用的字体</param>
        /// <param name="brush">用于填充文本的画笔</param>
        /// <param name="x">期望文本中心点X</param>
        /// <param name="y">期望文本中心点Y</param>
        public static void DrawCenterString(System.Drawing.Graphics g, string content, System.Drawing.Font font, System.Drawing.Brush brush, float x, float y)
        {
            stringFormat.Alignment = System.Drawing.StringAlignment.Center; // 水平居中
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center; // 垂直居中

            g.DrawString(content, font, brush, x, y, stringFormat);
        }
    }
}
