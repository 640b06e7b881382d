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

    // Other names the code gives these types: the server database is MySQL/MariaDB.
    None = Unknown,
    UNK = Unknown,
    Undefined = Unknown,
    Sqlite = SQLite,
    SQLite3 = SQLite,
    MySql = MySQL,
    Server = MySQL,
    SQLServer = MySQL,
    SqlTeamwork = MySQL,
    Team = MySQL,
    PostgreSQL = MySQL,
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
    None = File,
    Image = 13,
    CameraRaw = 14,
    Item360 = 15,
    Video = 16,
    Zip = 17,
    // The preferences' names: textures and assets are file data, categories the catalogue.
    Texture = File,
    Asset = File,
    Category = Catalog,

    // The AI indexer's names for its category trees: objects, materials and styles.
    Models = AiFavorites,
    Materials = AiMaterialFavorites,
    Styles = AiStyles,
    AiCategory = AiFavorites,
    AiStyle = AiStyles,
    RootClassifier = AiFavorites
}
