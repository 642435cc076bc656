/*
 * A long range that can subtract another range, returning the remaining pieces.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Infrastructure.Ranges
{
    public class LongRange : Range<long, long>
    {
        public LongRange(long item1, long item2) : base(item1, item2)
        {
        }

        public override long Size => Maximum - Minimum;

        public override Range<long, long> Create(long item1, long item2)
        {
            return new LongRange(item1, item2);
        }

        /// <summary>
        /// Examples with this = [0,10]: cutting [3,5] leaves [0,3] and [5,10]; cutting [-5,4]
        /// leaves [4,10]; cutting [10,20] leaves [0,10] unchanged.
        /// </summary>
        public List<LongRange> Cut(LongRange rangeToCut)
        {
            if (rangeToCut.Covers(this))
            {
                return new List<LongRange>();
            }
            
            if (Covers(rangeToCut))
            {
                // Cutting [3,10] yields [0,3] and [10,10], and the size filter drops the empty
                // second piece.
                return new List<LongRange>
                {
                    new LongRange(Minimum, rangeToCut.Minimum),
                    new LongRange(rangeToCut.Maximum, Maximum),
                }.Where(piece => piece.Size > 0).ToList();
            }

            // Both flags are false, so ranges that only touch at an endpoint fall through and keep
            // this whole.
            if (Overlaps(rangeToCut, false, false))
            {
                if (rangeToCut.Minimum < Minimum)
                {
                    return new List<LongRange> { new LongRange(rangeToCut.Maximum, Maximum) };
                }
                return new List<LongRange> { new LongRange(Minimum, rangeToCut.Minimum) };
            }
                


            return new List<LongRange> { this };
        }

        public LongRange Clone()
        {
            return new LongRange(Minimum, Maximum);
        }
    }
}
