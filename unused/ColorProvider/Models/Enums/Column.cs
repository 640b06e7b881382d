/*
 * Zero-based column positions; the first six follow the DTO's property order, then four more
 * columns.
 */
namespace ColorProvider.Models.Enums
{
    internal enum Column
    { 
        DbIndex = 0,
        AreFilesInSubDirs = 1,
        ColorIndex = 2,
        IsOverrideColor = 3,
        TreeType = 4,
        Path = 5,
        Data = 6,
        DataName = 7,
        Updated = 8,
        ID = 9
    }
}
