/*
 * Declares the members a category view exposes: its settings, its tree type and its visibility. It
 * also declares a flags enum naming form categories.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Settings;
using System;

namespace Prinotix.Manager.Controls
{
    interface ICategoryType
    {
        IniSetting IniSetting { get; }
        TreeViewType Type { get; }
        bool Visible { get; set; }
    }
}

namespace Prinotix.Manager
{
    /// <summary>
    /// Every value is a distinct power of two, so categories can be combined with bitwise OR. No
    /// member is named for 0 or 1.
    /// </summary>
    [Flags]
    public enum FormCategory
    {
        Models = 2, Materials = 4, Textures = 8, HDRI = 16, IES = 32,
        Explorer = 64, Unknown = 128, AssetTab = 256, ExplorerTab = 512
    }
}
