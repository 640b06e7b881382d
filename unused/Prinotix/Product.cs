/*
 * Lists the plugins as enum members whose Description text is their display name, and maps them to
 * display titles, capability checks and database names. GetName reads the DescriptionAttribute by
 * reflection and falls back to the member name. The other helpers group members, treating
 * ProjectManager_3 and ProjectManager_4 as one product.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Prinotix
{
    public static class Product
    {
        public enum Plugin
        {
            /// <summary>
            /// Has no Description, so GetName returns "Unknown".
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
            SweepProfile = 46,
        }

        public const string Directory = "Prinotix";
        public const string Category = "Prinotix";

        /// <summary>
        /// Works for any enum: the field is looked up by the value's name, so the attribute read is
        /// the one on that member.
        /// </summary>
        public static string GetName(Enum value)
        {
            var attr = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attr != null)
            {
                return attr.Description;
            }

            return value.ToString();
        }

        /// <summary>
        /// True for both Project Manager members, MaterialsManager_2 and ModelsManager_2;
        /// IsMaterialSupport below is the same set without ModelsManager_2.
        /// </summary>
        public static bool SupportDataBase(Product.Plugin plugin)
        {
            return IsProjectManager(plugin) || plugin == Product.Plugin.MaterialsManager_2 || plugin == Product.Plugin.ModelsManager_2;
        }

        public static bool IsMaterialSupport(Product.Plugin plugin)
        {
            return IsProjectManager(plugin) || plugin == Product.Plugin.MaterialsManager_2;
        }

        public static bool IsProjectManager(Product.Plugin plugin)
        {
            return plugin == Product.Plugin.ProjectManager_3 || plugin == Product.Plugin.ProjectManager_4;
        }

        public static string GetFullName(Product.Plugin plugin, string version, bool windowInfo, string suffix = "")
        {
            // Deletes everything up to the last dot that follows a character other than a digit or
            // a dot: "Release.4.0" becomes "4.0", while "1.2.3" and "v1.2" stay as they are.
            version = Regex.Replace(version, @".*[^0-9\.]\.", "");

            // A false windowInfo appends " [DEMO] ", trailing space included. In both branches the
            // suffix sits between the name and the version, as in "Project Manager" + suffix + "
            // 4.0".
            if (windowInfo == false)
            {
                return GetName(plugin) + suffix + " " + version + " [DEMO] ";
            }
            else
            {
                return GetName(plugin) + suffix + " " + version;
            }
        }

        public static string GetDatabaseName(Product.Plugin plugin, string prefix = "prinotix_")
        {
            // Both Project Manager versions share one database, so ProjectManager_4 gives
            // "prinotix_projectmanager_3". Other plugins use their member name, such as
            // "prinotix_materialsmanager_2". The prefix is lowercased too.
            if (plugin == Product.Plugin.ProjectManager_3 || plugin == Product.Plugin.ProjectManager_4)
            {
                return string.Format("{0}{1}", prefix, "ProjectManager_3").ToLowerInvariant();
            }
            else
            {
                return string.Format("{0}{1}", prefix, plugin.ToString()).ToLowerInvariant();
            }
        }
    }
}
