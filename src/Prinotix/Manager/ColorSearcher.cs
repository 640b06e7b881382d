using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Types;

namespace Prinotix.Manager
{
    public static class ColorSearcher
    {
        public enum Lightness
        {
            Same,
            Approximetelly,
            Ignore
        }
        public enum SearchType
        {
            AND,
            OR
        }

        /// <summary>Chroma threshold (0-255 scale) separating achromatic (gray) colors from vivid colors.</summary>
        public const int GrayChromaThreshold = 100;

        /// <summary>Curve factor applied to the similarity slider so the visual difference
        /// in color distance between close values is more noticeable.</summary>
        public const double SimilarityCurvePower = 2.0;

        /// <summary>Minimum percentage (200) required for achromatic colors whenever the caller
        /// requests a minimum percentage, so black/white/gray must account for at least 20%
        /// of the image. Chromatic queries pass minPercentage=0.</summary>
        public const int GrayMinPercent = 200;

        public class Parameters
        {
            public SearchType Search;
            public Lightness Lightness;
            public int Similarity;
            public int Percentage;
            public DbCategory Category;

            public override string ToString() => $"{base.ToString()} Category:{Category} Search:{Search} Similarity:{Similarity} Percentage:{Percentage}";
        }

        public static bool HasClosestColors(IEnumerable<FileColorInfo> search, IEnumerable<FileColorInfo> palette, Parameters parameters) =>
            HasClosestColors(search, palette, parameters.Lightness, parameters.Search, parameters.Similarity, parameters.Percentage);

        /// <summary>Decides whether the file's L*a*b* palette matches the search colors
        /// (weighted Euclidean distance in L*a*b* with per-query tolerance).</summary>
        public static bool HasClosestColors(IEnumerable<FileColorInfo> search, IEnumerable<FileColorInfo> palette, Lightness lightness, SearchType type, int similarity = 500, int minPercentage = 0)
        {
            // A palette entry below minPercentage is dropped once, before any search color is
            // checked. The filtered list is materialized so it is not enumerated again for each
            // color.
            IEnumerable<FileColorInfo> significantPalette = minPercentage <= 0
                ? palette
                : palette.Where(p => p.Percent >= minPercentage).ToList();

            // Similarity is on a 0-1000 scale. For example, 500 gives distDiff 0.5 and deltaAB
            // 1000*0.25 = 250, and 1000 gives 0, which allows exact matches only. Values above
            // 1000 give a positive radius again, since the base is squared.
            double distDiff = (1000 - similarity) / 1000.0;
            int deltaAB = (int)(1000 * Math.Pow(distDiff, SimilarityCurvePower));

            // With AND every search color must match, so an empty search returns true. With OR an
            // empty search returns false. The lightness argument is not used here.
            if (type == SearchType.AND)
            {
                foreach (var c in search)
                    if (!HasSingleMatch(c, deltaAB, significantPalette, minPercentage))
                        return false;
                return true;
            }
            else
            {
                foreach (var c in search)
                    if (HasSingleMatch(c, deltaAB, significantPalette, minPercentage))
                        return true;
                return false;
            }
        }

        /// <summary>A color matches a palette entry only if they are in the same chromatic family
        /// (both gray or both vivid), split by IsGray().</summary>
        private static bool HasSingleMatch(FileColorInfo target, int deltaAB, IEnumerable<FileColorInfo> palette, int minPercent = 0)
        {
            bool targetIsGray = IsGray(target);
            // For chromatic targets, lightness differences are divided by 1.5, so hue carries more
            // weight than brightness.
            double w = targetIsGray ? 1.0 : 1.5;
            double deltaSq = (double)deltaAB * deltaAB;
            // Gray percentage floor: when target is achromatic and the caller requested a
            // minimum percentage, require at least GrayMinPercent.
            int effectiveMin = targetIsGray && minPercent > 0
                ? Math.Max(minPercent, GrayMinPercent)
                : minPercent;

            foreach (var p in palette)
            {
                // Gray and vivid colors are never compared with each other.
                if (targetIsGray != IsGray(p))
                    continue;
                if (effectiveMin > 0 && p.Percent < effectiveMin)
                    continue;
                double dL = (target.L - p.L) / w;
                double dA = target.A - p.A;
                double dB = target.B - p.B;
                if (dL * dL + dA * dA + dB * dB <= deltaSq)
                    return true;
            }
            return false;
        }

        /// <summary>Legacy matching with the threshold + Percentage semantics.</summary>
        public static bool HasClosestColors1(IEnumerable<FileColorInfo> search, IEnumerable<FileColorInfo> palette, Lightness lightness, SearchType type, int threshold = 200, int minPercentage = 0)
        {
            IEnumerable<FileColorInfo> significantPalette = minPercentage <= 0
                ? palette
                : palette.Where(p => p.Percent >= minPercentage).ToList();

            // The threshold is never below 200. For example, 200 gives (880/1000)^1.5*1000, which
            // is about 825 for deltaAB.
            int usedThres = Math.Max(threshold, GrayMinPercent);
            int usedMaxValue = 1000;
            int deltaAB = (int)(usedMaxValue * Math.Pow((float)((usedMaxValue - usedThres + 80) / 1000.0), 1.5));

            if (type == SearchType.AND)
            {
                foreach (var color in search)
                    if (!HasLegacyMatch(color, deltaAB, significantPalette))
                        return false;
                return true;
            }
            else
            {
                foreach (var color in search)
                    if (HasLegacyMatch(color, deltaAB, significantPalette))
                        return true;
                return false;
            }
        }

        private static bool HasLegacyMatch(FileColorInfo target, int deltaAB, IEnumerable<FileColorInfo> palette)
        {
            // Squares are computed as long so that large component differences do not overflow
            // int.
            long deltaSq = (long)deltaAB * deltaAB;
            foreach (var p in palette)
            {
                long dL = target.L - p.L;
                long dA = target.A - p.A;
                long dB = target.B - p.B;
                if (dL * dL + dA * dA + dB * dB <= deltaSq)
                    return true;
            }
            return false;
        }

        /// <summary>A color is treated as gray when its hue direction (A, B) is too small to
        /// reliably compare against vivid hues. squaredHue &lt; 10000 covers chroma
        /// below GrayChromaThreshold.</summary>
        public static bool IsGray(FileColorInfo color) =>
            (long)color.A * color.A + (long)color.B * color.B < (10000L);
    }
}
