/*
 * Names the schema's columns, foreign keys and column types. Column and ForeignKeys values are
 * numbered in order from 0, so reordering them changes their values. ColumnType has ten distinct
 * types, followed by aliases that reuse those values. The MySQL and SQLite mappers turn each value
 * into an engine type name.
 */
using System;
using Prinotix.Classes.Extensions;

namespace VelroRen.Core.Types;

/// <summary>
/// The DataRowExtensions helpers use these names, through ToString, as DataRow column names.
/// </summary>
public enum Column
{
    ID,
    ParentId,
    DirectoryDataId,
    Workspace,
    Path,
    FileName,
    Name,
    FullName,
    Class,
    LinksArray,
    HashData,
    Renderer,
    Image,
    ImageUpscaled,
    ListIndex,
    Category,
    DirectoryType,
    Timestamp,
    UserComment,
    Rating,
    ColorLabel,
    CacheState, //0=Default/1=Processed/2=Completed
    ImageId,
    ParentFileId,
    ParentMaterialId,
    Alias,
    ObjectName,
    ObjectId,
    State,
    ClientId,
    PropertyName,
    OriginalValue,
    CurrentValue,
    Body,
    FileSize,
    FormatDescription,
    Width,
    Height,
    BitsRgbCount,
    BitsAlphaCount,
    AspectRatio,
    Gamma,
    HasAlpha,
    FirstFrame,
    LastFrame,
    Version,
    DataName,
    Data,
    Updated,
    FileDataId,
    MaterialDataId,
    NodeColorID,
    ToSubnodes,
    Color,
    AiLevel,
    ClipVersion,
    Embedding,
    Keyword,
    KeywordId,
    ColorIndex,
    L,
    A,
    B,
    Percent,
    SqrLab,
    IsChromatic,
    Score,
    HasClassification,
    AIPreviewID,
    IsExcluded,
    SearchIndex,
    FileVersion,
    FileRenderer,
    FileModified,
    StateModels,
    StateTextures,
    UpdatedModels,
    UpdatedTextures,
    DirectoryId,
    SearchQuery,
    CreatedUTC,
    Index,
    MatIndex,
    MaterialId,
    Type,
    ValuesString,
}

public enum ForeignKeys
{
    Directory_SubDirectories,
    Directory_DirectoryData,
    Directory_Files,
    Directory_Material_Files,
    Directory_Material_Files2,
    File_AttachedFiles,
    File_FileData,
    Directory_Files2,
    Material_SubMaterials,
    Material_Data,
    Material_Data2,
    Directory_Files3,
    Material_Data3,
    ImageColors_FileData,
    ImageLookupColors_FileData,
    FileData_AIPreviewID,
    FileData_Embedding_FileData,
    SmartCategory_Directory
}

/// <summary>
/// An alias equals its target, so ColumnType.TEXT == LongVarChar and gives VARCHAR(12000) in MySQL,
/// while LONGTEXT is Text, which has no MySQL case.
/// </summary>
public enum ColumnType
{
    BigInt,
    Int,
    Bit,
    Text,
    SmallVarChar,
    BigVarChar,
    MedVarChar,
    LongVarChar,
    Blob,
    MediumBlob,

    // Other names the code gives these types. A type is written through its value (or its name,
    // which names the same engine type), so equal values stand for one type.
    INTEGER = BigInt,
    Integer = BigInt,
    BIGINT = BigInt,
    BOOLEAN = Bit,
    Boolean = Bit,
    /// <summary>
    /// Binary shares BigInt's value, so it maps to BIGINT(20) in MySQL and to INTEGER in SQLite.
    /// </summary>
    Binary = BigInt,
    TEXT = LongVarChar,
    LONGTEXT = Text,
    VARCHAR = SmallVarChar,
    String = SmallVarChar,
    BLOB = Blob,
    /// <summary>
    /// Vector shares Blob's value and gives BLOB in both engines.
    /// </summary>
    Vector = Blob,
    /// <summary>
    /// LONGBLOB is MediumBlob, which gives MEDIUMBLOB in MySQL and falls back to an enum name in
    /// SQLite.
    /// </summary>
    LONGBLOB = MediumBlob,
    LongBlob = MediumBlob,
}
