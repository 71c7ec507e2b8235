/*
 * Shows a short-lived notification as a borderless, topmost window holding one white label,
 * colored by message type and centered over the given form or the primary screen. Show is async
 * void, so callers cannot await it and get control back at its first await. It builds and
 * positions the window, fades it in while sliding up, waits for the duration, then fades it out
 * while drifting further up, and finally closes and disposes it.
 */
using Library.Helper;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Library.View
{
    class Toast
    {
        /// <summary>
        /// 显示Toast信息
        /// </summary>
        /// <param name="message">信息文本</param>
        /// <param name="context">Toast信息将显示在指定的窗体中间。如果传null则显示在屏幕中间</param>
        /// <param name="type">Toast信息类型</param>
        /// <param name="duration">Toast信息显示时长</param>
        public static async void Show(string message, Form context = null,MsgType type = MsgType.Message, double duration = 1.0)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font("Arial", 15, FontStyle.Bold, GraphicsUnit.Point, 0);
            label.ForeColor = Color.White;
            label.Text = message;

            Form form = new Form();
            form.AutoScaleMode = AutoScaleMode.None;

            form.StartPosition = FormStartPosition.Manual;
            form.TopMost = true;//总在最前面
            form.ControlBox = false;//不包含关闭按钮
            form.ShowInTaskbar = false;
            form.FormBorderStyle = FormBorderStyle.None;

            form.Controls.Add(label);
            // Example: a 200-by-30 label gives a 400-by-62 window, and a 500-wide label gives a
            // 564-wide one.
            form.Size = new Size(Math.Max(label.Width + 64, 400), label.Height + 32);
            // Width is at least 400 and 64 wider than the text, and never below the DPI-scaled
            // 150, so the whole message fits.
            int scaledSize = DpiHelper.GetScaledSize(150); // 根据系统DPI缩放值计算后的值
            // 如果form的宽度小于X，就设置宽度为X
            if (form.Width < scaledSize)
            {
                form.Width = scaledSize;
            }
            // Integer division centers the label to within one pixel.
            label.Location = new Point((form.Width - label.Width) / 2, (form.Height - label.Height) / 2);
            // A MsgType value outside the four named ones leaves the window's default back color.
            if (type == MsgType.Success)
            {
                form.BackColor = Color.FromArgb(17, 173, 69);
            }
            if (type == MsgType.Message)
            {
                form.BackColor = Color.FromArgb(65, 105, 255);
            }
            if (type == MsgType.Warning)
            {
                form.BackColor = Color.FromArgb(245, 163, 0);
            }
            if (type == MsgType.Error)
            {
                form.BackColor = Color.FromArgb(230, 9, 20);
            }

            Point target = new Point();
            if (context == null)
            {
                Screen screen = Screen.PrimaryScreen;
                target.X = (screen.Bounds.Width - form.Width) / 2;
                target.Y = (screen.Bounds.Height - form.Height) / 2;
            }
            else
            {
                // A top-level form's Location is in screen coordinates, so this centers the toast
                // on the form's middle point.
                target.X = context.Location.X + context.Width / 2 - form.Width / 2;
                target.Y = context.Location.Y + context.Height / 2 - form.Height / 2;
            }
            /*渐入*/
            form.Opacity = 0;
            form.Visible = true;
            form.Show();
            context?.Focus();//使父窗体获取焦点
            // Six steps move the window from 10 pixels below the target up to it (10, 8, … 0)
            // while opacity rises 0, 0.2, … 1.0.
            for (int i = 0; i <= 5; i++)
            {
                form.Location = new Point(target.X, target.Y + 10 - i * 2);
                form.Opacity = i * 20 / 100.0;
                // When called on the UI thread, each await resumes there, so the window is only
                // touched from that thread.
                await Task.Delay(1);
            }
            /*显示*/
            await Task.Delay((int)(duration * 1000));
            /*消失*/
            for (int i = 0; i < 20; i++)
            {
                // Twenty steps lift the window 0 to 19 pixels and lower opacity from 1.0 to 0.05,
                // so it closes while still faintly visible.
                form.Location = new Point(target.X, target.Y - i * 1);
                form.Opacity = (100 - i * 5) / 100.0;
                await Task.Delay(1);
            }
            form.Close();
            form.Dispose();
        }

        public enum MsgType
        {
            Success = 0, Message = 1, Warning = 2, Error = 3
        }
    }
}
