using System.Windows.Forms;

namespace CustomView
{
    public class MyTextBox : TextBox
    {
        /// <summary>
        /// Appends one line and scrolls to it.
        /// </summary>
        public void AddText(string text)
        {
            AppendText(text + "\r\n");
        }
    }
}
