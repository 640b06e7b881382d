using System;
using System.Collections.Generic;

namespace StringComparsions
{
    /// <summary>
    /// Similarity of two names from their shared character pairs: 1 for the same pairs, 0 for none
    /// in common. Case is ignored.
    /// </summary>
    public static class DiceCoefficient
    {
        public static double GetCoefficient(string input, string comparedTo)
        {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(comparedTo)) return 0;

            input = input.ToLowerInvariant();
            comparedTo = comparedTo.ToLowerInvariant();
            if (input == comparedTo) return 1;
            if (input.Length < 2 || comparedTo.Length < 2) return 0;

            // Each pair of the second name can match one pair of the first, so repeats count once
            // per occurrence.
            var pairs = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < input.Length - 1; i++)
            {
                var pair = input.Substring(i, 2);
                pairs.TryGetValue(pair, out int count);
                pairs[pair] = count + 1;
            }

            int shared = 0;
            for (int i = 0; i < comparedTo.Length - 1; i++)
            {
                var pair = comparedTo.Substring(i, 2);
                if (pairs.TryGetValue(pair, out int count) && count > 0)
                {
                    pairs[pair] = count - 1;
                    shared++;
                }
            }

            return 2.0 * shared / (input.Length - 1 + comparedTo.Length - 1);
        }
    }
}
