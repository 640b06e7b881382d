using System;
using System.ComponentModel;
using Prinotix.Classes.Extensions;

namespace VelroRen.Core.Types;

/// <summary>
/// Bit flags for choosing table sets; bit 0x1 is unused, so values start at 0x2.
/// </summary>
[Flags]
public enum Tables
{
    None = 0x0,

    directory = 0x2,

    directorydata = 0x4,

    filedata = 0x8,

    file = 0x10,

    material = 0x20,

    materialdata = 0x40,

    /// <summary>
    /// Do not remove
    /// It is ALL MatRenderImage
    /// For material - material.renderImage as materialdata.matrenderdataid
    /// For bitmap/file - filedata.renderImage as filedata.imageid
    /// </summary>
    matrenderimage = 0x80,

    /// <summary>
    /// The Description is a comma-separated list of tags.
    /// </summary>
    [Description("MySql,NoBackup")]
    changelog = 0x100,

    image = 0x200,

    options = 0x400,

    /// <summary>
    /// Do not remove
    /// NO_BACKUP
    /// For cache only, specifically for uninstall database
    /// No matter its flag here empty, system never backup its data for efficiency 
    /// </summary>
    directoriescache = 0x800,

    /// <summary>
    /// Custom colors for ColorProvider
    /// keeps list of custom colors
    /// </summary>
    customColors = 0x1000,

    /// <summary>
    /// Storing keywords for AI part of software
    /// </summary>
    keywords = 0x2000,

    /// <summary>
    /// Storing image colors for ColorProvider
    /// </summary>
    imageColors = 0x4000,

    /// <summary>
    /// Do not remove
    /// NO_BACKUP
    /// For cache only - specifically ai_classifieddirectories
    /// No matter its flag here empty, system never backup its data for efficiency 
    /// </summary>
    [Description("NoBackup")]
    ai_directoriescache = 0x8000,

    filedata_embedding = 0x10000,

    smartcategory = 0x20000,

    /// <summary>
    /// All sets every table bit from 0x2 through 0x20000.
    /// </summary>
    All = 0x3fffe,

    // Other names that the code uses for these tables. They are no tables of their own: each
    // stands at 0 (None), so the schema check, the create path and the table copies skip them and
    // the names above keep their text. A job that runs through such a name is pointed at the
    // table it means.
    ALLDATA = None,
    ASSETS = None,
    AiCategory = None,
    AiCategoryId = None,
    AiFileDescription = None,
    Art = None,
    ArtViews = None,
    AssetEmbedding = None,
    AssetMetaData = None,
    Assets = None,
    Assigned_Categories = None,
    AudioLevels = None,
    Booktitles = None,
    CATEGORIES = None,
    CATEGORIES_JOIN = None,
    CATEGORIES_JOIN_SOURCE = None,
    COLORS = None,
    COMPMAT = None,
    Cache = None,
    CatalogNodes = None,
    CatalogNodesRel = None,
    Categories = None,
    CategorySearchQueries = None,
    Collections = None,
    ColorBookmarks = None,
    Comments = None,
    Content = None,
    Covers = None,
    Cuefiles = None,
    CuefilesTracks = None,
    Custom_Categories = None,
    Data = None,
    DataBoolean = None,
    DataInteger = None,
    DataItems = None,
    DataListIndex = None,
    DataStatistics = None,
    DataString = None,
    DbCategoryTree = None,
    Devices = None,
    Directories = None,
    DirectoriesData = None,
    Directory = None,
    DirectoryData = None,
    DirectoryRelation = None,
    DirectoryShortcut = None,
    DirectoryTree = None,
    Doc = None,
    Drives = None,
    EPUBS_FILE_PAGES = None,
    EmbeddingPath = None,
    EmbeddingText = None,
    Embeddings = None,
    ExoTracks = None,
    FASTCONTENT = None,
    FILEDATA = None,
    FILES_LIST = None,
    FILE_DATA = None,
    File = None,
    FileAssignment = None,
    FileData = None,
    FilePath = None,
    Filedata = None,
    Filedata_Script = None,
    Filedata_embedding = None,
    Filedata_thumb = None,
    Files = None,
    FilesData = None,
    FilesDirectories = None,
    FilesEmbeddings = None,
    FilesHistory = None,
    FilesInView = None,
    FolderHierarchy = None,
    Folders = None,
    Gallery = None,
    GalleryShortCuts = None,
    HUGEBOARD = None,
    HashDataV1 = None,
    HashIndex = None,
    ImageColors = None,
    Indexes = None,
    Items = None,
    Keywords = None,
    LIB_DATA = None,
    LINKINGS = None,
    Losedaudios = None,
    MATERIALDATA = None,
    MATERIALS = None,
    MATERIALS_JOIN = None,
    MATERIAL_DATA = None,
    ManagementColor = None,
    MatchingFilesHistory = None,
    Material = None,
    MaterialImages = None,
    MaterialLibrary = None,
    MaterialNode = None,
    Materialdata = None,
    Materialdata_Relations = None,
    Materialdata_Tags = None,
    Materials = None,
    Media = None,
    MediaData = None,
    MediaList = None,
    MtlLib = None,
    NAMECATEGORY = None,
    NODE = None,
    NameScores = None,
    Names = None,
    Node = None,
    NodePath = None,
    NodePathUserInfo = None,
    NodeUserInfo = None,
    Nodeinfo = None,
    Nodes = None,
    NodesInfo = None,
    Nodes_Materials = None,
    Options = None,
    PARENTPATH = None,
    PROJECTS_SADDLE = None,
    Path = None,
    Paths = None,
    PreviewFiles = None,
    PreviewLinks = None,
    Repositories = None,
    ShortCuts = None,
    Songs = None,
    StreamingRadios = None,
    Tags = None,
    TextureFiles = None,
    Textures = None,
    Thumbnails = None,
    Tree = None,
    TreeTable = None,
    UNK = None,
    Unknown = None,
    UpdatedDirs = None,
    Vectors = None,
    VirtualFolders = None,
    Vlctracks = None,
    data_directories = None,
    directories = None,
    files = None,
    files_ai = None,
    files_colors = None,
    files_embeddings = None,
    i_change_history = None,
    i_file = None,
    items_tags = None,
    iv_file = None,
    option = None,
    rc2 = None,
    text_embeddings = None,
}
