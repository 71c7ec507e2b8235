/*
 * Adds substring search and slicing to StringBuilder by reading its characters through the
 * indexer, without building a string from the whole text first.
 */
using System.Linq;
using System.Text;

namespace Extension
{
    public static class StringBuilderExtension
    {
        public static int IndexOf(this StringBuilder sb, string s)
        {
            // The search string is copied into a char array so it can be compared with sb by
            // position.
            char[] p = new char[s.Length];
            int count = 0;
            foreach(char ch in s)
            {
                p[count++] = ch;
            }

            // The bound stops i at the last start where s still fits: for a length of 10 and an s
            // of length 3, the last i is 7.
            for(int i=0; i<sb.Length - s.Length + 1; i++)
            {
                if(sb[i] == p[0])
                {
                    for (int j = 0; j < s.Length; j++)
                    {
                        if (sb[i+j]!= p[j])
                        {
                            break;
                        }
                        // Reaching the last position without a mismatch means every character
                        // matched, so i is the first match.
                        if(j == s.Length-1)
                        {
                            return i;
                        }
                    }
                }
            } 

            // This is reached only when no start position matched.
            return -1;
        }

        /// <summary>
        /// The second argument is a length, not an end index: start 2, length 3 copies characters 2 to
        /// 4.
        /// </summary>
        public static string Substring(this StringBuilder sb, int start, int length)
        {
            StringBuilder newSb = new StringBuilder();
            for(int i=start; i<start+length; i++)
            {
                newSb.Append(sb[i]);
            }
            return newSb.ToString();
        }
    }
}
