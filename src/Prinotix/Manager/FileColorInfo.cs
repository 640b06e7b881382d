/*
 * Reduces a list of CIE Lab color entries, stored as tenths, to a palette of at most a given size,
 * and converts Lab entries to sRGB. Each public Compute method first merges entries into L/A/B
 * bins and averages each bin. It then keeps neutral colors that differ enough in lightness and
 * fills a fixed share of the palette with them. The rest comes from chromatic bins, picked by
 * rotating through hue buckets or by global area. Any shortfall is topped up by area, first from
 * bins and then, except in strong mode, from the raw input.
 */
namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// One Lab color with its area share. L, A and B hold the Lab values times ten, Percent is an
    /// area weight that binning sums, and ColorIndex is carried through. Equals compares all five
    /// fields, and the HashSets in the selection methods rely on it to skip entries already picked.
    /// </summary>
    public struct FileColorInfo : IEquatable<FileColorInfo>
    {
        public int L { get; set; }
        public int A { get; set; }
        public int B { get; set; }
        public int Percent { get; set; }
        public int ColorIndex { get; set; }

        /// <summary>
        /// 将 LAB 转换为 RGB（存储格式为 L*10, A*10, B*10）
        /// </summary>
        public Color ToRgb()
        {
            // Undoes the times-ten storage, so L=523 becomes 52.3 before the Lab-to-XYZ inverse
            // below.
            double fL = L / 10.0, fA = A / 10.0, fB = B / 10.0;
            // Inverse of the Lab companding: fy comes from L, and fx and fz are offset from it by
            // a and b, so a=b=0 gives fx=fy=fz.
            double fy = (fL + 16.0) / 116.0;
            double fx = fA / 500.0 + fy;
            double fz = fy - fB / 200.0;

            // Reference white for D65, which scales the normalized X, Y and Z back to absolute
            // tristimulus values.
            const double xn = 0.95047, yn = 1.0, zn = 1.08883;

            // Cubes each term when the cube is above the 0.008856 threshold and otherwise uses the
            // linear segment, which keeps very dark values from being cubed toward zero.
            fx = fx * fx * fx > 0.008856 ? fx * fx * fx : (fx - 16.0 / 116.0) / 7.787;
            fy = fy * fy * fy > 0.008856 ? fy * fy * fy : (fy - 16.0 / 116.0) / 7.787;
            fz = fz * fz * fz > 0.008856 ? fz * fz * fz : (fz - 16.0 / 116.0) / 7.787;

            double x = fx * xn, y = fy * yn, z = fz * zn;

            // Linear XYZ-to-linear-sRGB matrix; results can fall below 0 or above 1 for colors
            // outside sRGB, and the clamp further down handles that.
            double r = x * 3.2406 + y * -1.5372 + z * -0.4986;
            double g = x * -0.9689 + y * 1.8758 + z * 0.0415;
            double b = x * 0.0557 + y * -0.2040 + z * 1.0570;

            // sRGB gamma encoding: a power curve above 0.0031308 and a 12.92 slope below it.
            r = r > 0.0031308 ? 1.055 * Math.Pow(r, 1.0 / 2.4) - 0.055 : 12.92 * r;
            g = g > 0.0031308 ? 1.055 * Math.Pow(g, 1.0 / 2.4) - 0.055 : 12.92 * g;
            b = b > 0.0031308 ? 1.055 * Math.Pow(b, 1.0 / 2.4) - 0.055 : 12.92 * b;

            // Scales to 0–255, truncating rather than rounding, then clamps. For example, L=1000,
            // A=B=0 gives every channel close to 1.0 before scaling, so the result is near white.
            int ri = Math.Max(0, Math.Min(255, (int)(r * 255)));
            int gi = Math.Max(0, Math.Min(255, (int)(g * 255)));
            int bi = Math.Max(0, Math.Min(255, (int)(b * 255)));

            return Color.FromArgb(ri, gi, bi);
        }
        /// <summary>
        /// Selects up to maxColors entries. It bins the input, reserves 12.5% of slots for
        /// lightness-distinct neutrals, and fills hue slots round-robin across eight hue buckets.
        /// It then adds leftover chromatic bins by area and, unless strongMode is set, fills any
        /// remaining slots from the raw input by area.
        /// </summary>
        public static List<FileColorInfo> ComputeQuantizedColors(List<FileColorInfo> colorsData, int maxColors, int stepAB = 200, bool byArea = false, bool strongMode = false)
        {
            #region 空值判断
            // 空值判断：返回原始列表
            if (colorsData == null || colorsData.Count == 0 || colorsData.Count <= maxColors)
            {
                // Returns the caller's own list, not a copy, when it is null, empty or already
                // small enough.
                return colorsData;
            }
            #endregion

            // 参数定义
            var lightStep = 100;

            // 创建颜色分组字典
            Dictionary<long, List<FileColorInfo>> colorGroups = new Dictionary<long, List<FileColorInfo>>();

            // 遍历每个颜色数据，将其分配到相应的组中
            foreach (var colorInfo in colorsData)
            {
                // 对接近中性色的颜色使用更精细的步长
                int graySubStepAB = (Math.Abs(colorInfo.A) < 30 && Math.Abs(colorInfo.B) < 30) ? lightStep : stepAB;
                // 创建组合键
                long key = ((long)(colorInfo.L / lightStep) << 32) |
                           ((long)((colorInfo.A / graySubStepAB) + 16) << 16) |
                           (long)((colorInfo.B / graySubStepAB) + 16);

                // The key packs L/100 into the upper 32 bits and A/step+16 and B/step+16 into two
                // 16-bit fields. Division truncates toward zero, so with step 200 every A from
                // -199 to 199 lands in field 16. For example, L=523, A=-250, B=80 gives fields 5,
                // 15 and 16. For near-gray input, with |A| and |B| under 30, both fields are 16,
                // so such colors split only by L band.
                if (!colorGroups.ContainsKey(key))
                {
                    colorGroups[key] = new List<FileColorInfo>();
                }
                colorGroups[key].Add(colorInfo);
            }

            // 计算每个组的平均颜色
            var averagedColors = colorGroups.Select(pair =>
            {
                var group = pair.Value;
                // Each bin becomes one entry with truncated mean L/A/B and the summed Percent.
                // ColorIndex is left at 0, so bin entries never equal a raw entry unless all five
                // fields match.
                return new FileColorInfo
                {
                    L = (int)group.Average(c => c.L),
                    A = (int)group.Average(c => c.A),
                    B = (int)group.Average(c => c.B),
                    Percent = group.Sum(c => c.Percent)
                };
            }).ToList();
            // Neutral bins sorted from dark to light feed the lightness de-duplication below.
            var sortPicture = averagedColors
                .Where(c => IsNeutral(c))
                .OrderBy(c => c.L)
                .ToList();
            var filtered = new List<FileColorInfo>();
            foreach (var c in sortPicture)
            {
                // Keeps a neutral only if no kept one lies within 150 in L. For example, L values
                // 0, 120, 200 and 900 keep 0, 200 and 900.
                bool similar = filtered.Any(existing => Math.Abs(existing.L - c.L) < 150);
                if (!similar)
                    filtered.Add(c);
            }
            sortPicture = filtered;
            List<List<FileColorInfo>> remainpPicture;
            // Both branches split chromatic bins into hue buckets by angle and order the buckets
            // by total area. byArea orders each bucket by Percent, and the other branch by chroma.
            // An angle of exactly π, with B=0 and A negative, maps to index 8, a ninth bucket.
            if (byArea)
            {
                // =========== byArea 逻辑版 ==========
                remainpPicture = averagedColors
                    .Where(c => !IsNeutral(c))
                    .GroupBy(c => (int)((GetHueAngle(c) + Math.PI) / (2 * Math.PI) * 8))
                    .OrderByDescending(g => g.Sum(c => c.Percent))
                    .Select(g => g.OrderByDescending(c => c.Percent).ToList())
                    .ToList();
            }
            else
            {
                // 属性分组（轮询用，桶内按彩度降序）
                 remainpPicture = averagedColors
                    .Where(c => !IsNeutral(c))
                    .GroupBy(c => (int)((Math.Atan2(c.B, c.A) + Math.PI) / (2 * Math.PI) * 8))
                    .OrderByDescending(g => g.Sum(c => c.Percent))
                    .Select(g => g.OrderByDescending(c => Math.Sqrt(c.A * c.A + c.B * c.B)).ToList())
                    .ToList();
            }

            List<FileColorInfo> finalColors = new List<FileColorInfo>();

            // === 【黑白灰预算新增逻辑】 ===
            double grayRatio = 0.125;  // 黑白灰最少占比，可调
            // With maxColors=16 this reserves 2 neutral slots and leaves 14 for hues. A small
            // palette still gets at least one neutral slot.
            int minGrayCount = Math.Max(1, (int)(maxColors * grayRatio));

            int targetHueColors = maxColors - minGrayCount;

            int actualGray = Math.Min(minGrayCount, sortPicture.Count);
            // Slots the neutrals cannot fill move to the hue budget. With only 1 neutral
            // available, the 14 hue slots become 15.
            targetHueColors += (minGrayCount - actualGray);

            // 加入黑白灰预算
            finalColors.AddRange(sortPicture.Take(actualGray));
            // ============================

            // 循环属性分组补齐
            int remainCount = 0;
            // Each pass takes the head of every non-empty bucket in bucket order, so large-area
            // buckets get a color first each round. Items are removed from the bucket lists, which
            // consumes them. The loop stops when the budget is met or every bucket is empty.
            while (remainCount < targetHueColors && remainpPicture.Any(g => g.Count > 0))
            {
                foreach (var group in remainpPicture)
                {
                    if (group.Count > 0 && remainCount < targetHueColors)
                    {
                        finalColors.Add(group[0]);
                        group.RemoveAt(0);
                        remainCount++;
                    }
                }
            }

            // 高面积色优先补
            var usedSet = new HashSet<FileColorInfo>(finalColors);
            // If the round-robin ran out of bucket items, unused chromatic bins are added from
            // largest Percent down until maxColors is reached.
            foreach (var c in averagedColors.Where(c => !usedSet.Contains(c) && !IsNeutral(c)).OrderByDescending(c => c.Percent))
            {
                if (finalColors.Count >= maxColors)
                    break;
                finalColors.Add(c);
            }

            // 强制等量，严格返回
            if (strongMode)
                return finalColors;  // 不再补了！

            // 普通模式：从原始还原色补足（可选）
            if (finalColors.Count < maxColors)
            {
                var used2 = new HashSet<FileColorInfo>(finalColors);
                // Raw input entries are used last. Since bin entries carry ColorIndex 0 and summed
                // Percent, a raw entry is skipped only if all five fields equal a picked entry.
                foreach (var c in colorsData.Where(c => !used2.Contains(c)).OrderByDescending(c => c.Percent))
                {
                    if (finalColors.Count >= maxColors)
                        break;
                    finalColors.Add(c);
                }
            }

            return finalColors;
        }

        /// <summary>
        /// 计算色的彩度 C = √(a² + b²)，用于判断饱和度
        /// </summary>
        private static double Chroma(FileColorInfo c) => Math.Sqrt(c.A * c.A + c.B * c.B);

        /// <summary>
        /// V1_AreaInHue：按色相分桶后 round-robin 选色，黑白灰预算固定为 12.5%
        /// 与主函数 ComputeQuantizedColors 的区别：桶内可选择按饱和度或按面积排序
        /// </summary>
        /// <param name="colorsData">原始颜色数据列表</param>
        /// <param name="maxColors">目标颜色数量上限</param>
        /// <param name="stepAB">AB 量化步长（默认 200）</param>
        /// <param name="minAreaPercent">彩色最低面积阈值，preferSaturation=true 时生效</param>
        /// <param name="preferSaturation">彩色是否按饱和度降序（true=饱和度优先，false=面积优先）</param>
        /// <param name="strongMode">严格等量模式，不从原始列表补足</param>
        /// <returns>量化选色结果列表</returns>
        public static List<FileColorInfo> ComputeQuantizedColorsV1_AreaInHue(
            List<FileColorInfo> colorsData,
            int maxColors,
            int stepAB = 200,
            int minAreaPercent = 0,
            bool preferSaturation = false,
            bool strongMode = false)
        {
            #region 空值判断
            if (colorsData == null || colorsData.Count == 0 || colorsData.Count <= maxColors)
                return colorsData;
            #endregion

            // Shared binning, the same as in ComputeQuantizedColors.
            var averagedColors = QuantizeBins(colorsData, stepAB);
            // Neutrals de-duplicated by lightness, sorted dark to light, so the budget takes the
            // darkest distinct ones first.
            var whiteBlack = DeduplicatedNeutrals(averagedColors);

            // 色相 8 桶分组，轮询前按策略预排序：
            //   preferSaturation=true : 达到面积阈值的按彩度降序，其余按面积降序排在后面
            //   preferSaturation=false: 按面积降序排列
            var hueGroups = averagedColors
                .Where(c => !IsNeutral(c))
                .GroupBy(c => (int)((Math.Atan2(c.B, c.A) + Math.PI) / (2 * Math.PI) * 8))
                .OrderByDescending(g => g.Sum(c => c.Percent))
                .Select(g => PreferSaturationOrArea(g, preferSaturation, minAreaPercent))
                .ToList();

            // The neutral share is fixed at 12.5%; strongMode decides whether raw entries may fill
            // the last slots.
            return SelectRoundRobin(colorsData, averagedColors, whiteBlack, hueGroups, maxColors, 0.125, strongMode);
        }

        /// <summary>
        /// 排序策略：preferSaturation=true 时按彩度降序（面积低于阈值的排在最后），否则按面积降序
        /// </summary>
        private static List<FileColorInfo> PreferSaturationOrArea(IEnumerable<FileColorInfo> group, bool preferSaturation, int minAreaPercent)
        {
            // Area mode: one bucket ordered purely by Percent.
            if (!preferSaturation)
                return group.OrderByDescending(c => c.Percent).ToList();

            // saturation-first：达到 min-area 阈值的按彩度降序
            // 低于阈值的颜色按面积降序排在最后
            var scored = group.Where(c => c.Percent >= minAreaPercent)
                .OrderByDescending(c => Chroma(c));
            // Colors below minAreaPercent go after every color that meets it, ordered by area.
            // With the default threshold 0, every color passes and this part is empty.
            var leftovers = group.Where(c => c.Percent < minAreaPercent)
                .OrderByDescending(c => c.Percent);
            // SelectRoundRobin takes from the front, so the most saturated qualifying color in
            // each bucket is picked first.
            return scored.Concat(leftovers).ToList();
        }

        /// <summary>
        /// V2_GlobalArea：面积驱动版 — 黑白灰预算 12.5%，彩色按整张图面积降序选取
        /// </summary>
        /// <param name="colorsData">原始颜色数据列表</param>
        /// <param name="maxColors">目标颜色数量上限</param>
        /// <param name="stepAB">AB 量化步长（默认 200）</param>
        /// <param name="minDistanceLab">彩色之间的最小 LAB 距离阈值（≤0 时不过滤）</param>
        /// <returns>量化选色结果列表</returns>
        public static List<FileColorInfo> ComputeQuantizedColorsV2_GlobalArea(
            List<FileColorInfo> colorsData,
            int maxColors,
            int stepAB = 200,
            int minDistanceLab = 150)
        {
            #region 空值判断
            if (colorsData == null || colorsData.Count == 0 || colorsData.Count <= maxColors)
                return colorsData;
            #endregion

            var averagedColors = QuantizeBins(colorsData, stepAB);
            var whiteBlack = DeduplicatedNeutrals(averagedColors);

            var chromatic = averagedColors.Where(c => !IsNeutral(c)).ToList();
            var neutralPicked = new List<FileColorInfo>();
            // Same neutral budget as the other variants: maxColors=8 gives 1 neutral slot and 7
            // chromatic ones, and unused neutral slots move to the chromatic target.
            int minGrayCount = Math.Max(1, (int)(maxColors * 0.125));
            int targetChromatic = maxColors - minGrayCount;
            int whitePickCount = Math.Min(minGrayCount, whiteBlack.Count);
            targetChromatic += (minGrayCount - whitePickCount);

            neutralPicked.AddRange(whiteBlack.Take(whitePickCount));

            // 彩色：按面积降序，加入最小距离过滤
            var sorted = chromatic.OrderByDescending(c => c.Percent).ToList();
            int count = 0;
            // Compares squared distances so no square root is needed. The default 150, in tenths,
            // gives 22500, and the long cast keeps the square from overflowing int.
            var distSq = (long)minDistanceLab * minDistanceLab;
            var neutralSet = new List<FileColorInfo>();
            foreach (var c in sorted)
            {
                if (count >= targetChromatic) break;
                // Greedy pass by area: a color is taken only if it is at least minDistanceLab from
                // every chromatic color already taken. A value of 0 or less turns the filter off.
                if (minDistanceLab <= 0 || neutralSet.All(s => DistSqLab(s, c) >= distSq))
                {
                    neutralSet.Add(c);
                    count++;
                }
            }
            // 不足则补面积最大的（忽略距离阈值）
            if (neutralSet.Count < targetChromatic)
            {
                // Second pass: colors rejected for being too close are added in area order,
                // ignoring distance, until the chromatic target is met.
                var skip = new HashSet<FileColorInfo>(neutralSet);
                foreach (var c in sorted)
                {
                    if (neutralSet.Count >= targetChromatic) break;
                    if (!skip.Contains(c)) neutralSet.Add(c);
                }
            }

            var finalColors = new List<FileColorInfo>();
            finalColors.AddRange(neutralPicked);
            finalColors.AddRange(neutralSet);

            // This variant has no strong mode, so raw entries always fill any remaining slots.
            if (finalColors.Count < maxColors)
            {
                var used = new HashSet<FileColorInfo>(finalColors);
                foreach (var c in colorsData.Where(c => !used.Contains(c)).OrderByDescending(c => c.Percent))
                {
                    if (finalColors.Count >= maxColors) break;
                    finalColors.Add(c);
                }
            }

            return finalColors;
        }

        /// <summary>
        /// V3_AreaMoreNeutral：按色相分桶后 round-robin 选色，黑白灰占比可调（默认 25%）
        /// </summary>
        /// <param name="colorsData">原始颜色数据列表</param>
        /// <param name="maxColors">目标颜色数量上限</param>
        /// <param name="stepAB">AB 量化步长（默认 200）</param>
        /// <param name="neutralRatio">黑白灰占色板比例（默认 0.25）</param>
        /// <returns>量化选色结果列表</returns>
        public static List<FileColorInfo> ComputeQuantizedColorsV3_AreaMoreNeutral(
            List<FileColorInfo> colorsData,
            int maxColors,
            int stepAB = 200,
            double neutralRatio = 0.25)
        {
            if (colorsData == null || colorsData.Count == 0 || colorsData.Count <= maxColors)
                return colorsData;

            // Reuses the shared binning and neutral de-duplication. Compared with V1, only the
            // bucket order by Percent and the adjustable neutral share differ.
            var averagedColors = QuantizeBins(colorsData, stepAB);
            var whiteBlack = DeduplicatedNeutrals(averagedColors);

            // 色相 8 桶分组，轮询前按面积降序排列
            var hueGroups = averagedColors
                .Where(c => !IsNeutral(c))
                .GroupBy(c => (int)((Math.Atan2(c.B, c.A) + Math.PI) / (2 * Math.PI) * 8))
                .OrderByDescending(g => g.Sum(c => c.Percent))
                .Select(g => g.OrderByDescending(c => c.Percent).ToList())
                .ToList();

            // With the default 0.25 and maxColors=16, 4 slots go to neutrals. Round-robin and the
            // fills follow in SelectRoundRobin.
            return SelectRoundRobin(colorsData, averagedColors, whiteBlack, hueGroups, maxColors, neutralRatio);
        }

        /// <summary>
        /// 量化分桶：将原始颜色按 L/A/B 转为分桶键，计算各桶平均 L/A/B 和合计面积
        /// </summary>
        private static List<FileColorInfo> QuantizeBins(List<FileColorInfo> colorsData, int stepAB)
        {
            // The L band is 100, ten Lab units, and is also the A/B step for near-gray input.
            var lightStep = 100;
            Dictionary<long, List<FileColorInfo>> colorGroups = new Dictionary<long, List<FileColorInfo>>();
            foreach (var colorInfo in colorsData)
            {
                int graySubStepAB = (Math.Abs(colorInfo.A) < 30 && Math.Abs(colorInfo.B) < 30) ? lightStep : stepAB;
                // Same packing as in ComputeQuantizedColors: L band in the upper 32 bits, then A
                // and B fields offset by 16.
                long key = ((long)(colorInfo.L / lightStep) << 32) |
                           ((long)((colorInfo.A / graySubStepAB) + 16) << 16) |
                           (long)((colorInfo.B / graySubStepAB) + 16);
                if (!colorGroups.ContainsKey(key))
                    colorGroups[key] = new List<FileColorInfo>();
                colorGroups[key].Add(colorInfo);
            }
            // Each bin holds truncated mean L/A/B and summed Percent, with ColorIndex left at 0.
            return colorGroups.Select(pair =>
            {
                var group = pair.Value;
                return new FileColorInfo
                {
                    L = (int)group.Average(c => c.L),
                    A = (int)group.Average(c => c.A),
                    B = (int)group.Average(c => c.B),
                    Percent = group.Sum(c => c.Percent)
                };
            }).ToList();
        }

        /// <summary>
        /// 黑白灰灰色去重：按 L 排序后逐个保留，Delta-L &lt; 150 时跳过相邻近灰色
        /// </summary>
        private static List<FileColorInfo> DeduplicatedNeutrals(List<FileColorInfo> averagedColors)
        {
            // Only colors with chroma under 60, six Lab units, count as neutral here.
            var sorted = averagedColors
                .Where(c => IsNeutral(c))
                .OrderBy(c => c.L)
                .ToList();

            var filtered = new List<FileColorInfo>();
            foreach (var c in sorted)
            {
                // Compares against every kept entry. Because the input is sorted by L, only the
                // last kept one can be within 150.
                bool similar = filtered.Any(existing => Math.Abs(existing.L - c.L) < 150);
                if (!similar)
                    filtered.Add(c);
            }
            return filtered;
        }

        /// <summary>
        /// Round-Robin 选色：黑白灰预算 + 色相桶逐桶轮询
        /// 每轮从各桶各取 1 色，直至填满 targetHueColors
        /// </summary>
        private static List<FileColorInfo> SelectRoundRobin(
            List<FileColorInfo> colorsData,
            List<FileColorInfo> averagedColors,
            List<FileColorInfo> whiteBlack,
            List<List<FileColorInfo>> hueGroups,
            int maxColors,
            double whiteBlackRatio,
            bool strongMode = false)
        {
            var finalColors = new List<FileColorInfo>();

            // The same budget rule for any ratio: at least one neutral slot, with the rest going
            // to hue buckets.
            int minGrayCount = Math.Max(1, (int)(maxColors * whiteBlackRatio));
            int targetHueColors = maxColors - minGrayCount;

            int actualGray = Math.Min(minGrayCount, whiteBlack.Count);
            // Unfilled neutral slots move to the hue target, so the palette size goal stays
            // maxColors.
            targetHueColors += (minGrayCount - actualGray);

            finalColors.AddRange(whiteBlack.Take(actualGray));

            int remainCount = 0;
            // Takes one color per non-empty bucket per pass, in bucket order, and removes it from
            // the caller's list, so hueGroups is consumed.
            while (remainCount < targetHueColors && hueGroups.Any(g => g.Count > 0))
            {
                foreach (var group in hueGroups)
                {
                    if (group.Count > 0 && remainCount < targetHueColors)
                    {
                        finalColors.Add(group[0]);
                        group.RemoveAt(0);
                        remainCount++;
                    }
                }
            }

            var usedSet = new HashSet<FileColorInfo>(finalColors);
            // Tops up with leftover chromatic bins by descending Percent. Neutrals cut by
            // de-duplication are not added back here.
            foreach (var c in averagedColors.Where(c => !usedSet.Contains(c) && !IsNeutral(c)).OrderByDescending(c => c.Percent))
            {
                if (finalColors.Count >= maxColors)
                    break;
                finalColors.Add(c);
            }

            // Strong mode returns what the bins gave, which can be fewer than maxColors.
            if (strongMode)
                return finalColors;

            if (finalColors.Count < maxColors)
            {
                var used2 = new HashSet<FileColorInfo>(finalColors);
                // Fills the remaining slots with raw entries by descending Percent, skipping any
                // equal in all five fields to an entry already chosen.
                foreach (var c in colorsData.Where(c => !used2.Contains(c)).OrderByDescending(c => c.Percent))
                {
                    if (finalColors.Count >= maxColors)
                        break;
                    finalColors.Add(c);
                }
            }

            return finalColors;
        }

        // 色相角度计算（弧度制）
        private static double GetHueAngle(FileColorInfo c) => Math.Atan2(c.B, c.A);

        // 中性色判断（彩度 C = √(a²+b²) 低于阈值视为白灰黑）
        private static bool IsNeutral(FileColorInfo c) => Math.Sqrt(c.A * c.A + c.B * c.B) < 60;

        /// <summary>
        /// 计算两个 LAB 色的平方欧氏距离（L/A/B 各轴不加权）
        /// </summary>
        private static long DistSqLab(FileColorInfo a, FileColorInfo b)
        {
            // Differences are taken as long before squaring, so large tenths-scaled values cannot
            // overflow.
            long dL = a.L - b.L;
            long dA = a.A - b.A;
            long dB = a.B - b.B;
            return dL * dL + dA * dA + dB * dB;
        }

        /// <summary>
        /// 仅比较 L/A/B 分量，忽略面积和索引
        /// </summary>
        public bool EqualsColors(FileColorInfo other)
        {
            // Color-only match: two entries with the same L/A/B but different area or index count
            // as equal.
            return this.L == other.L &&
                   this.A == other.A &&
                   this.B == other.B;
        }

        /// <summary>
        /// Full equality over all five fields. This is the check the HashSet lookups in the
        /// selection methods use.
        /// </summary>
        public bool Equals(FileColorInfo other)
        {
            return this.L == other.L &&
                   this.A == other.A &&
                   this.B == other.B &&
                   this.Percent == other.Percent &&
                   this.ColorIndex == other.ColorIndex;
        }
    }
}
