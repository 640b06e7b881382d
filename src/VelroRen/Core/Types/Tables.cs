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
    All = 0x3fffe
}
