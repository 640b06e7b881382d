namespace VelroRen.Core.Types;

/// <summary>
/// The category_id values of the legacy node table that Updater converts: the rows of its category
/// table, numbered from 1.
/// </summary>
public enum OldDbCategory
{
    Nodes = 1,
    Materials = 2,
    Textures = 3,
    Ibl = 4
}
