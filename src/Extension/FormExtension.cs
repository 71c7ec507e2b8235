/*
 * Moves one form so that its centre lines up with another form's centre.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Extension
{
    public static class FormExtension
    {
        /// <summary>
        /// 窗体水平垂直居中
        /// </summary>
        /// <param name="self">需要处理的窗体</param>
        /// <param name="father">之前显示的窗体</param>
        public static void CenterTo(this Form self, Form father)
        {
            // Example: a father form at X 100 with width 400 and a self form of width 200 give x =
            // 100 + 200 - 100 = 200.
            int x = father.Location.X + father.Width / 2 - self.Width / 2;
            int y = father.Location.Y + father.Height / 2 - self.Height / 2;
            self.Location = new Point(x, y);
        }
    }
}
