/*
 * A range of doubles whose Size is Maximum minus Minimum, with helpers that return shifted copies.
 */
namespace LANRAVAN.Infrastructure.Ranges
{
    public class DoubleRange : Range<double, double>
    {
        public DoubleRange(double item1, double item2) : base(item1, item2)
        {
        }

        public override double Size => Maximum - Minimum;

        /// <summary>
        /// Lets base operations such as TryGetIntersection return DoubleRange instances.
        /// </summary>
        public override Range<double, double> Create(double item1, double item2)
        {
            return new DoubleRange(item1, item2);
        }

        public DoubleRange Shift(double amount)
        {
            return new DoubleRange(Minimum + amount, Maximum + amount);
        }

        public DoubleRange ShiftToMaximum(double newMax)
        {
            // Example: [2,5] with newMax 10 gives a difference of 5 and so [7,10].
            var diff = newMax - Maximum;
            return Shift(diff);
        }

        public DoubleRange Clone()
        {
            return new DoubleRange(Minimum, Maximum);
        }
    }
}
