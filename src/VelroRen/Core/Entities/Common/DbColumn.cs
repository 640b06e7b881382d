/*
 * Describes one table column for schema generation: its name, its data type, flags for primary
 * key, auto-increment, not-null, unique, case-insensitive and full-text, a default value and raw
 * virtual-column text. The MySQL and SQLite table builders read these properties to write column
 * definitions. The constructors enforce one rule: asking for auto-increment always makes the
 * column a BigInt primary key. Equality compares column names only and ignores case.
 */
using VelroRen.Core.Types;
using System;
using System.Globalization;

namespace VelroRen.Core.Entities.Common;

public class DbColumn : IEquatable<DbColumn> {
    #region Constructors

    public DbColumn() { }

    /// <summary>
    /// Gives a non-key, non-incrementing LongVarChar column.
    /// </summary>
    public DbColumn(string colName) {
        ColumnName = colName;
        IsPrimaryKey = false;
        ColDataType = ColumnType.LongVarChar;
        AutoIncrement = false;
    }

    public DbColumn(Column colName, ColumnType colDataType) {
        ColumnName = colName.ToString();
        ColDataType = colDataType;
        IsPrimaryKey = false;
        AutoIncrement = false;
    }

    /// <summary>
    /// When autoIncrement is true the column becomes a BigInt auto-increment primary key; when
    /// false it is a plain LongVarChar column.
    /// </summary>
    public DbColumn(string colName, bool autoIncrement) {
        ColumnName = colName;
        if (autoIncrement) {
            IsPrimaryKey = true;
            ColDataType = ColumnType.BigInt;
            AutoIncrement = true;
        }
        else {
            IsPrimaryKey = false;
            ColDataType = ColumnType.LongVarChar;
            AutoIncrement = false;
        }
    }

    /// <summary>
    /// If autoIncrement is set, colDataType, primaryKey, notNull and defaultValue are ignored, and
    /// DefaultValue stays null. Unique, nocase, fulltext and virtualColumn are applied in both
    /// cases.
    /// </summary>
    public DbColumn(string colName, ColumnType colDataType, bool primaryKey = false, bool autoIncrement = false,
        bool notNull = false, string defaultValue = "", bool nocase = false, bool unique = false,
        bool fulltext = false, string virtualColumn = "") {
        ColumnName = colName;

        if (autoIncrement) {
            IsPrimaryKey = true;
            ColDataType = ColumnType.BigInt;
            AutoIncrement = true;
        }
        else {
            ColDataType = colDataType;
            IsPrimaryKey = primaryKey;
            AutoIncrement = false;
            NotNull = notNull;
            DefaultValue = defaultValue;
        }

        Unique = unique;
        Nocase = nocase;
        FullText = fulltext;
        VirtualColumn = virtualColumn;
    }

    /// <summary>
    /// Uses the enum member's name as the column name, then delegates to the string overload.
    /// </summary>
    public DbColumn(Enum colName, ColumnType colDataType, bool primaryKey = false, bool autoIncrement = false,
        bool notNull = false, string defaultValue = "", bool nocase = false, bool unique = false,
        bool fulltext = false, string virtualColumn = "") :
        this(colName.ToString(), colDataType, primaryKey, autoIncrement, notNull, defaultValue, nocase, unique, fulltext,
            virtualColumn) { }

    #endregion

    #region Properties

    public string ColumnName { get; set; }
    public bool IsPrimaryKey { get; set; }
    public ColumnType ColDataType { get; set; }
    public bool AutoIncrement { get; set; }
    public bool NotNull { get; set; }

    private string _defaultValue;
    public string DefaultValue {
        get => _defaultValue;
        // Normalises the input into SQL literal text, checking these cases in order. Whitespace or
        // empty input becomes null. "null" in any case becomes NULL, but only if it has no
        // surrounding spaces. Text already in single quotes is kept after trimming.
        // Invariant-culture numbers such as " 3.5 " become "3.5". Text ending in "()" is kept as a
        // call. Anything else is quoted with its quotes doubled, so it's becomes 'it''s'.
        set {
            _defaultValue = value;
            if (string.IsNullOrWhiteSpace(value)) {
                _defaultValue = null;
                return;
            }

            if (value.Equals("NULL", StringComparison.OrdinalIgnoreCase)) {
                _defaultValue = "NULL";
                return;
            }

            var trimmedValue = value.Trim();
            if (trimmedValue.StartsWith("'") && trimmedValue.EndsWith("'")) {
                _defaultValue = trimmedValue;
                return;
            }

            if (double.TryParse(trimmedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out _)) {
                _defaultValue = trimmedValue;
                return;
            }

            if (trimmedValue.EndsWith("()")) {
                // CURRENT_TIMESTAMP(), CURRENT_DATE(), UUID() ...
                _defaultValue = trimmedValue;
                return;
            }

            _defaultValue = "'" + trimmedValue.Replace("'", "''") + "'";
            if (_defaultValue == "''") {
                _defaultValue = string.Empty;
            }
        }
    }

    public bool Unique { get; set; }
    public bool FullText { get; set; }
    /// <summary>
    /// Has no setter, so it can only be given through the long constructors. The table builders
    /// append this text verbatim after the column type.
    /// </summary>
    public string VirtualColumn { get; }
    public bool Nocase { get; set; }

    #endregion

    /// <summary>
    /// Only the column name is compared, ignoring case, so "Id" equals "ID" whatever the type or
    /// flags; a null argument gives false.
    /// </summary>
    public bool Equals(DbColumn other) {
        if (other == null) {
            return false;
        }

        return ColumnName.Equals(other.ColumnName, StringComparison.OrdinalIgnoreCase);
    }
}
