/*
 * Builds a fixed-layout wait dialog with a large title across the top 100 pixels, a message line
 * at y 120 and, on request, a progress bar near the bottom. Each show method runs the modal loop
 * and disposes the form when that loop returns. BeginClose posts Close to the main thread, which
 * ends the loop from any caller.
 */
using Library.Helper;
using System.Drawing;
using System.Windows.Forms;
namespace Library.View
{
    /// <summary>
    /// Modal wait dialog that can be opened and closed from any thread. SetTitle and SetMessage
    /// change labels directly, so call them on the UI thread. The form is disposed when its dialog
    /// closes, so each FormWaiting shows once.
    /// </summary>
    public class FormWaiting
    {
        private Form form;
        private Label title;
        private Label message;
        /// <summary>
        /// Null unless the constructor was asked for a progress bar, so SetProgress uses a
        /// null-conditional call and does nothing otherwise.
        /// </summary>
        private CustomView.ProgressBar progress;
        public FormWaiting(int w = 400, int h = 200, bool showProgressBar = false)
        {
            form = QuickForm.CreatWhiteForm(w, h);
            // Overrides the background that CreatWhiteForm gave the form with the default control
            // color.
            form.BackColor = Control.DefaultBackColor;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            title = new Label();
            form.Controls.Add(title);
            title.Text = "Please Wait...";
            title.AutoSize = false;
            title.Size = new Size(w, 100);
            title.Location = new Point(0, 0);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.Font = new Font("Georgia", 20, FontStyle.Regular);
            message = new Label();
            form.Controls.Add(message);
            message.Text = "This may take a few seconds";
            message.AutoSize = false;
            message.Size = new Size(w, 20);
            message.Location = new Point(0, 120);
            message.TextAlign = ContentAlignment.MiddleCenter;
            message.Font = new Font("Verdana", 12, FontStyle.Regular);
            if (showProgressBar)
            {
                // The bar takes 80 percent of the width, sits at a 10 percent margin and ends 16
                // pixels above the bottom; for 400 by 200 that is 320 wide at x 40, y 200 - 21 -
                // 16 = 163.
                progress = new CustomView.ProgressBar { Size = new Size((int)(w * 0.8), 21) };
                form.Controls.Add(progress);
                progress.Location = new Point((int)(w * 0.1), h - progress.Height - 16);
            }
        }

        public void SetTitle(string s)
        {
            title.Text = s;
        }
        public void SetMessage(string s)
        {
            message.Text = s;
        }
        public void SetProgress(int prog)
        {
            progress?.SetProgress(prog);
        }
        public void ShowDialog()
        {
            // Blocks the calling thread until the form closes, so this overload must itself be
            // called on the UI thread.
            form.ShowDialog();
            form.Dispose();
        }
        public void InvokeShowDialog()
        {
            DispatcherHelper.InvokeOnMainThread(() => 
            {
                form.ShowDialog();
                form.Dispose();
            });
        }
        public void BeginShowDialog()
        {
            DispatcherHelper.BeginInvokeOnMainThread(() => 
            {
                form.ShowDialog();
                form.Dispose();
            });
        }
        public void BeginClose()
        {
            DispatcherHelper.BeginInvokeOnMainThread(() => 
            {
                // Closing ends the modal loop, so the pending show call returns and disposes the
                // form.
                form.Close();
            });
        }
    }
}
