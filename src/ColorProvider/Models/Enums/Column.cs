/*
 * Names the database columns. Each member's DefaultValue attribute holds the Tables flags for the
 * table or tables that have that column. The member name, spelled exactly as written here, is the
 * text the connector puts into SQL statements and into "@" parameter names, so renaming a member
 * renames the column.
 */
using Prinotix.Manager.ColorProvider.Models.Enums;
using System.ComponentModel;


namespace ColorProvider.Models.Enums;

public enum Column
{
    // COLOR TABLE
    [DefaultValue(Tables.NodeColorData)]
    DbIndex,

    [DefaultValue(Tables.NodeColorData)]
    AreFilesInSubDirs,

    [DefaultValue(Tables.NodeColorData)]
    ColorIndex,

    [DefaultValue(Tables.NodeColorData)]
    IsOverrideColor,

    [DefaultValue(Tables.NodeColorData)]
    TreeType,

    [DefaultValue(Tables.NodeColorData)]
    Path,

    // OPITONS TABLE
    [DefaultValue(Tables.Options)]
    Data,

    [DefaultValue(Tables.Options)]
    DataName,

    [DefaultValue(Tables.Options)]
    Updated,




    // ICON TABLE
    //Databases must have ID field that is autoincrement @pk
    [DefaultValue(Tables.NodeIconData |
                  Tables.NodeIconFonts |
                  Tables.Options)]
    ID,

    /// <summary>
    /// ImageKey belongs to NodeColorData, which matches the column list GetCreatingQuery builds for
    /// that table.
    /// </summary>
    [DefaultValue(Tables.NodeColorData)]
    ImageKey,

    /// <summary>
    /// Name is shared by both icon tables, so its attribute ORs their two flags.
    /// </summary>
    [DefaultValue(Tables.NodeIconFonts |
                  Tables.NodeIconData)]
    Name,

    [DefaultValue(Tables.NodeIconData)]
    data_char,

    [DefaultValue(Tables.NodeIconData)]
    data_svg,

    [DefaultValue(Tables.NodeIconData)]
    data_svg_hash,

    [DefaultValue(Tables.NodeIconData)]
    font_id,

    [DefaultValue(Tables.NodeIconData)]
    embedding,

    [DefaultValue(Tables.NodeIconFonts)]
    source,

    [DefaultValue(Tables.NodeIconFonts)]
    font_data,

    [DefaultValue(Tables.NodeIconFonts)]
    font_data_hash
}
