/*
 * Installs process-wide handlers for unhandled exceptions and turns each exception into a text
 * report. Init subscribes both handlers; either handler passes the exception first to an optional
 * listener set through SetOnExceptionHappenedListener, then shows the report in a modal
 * FormException window, and finally exits the application. GetExceptionMsg builds the report and
 * recurses into inner exceptions.
 */
using Library.View;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace Library.Helper
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Optional callback, replaced rather than added to by each SetOnExceptionHappenedListener
        /// call.
        /// </summary>
        private static Action<Exception>? OnExceptionHappen;

        public static void Init()
        {
            // The AppDomain event covers exceptions on any thread; Application.ThreadException
            // covers those raised inside the Windows Forms message loop.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledThreadException;
            Application.ThreadException += OnUnhandledMainException;
        }

        public static void SetOnExceptionHappenedListener(Action<Exception> OnExceptionHappen)
        {
            ExceptionHelper.OnExceptionHappen = OnExceptionHappen;
        }

        /// <summary>
        /// 取异常相关的信息。
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string GetExceptionMsg(Exception? e)
        {
            var sb = new StringBuilder();
            // Every report, including each nested inner-exception report, begins with the assembly
            // name and version.
            sb.Append(string.Format("{0} v{1}\r\n", AssemblyHelper.GetName(), AssemblyHelper.GetVersion()));
            if (e != null)
            {
                // Each section has its own try so a property that throws while being read loses
                // only that section and not the rest of the report.
                try
                {
                    sb.AppendFormat("TypeOf exception  [{0}]", e.GetType());
                    sb.AppendLine();
                    sb.AppendFormat("Exception message [{0}]", e.Message);
                    sb.AppendLine();
                    sb.AppendFormat("Exception source  [{0}], thread [{1}]", e.Source, Thread.CurrentThread.Name);
                    sb.AppendLine();
                    sb.AppendFormat("Exception method  [{0}]", e.TargetSite);
                    sb.AppendLine();
                    sb.AppendFormat("");
                    sb.AppendLine();
                }
                catch
                {
                }

                try
                {
                    if (e.StackTrace != null)
                    {
                        sb.AppendFormat("   ----------- stack trace -----------");
                        sb.AppendLine();
                        sb.AppendFormat(e.StackTrace);
                        sb.AppendLine();
                        sb.AppendFormat("");
                    }
                }
                catch
                {
                }

                try
                {
                    sb.AppendLine();
                    if (e.InnerException != null)
                    {
                        sb.AppendFormat("Inner exception data");
                        sb.AppendLine();
                        // The recursion repeats the header and all sections for each inner
                        // exception, down to the innermost one.
                        sb.Append(GetExceptionMsg(e.InnerException));
                        sb.AppendLine();
                    }
                }
                catch
                {
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 主线程异常统一处理
        /// </summary>
        private static void OnUnhandledMainException(object? sender, ThreadExceptionEventArgs e)
        {
            CreateAndShow(e?.Exception);
        }

        /// <summary>
        /// 工作线程异常统一处理。
        /// </summary>
        private static void OnUnhandledThreadException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; anything else becomes null, and the report
            // then holds only the header line.
            CreateAndShow(e?.ExceptionObject as Exception);
        }

        /// <summary>
        /// 创建并显示异常窗口。
        /// </summary>
        private static void CreateAndShow(Exception? ex)
        {
            // The listener runs before the dialog, so it sees the exception even while the window
            // is still open; the application exits only after the dialog is closed.
            OnExceptionHappen?.Invoke(ex);
            using (var windowException = new FormException())
            {
                windowException.textBox1.Text = GetExceptionMsg(ex);
                windowException.ShowDialog();
            }
            Application.Exit();
        }
    }
}
