/*
 * Tests for a power of two: clearing the lowest set bit must leave zero, as 8 & 7 == 0.
 */
namespace LANRAVAN.Infrastructure.Mathematics
{
    public static class NumericsHelper
    {
        public static bool IsPowerOfTwo(int x)
        {
            return (x > 0) && ((x & (x - 1)) == 0);
        }
    }
}
