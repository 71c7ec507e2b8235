/*
 * Fetches a URL's body as UTF-8 text through WebClient, returning an empty string if anything
 * throws.
 */
using System;
using System.Net;

namespace BRALADEX
{
    class Web
    {
        public static String getWebSource(String url)
        {

            try
            {
                String content = "";

                using WebClient client = new WebClient();
                using System.IO.Stream webpage = client.OpenRead(url);

                using System.IO.StreamReader reader = new System.IO.StreamReader(webpage, System.Text.Encoding.UTF8);
                content = reader.ReadToEnd();
                webpage.Close();

                client.Dispose();
                webpage.Dispose();
                reader.Dispose();

                return content;
            }
            catch
            {
                // Callers cannot tell a failed request from an empty page, since both give an
                // empty string.
                return "";

            }
        }

    }
}
