/*
 * Performs global (Needleman–Wunsch) alignment over generic item arrays in three steps.
 * GetScoresMatrixGlobalAlignment fills the score table. GetBacktrackMatrixGlobal re-derives from
 * that table which move produced each cell, and ConstructGlobalAlignment walks those moves back
 * from the bottom-right corner to build two gapped strings. The three steps need the same
 * sequences, penalty and scoring function. GetSortedByGlobalAlignmenstSimilarity uses only the
 * final scores, chaining entities greedily to each one's most similar unused neighbour.
 */
using LANRAVAN.Infrastructure.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Infrastructure.Mathematics
{
    public static class SequenceAlignmentHelper
    {
        // https://en.wikipedia.org/wiki/Needleman%E2%80%93Wunsch_algorithm
        public static int[,] GetScoresMatrixGlobalAlignment<T>
        (
            T[] v,
            T[] w,
            int indelPenalty,
            Func<T, T, int> diagonalScore
        )
        {
            // Rows index v and columns index w; cell [j,i] is the best score for aligning the
            // first j items of v with the first i items of w.
            var numberOfRows = v.Length + 1;
            var numberOfColumns = w.Length + 1;
            var scores = new int[numberOfRows, numberOfColumns];
            scores[0, 0] = 0;
            // The first row and column are pure gap runs; with penalty 1 they read 0, -1, -2, and
            // so on.
            for (int i = 1; i < numberOfColumns; i++)
                scores[0, i] = scores[0, i - 1] - indelPenalty;
            for (int j = 1; j < numberOfRows; j++)
                scores[j, 0] = scores[j - 1, 0] - indelPenalty;
            for (int j = 1; j < numberOfRows; j++)
            for (int i = 1; i < numberOfColumns; i++)
            {
                int scoreByUsingIndelInVFromWji = scores[j, i - 1] - indelPenalty;
                int scoreByUsingIndelInWFromUij = scores[j - 1, i] - indelPenalty;
                int scoreByUsingMatch = scores[j - 1, i - 1] + diagonalScore(v[j - 1], w[i - 1]);
                // Example: v="A", w="A", penalty 1, match +1 gives cell [1,1] = max(-2, -2, 1) =
                // 1.
                scores[j, i] = Math.Max(Math.Max(scoreByUsingIndelInVFromWji, scoreByUsingIndelInWFromUij), scoreByUsingMatch);
            }
            return scores;
        }

        public static SequenceItemMatchType[,] GetBacktrackMatrixGlobal<T>(T[] v, T[] w, int[,] scores, int indelPenalty, Func<T, T, int> diagonalScore)
        {
            int numberOfRows = v.Length + 1;
            int numberOfColumns = w.Length + 1;
            var backtrack = new SequenceItemMatchType[numberOfRows, numberOfColumns];
            // The first column means consuming v with gaps (Insertion) and the first row means
            // consuming w (Deletion). Cell [0,0] keeps the enum default.
            for (int j = 1; j < numberOfRows; j++)
                backtrack[j, 0] = SequenceItemMatchType.Insertion;
            for (int i = 1; i < numberOfColumns; i++)
                backtrack[0, i] = SequenceItemMatchType.Deletion;
            for (int j = 1; j < numberOfRows; j++)
                for (int i = 1; i < numberOfColumns; i++)
                {
                    // When moves tie, the fixed priority is Insertion, then Deletion, then Match.
                    if (scores[j, i] == scores[j - 1, i] - indelPenalty)
                        backtrack[j, i] = SequenceItemMatchType.Insertion;
                    else if (scores[j, i] == scores[j, i - 1] - indelPenalty)
                        backtrack[j, i] = SequenceItemMatchType.Deletion;
                    else if (scores[j, i] == scores[j - 1, i - 1] + diagonalScore(v[j - 1], w[i - 1]))
                        backtrack[j, i] = SequenceItemMatchType.Match;
                }
            return backtrack;
        }

        public static (string, string) ConstructGlobalAlignment<T>(T[] v, T[] w, SequenceItemMatchType[,] backtrack)
        {
            var vAligned = new List<string>();
            var wAligned = new List<string>();
            var j = v.Length;
            var i = w.Length;
            // Runs until both indices reach zero. Match steps diagonally, Deletion steps left, and
            // any other value steps up, consuming one item of v.
            while (j + i > 0)
            {
                if (backtrack[j, i] == SequenceItemMatchType.Match)
                {
                    vAligned.Add(w[i - 1].ToString());
                    wAligned.Add(v[j - 1].ToString());
                    j--;
                    i--;
                }
                else if (backtrack[j, i] == SequenceItemMatchType.Deletion)
                {
                    vAligned.Add(w[i - 1].ToString());
                    wAligned.Add("-");
                    i--;
                }
                else
                {
                    vAligned.Add("-");
                    wAligned.Add(v[j - 1].ToString());
                    j--;
                }
            }

            // vAligned gathers w's items and wAligned v's, so v's alignment comes first from wAligned.
            var reversedVAligned = string.Join("", Enumerable.Reverse(wAligned));
            var reversedWAligned = string.Join("", Enumerable.Reverse(vAligned));
            return (reversedVAligned, reversedWAligned);
        }

        // The "typical" similarity between items in the fasta might be 60-70% max.
        // Therefore the IndelPenalty should be quite low, like 1.
        // The sequences also need to be of decent size for it to work (atleast 400 items)
        public static List<TParentEntity> GetSortedByGlobalAlignmenstSimilarity<TParentEntity, TSequenceEntity>(
            List<TParentEntity> originalSequence,
            Func<TParentEntity, TSequenceEntity[]> sequenceGetter,
            int indelPenalty,
            Func<TSequenceEntity, TSequenceEntity, int> diagonalComparer,
            bool skipFullMatch)
        {
            // matrix[i,j] holds the final global score between entities i and j; the diagonal is
            // each entity's self-score.
            var matrix = new int[originalSequence.Count, originalSequence.Count];
            for (int i = 0; i < originalSequence.Count; i++)
            {
                // Starting j at i computes each pair once, n(n+1)/2 alignments in total.
                for (int j = i; j < originalSequence.Count; j++)
                {
                    var sequenceA = originalSequence[i];
                    var sequenceB = originalSequence[j];
                    var informationA = sequenceGetter(sequenceA);
                    var informationB = sequenceGetter(sequenceB);
                    var scores = GetScoresMatrixGlobalAlignment(informationA, informationB, indelPenalty, diagonalComparer);

                    var similarityScore = scores[informationA.Length, informationB.Length];

                    matrix[i,j] = similarityScore;
                    matrix[j,i] = similarityScore; // The matrix is mirrored. No point in doing calculation twice.
                }
            }

            var orderedSets = new List<(TParentEntity,int)>();
            // The chain always starts from the first entity, whose -1 is only a placeholder score.
            // An empty list throws here.
            orderedSets.Add((originalSequence[0], -1));
            var consumedIndexes = new List<int> { 0 };
            var currentStartingIndex = 0;
            var clones = new List<(TParentEntity, int)>();
            // Each round picks the unused entity with the highest score against the current one
            // and then moves to it. Ties go to the lowest index because of the strict comparison.
            while (orderedSets.Count < originalSequence.Count)
            {
                var currentMax = int.MinValue;
                var currentRefMax = -1;
                for (int j = 0; j < originalSequence.Count; j++)
                {
                    if (!consumedIndexes.Contains(j))
                    {
                        var value = matrix[currentStartingIndex, j];
                        var selfscore = matrix[j, j];
                        // An entity scoring against the current one exactly its own self-score is
                        // recorded as a clone; it can be recorded again in later rounds.
                        if (value == selfscore)
                        {
                            clones.Add((originalSequence[j], selfscore));
                        }
                        if (currentMax < value)
                        {
                            currentMax = value;
                            currentRefMax = j;
                        }
                    }
                }

                orderedSets.Add((originalSequence[currentRefMax], currentMax));
                consumedIndexes.Add(currentRefMax);
                currentStartingIndex = currentRefMax;
            }

            if (skipFullMatch)
            {
                // Removes, by Equals, every entity ever recorded as a clone.
                orderedSets.RemoveAll(item => clones.Any(x => x.Item1.Equals(item.Item1)));
            }
            return orderedSets.Select(x => x.Item1).ToList();
        }
    }
}
