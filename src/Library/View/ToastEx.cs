using System.Windows.Forms;

namespace Library.View
{
    public enum ToastType
    {
        Success = 0, Message = 1, Warning = 2, Error = 3
    }

    /// <summary>
    /// Public entry to Toast: shows a message over the given form for some seconds.
    /// </summary>
    public static class ToastEx
    {
        public static void Toast(Form form, string message, ToastType type = ToastType.Message, double seconds = 1.0)
        {
            Library.View.Toast.Show(message, form, (Library.View.Toast.MsgType)type, seconds);
        }
    }
}
