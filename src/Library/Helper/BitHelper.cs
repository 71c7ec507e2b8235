/*
 * Tests whether any bit of a mask is set, or all are clear, in a status byte.
 */
namespace Library.Helper
{
    public static class BitHelper
    {
        public static bool BitIsTrue(byte status, byte flag)
        {
            return (status & flag) != 0;
        }
        public static bool BitIsFalse(byte status, byte flag)
        {
            return (status & flag) == 0;
        }
    }
}
