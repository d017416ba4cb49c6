/*
 * Computes factorials, binomial coefficients and binomial probabilities. BinomialProbability takes
 * its coefficient from Combination, which builds that value step by step with long arithmetic
 * rather than through Factorial.
 */
using System;

namespace ZALVETIA.Essentials.Math
{
    public static class Statistics
    {
        public static long Factorial(long x)
        {
            // Zero and negative inputs both return 1.
            if (x <= 1)
            {
                return 1;
            }
            else
            {
                long result = x;
                // Starts at x and multiplies by 1..x-1, so 5 gives 5*1*2*3*4 = 120. A long only
                // holds up to 20!.
                for (long i = 1; i < x; i++)
                {
                    result *= i;
                }

                return result;
            }
        }

        public static long Combination(long a, long b)
        {
            if (a <= 1)
            {
                return 1;
            }

            if (b < 0 || b > a)
            {
                return 0;
            }

            // Example: Combination(5, 2) = (4 * 5) / (1 * 2) = 10.
            long k = System.Math.Min(b, a - b);
            long result = 1;
            for (long i = 1; i <= k; i++)
            {
                // Multiplying before dividing keeps each step exact: after step i the result
                // equals Combination(a - k + i, i), a whole number, so the division never
                // truncates.
                result = result * (a - k + i) / i;
            }

            return result;
        }

        public static double BinomialProbability(int trials, int successes, double probabilityOfSuccess)
        {
            double probabilityOfFailure = 1 - probabilityOfSuccess;

            // With more than one trial, successes outside 0..trials give a coefficient of 0, so
            // the returned probability is 0.
            double combination = Combination(trials, successes);
            double firstPower = System.Math.Pow(probabilityOfSuccess, successes);
            double secondPower = System.Math.Pow(probabilityOfFailure, trials - successes);

            return combination * firstPower * secondPower;
        }
    }
}
