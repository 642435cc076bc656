using System;
using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Infrastructure.Mathematics
{
    public class ChiSquare<T>
    {
        private readonly double _significance;
        private Dictionary<T, double> _expectedDistribution;

        public ChiSquare(Dictionary<T, double> expectedDistributionNonNormalized, double significance)
        {
            _significance = significance;

            // Calculate all expected weights
            var totalExpectedWeights = expectedDistributionNonNormalized.Values.Sum();

            _expectedDistribution = totalExpectedWeights == 1
                ? expectedDistributionNonNormalized
                : expectedDistributionNonNormalized.ToDictionary(x => x.Key, x => x.Value / totalExpectedWeights);
        }

        public double GetChiSquareStatistic(Dictionary<T, int> actual)
        {
            var totalActual = (double)actual.Values.Sum();
           
            // Scale the normalized expectations to the total of the actual counts
            var actualNormalized = _expectedDistribution.ToDictionary(x => x.Key, x => x.Value * totalActual);

            var chiSquareVal = 0.0;

            // Chi-square uses the scaled expectations as expected counts
            // and the actual counts as observed counts
            foreach (var key in _expectedDistribution.Keys)
            {
                var observed = actual.ContainsKey(key) ? actual[key] : 0;
                var expected = actualNormalized[key];

                if (expected != 0)
                {
                    chiSquareVal += Math.Pow(observed - expected, 2) / expected;
                }
            }

            return chiSquareVal;
        }


        public bool IsPlausible(double chiSquareVal, int degreesOfFreedom, double significanceLevel)
        {
            return chiSquareVal <= ChiSquareTable(degreesOfFreedom, significanceLevel);
        }

        // i.e. the tabulated chi-squared probabilities
        // this function is crude, but should get the job done here (even if its degrees of freedom fixed)
        private double ChiSquareTable(int degreesOfFreedom, double significanceLevel)
        {
            if (degreesOfFreedom == 2 && significanceLevel == 0.95)
            {
                return 0.10;
            }
            if (degreesOfFreedom == 5 && significanceLevel == 0.05)
            {
                return 11.070;
            }

            throw new NotImplementedException();
        }
    }
}
