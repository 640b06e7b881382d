/*
 * Finds file IDs by colour similarity, colour labels and AI category or style rows, reads stored
 * options, caches items by ID and by path hash, and rebuilds a SQLite mirror of the embedding
 * table. For a colour search, GetFilesByColors turns the similarity setting into a Lab distance
 * and picks the AND or OR builder. Both builders use BuildFirstColorParts and BuildColorConditions
 * to produce per-colour WHERE clauses, and ExecuteColorQuery runs the result.
 * RebuildEmbeddingMirror serialises work on a per-path mutex and skips the rebuild when the
 * mirror's metadata shows a newer rebuild from the same source. Otherwise
 * RebuildEmbeddingMirrorCore builds a temporary file, checks the row count and swaps the file in;
 * ReadEmbeddingsFromMirror later reads blobs from it.
 */
using Prinotix;
using Prinotix.DataBase;
using Prinotix.Extensions;
using Prinotix.Manager;
using Prinotix.Proxy;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Caches the item under "fid:{Id}" and, when a path is given, also under "fp:" plus an MD5
        /// of the upper-cased UTF-8 path, so path lookups ignore case. Items with an Id below 1 are
        /// not cached under either key.
        /// </summary>
        private void UpdateCache(ItemData item, string filePath)
        {
            if (item.Id < 1L) { return; }
            string key = $"fid:{item.Id}";
            _cache.Set(key, item);

            if (string.IsNullOrWhiteSpace(filePath)) { return; }
            key = "fp:" + Crypto.GetMD5Hash(Encoding.UTF8.GetBytes(filePath.ToUpperInvariant()));
            _cache.Set(key, item);
        }
        /// <summary>
        /// Uses the same path hashing as the item overload but the separate "fpIndex:" prefix, so
        /// an index entry never overwrites an item entry for the same path.
        /// </summary>
        private void UpdateCache(long dbIndex, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) { return; }
            string key = "fpIndex:" + Crypto.GetMD5Hash(Encoding.UTF8.GetBytes(filePath.ToUpperInvariant()));
            _cache.Set(key, dbIndex);
        }
        /// <summary>
        /// Returns default(T) when the options table is missing or has no row for the option's ID.
        /// The query selects only the Data and Updated columns, so column must name one of those
        /// two.
        /// </summary>
        public T GetOption<T>(OptionId option, Column column = Column.Data)
        {
            if (!IsTableExist(Tables.options)) { return default(T); }

            string sql = $"SELECT {Column.Data}, {Column.Updated} FROM {Tables.options}" +
                $" WHERE {Column.ID}={(int)option};";

            using (var dataTable = DbConnector.GetTable(sql))
            {
                var rows = dataTable.AsEnumerable();

                if (!rows.Any()) { return default(T); }

                // Only the first matching row is read if several share the ID.
                return rows.Select(row => row.Field<T>(column)).First();
            }
        }

        /// <summary>
        /// ファイルカラー情報による類似画像検索
        /// </summary>
        /// <param name="targetColors">フロントで抽出した画像のカラー情報</param>
        /// <param name="parameters">差引率、類似度、検索数</param>
        /// <param name="maxResults">最大取得件数（0 or 未指定で全件）</param>
        /// <param name="filterById">指定した場合、そのIDに限定して検索する</param>
        /// <param name="sqlLimit">SQL側で取得件数を制限する上限（0 は無制限）</param>
        /// <param name="excludeIds">除外するファイルIDリスト（null の場合は除外なし）</param>
        /// <param name="sqlOffset">SQL側でスキップする先頭行数（0 はオフセットなし）</param>
        /// <returns>取得したIDリスト</returns>
        public List<long> GetFilesByColors(IEnumerable<FileColorInfo> targetColors, ColorSearcher.Parameters parameters,
            int maxResults = 0, long[] filterById = null, int sqlLimit = 0, long[] excludeIds = null, int sqlOffset = 0)
        {
            // The palette is materialised once so it can be counted and indexed; null or empty
            // input returns an empty list without querying.
            var palette = targetColors?.ToList();
            if (palette == null || palette.Count == 0) { return new List<long>(); }

            // The distance falls off quadratically with similarity. Similarity 900 gives t = 0.1,
            // deltaAB = 10 and thresholdSq = 100. Similarity 800 gives t = 0.2, deltaAB = 40 and
            // thresholdSq = 1600. Similarity 1000 gives 0, which allows exact matches only.
            double t = (1000 - parameters.Similarity) / 1000.0;
            int deltaAB = (int)(1000.0 * Math.Pow(t, 2));
            double thresholdSq = (double)deltaAB * deltaAB;
            string sql;
            // A single colour takes the OR builder even when AND is selected. BuildColorConditions
            // still sees SearchType.AND in that case, so grey colours then use the raw Percentage
            // rather than the floor of 200.
            if (parameters.Search == ColorSearcher.SearchType.AND && palette.Count > 1)
            {
                // AND検索: 全色に一致するファイルのみ返す（EXISTS サブクエリ）
                sql = BuildAndColorSql(palette, deltaAB, thresholdSq, parameters, filterById, sqlLimit, excludeIds, sqlOffset);
            }
            else
            {
                // OR検索（既定）: いずれかの色に一致するファイルを返す
                sql = BuildOrColorSql(palette, deltaAB, thresholdSq, parameters, filterById, sqlLimit, excludeIds, sqlOffset);
            }

            var ids = ExecuteColorQuery(sql); // B-tree走査順を維持するためHashSetで重複排除
            // maxResults below 1 returns everything. Otherwise it trims the IDs further after any
            // SQL LIMIT or OFFSET.
            return maxResults < 1 ? ids.ToList() : ids.Take(maxResults).ToList();
        }

        /// <summary>
        /// 1色分のWHERE条件を生成する（OR / AND 共通）
        /// </summary>
        /// <param name="alias">テーブルエイリアス（AND検索で c1, c2... を使用）。null または空の場合はエイリアスなし</param>
        private List<string> BuildColorConditions(FileColorInfo target, int deltaAB, double thresholdSq,
            ColorSearcher.Parameters parameters, string alias = null)
        {
            // With alias "c1" every column becomes "c1.Column"; with no alias the names stay bare.
            string p = string.IsNullOrEmpty(alias) ? string.Empty : alias + ".";
            bool isGray = ColorSearcher.IsGray(target);
            // Chromatic targets get an L window 1.5 times wider than the A and B windows; grey
            // targets use deltaAB for all three. For example, deltaAB 40 gives scaledDeltaAB 60
            // for a chromatic colour.
            double scale = isGray ? 1.0 : 1.5;
            int scaledDeltaAB = (int)(deltaAB * scale);
            // minP is used only in the grey branch below. In OR search it is at least 200; in AND
            // search it is exactly the requested Percentage.
            int minP = Math.Max(parameters.Percentage, 200);
            if (parameters.Search == ColorSearcher.SearchType.AND)
            {
                minP = parameters.Percentage;
            }
            var conds = new List<string>();
            // The chroma test must stay the first condition, because BuildOrColorSql compares and
            // hoists element 0 of each list.
            if (isGray)
            {
                conds.Add($"{p}{Column.IsChromatic} = 0");
            }
            else
            {
                conds.Add($"{p}{Column.IsChromatic} = 1");
            }
            // ×== 割合（どれだけ色が写っているか) --ここから
            if (isGray)
            {
                // Grey colours always get a percentage floor, even when Percentage is 0 or -1.
                conds.Add($"{p}{Column.Percent} >= {minP}");
            }
            else if (parameters.Percentage > 0)
            {
                conds.Add($"{p}{Column.Percent} >= {parameters.Percentage}");
            }
            else if (parameters.Percentage == -1)
            {
                // Percentage -1 makes the target's own share the minimum, so candidates must show
                // the colour at least as much as the query image does.
                conds.Add($"{p}{Column.Percent} >= {target.Percent}");
            }
            else
            {
                // Zero or any other negative setting still requires the colour to be present in at
                // least 1 unit.
                conds.Add($"{p}{Column.Percent} >= 1");
            }
            // ×== 割合の設定 --ここまで
            int querySqrLab = target.L * target.L + target.A * target.A + target.B * target.B;
            // Widens the squared-magnitude window by the ellipsoid's reach. With scale 1.5 the
            // radius term is sqrt(thresholdSq * 4.25). Any colour inside the ellipsoid has a
            // magnitude within term1 of the query's, so this BETWEEN never excludes a real match
            // and lets the SqrLab condition prune early.
            double term1 = Math.Sqrt(thresholdSq * (scale * scale + 2.0));
            double term2 = Math.Sqrt(querySqrLab);
            int minSq = (int)Math.Pow(Math.Max(0.0, term2 - term1), 2); // 値がマイナスにならないようにガード
            // Continuing the example with thresholdSq 1600 and a chromatic target: term2 is about
            // 54.77 and term1 = sqrt(6800) is about 82.46. minSq is therefore 0, and maxSq is
            // int(137.23²) + 1, which is about 18834.
            int maxSq = (int)Math.Pow(term2 + term1, 2) + 1;
            conds.Add($"{p}{Column.SqrLab} BETWEEN {minSq} AND {maxSq}");
            // These box conditions are cheap range tests that bound L, A and B before the exact
            // distance test. The L range uses the widened scaledDeltaAB, so it matches the
            // ellipsoid's L semi-axis.
            conds.Add($"{p}{Column.L} BETWEEN {target.L - scaledDeltaAB} AND {target.L + scaledDeltaAB}");
            conds.Add($"{p}{Column.A} BETWEEN {target.A - deltaAB} AND {target.A + deltaAB}");
            conds.Add($"{p}{Column.B} BETWEEN {target.B - deltaAB} AND {target.B + deltaAB}");
            if (isGray)
            {
                // 無彩色：L, A, B の3成分をすべて使い、半径 deltaAB の球内に入るか判定。
                long q = (long)thresholdSq;
                // Target values are wrapped in parentheses so that a negative component renders as
                // "-(-20)" and not as "--20".
                conds.Add(
                    $"({p}{Column.L}-({target.L}))*({p}{Column.L}-({target.L}))+" +
                    $"({p}{Column.A}-({target.A}))*({p}{Column.A}-({target.A}))+" +
                    $"({p}{Column.B}-({target.B}))*({p}{Column.B}-({target.B}))" +
                    $"<={q}");
            }
            else
            {
                // 有彩色：L を 4、A・B を 9 で重み付けした楕円体内に入るか判定（+1で丸め誤差によるエッジ除外を防ぐ）
                long k = (long)(thresholdSq * 9) + 1;
                // Scaling 4ΔL² + 9ΔA² + 9ΔB² ≤ 9·thresholdSq is the same as ΔL²/1.5² + ΔA² + ΔB² ≤
                // deltaAB², using integers only. With deltaAB 40, k is 14401, and a pure L offset
                // of 60 gives 4·3600 = 14400, which just passes.
                conds.Add(
                    $"({p}{Column.L}-({target.L}))*({p}{Column.L}-({target.L}))*4+" +
                    $"({p}{Column.A}-({target.A}))*({p}{Column.A}-({target.A}))*9+" +
                    $"({p}{Column.B}-({target.B}))*({p}{Column.B}-({target.B}))*9" +
                    $"<={k}");
            }
            // The order of the list matters: the chroma condition is at index 0, followed by
            // percentage, SqrLab, the L/A/B boxes and the distance test.
            return conds;
        }

        /// <summary>
        /// 検索の最外JOIN・カテゴリ絞込み・先頭色の WHERE 共通部分を返す
        /// </summary>
        private (StringBuilder sb, List<string> whereParts, List<string> firstColorConds) BuildFirstColorParts(
            FileColorInfo firstColor, int deltaAB, double thresholdSq,
            ColorSearcher.Parameters parameters, long[] filterById, long[] excludeIds, string alias)
        {
            // Category 0 means no category filter, and in that case the filedata join is left out
            // as well.
            bool applyCategory = parameters.Category != 0;
            var sb = new StringBuilder();
            // DISTINCT is needed because one file can have several colour rows that all satisfy
            // the conditions.
            sb.AppendLine($"SELECT DISTINCT {alias}.{Column.FileDataId}");
            sb.AppendLine($"FROM {Tables.imageColors} {alias}");

            if (applyCategory)
            {
                sb.AppendLine($"JOIN {Tables.filedata} ON {Tables.filedata}.{Column.ID} = {alias}.{Column.FileDataId}");
            }

            var whereParts = new List<string>();
            if (applyCategory)
            {
                whereParts.Add($"{Tables.filedata}.{Column.Category} = {(int)parameters.Category}");
            }
            if (filterById != null && filterById.Length > 0)
            {
                // The filter and exclusion IDs are written into the SQL as literal IN lists.
                whereParts.Add($"{alias}.{Column.FileDataId} IN ({string.Join(",", filterById)})");
            }
            if (excludeIds != null && excludeIds.Length > 0)
            {
                whereParts.Add($"{alias}.{Column.FileDataId} NOT IN ({string.Join(",", excludeIds)})");
            }
            // The first colour's conditions are returned separately, because AND search puts them
            // directly in WHERE while OR search puts them in the first OR group.
            var firstColorConds = BuildColorConditions(firstColor, deltaAB, thresholdSq, parameters, alias: alias);
            // The builder holds only SELECT, FROM and the optional JOIN; each caller appends its
            // own WHERE and LIMIT.
            return (sb, whereParts, firstColorConds);
        }

        /// <summary>
        /// AND検索: 全色について deltaAB 超球で一致するファイルのみ返す（EXISTS サブクエリ）
        ///   SELECT DISTINCT c1.FileDataId
        ///   FROM imageColors c1
        ///   WHERE (c1色の条件) AND [EXISTS(c2色の条件), EXISTS(c3色の条件), ...]
        /// </summary>
        private string BuildAndColorSql(
            List<FileColorInfo> palette, int deltaAB, double thresholdSq,
            ColorSearcher.Parameters parameters, long[] filterById, int sqlLimit, long[] excludeIds, int sqlOffset = 0)
        {
            // c1 is the outer row, and every EXISTS subquery correlates on c1.FileDataId.
            var (sb, whereParts, firstColorConds) = BuildFirstColorParts(
                palette[0], deltaAB, thresholdSq, parameters, filterById, excludeIds, alias: "c1");

            var allWhere = new List<string>(whereParts);
            allWhere.AddRange(firstColorConds);

            // Each further colour becomes an independent EXISTS on the same file's colour rows, so
            // a three-colour palette adds c2 and c3. One colour row can satisfy several target
            // colours, because nothing ties a subquery to a distinct row.
            for (int i = 1; i < palette.Count; i++)
            {
                string alias = $"c{i + 1}";
                var conds = BuildColorConditions(palette[i], deltaAB, thresholdSq, parameters, alias);
                allWhere.Add(
                    $"EXISTS (\n" +
                    $"      SELECT 1 FROM {Tables.imageColors} {alias}\n" +
                    $"      WHERE {alias}.{Column.FileDataId} = c1.{Column.FileDataId}\n" +
                    $"        AND " + string.Join("\n        AND ", conds) + "\n" +
                    $"    )");
            }
            sb.AppendLine("WHERE " + string.Join("\n  AND ", allWhere));
            if (sqlLimit > 0)
            {
                // This is the SQLite form "LIMIT offset, count": "LIMIT 20, 10" skips 20 rows and
                // returns 10. An offset is applied only when sqlLimit is above 0.
                sb.Append(sqlOffset > 0 ? $"LIMIT {sqlOffset}, {sqlLimit}" : $"LIMIT {sqlLimit}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// OR検索: 各色の条件を OR で結合し、いずれかの色に一致するファイルを返す。
        /// 全色の彩度区分が同じ場合は、その条件を OR の外に出す。
        /// </summary>
        private string BuildOrColorSql(
            List<FileColorInfo> palette, int deltaAB, double thresholdSq,
            ColorSearcher.Parameters parameters, long[] filterById, int sqlLimit, long[] excludeIds, int sqlOffset = 0)
        {
            // OR search scans one table instance, so every colour uses the same alias "c".
            var (sb, whereParts, firstColorConds) = BuildFirstColorParts(
                palette[0], deltaAB, thresholdSq, parameters, filterById, excludeIds, alias: "c");

            var allWhere = new List<string>(whereParts);

            // With a single colour its conditions are simply ANDed, with no OR group.
            if (palette.Count == 1)
            {
                allWhere.AddRange(firstColorConds);
            }
            else
            {
                var allColorConds = new List<List<string>>(palette.Count) { firstColorConds };
                for (int i = 1; i < palette.Count; i++)
                {
                    allColorConds.Add(BuildColorConditions(palette[i], deltaAB, thresholdSq, parameters, alias: "c"));
                }
                // Each first element is the chroma test with the same alias, so the strings match
                // only when every colour is grey or every colour is chromatic. In that case the
                // test is hoisted, for example as "c.IsChromatic = 1 AND ((…) OR (…))", and
                // skipped inside each group.
                bool allSameChroma = allColorConds.All(cc => cc[0] == firstColorConds[0]);
                if (allSameChroma)
                {
                    allWhere.Add(firstColorConds[0]);
                }
                var unionParts = allColorConds
                    .Select(cc => "(" + string.Join(" AND ", allSameChroma ? cc.Skip(1) : cc) + ")")
                    .ToList();
                // The OR groups are wrapped in one pair of parentheses so they bind as a single
                // term in the surrounding AND list.
                allWhere.Add("(\n    " + string.Join("\n    OR\n    ", unionParts) + "\n  )");
            }

            sb.AppendLine("WHERE " + string.Join("\n  AND ", allWhere));

            if (sqlLimit > 0)
            {
                sb.Append(sqlOffset > 0 ? $"LIMIT {sqlOffset}, {sqlLimit}" : $"LIMIT {sqlLimit}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 色検索SQLを実行してファイルIDを B-tree 走査順で返す（重複は除去）
        /// </summary>
        private HashSet<long> ExecuteColorQuery(string sql)
        {
            // Rows with a null FileDataId are skipped, and repeated IDs collapse into one entry.
            var ids = new HashSet<long>();
            using (var dt = DbConnector.GetTable(sql))
            {
                foreach (DataRow row in dt.Rows)
                {
                    long? fid = row.Field<long?>(Column.FileDataId);
                    if (fid.HasValue)
                    {
                        ids.Add(fid.Value);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// カラーラベル値によるファイル検索
        /// </summary>
        /// <param name="colorLabelArgbValues">ARGB値のリスト</param>
        /// <returns>ファイルIDのリスト</returns>
        public List<long> GetFilesByColorLabels(IEnumerable<int> colorLabelArgbValues)
        {
            // Duplicate labels are removed first; null or empty input returns an empty list
            // without a query.
            var labels = colorLabelArgbValues?.Distinct().ToList();
            if (labels == null || labels.Count == 0) { return new List<long>(); }

            // ARGB values are written as signed ints, so colours whose alpha byte is 0x80 or
            // higher appear as negative literals.
            string labelList = string.Join(",", labels);
            string sql =
                $"SELECT {Column.ID} FROM {Tables.filedata} WHERE {Column.ColorLabel} IN ({labelList})";

            var result = new List<long>();
            using (var dt = DbConnector.GetTable(sql))
            {
                foreach (DataRow row in dt.Rows)
                {
                    long? id = row.Field<long?>(Column.ID);
                    if (id.HasValue)
                        result.Add(id.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// ファイル分類データ (AI) による画像検索
        /// </summary>
        /// <param name="group">分類(AI)・スタイルの条件</param>
        /// <returns>ファイルIDのリスト</returns>
        public List<long> GetFilesByAiCategories(Prinotix.Manager.AiCategoryGroup group, int sqlLimit = 0, long[] excludeIds = null, int sqlOffset = 0)
        {
            // An invalid group returns an empty list without touching the database.
            if (!group.IsValid) { return new List<long>(); }

            string catSql = jc(group.AiCategories, "f1");
            // With styles, the file table is joined to itself on FileDataId, so the category row
            // (f1) and the style row (f3) must both belong to the same file.
            string joinSql = group.HasStyles
                ? $"\n                INNER JOIN {Tables.file} f3 ON f1.{Column.FileDataId} = f3.{Column.FileDataId}"
                : "";
            // Styles are also rows with IsExcluded 0, matched through a second self-join on the same
            // file.
            string styleSql = group.HasStyles
                ? $"\n                AND f3.{Column.IsExcluded} = 0 AND ({jc(group.AiStyles, "f3")})"
                : "";
            // Exclusion is tested against f1's ID, which is the value that gets selected.
            string excludeSql = excludeIds != null && excludeIds.Length > 0
                ? $"\n                AND f1.{Column.FileDataId} NOT IN ({string.Join(",", excludeIds)})"
                : "";
            string limitSql = sqlLimit > 0
                ? (sqlOffset > 0 ? $"\nLIMIT {sqlOffset}, {sqlLimit}" : $"\nLIMIT {sqlLimit}")
                : string.Empty;

            // DISTINCT collapses files that match through several category or style rows.
            string sql = "\r\n" +
                $"                SELECT DISTINCT f1.{Column.FileDataId} FROM {Tables.file} f1{joinSql}\r\n" +
                $"                WHERE  f1.{Column.IsExcluded} = 0 AND ({catSql}){styleSql}{excludeSql}{limitSql}";

            var result = new List<long>();
            using (var dt = DbConnector.GetTable(sql))
            {
                foreach (DataRow row in dt.Rows)
                {
                    long? fid = row.Field<long?>(Column.FileDataId);
                    if (fid.HasValue)
                        result.Add(fid.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// 埋め込みミラー SQLite のパス
        /// </summary>
        public string EmbeddingMirrorPath { get; set; }

        /// <summary>
        /// SQLite ミラーから指定IDの埋め込みを取得します（存在するIDのみ反映）
        /// </summary>
        /// <param name="sqlitePath">ミラー SQLite のパス</param>
        /// <param name="ids">取得対象のファイルID一覧</param>
        /// <returns>ファイルIDと埋め込みの対応表</returns>
        public Dictionary<long, byte[]> ReadEmbeddingsFromMirror(string sqlitePath, IReadOnlyCollection<long> ids)
        {
            // The map is sized for all requested IDs. It comes back empty when the path is blank
            // or missing, or when ids is null or empty.
            var map = new Dictionary<long, byte[]>(ids?.Count ?? 0);
            if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath) || ids == null || ids.Count == 0) { return map; }
            // The mirror is opened read-only, so reads cannot change a file that another rebuild
            // may be replacing.
            using (var conn = new SQLiteConnection($"Data Source={sqlitePath};Read Only=True;"))
            {
                conn.Open();
                var idList = new List<long>(ids);
                // IDs are queried in chunks of filesSplitSize to keep each IN list bounded. For
                // example, 2500 IDs with a chunk size of 1000 run as 1000, 1000 and 500.
                for (int offset = 0; offset < idList.Count; offset += filesSplitSize)
                {
                    var chunk = idList.GetRange(offset, Math.Min(filesSplitSize, idList.Count - offset));
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding} " +
                            $"WHERE {Column.FileDataId} IN ({string.Join(",", chunk)})";
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Null embeddings are skipped, and IDs not in the mirror are
                                // simply absent from the map.
                                if (!rdr.IsDBNull(1))
                                {
                                    map[rdr.GetInt64(0)] = (byte[])rdr.GetValue(1);
                                }
                            }
                        }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// このアプリケーション配下の拡張モジュールのパスを返します（存在しない場合は null）
        /// </summary>
        public static string ResolveVecExtensionPath()
        {
            // The extension file is looked up next to the application's base directory; null means
            // it is not there.
            string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, VecExtensionFileName);
            if (!File.Exists(p))
                return null;
            return p;
        }

        /// <summary>
        /// ソースDBの埋め込みを、ミラー用SQLiteへ完全に再構築します。
        /// </summary>
        /// <param name="copied">実際にコピーされた件数</param>
        public bool RebuildEmbeddingMirror(string sqlitePath, out long copied, bool warmVectorCache = true)
        {
            // copied stays 0 on every path that returns false.
            copied = 0;
            if (string.IsNullOrWhiteSpace(sqlitePath) || DbConnector == null) { return false; }

            // The timestamp is taken before waiting for the mutex. A mirror whose recorded start
            // is at or after it was therefore begun after this request.
            long rebuildStartedUtcTicks = DateTime.UtcNow.Ticks;
            using (var mutex = CreateMirrorMutex(sqlitePath))
            {
                // If the wait times out, nothing is rebuilt and the method returns false.
                if (!TryAcquireMirrorMutex(mutex, MirrorRebuildWaitTimeout, sqlitePath))
                {
                    Logging.Instance.Warn(
                        $"RebuildEmbeddingMirror: timed out after {MirrorRebuildWaitTimeout.TotalMinutes:F0} min waiting for concurrent rebuild of '{sqlitePath}'");
                    return false;
                }
                try
                {
                    // Re-check after acquiring the lock.
                    string sourceIdentity = GetDatabaseIdentity(this);
                    // The rebuild is skipped only when all of these hold: the mirror's metadata
                    // can be read, its start is not older than this request, the source identity
                    // is known and matches exactly, and there is either no readable rebuild marker
                    // or a marker older than the mirror's start.
                    if (TryReadMirrorMeta(sqlitePath, out long mirrorStartedUtcTicks, out string mirrorRebuildId, out string mirrorSourceIdentity)
                        && mirrorStartedUtcTicks >= rebuildStartedUtcTicks
                        && sourceIdentity != null
                        && StringComparer.Ordinal.Equals(mirrorSourceIdentity, sourceIdentity)
                        && (!TryReadRebuildMarker(sqlitePath, out long markerStarted, out string markerRebuildId)
                            || markerStarted < mirrorStartedUtcTicks))
                    {
                        copied = CountMirrorRows(sqlitePath);
                        Logging.Instance.Info(
                            $"RebuildEmbeddingMirror: skipped — '{sqlitePath}' was already rebuilt by a request started after this one ({copied} rows)");
                        // Cache warming on a skip runs only for mirrors built by another process,
                        // because RebuildEmbeddingMirrorCore already warms the cache after its own
                        // builds.
                        if (warmVectorCache && !IsMirrorRebuiltByThisProcess(mirrorRebuildId))
                        {
                            EnsureBinaryCacheInBackground(sqlitePath);
                        }
                        return true;
                    }

                    return RebuildEmbeddingMirrorCore(sqlitePath, out copied, warmVectorCache);
                }
                finally
                {
                    // The mutex is released in finally, so an exception during the check cannot
                    // leave other rebuilds waiting until the timeout.
                    mutex.ReleaseMutex();
                }
            }
        }

        private bool RebuildEmbeddingMirrorCore(string sqlitePath, out long copied, bool warmVectorCache)
        {
            copied = 0;
            // The target directory is created if needed, because SQLite cannot create the
            // temporary file in a missing folder.
            string dir = Path.GetDirectoryName(Path.GetFullPath(sqlitePath));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Sweep crash-orphaned temporary builds before starting a new one.
            CleanupOrphanedBuildingFiles(sqlitePath);

            // This build's own start time and ID are written into mirror_meta and later used to
            // clear older markers.
            long rebuildStartedUtcTicks = DateTime.UtcNow.Ticks;
            string rebuildId = Guid.NewGuid().ToString("N");
            string sourceIdentity = GetDatabaseIdentity(this);
            // Build to a uniquely-named -building-{guid} file so that concurrent rebuilds
            // never share, or delete, each other's temporary file.
            string tempDest = sqlitePath + ".building-" + rebuildId + ".db";
            // Any leftover files under this exact temporary name are deleted before the build
            // starts.
            DeleteSqliteFileSet(tempDest);
            try
            {
                // Counted before copying and compared after copying; a negative value is treated
                // below as an unknown count.
                long sourceCount = CountSourceEmbeddings();
                long copiedRows = 0;
                using (var targetConn = new SQLiteConnection($"Data Source={tempDest};"))
                {
                    targetConn.Open();
                    // WAL and synchronous=OFF speed up the bulk insert. The temporary file is
                    // deleted on failure, and the TRUNCATE checkpoint at the end folds the WAL
                    // back into the main file before the swap.
                    Exec(targetConn, "PRAGMA journal_mode=WAL;");
                    Exec(targetConn, "PRAGMA synchronous=OFF;");
                    Exec(targetConn, $"CREATE TABLE IF NOT EXISTS {Tables.filedata_embedding} " +
                        $"({Column.FileDataId} INTEGER PRIMARY KEY, {Column.Embedding} BLOB);");
                    Exec(targetConn, "CREATE TABLE IF NOT EXISTS mirror_meta (key TEXT PRIMARY KEY, value TEXT);");
                    // These metadata rows are what TryReadMirrorMeta later reads for the skip
                    // decision. A null source identity is stored as NULL.
                    using (var metaCmd = targetConn.CreateCommand())
                    {
                        metaCmd.CommandText = "INSERT OR REPLACE INTO mirror_meta (key, value) VALUES " +
                            "('rebuild_started_utc', @started), ('rebuild_id', @rebuildId), ('source_identity', @source);";
                        var metaStarted = metaCmd.CreateParameter();
                        metaStarted.ParameterName = "@started";
                        metaStarted.Value = rebuildStartedUtcTicks.ToString(CultureInfo.InvariantCulture);
                        metaCmd.Parameters.Add(metaStarted);
                        var metaRebuildId = metaCmd.CreateParameter();
                        metaRebuildId.ParameterName = "@rebuildId";
                        metaRebuildId.Value = rebuildId;
                        metaCmd.Parameters.Add(metaRebuildId);
                        var metaSource = metaCmd.CreateParameter();
                        metaSource.ParameterName = "@source";
                        metaSource.Value = (object)sourceIdentity ?? DBNull.Value;
                        metaCmd.Parameters.Add(metaSource);
                        metaCmd.ExecuteNonQuery();
                    }

                    // All inserts run in one transaction with one prepared statement, and only the
                    // two parameter values change for each row.
                    using (var tx = targetConn.BeginTransaction())
                    {
                        using (var cmd = targetConn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText = $"INSERT INTO {Tables.filedata_embedding} " +
                                $"({Column.FileDataId}, {Column.Embedding}) VALUES (@id, @emb);";
                            var pId = cmd.CreateParameter();
                            pId.ParameterName = "@id";
                            cmd.Parameters.Add(pId);
                            var pEmb = cmd.CreateParameter();
                            pEmb.ParameterName = "@emb";
                            cmd.Parameters.Add(pEmb);
                            cmd.Prepare();

                            string fetchSql = $"SELECT {Column.FileDataId}, {Column.Embedding} FROM {Tables.filedata_embedding}";
                            bool readerOpened = false;
                            Exception readError = null;
                            // Source rows are streamed through the callback and inserted one by
                            // one; rows with a null ID or a null embedding are not copied.
                            DbConnector.ExecuteReader(fetchSql, null, dr =>
                            {
                                readerOpened = true;
                                try
                                {
                                    while (dr.Read())
                                    {
                                        if (!dr.IsDBNull(0) && !dr.IsDBNull(1))
                                        {
                                            pId.Value = dr.GetInt64(0);
                                            pEmb.Value = (byte[])dr.GetValue(1);
                                            cmd.ExecuteNonQuery();
                                            copiedRows++;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is stored before it is rethrown, so the check
                                    // after the call can report it together with the number of
                                    // rows already copied.
                                    readError = ex;
                                    throw;
                                }
                            });

                            // connection was open but the reader body never ran, or the read aborted mid-way
                            if (readError != null)
                            {
                                throw new InvalidOperationException(
                                    $"Reading {Tables.filedata_embedding} from source failed after {copiedRows} rows", readError);
                            }
                            // When the callback never ran, the source query did not execute, and
                            // DbConnector.LastError is attached as the cause.
                            if (!readerOpened)
                            {
                                throw new InvalidOperationException(
                                    $"Source query for {Tables.filedata_embedding} did not run", DbConnector.LastError);
                            }
                        }
                        // The commit is reached only after the whole source has been read without
                        // error.
                        tx.Commit();
                    }

                    // The vector index is built from the committed rows. Statistics are refreshed
                    // after that, and the WAL is truncated last.
                    RebuildVecIndex(targetConn);
                    Exec(targetConn, "PRAGMA analysis_limit=1000; ANALYZE; PRAGMA optimize;");
                    Exec(targetConn, "PRAGMA wal_checkpoint(TRUNCATE);");
                }

                // The source is counted again because rows can be added or removed while the copy
                // runs.
                long destCountAfter = CountSourceEmbeddings();
                // The reference is the smaller of the two counts, or whichever count is known. It
                // is 0 or negative when neither count is known, which disables the check below.
                long reference = sourceCount < 0 ? destCountAfter :
                                 destCountAfter < 0 ? sourceCount :
                                 Math.Min(sourceCount, destCountAfter);
                // The tolerance is the larger of 100 rows and 1% of the reference. With a
                // reference of 50,000 the tolerance is 500, so 49,400 copied rows fail and 49,600
                // pass. With a reference of 5,000 the tolerance is 100.
                if (reference > 0 && copiedRows + Math.Max(100, reference / 100) < reference)
                {
                    throw new InvalidOperationException(
                        $"Incomplete copy of {Tables.filedata_embedding}: {copiedRows} rows, source had {sourceCount} before / {destCountAfter} after");
                }

                // The swap happens only after the target connection has been disposed, so the
                // temporary file is closed when it is moved into place.
                ReplaceMirrorFile(tempDest, sqlitePath);
                // Clear rebuild-started markers older than this rebuild: its data is now the live mirror.
                ClearRebuildMarkersOlderThan(sqlitePath, rebuildStartedUtcTicks);
                // Recording the build ID lets a later skip in this process see that the cache was
                // already warmed.
                lock (_mirrorRebuildIdsLock)
                {
                    _mirrorRebuildIdsThisProcess.Add(rebuildId);
                }
                copied = copiedRows;
                Logging.Instance.Info($"RebuildEmbeddingMirror: {copied} embeddings → {sqlitePath}");

                if (warmVectorCache)
                {
                    EnsureBinaryCacheInBackground(sqlitePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged, the temporary build is deleted, and the method returns
                // false with copied still 0.
                Logging.Instance.Error(ex, "RebuildEmbeddingMirror failed: " + sqlitePath, null);
                DeleteSqliteFileSet(tempDest);
                return false;
            }
        }
    }
}
