/*
 * Computes an edit distance between two strings with a dynamic-programming table, where an
 * insertion, deletion, substitution or swap of two adjacent characters each costs one. Case is
 * ignored unless caseSensitive is set.
 */
using System;

namespace StringComparsions
{
    public static class Levenshtein
    {
        public static int GetDistance(string input, string comparedTo, bool caseSensitive = false)
        {
            // Null or blank input on either side yields int.MaxValue instead of a length, so the
            // pair ranks as the worst possible match.
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(comparedTo)) return int.MaxValue;

            if (!caseSensitive)
            {
                input = input.ToLowerInvariant();
                comparedTo = comparedTo.ToLowerInvariant();
            }

            int inputLen = input.Length;
            int comparedToLen = comparedTo.Length;
            int[,] distance = new int[inputLen + 1, comparedToLen + 1];

            // default values for first row and column
            // i.e., char "" to "My" will require 2
            for (int i = 0; i <= inputLen; i++) distance[i, 0] = i;
            for (int i = 0; i <= comparedToLen; i++) distance[0, i] = i;

            for (int i = 1; i <= inputLen; i++)
            {
                var sourceChar = input[i - 1];

                for (int j = 1; j <= comparedToLen; j++)
                {
                    var targetChar = comparedTo[j - 1];
                    var cost = sourceChar == targetChar ? 0 : 1;
                    var leftOf = distance[i - 1, j] + 1;
                    var upOf = distance[i, j - 1] + 1;
                    var diagonalOf = distance[i - 1, j - 1] + cost;
                    var minimum = FindMinimum(leftOf, upOf, diagonalOf);

                    // For example, "ab" vs "ba" costs 2 by substitutions, but both crossed
                    // characters match, so delta is 0 and the cell becomes distance[0,0] + 1 = 1.
                    if (i > 1 && j > 1)
                    {
                        // Do the transposition test
                        var transposeCost = distance[i - 2, j - 2] + 1;
                        var delta = 0;
                        if (input[i - 2] != comparedTo[j - 1]) delta++;
                        if (input[i - 1] != comparedTo[j - 2]) delta++;
                        if (minimum > transposeCost + delta) minimum = transposeCost + delta;
                    }

                    distance[i, j] = minimum;
                }
            }
            return distance[inputLen, comparedToLen];
        }

        private static int FindMinimum(params int[] p)
        {
            if (p == null) return int.MinValue;
            // Starting at int.MaxValue lets the first value always replace it, so three arguments
            // give their smallest.
            var result = int.MaxValue;

            foreach (var value in p)
            {
                if (result > value) result = value;
            }
            return result;
        }
    }
}
