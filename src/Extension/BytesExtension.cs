/*
 * Formats a byte array as text, each value followed by a space: uppercase two-digit hex for "X",
 * decimal for "D", and an empty string for any other type.
 */
using System;
using System.Linq;
using System.Text;

namespace Extension
{
    public static class BytesExtension
    {
        public static string ToString(this byte[] bytes,string type)
        {
            StringBuilder sb = new StringBuilder();
            if(type == "X")
            {
                // Example: {10, 255} gives "0A FF ", with the trailing space included.
                foreach (byte b in bytes)
                    sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').ToUpper() + " ");
            }
            if(type == "D")
            {
                foreach (byte b in bytes)
                    sb.Append(b.ToString() + " ");
            }
           
            return sb.ToString();
        }
    }
}
