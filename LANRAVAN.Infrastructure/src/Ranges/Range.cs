/*
 * A generic ordered interval whose constructor sorts the endpoints so that Minimum <= Maximum;
 * equality compares those two values through ValueObject. Subclasses supply Size and Create, and
 * TryGetIntersection uses Create to build a result of the subclass's type. Containment and overlap
 * tests take flags deciding whether each end counts, and the defaults treat a range as half-open,
 * including its Minimum but not its Maximum.
 */
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.ValueObjects;
using System;
using System.Collections.Generic;

namespace LANRAVAN.Infrastructure.Ranges
{
    public abstract class Range<TEntity, TSize> : ValueObject<Range<TEntity, TSize>>
        where TEntity : IComparable<TEntity>
    {
        public abstract TSize Size { get; }

        public abstract Range<TEntity, TSize> Create(TEntity item1, TEntity item2);

        public TEntity Minimum { get; }
        public TEntity Maximum { get; }

        protected Range(TEntity item1, TEntity item2)
        {
            // Endpoints may come in either order, so building with 5 and 2 gives [2,5].
            var isNormal = item1.CompareTo(item2) < 0;
            Minimum = isNormal ? item1 : item2;
            Maximum = isNormal ? item2 : item1;
        }

        /// <summary>
        /// With the defaults, [2,5] contains 2 but not 5.
        /// </summary>
        public bool Contains(TEntity value, bool includeMinimim = true, bool includeMaximum = false)
        {
            var leftDifferenceSign = Minimum.CompareTo(value);
            var rightDifferenceSign = Maximum.CompareTo(value);

            var isLeftOk = includeMinimim ? leftDifferenceSign <= 0 : leftDifferenceSign < 0;
            var isRightOk = includeMaximum ? rightDifferenceSign >= 0 : rightDifferenceSign > 0;

            return isLeftOk && isRightOk;
        }

        /// <summary>
        /// Inclusive at both ends, so a range covers itself.
        /// </summary>
        public bool Covers(Range<TEntity, TSize> other)
        {
            var leftDifferenceSign = Minimum.CompareTo(other.Minimum);
            var rightDifferenceSign = Maximum.CompareTo(other.Maximum);

            var isLeftOk = leftDifferenceSign <= 0;
            var isRightOk = rightDifferenceSign >= 0;

            return isLeftOk && isRightOk;
        }

        /// <summary>
        /// The defaults are asymmetric: [5,8].Overlaps([0,5]) is true, while [0,5].Overlaps([5,8])
        /// is false.
        /// </summary>
        public bool Overlaps(Range<TEntity, TSize> other, bool includeMinimim = true, bool includeMaximum = false)
        {
            var thisMinimumDifferenceSign = Minimum.CompareTo(other.Maximum);
            var thisMaximumDifferenceSign = Maximum.CompareTo(other.Minimum);

            var isMinimumOK = includeMinimim ? thisMinimumDifferenceSign <= 0 : thisMinimumDifferenceSign < 0;
            var isMaximumOK = includeMaximum ? thisMaximumDifferenceSign >= 0 : thisMaximumDifferenceSign > 0;

            return isMinimumOK && isMaximumOK;
        }

        /// <summary>
        /// The result runs from the larger Minimum to the smaller Maximum, so [0,5] and [3,8] give
        /// [3,5]. With allowZeroSize, touching ranges give a zero-size range.
        /// </summary>
        public Result<Range<TEntity, TSize>> TryGetIntersection(Range<TEntity, TSize> other, bool allowZeroSize = false)
        {
            if (!Overlaps(other, includeMaximum : allowZeroSize))
            {
                return Result.Fail<Range<TEntity, TSize>>("No overlap");
            }
            var result = Create(
                Minimum.CompareTo(other.Minimum) < 0 ? other.Minimum : Minimum,
                Maximum.CompareTo(other.Maximum) > 0 ? other.Maximum : Maximum);

            return Result.Ok(result);
        }

        /// <summary>
        /// Outcomes are checked in order: Removed, then Contains, then NotClipped, then Clipped.
        /// Example: [0,10] clipped by [5,15] keeps 0, moves 10 to 5, and returns Clipped(0,5).
        /// </summary>
        public IClipResult ClipBy(Range<TEntity, TSize> other)
        {
            var thisMinimumComparedToOther = Minimum.CompareTo(other.Minimum);
            var thisMaximumComparedToOther = Maximum.CompareTo(other.Maximum );

            if (other.Covers(this))
            {
                return new RemovedClippedClipResult();
            }

            if (Covers(other))
            {
                // Sharing an endpoint skips Contains. Clipping [0,10] by [0,4] then falls through
                // to Clipped(4,10).
                if (thisMinimumComparedToOther != 0 && thisMaximumComparedToOther != 0)
                {
                    return new ContainsClipResult();
                }
            }

            if (!other.Overlaps(this, false, false))
            {
                return new NotClippedClipResult();
            }

            var minimum = other.Contains(Minimum) ? other.Maximum : Minimum;
            var maximum = other.Contains(Maximum, includeMaximum: true) ? other.Minimum : Maximum;

            return new ClippedClipResult(minimum, maximum);
        }

        public interface IClipResult
        {
            RangeClipOutcomes ClipOutcome { get; }
        }

        public class RemovedClippedClipResult : IClipResult
        {
            public RangeClipOutcomes ClipOutcome => RangeClipOutcomes.Removed;
        }

        public class ClippedClipResult : IClipResult
        {
            public TEntity NewMinimum { get; }
            public TEntity NewMaximum { get; }
            public RangeClipOutcomes ClipOutcome => RangeClipOutcomes.Clipped;

            public ClippedClipResult(TEntity minimum, TEntity maximum)
            {
                NewMinimum = minimum;
                NewMaximum = maximum;
            }
        }

        public class ContainsClipResult : IClipResult
        {
            public RangeClipOutcomes ClipOutcome => RangeClipOutcomes.Contains;
        }

        public class NotClippedClipResult : IClipResult
        {
            public RangeClipOutcomes ClipOutcome => RangeClipOutcomes.NotClipped;
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Minimum;
            yield return Maximum;
        }
    }
}
