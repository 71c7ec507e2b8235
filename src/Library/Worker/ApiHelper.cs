/*
 * Fetches a URL, parses the JSON body into a typed result (bool, string or int) and stamps it with
 * the elapsed milliseconds, or turns any failure into a result built from the exception text. All
 * four methods follow the same path and share one static Stopwatch, which is restarted at the
 * start of each call.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Library.Worker
{
    public class ApiHelper
    {
        public ApiHelper()
        {
        }
        /// <summary>
        /// One timer serves every method and every call; each request restarts it rather than
        /// creating a new one.
        /// </summary>
        private static Stopwatch watch = new Stopwatch();

        public static async Task<BoolResult> GetBoolean(string url)
        {
            try
            {
                watch.Restart();
                var result = JsonConvert.DeserializeObject<BoolResult>(await Tool.WebHelper.DownloadStringAsync(url));
                watch.Stop();
                // The elapsed time covers both the download and the JSON parsing; if the body
                // deserializes to null, this line throws and the catch returns an error result
                // instead.
                result.timeSpan = (int)watch.ElapsedMilliseconds;
                return result;
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, becomes the result's
                // constructor argument.
                return new BoolResult(ex.ToString());
            }
        }

        public static async Task<StringResult> GetString(string url)
        {
            try
            {
                watch.Restart();
                var result = JsonConvert.DeserializeObject<StringResult>(await Tool.WebHelper.DownloadStringAsync(url));
                watch.Stop();
                result.timeSpan = (int)watch.ElapsedMilliseconds;
                return result;
            }
            catch (Exception ex)
            {
                return new StringResult(ex.ToString());
            }
        }

        public static async Task<IntResult> GetInt(string url)
        {
            try
            {
                watch.Restart();
                var result = JsonConvert.DeserializeObject<IntResult>(await Tool.WebHelper.DownloadStringAsync(url));
                watch.Stop();
                result.timeSpan = (int)watch.ElapsedMilliseconds;
                return result;
            }
            catch (Exception ex)
            {
                return new IntResult(ex.ToString());
            }
        }

        /// <summary>
        /// Same steps and result type as GetString.
        /// </summary>
        public static async Task<StringResult> Request(string url)
        {
            try
            {
                watch.Restart();
                var result = JsonConvert.DeserializeObject<StringResult>(await Tool.WebHelper.DownloadStringAsync(url));
                watch.Stop();
                result.timeSpan = (int)watch.ElapsedMilliseconds;
                return result;
            }
            catch (Exception ex)
            {
                return new StringResult(ex.ToString());
            }
        }
    }
}
