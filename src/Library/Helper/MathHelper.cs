/*
 * Returns the smallest argument by LINQ's Min, so Min(3, 1, 2) gives 1.
 */
using System;
using System.Linq;

namespace Library.Helper
{
    public static class MathHelper
    {
        public static T Min<T>(params T[] values) where T : IComparable<T>
        {
            return values.Min();
        }
    }
}
