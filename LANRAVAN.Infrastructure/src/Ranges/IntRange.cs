/*
 * An integer range whose Size is Maximum minus Minimum; Create lets base operations return
 * IntRange instances.
 */
namespace LANRAVAN.Infrastructure.Ranges
{
    public class IntRange : Range<int, int>
    {
        public IntRange(int item1, int item2) : base(item1, item2)
        {
        }

        public override int Size => Maximum - Minimum;

        public override Range<int, int> Create(int item1, int item2)
        {
            return new IntRange(item1, item2);
        }
    }
}
