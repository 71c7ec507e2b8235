using System.Drawing;
using System.Windows.Forms;

namespace Library.View
{
    public static class QuickForm
    {
        /// <summary>
        /// A plain white form whose client area is w by h.
        /// </summary>
        public static Form CreatWhiteForm(int w, int h)
        {
            var form = new Form();
            form.BackColor = Color.White;
            form.ClientSize = new Size(w, h);
            form.ShowIcon = false;
            form.ShowInTaskbar = false;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            return form;
        }
    }
}
