/*
 * Runs actions on one stored WPF Dispatcher, by default the dispatcher of whichever thread first
 * touches this class. InitDispatcher rebinds it to the calling thread, so it belongs on the UI
 * thread before any of the invoke methods are used; those methods then run work on that thread
 * either blocking, queued, or after a delay.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Library.Helper
{
    public static class DispatcherHelper
    {
        public static Dispatcher dispatcher = Dispatcher.CurrentDispatcher;


        /// <summary>
        /// 初始化调度器
        /// </summary>
        /// <returns></returns>
        public static void InitDispatcher()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 在UI线程同步执行指定动作。
        /// </summary>
        /// <param name="action">要在UI线程执行的动作</param>
        public static void InvokeOnMainThread(Action action)
        {
            // Blocks the caller until the action has run on the dispatcher thread.
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// 在UI线程异步执行指定动作。
        /// </summary>
        /// <param name="action">要在UI线程异步执行的动作</param>
        public static void BeginInvokeOnMainThread(Action action)
        {
            // Queues the action and returns at once without waiting for it to run.
            dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// 在UI线程延迟执行指定动作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="ms"></param>
        public static async void InvokeOnMainThreadDelayed(Action action, int ms)
        {
            // Callers cannot await this async void method; after the delay the action goes through
            // the blocking Invoke, so it runs on the dispatcher thread.
            await Task.Delay(ms);
            InvokeOnMainThread(action);
        }
    }

}
