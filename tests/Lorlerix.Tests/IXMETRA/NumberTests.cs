/*
 * Checks that Number.RandomNormal, with its default sample count, spreads its results by the
 * standard deviation it is given.
 */
using System;
using IXMETRA;
using Xunit;

namespace Lorlerix.Tests
{
    public class NumberTests
    {
        // Samples of RandomNormal with its default count spread by the requested standard deviation.
        [Fact]
        public void RandomNormalHasTheRequestedStandardDeviation()
        {
            Random random = new Random(1);
            double sum = 0.0, sumSq = 0.0;
            int n = 100000;
            for (int i = 0; i < n; i++)
            {
                double x = Number.RandomNormal(random, 2.0, 5.0);
                sum += x;
                sumSq += x * x;
            }
            double mean = sum / n;
            // The population standard deviation is sqrt(E[x²] - mean²). With seed 1 and 100000
            // samples, it must fall within 1.5% of 2.0.
            Assert.InRange(Math.Sqrt(sumSq / n - mean * mean), 1.97, 2.03);
        }
    }
}
