/*
 * Defines the numeric product identifiers and the helpers that turn one into text: a display name
 * from its Description attribute or its enum name, a window title with version and demo marker,
 * and a lowercase database name. GetFullName builds on GetName, while the database and material
 * checks build on IsProjectManager. The class holds only constants, so nothing is kept between
 * calls.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Prinotix
{
    public static class Product
    {
        /// <summary>
        /// Several names share a number, such as NONE with Unknown (0), BatchRenderRelink with
        /// BatchRenderRelink_2 (74), Max with AppMenuTab (111), and the later tool names from
        /// MgrRelink on reusing 120 to 131. Such names are equal as values, so comparisons cannot
        /// tell them apart.
        /// </summary>
        public enum Plugin
        {
            /// <summary>
            /// Zero is the default of the enum, so an unset Plugin field or variable reads as
            /// Unknown.
            /// </summary>
            Unknown = 0,

            [Description("Project Manager")]
            ProjectManager_3 = 51,

            [Description("Project Manager")]
            ProjectManager_4 = 99,

            [Description("FilePathFinder PRO")]
            FilePathFinderPro_4 = 73,

            [Description("Batch Render&Relink")]
            BatchRenderRelink_2 = 74,

            [Description("Batch Relink")]
            BatchRelink = 91,

            [Description("FilePathFinder Light")]
            FilePathFinderLight_4 = 75,

            [Description("Models Manager")]
            ModelsManager_2 = 76,

            [Description("Materials Manager")]
            MaterialsManager_2 = 77,

            [Description("Sweep Profile")]
            SweepProfile  = 46,

            /// <summary>
            /// None is -1 and is a different value from NONE, which is 0 like Unknown.
            /// </summary>
            None = -1,
            // RegistrationForm.Plugin after its window closed: the main window's Activation opens one only while it is 0.
            NONE = Unknown,
            [Description("Batch Render")]
            BatchRender = 100,
            [Description("Any Render Relink")]
            AnyRenderRelink = 101,
            [Description("Arnold Render Relink")]
            ArnoldRenderRelink = 102,
            [Description("V-Ray Render Relink")]
            VRayRenderRelink = 103,
            [Description("Arnold for Max")]
            Arnold_for_Max = 104,
            [Description("Material Migrator")]
            MaterialMigrator = 105,
            [Description("V-Ray for Max VRO/VRQ")]
            VRay_for_Max_VRO_VRQ = 106,
            [Description("KeyShot 3ds Max")]
            KeyShot3DMax = 107,
            [Description("File Scanner")]
            FileScanner = 108,
            [Description("Desktop Search")]
            DesktopSearch = 109,
            [Description("Collect Assets")]
            CollectAssets = 110,
            [Description("3ds Max")]
            Max = 111,
            // Products the main window tells apart.
            AppMenuTab = 111,
            AssetPackagingTool = 112,
            BioWorldAssetManager = 113,
            Browser = 114,
            ClassicMaterialManager = 115,
            CoronaMaterialManager = 116,
            ForestPack = 117,
            Fx = 118,
            HairExtensions = 119,
            Ies = 120,
            LightMixer = 121,
            MAX = 122,
            Manager = 123,
            MaterialManager = 124,
            MaterialScanner = 125,
            Max2025 = 126,
            Max3ds = 127,
            Max3dsDesign = 128,
            MaxExplorer = 129,
            MentalRayMaterialManager = 130,
            Moi = 131,
            Navigator = 132,
            Network = 133,
            ProductsLibraryManager = 134,
            ProjectAttach = 135,
            ProjectManager = 136,
            ProjectManagerLite = 137,
            ProjectPlacementSubMenu = 138,
            ProjectViewerCorona = 139,
            ProjectViewerVray = 140,
            Slate = 141,
            Standalone = 142,
            StudioSketchUpStockManager = 143,
            TextureAssetManager = 144,
            TextureManager = 145,
            ThinkingParticles = 146,
            ThumbnailReviewTool = 147,
            VideoManager = 148,
            VrayMaterialManager = 149,
            // The batch window's own name for its product (74: its manual and licence library).
            [Description("Batch Render&Relink")]
            BatchRenderRelink = BatchRenderRelink_2,
            // The tools that the preferences set apart by their parent plug-in.
            MgrRelink = 120,
            MgrRelinkGui = 121,
            MgrRelinkForMaterial = 122,
            MgrRelinkXref = 123,
            MgrRelinkRenameMaterial = 124,
            Explorer = 125,
            MgrExplorer = 126,
            AssetManager = 127,
            BriefManager = 128,
            MovementManager = 129,
            AutoCad = 130,
            Blender = 131,
        };

        public const string Directory = "Prinotix";
        public const string Category = "Prinotix";

        /// <summary>
        /// Takes any Enum and looks up the field named by the value's ToString. For example,
        /// FilePathFinderPro_4 gives "FilePathFinder PRO", and AssetPackagingTool, which has no
        /// attribute, gives "AssetPackagingTool".
        /// </summary>
        public static string GetName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());

            if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                return attribute.Description;

            return value.ToString();
        }

        /// <summary>
        /// Written as an extension, so plugin.SupportDataBase() works too. It is true for both
        /// Project Manager versions, Materials Manager and Models Manager.
        /// </summary>
        public static bool SupportDataBase(this Plugin plugin)
        {
            return IsProjectManager(plugin) || plugin == Plugin.MaterialsManager_2 || plugin == Plugin.ModelsManager_2;
        }
        /// <summary>
        /// Matches SupportDataBase except for Models Manager, so every product with material
        /// support also supports the database.
        /// </summary>
        public static bool IsMaterialSupport(Plugin plugin)
        {
            return IsProjectManager(plugin) || plugin == Plugin.MaterialsManager_2;
        }

        /// <summary>
        /// The test is by number, so only 51 and 99 count; the separate ProjectManager name (136)
        /// is not included.
        /// </summary>
        public static bool IsProjectManager(Plugin plugin)
        {
            return plugin == Product.Plugin.ProjectManager_3 || plugin == Product.Plugin.ProjectManager_4;
        }

        public static string GetFullName(Plugin plugin, string version, bool windowInfo, string suffix="")
        {

            // Drops everything up to and including the last dot that follows a character other
            // than a digit or dot. For example, "Prinotix.Manager.4.1.0" becomes "4.1.0", while
            // "4.1.0" or "v4.1" has no such dot and stays as it is.
            version = System.Text.RegularExpressions.Regex.Replace(version, @".*[^0-9\.]\.", "");

            // A false windowInfo marks the title as a demo and leaves a trailing space. For
            // example, BatchRelink with "4.1.0" gives "Batch Relink 4.1.0 [DEMO] ", and true gives
            // "Batch Relink 4.1.0". The suffix goes straight after the name, before the space.
            if (!windowInfo)
                return $"{GetName(plugin)}{suffix} {version} [DEMO] ";
            else
                return $"{GetName(plugin)}{suffix} {version}";
        }

        public static string GetDatabaseName(Plugin plugin, string prefix = "prinotix_")
        {
            // Both Project Manager versions share one database named after version 3, so
            // "prinotix_" gives "prinotix_projectmanager_3" for either.
            if (plugin == Plugin.ProjectManager_3 || plugin == Plugin.ProjectManager_4)
                return (prefix + "ProjectManager_3").ToLowerInvariant();

            // Other products use the enum name, not the Description, lowercased with the invariant
            // culture. For example, ModelsManager_2 gives "prinotix_modelsmanager_2", and the
            // prefix is lowercased as well.
            return (prefix + plugin.ToString()).ToLowerInvariant();
        }
    }
}
