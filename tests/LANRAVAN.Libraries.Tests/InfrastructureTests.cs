/*
 * Exercises several shared helpers with small inputs whose results can be worked out by hand.
 * These cover the chaining rules of Result, clipping, intersecting and cutting ranges, natural
 * string ordering, global sequence alignment, and the chi-square statistic. Each test builds its
 * own inputs and checks exact outcomes, so the comments below trace the numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Infrastructure.Helpers;
using LANRAVAN.Infrastructure.Mathematics;
using LANRAVAN.Infrastructure.Ranges;
using Xunit;

namespace LANRAVAN.Libraries.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void ResultChainTriesAlternativeThenNextStepOrReportsFailure()
        {
            var steps = new List<string>();
            // A local function that records the name of each step that runs, so the test can check
            // both the order of calls and which calls were skipped.
            Result Step(string name, Result result) { steps.Add(name); return result; }

            // The first result fails, so the alternative runs and its success lets OnSuccess run.
            // OnFailure is skipped, which leaves the log as alternative, next.
            var success = Result.Fail("first")
                .OnFailureTry(() => Step("alternative", Result.Ok()))
                .OnSuccess(() => Step("next", Result.Ok()))
                .OnFailure(() => steps.Add("fallback"));
            Assert.True(success.IsSuccess);
            Assert.Equal(new[] { "alternative", "next" }, steps);

            steps.Clear();
            var failure = Result.Fail("first")
                .OnFailureTry(() => Step("alternative", Result.Fail("second")))
                .OnSuccess(() => Step("next", Result.Ok()))
                .OnFailure(() => steps.Add("fallback"));
            // When the alternative fails too, its error "second" replaces "first", OnSuccess is
            // skipped, and OnFailure runs.
            Assert.True(failure.IsFailure);
            Assert.Equal("second", failure.Error);
            Assert.Equal(new[] { "alternative", "fallback" }, steps);
            // Reading Value from a failed Result<T> throws instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => Result.Fail<int>("none").Value);
        }

        [Fact]
        public void RangeClipGivesEachOutcome()
        {
            var range = new IntRange(0, 10);

            // The cast would throw if the outcome were anything but Clipped. Clipping 0–10 by 5–15
            // keeps 0–5.
            var clipped = (Range<int, int>.ClippedClipResult)range.ClipBy(new IntRange(5, 15));
            Assert.Equal(RangeClipOutcomes.Clipped, clipped.ClipOutcome);
            Assert.Equal(0, clipped.NewMinimum);
            Assert.Equal(5, clipped.NewMaximum);
            // 2–5 lies wholly inside the clipping range 0–10, so it is Removed. The reverse case,
            // 0–10 clipped by 2–5, gives Contains, and a clip that does not overlap at all gives
            // NotClipped.
            Assert.Equal(RangeClipOutcomes.Removed, new IntRange(2, 5).ClipBy(range).ClipOutcome);
            Assert.Equal(RangeClipOutcomes.Contains, range.ClipBy(new IntRange(2, 5)).ClipOutcome);
            Assert.Equal(RangeClipOutcomes.NotClipped, range.ClipBy(new IntRange(20, 30)).ClipOutcome);
        }

        [Fact]
        public void RangeIntersectionIsTheCommonPart()
        {
            var range = new IntRange(0, 10);

            Assert.Equal(new IntRange(2, 5), range.TryGetIntersection(new IntRange(2, 5)).Value);
            Assert.Equal(new IntRange(2, 5), new IntRange(2, 5).TryGetIntersection(range).Value);
            Assert.Equal(new IntRange(5, 10), range.TryGetIntersection(new IntRange(5, 15)).Value);
            // 0–10 and 10–20 share only the endpoint 10, and that alone does not count as an
            // intersection.
            Assert.True(range.TryGetIntersection(new IntRange(10, 20)).IsFailure);
        }

        [Fact]
        public void LongRangeCutLeavesNoEmptyPiece()
        {
            // Cutting 0–5 out of 0–10 would leave an empty piece at 0. The result holds only the
            // piece 5–10.
            var pieces = new LongRange(0, 10).Cut(new LongRange(0, 5));

            Assert.Equal(new[] { new LongRange(5, 10) }, pieces);
        }

        [Fact]
        public void NaturalComparerSortsNumbersByValueAndPrefixesFirst()
        {
            var names = new List<string> { "a10", "b", "a2", "a1", "a" };

            // The comparer is disposable, so it is created in a using block.
            using (var comparer = new NaturalComparer())
                names.Sort(comparer);

            // Digit runs compare by numeric value, so a2 comes before a10, and a bare prefix comes
            // before its longer forms, so a comes before a1.
            Assert.Equal(new[] { "a", "a1", "a2", "a10", "b" }, names);
        }

        [Fact]
        public void GlobalAlignmentPlacesGapsAndKeepsSequenceOrder()
        {
            var v = new[] { 12, 3 };
            var w = new[] { 3 };
            Func<int, int, int> score = (a, b) => a == b ? 1 : -1;

            // A match scores +1, a mismatch −1, and the gap penalty is 1. Pairing 3 with 3 gives
            // +1 and putting 12 against a gap gives −1, so the full alignment scores 0, as the
            // assertion below checks.
            var scores = SequenceAlignmentHelper.GetScoresMatrixGlobalAlignment(v, w, 1, score);
            var backtrack = SequenceAlignmentHelper.GetBacktrackMatrixGlobal(v, w, scores, 1, score);
            var (vAligned, wAligned) = SequenceAlignmentHelper.ConstructGlobalAlignment(v, w, backtrack);

            Assert.Equal(0, scores[2, 1]);
            // The aligned outputs join the element texts with no separator, so 12 and 3 read as
            // "123", and the gap in w is shown as "-".
            Assert.Equal("123", vAligned);
            Assert.Equal("-3", wAligned);
        }

        [Fact]
        public void ChiSquareMeasuresDistanceFromExpectedDistribution()
        {
            // The equal weights 1, 1, 1 spread the observed total evenly, so with 30 observations
            // each category expects 10.
            var chiSquare = new ChiSquare<string>(new Dictionary<string, double> { { "a", 1 }, { "b", 1 }, { "c", 1 } }, 0.05);

            var even = chiSquare.GetChiSquareStatistic(new Dictionary<string, int> { { "a", 10 }, { "b", 10 }, { "c", 10 } });
            // A category missing from the counts counts as 0, so the statistic is (30−10)²/10 +
            // 10²/10 + 10²/10 = 40 + 10 + 10 = 60.
            var skewed = chiSquare.GetChiSquareStatistic(new Dictionary<string, int> { { "a", 30 } });

            Assert.Equal(0, even, 6);
            Assert.Equal(60, skewed, 6);
            // With the same arguments, a statistic of 0 is plausible and one of 60 is not.
            Assert.True(chiSquare.IsPlausible(even, 5, 0.05));
            Assert.False(chiSquare.IsPlausible(skewed, 5, 0.05));
        }
    }
}
