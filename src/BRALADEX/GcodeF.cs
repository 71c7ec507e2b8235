/*
 * Plain value struct holding one type byte and four float values.
 */
namespace BRALADEX
{
    public struct GcodeF
    {
        public byte TYPE;
        public float X;
        public float Y;
        public float I;
        public float J;
    }
}
