using System.Diagnostics;

namespace Library.Helper
{
    /// <summary>
    /// One shared stopwatch, for one timing at a time.
    /// </summary>
    public static class StopwatchHelper
    {
        private static readonly Stopwatch watch = new Stopwatch();

        public static void Restart() => watch.Restart();
        public static void Stop() => watch.Stop();
        public static long GetMs() => watch.ElapsedMilliseconds;
    }
}
