/*
 * Draws a simple progress bar with a green fill in proportion to a 0 to 100 percent value, and the
 * percentage written in the middle. Callers push new values through SetProgress, which repaints
 * only on change. ResetView returns the bar to its unknown state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CustomView
{
    public class ProgressBar : Panel
    {
        /// <summary>
        /// A value of -1 means no progress is known yet, and the bar shows "~~~" in place of a
        /// percentage.
        /// </summary>
        public int progress = -1;
        Font font = new Font("Arial", 10, FontStyle.Regular);
        SolidBrush greenBrush = new SolidBrush(Color.FromArgb(6, 176, 37));

        public ProgressBar()
        {
            // Painting entirely in OnPaint with double buffering keeps the frequent repaints from
            // flickering.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            Size = new Size(300, 30);
            BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public void SetProgress(int progress)
        {
            // Repaints only when the value really changes, so repeated calls with the same
            // percentage cost nothing.
            if (this.progress != progress)
            {
                this.progress = progress;
                Invalidate();
            }
        }

        public void ResetView()
        {
            progress = -1;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            // Multiplying before dividing keeps integer precision: a width of 300 at 40 percent
            // fills 300 * 40 / 100 = 120 pixels, while 40 / 100 first would give 0.
            e.Graphics.FillRectangle(greenBrush, new Rectangle(0, 0, Width * progress / 100, Height));

            string strProgress = progress == -1 ? "~~~" : progress.ToString() + "%";
            // The text is placed about 10 pixels left and 8 pixels above the centre to roughly
            // centre a short string.
            e.Graphics.DrawString(strProgress, font, Brushes.Black, new Point(Width / 2 - 10, Height / 2 - 8));
        }
    }
}
