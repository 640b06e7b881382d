using System.IO;
using Prinotix.Manager.Localization;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;

namespace Prinotix.DataBase;

public enum SQLType
{
    Unknown,
    SQLite,
    MySQL,
    // The preferences' import of a Connecter database file, beside the two kinds it can copy between.
    Advanced,
}

/// <summary>
/// Values 7 to 12 match the equal DirectoryType values; 10 is unused.
/// </summary>
public enum DbItemType
{
    File,
    Directory,
    Catalog,
    Favorites,
    Material,
    MaterialLibrary,
    AiFavorites = 7,
    AiMaterialFavorites = 8,
    AiKeyWord = 9,
    AiStyles = 11,
    SmartCategory = 12,

    // Kinds of file data that the code names besides the tree items above.
    Image = 13,
    CameraRaw = 14,
    Item360 = 15,
    Video = 16,
    Zip = 17
}
