/*
 * Downloads a URL's body as text through a single HttpClient shared by all calls.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Tool
{
    public static class WebHelper
    {
        private static readonly HttpClient client = new HttpClient();

        public static async Task<string> DownloadStringAsync(string url)
        {
            return await client.GetStringAsync(url);
        }
    }
}
