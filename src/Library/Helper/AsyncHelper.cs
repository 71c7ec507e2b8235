/*
 * Polls a caller-supplied predicate from async code every check_period milliseconds, giving true
 * once the awaited state is reached (the predicate true, or false for the "ToFalse" variants) and
 * false once the timeout budget is spent. The budget shrinks by check_period after each
 * Task.Delay, so time spent inside the predicate is not counted.
 */
using System;
using System.Threading.Tasks;

namespace Library.Helper
{
    public static class AsyncHelper
    {
        /// <summary>
        /// With timeout 1000 and period 100 the predicate is sampled at most ten times; a timeout
        /// of zero or less returns false without calling it.
        /// </summary>
        public static async Task<bool> WaitToTrue(Func<bool> what, int timeout = int.MaxValue, int check_period = 100)
        {
            while(timeout > 0)
            {
                if(what()) { return true; }
                await Task.Delay(check_period); timeout -= check_period;
            }
            return false;
        }
        public static async Task<bool> WaitToFalse(Func<bool> what, int timeout = int.MaxValue, int check_period = 100)
        {
            while (timeout > 0)
            {
                if (what() == false) { return true; }
                await Task.Delay(check_period); timeout -= check_period;
            }
            return false;
        }
        /// <summary>
        /// The condition must hold on consecutive samples whose summed periods exceed last, and one
        /// false sample resets the count; with last 250 and period 100, three true samples in a row
        /// (300) return true after the third delay.
        /// </summary>
        public static async Task<bool> WaitToTrueAndLastMillisecond(Func<bool> what, int last, int timeout = int.MaxValue, int check_period = 100)
        {
            int timeCount = 0;
            while (timeout > 0)
            {
                timeCount = what() ? (timeCount + check_period) : 0;
                await Task.Delay(check_period); timeout -= check_period;
                if (timeCount > last) { return true; }
            }
            return false;
        }
        public static async Task<bool> WaitToFalseAndLastMillisecond(Func<bool> what, int last, int timeout = int.MaxValue, int check_period = 100)
        {
            int timeCount = 0;
            while (timeout > 0)
            {
                timeCount = what() == false ? (timeCount + check_period) : 0;
                await Task.Delay(check_period); timeout -= check_period;
                if (timeCount > last) { return true; }
            }
            return false;
        }
    }


}
