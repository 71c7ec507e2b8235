using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace Library.Extension
{
    public enum Disp
    {
        Hex,
        Dec
    }

    public static class Extensions
    {
        public static DialogResult ShowMessageBox(this Form form, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(form, text, caption, buttons, icon);
        }

        /// <summary>
        /// Each byte as two hex digits or as a decimal number, joined by the separator.
        /// </summary>
        public static string ToString(this byte[] bytes, Disp disp, string separator)
        {
            return string.Join(separator, bytes.Select(b => disp == Disp.Hex ? b.ToString("X2") : b.ToString()));
        }

        /// <summary>
        /// Reads what the port holds now; an empty array when nothing is waiting.
        /// </summary>
        public static byte[] Read(this SerialPort port)
        {
            var data = new byte[port.BytesToRead];
            var n = port.Read(data, 0, data.Length);
            return data.Take(n).ToArray();
        }

        public static void Write(this SerialPort port, byte[] data)
        {
            port.Write(data, 0, data.Length);
        }
    }
}
