using System;
using Prinotix.Classes.Extensions;

namespace VelroRen.Core.Types;

/// <summary>
/// Flags that can be combined; Empty means no category.
/// </summary>
[Flags]
public enum DbCategory
{
    Empty = 0x0,

    Models = 0x2,

    Materials = 0x4,

    Textures = 0x8,

    IES = 0x10,

    // Kinds of file that the code names and the flags above do not hold.
    Image = 0x100,
    StoryImages = 0x200,
    StoryAudio = 0x400,
    StoryMovies = 0x800,
    Multimedia = 0x1000,

    // The AI indexer's style categories (its 3D assets are the models).
    Styles = 0x2000
}

public enum CacheState
{
    Default = 0,
    Processed = 1,
    Completed = 2,
}

/// <summary>
/// Values are explicit because FavoritesType and AIFavoritesType copy them and DbItemType mirrors
/// them; 10 is unused.
/// </summary>
public enum DirectoryType
{
    Default = 0,
    Directory = 1,
    Catalog = 2,
    Favorites = 3,
    MaterialLibrary = 4,
    Recent = 5,
    DemoCatalog = 6,
    AiFavorites = 7,
    AiMaterialFavorites = 8,
    AiKeyWord = 9,
    AiStyles = 11,
    SmartCategory = 12,
    BundlePack = 13,
    CategoriesSeparator = 14,
    Adobe = 15,
    ExternalSource = 16,
    SaveAllowed = 17,
    Version = 18,
    RemoveFonts = 19,
}

public enum Classification
{
    Unclassified,
    OnlyCategory,
    OnlyColor,
    CategoryAndColor,
    Empty,

    // The AI indexer's states: analysed with nothing to keep, and a model without a preview.
    Complete,
    ModelWithoutPreview
}

public enum EntityState
{
    Added,
    Deleted,
    Updated
}

/// <summary>
/// Subset of DirectoryType sharing its numeric values, so the two cast back and forth.
/// </summary>
public enum FavoritesType
{
    Recent = DirectoryType.Recent,
    Favorites = DirectoryType.Favorites,
    AiFavorites = DirectoryType.AiFavorites,
    SmartCategory = DirectoryType.SmartCategory
}

public enum AIFavoritesType
{
    AiFavorites = DirectoryType.AiFavorites,
    AiMaterialFavorites = DirectoryType.AiMaterialFavorites,
    AiStyles = DirectoryType.AiStyles
}

/// <summary>
/// Foreign key actions; underscores stand for the spaces in names such as SET NULL.
/// </summary>
public enum DeleteUpdateAction
{
    NO_ACTION,
    RESTRICT,
    SET_NULL,
    SET_DEFAULT,
    CASCADE
}
