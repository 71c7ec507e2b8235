/*
 * Both downloads share one HttpClient with a 30-second timeout. Every exception, from a timeout to
 * an HTTP error status, becomes a false result carrying the exception's message and null content.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Library.Helper
{
    /// <summary>
    /// Downloads that never throw: (ok, error message, content).
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// One client for all calls, so its timeout applies to every download.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static async Task<(bool, string, string)> DownloadStringAsync(string url)
        {
            try
            {
                return (true, "OK", await client.GetStringAsync(url));
            }
            catch (Exception ex)
            {
                return (false, ex.Message, null);
            }
        }

        public static async Task<(bool, string, byte[])> DownloadBytesAsync(string url)
        {
            try
            {
                return (true, "OK", await client.GetByteArrayAsync(url));
            }
            catch (Exception ex)
            {
                return (false, ex.Message, null);
            }
        }
    }
}
