using System;

namespace Library.Helper
{
    public static class RandomHelper
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// A number from 0 up to, but not including, max.
        /// </summary>
        public static int GenerateRandonNumber(int max)
        {
            lock (random) return random.Next(max);
        }
    }
}
