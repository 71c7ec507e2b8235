/*
 * Scans HTML text line by line for img tags, collecting each image URL and mapping its alt text to
 * the local file name the image would have under path. ImageCategory groups those file names by
 * alt text. Its "random" entry receives every file name in shuffled order once the scan is done.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace BRALADEX
{
    class NetImage
    {
        public Dictionary<string, List<string>> ImageCategory { get; private set; } = new Dictionary<string, List<string>>();
        public List<string> ImageURL = new List<string>();

        public NetImage(string html, string path)
        {
            {
                ImageCategory.Add("random", new List<string>());
                foreach (var line in html.Split('\n'))
                {
                    if (line.Contains("img src="))
                    {
                        // Only the first img src on each line is used. Adding 9 skips the 8
                        // characters of img src= and the opening quote, and adding 5 skips alt=
                        // and its quote, so src="pics/b.png" alt="cat" yields the URL pics/b.png
                        // and the key cat.
                        var beginURL = line.IndexOf("img src=");
                        var endURL = line.IndexOf("\"", beginURL + 9);
                        var beginKeyword = endURL == -1 ? -1 : line.IndexOf("alt=", endURL);
                        var endKeyword = line.IndexOf("\"", beginKeyword + 5);
                        if (beginURL != -1 && endURL != -1)
                        {
                            var url = line.Substring(beginURL + 9, endURL - beginURL - 9);
                            // Lines without a complete alt value fall into "Uncategorized"; the
                            // local name is path plus the part of the URL after its last slash.
                            var keyword = beginKeyword == -1 || endKeyword == -1 ? "Uncategorized" : line.Substring(beginKeyword + 5, endKeyword - beginKeyword - 5);
                            var filename = path + "\\" + url.Substring(url.LastIndexOf("/") + 1);
                            ImageURL.Add(url);
                            if (ImageCategory.ContainsKey(keyword))
                            {
                                ImageCategory[keyword].Add(filename);
                            }
                            else
                            {
                                ImageCategory[keyword] = new List<string>() { filename };
                            }
                        }
                    }
                }

                Random random = new Random();
                // Sorting by a fresh random key for each element shuffles the URL list.
                ImageURL = ImageURL.OrderBy((x) =>
                {
                    return random.Next();
                }).ToList();
            }

            foreach (var url in ImageURL)
            {
                var filename = path + "\\" + url.Substring(url.LastIndexOf("/") + 1);
                ImageCategory["random"].Add(filename);
            }
        }
    }
}
