/*
 * Builds one item's view from a database row. The constructor sets defaults, stops early when the
 * row or its parent file ID is missing, then copies rating, label, comment, thumbnail path and
 * gallery count, and reads the optional version, renderer, modification and color columns only
 * when the table has them. Packed category text is parsed by FillCategories and packed color text
 * by ParseColorsData, both writing through private setters during construction. HasCategories is
 * computed last, from the parsed categories.
 */
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prinotix.DataBase
{
    public struct ItemData
    {
        public ItemData(DataRow dataRow, string itemName = "")
        {
            // Every property is assigned before the early returns, so a null, empty or parentless
            // row yields an item with Id -1, the given name and empty arrays.
            Id = -1;
            Name = itemName;
            HasCategories = false;
            Thumbnail = string.Empty;
            UserComment = string.Empty;
            CategoriesData = [];
            Rating = 0;
            NumGalleryFiles = 0;
            ColorLabel = 0;
            ColorsData = [];
            FileVersion = 0;
            FileRenderer = null;
            FileModified = 0;

            if (dataRow is null || dataRow.ItemArray.Length == 0)
                return;

            long? id = dataRow.Field<long?>("Parent_FileID");
            if (id == null)
                return;

            Id = id.Value;

            var categories = dataRow.Field<string>($"{Column.Category}Data");
            FillCategories(categories);

            var rating = dataRow.Field<long?>(Column.Rating);
            if (rating != null)
                Rating = rating.Value;

            var colorLabel = dataRow.Field<object>(Column.ColorLabel);
            // Convert.ToInt32 accepts the boxed value whatever its numeric column type, and turns
            // a null (a DB null read as object) into 0.
            ColorLabel = Convert.ToInt32(colorLabel);

            UserComment = dataRow.Field<string>(Column.UserComment);

            Thumbnail = dataRow.Field<string>(Column.Path);

            long? numGallery = dataRow.Field<long?>("NumGallery");
            if (numGallery != null)
                NumGalleryFiles = (int)numGallery.Value;

            // Colors_data for faster color search
            if (dataRow.Table.Columns.Contains("ColorsData"))
            {
                string raw = dataRow.Field<string>("ColorsData");
                ColorsData = ParseColorsData(raw);
            }

            // Optional columns; skipped if absent on the row.
            if (dataRow.Table.Columns.Contains("FileVersion"))
            {
                var fileVersion = dataRow.FieldConvert<long>(Column.FileVersion);
                if (fileVersion != null)
                    FileVersion = (int)fileVersion.Value;
            }
            if (dataRow.Table.Columns.Contains("FileRenderer"))
                FileRenderer = dataRow.Field<string>(Column.FileRenderer);
            if (dataRow.Table.Columns.Contains("FileModified"))
            {
                var fileModified = dataRow.FieldConvert<long>(Column.FileModified);
                if (fileModified != null)
                    FileModified = fileModified.Value;
            }

            if (CategoriesData.Length != 0)
            {
                // Only Favorites and AiFavorites entries count, so an item that has only other
                // category types keeps HasCategories false.
                HasCategories = CategoriesData.Any(cat => mainCatTypes.Contains(cat.Type));
            }
        }

        /// <summary>
        /// Matches one packed category entry "id$name$type" with optional "$fullPath", "$score" and
        /// "$keyword" tails, each allowed only after the one before; the name cannot contain '$',
        /// while the keyword may.
        /// </summary>
        private static readonly Regex lineSplitter = new(@"^(\d+)\$([^\$]+)\$(\d+)(?:\$([^\$]*)(?:\$(\d*)(?:\$(.*))?)?)?$", RegexOptions.Compiled);
        private static readonly DirectoryType[] mainCatTypes = [DirectoryType.Favorites, DirectoryType.AiFavorites];

        public int ColorLabel { get; set; }
        public (int H, int S, int V, int Percent, int ExternalId)[] ColorsData { get; private set; }
        public string Name { get; set; }
        public long Rating { get; private set; }
        public long Id { get; private set; }
        public string Thumbnail { get; private set; }
        public string UserComment { get; private set; }
        public int NumGalleryFiles { get; private set; }
        public bool HasCategories { get; private set; }
        public CategoriesData[] CategoriesData { get; private set; }
        public int FileVersion { get; private set; }
        public string FileRenderer { get; private set; }
        public long FileModified { get; private set; }

        /// <summary>Parse the "ExternalId|H|S|V|Percent,ExternalId|H|S|V|Percent,..." string into tuples.</summary>
        private static (int H, int S, int V, int Percent, int ExternalId)[] ParseColorsData(string raw)
        {
            // Entries with fewer than five fields, or with any non-integer among the first five,
            // are dropped silently, and extra fields are ignored; for example "7|10|20|30|150"
            // becomes (H 10, S 20, V 30, Percent 150, ExternalId 7).
            if (string.IsNullOrWhiteSpace(raw)) return [];
            var list = new System.Collections.Generic.List<(int H, int S, int V, int Percent, int ExternalId)>();
            foreach (var entry in raw.Split(','))
            {
                var parts = entry.Split('|');
                if (parts.Length < 5) continue;
                if (int.TryParse(parts[0], out int ext) &&
                    int.TryParse(parts[1], out int h) &&
                    int.TryParse(parts[2], out int s) &&
                    int.TryParse(parts[3], out int l) &&
                    int.TryParse(parts[4], out int p))
                    list.Add((h, s, l, p, ext));
            }
            return [.. list];
        }

        private void FillCategories(string categories)
        {
            if (string.IsNullOrWhiteSpace(categories))
                return;

            // Splits only at commas followed by digits and '$', so a comma inside a name or
            // keyword stays in its entry: "12$Shoes$3,15$Tops, Tees$4" gives "12$Shoes$3" and
            // "15$Tops, Tees$4".
            var lines = Regex.Split(categories, @",(?=\d+\$)");
            var list = new System.Collections.Generic.List<CategoriesData>();

            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var match = lineSplitter.Match(line);
                // The type number is cast directly to DirectoryType; an entry that fails the
                // pattern, or whose id or type does not fit a long, is logged and skipped without
                // stopping the rest.
                if (match.Success && long.TryParse(match.Groups[1].Value, out long id) && long.TryParse(match.Groups[3].Value, out long type))
                {
                    // optional groups: fullPath(4), score(5), keyword(6)
                    string fullPath = match.Groups[4].Success && match.Groups[4].Length > 0 ? match.Groups[4].Value : null;
                    // A missing, empty or unparsable score defaults to 0.
                    long score = match.Groups[5].Success && match.Groups[5].Length > 0 && long.TryParse(match.Groups[5].Value, out long parsedScore) ? parsedScore : 0;
                    string keyword = match.Groups[6].Success && match.Groups[6].Length > 0 ? match.Groups[6].Value : string.Empty;
                    list.Add(new CategoriesData(id, match.Groups[2].Value, (DirectoryType)type, fullPath, keyword, score));
                }
                else
                    Proxy.Logging.Instance.Error($"{Proxy.Logging.GetCurrentMethod()}: Fill ItemData {line}");
            }

            // Not reached when the text is blank, so CategoriesData then keeps the empty array
            // from the constructor.
            CategoriesData = [.. list];
        }

        private static int SafeOrdinal(IDataRecord reader, string columnName)
        {
            // IDataRecord.GetOrdinal throws IndexOutOfRangeException for an unknown column name;
            // this turns that case into -1.
            try { return reader.GetOrdinal(columnName); }
            catch (IndexOutOfRangeException) { return -1; }
        }
    }
}
