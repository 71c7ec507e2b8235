/*
 * Sets up exception handling and WinForms rendering, creates the serial connection before the main
 * window that uses it, and runs that window as the application.
 */
using Library.Helper;
using System;
using System.Windows.Forms;

namespace BRALADEX
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ExceptionHelper.Init();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            G.Conn = new ConnUart();
            G.formMain = new FormMain();
            Application.Run(G.formMain);
        }
    }
}
