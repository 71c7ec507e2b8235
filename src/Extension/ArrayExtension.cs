/*
 * Concatenates an array with the first addLength bytes of addArray into a new byte array sized for
 * both.
 */
using System;

namespace Extension
{
    public static class ArrayExtension
    {
        public static byte[] Add(this Array a, byte[] addArray,int addLength)
        {
            byte[] newByteArray = new Byte[a.Length + addLength];
            Array.Copy(a, newByteArray, a.Length);
            Array.Copy(addArray, 0, newByteArray, a.Length, addLength);
            return newByteArray;
        }
    }
}
