/*
 * Builds an error window that is filled entirely by one read-only, scrolling, multi-line text box;
 * the box is public so the caller can put the report text into it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Library.View
{
    /// <summary>
    /// Shows the report of an unhandled exception.
    /// </summary>
    public class FormException : Form
    {
        public TextBox textBox1 = new TextBox();

        public FormException()
        {
            Text = "Error";
            ClientSize = new Size(640, 400);
            textBox1.Multiline = true;
            textBox1.ReadOnly = true;
            textBox1.ScrollBars = ScrollBars.Both;
            textBox1.Dock = DockStyle.Fill;
            Controls.Add(textBox1);
        }
    }
}
