/*
 * Maps plugin ids to display names read from their Description attributes and joins a name with a
 * trimmed version string. It also groups plugins: both Project Manager values count as one
 * product, and these plus Materials and Models Manager are the ones reported as supporting a
 * database.
 */
using Prinotix.Classes.Extensions;
using System.ComponentModel;
using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Prinotix.Update
{
    public static class Product
    {
        /// <summary>
        /// Values are explicit ids, not a sequence; ProjectManager and ProjectManager_3 share one
        /// display name, and Unknown has none.
        /// </summary>
        public enum Plugin
        {
            Unknown = 0,
            [Description("Project Manager")]
            ProjectManager = 1,
            [Description("Project Manager")]
            ProjectManager_3 = 51,
            [Description("FilePathFinder PRO")]
            FilePathFinderPro = 2,
            [Description("Batch Render&Relink")]
            BatchRenderRelink = 5,
            [Description("FilePathFinder Light")]
            FilePathFinderLight = 9,
            [Description("Models Manager")]
            ModelsManager = 28,
            [Description("Materials Manager")]
            MaterialsManager = 30,
            [Description("Sweep Pro")]
            SweepPro = 46
        }

        /// <summary>
        /// Finds the enum field whose name matches the value and returns its Description text,
        /// falling back to the member name, so Unknown yields "Unknown".
        /// </summary>
        public static string GetName(Enum value)
        {
            var attribute = Attribute.GetCustomAttribute(value.GetType()
                .GetField(value.ToString()), typeof(DescriptionAttribute))
                    as DescriptionAttribute;
            if (attribute != null)
                return attribute.Description;

            return value.ToString();
        }

        public static string GetFullName(Plugin plugin, Plugin parentPlugin, string version)
        {
            // The greedy pattern drops everything up to the last non-digit, non-dot character that
            // is followed by a dot: "beta.2.0" becomes "2.0", while "Build 3.1" has no such pair
            // and stays whole.
            version = Regex.Replace(version, ".*[^0-9\\.]\\.", "");
            return string.Format("{0} {1}", GetName(plugin), version);
        }

        public static string GetFullName(Plugin plugin, string version)
        {
            version = Regex.Replace(version, ".*[^0-9\\.]\\.", "");
            return string.Format("{0} {1}", GetName(plugin), version);
        }

        public static bool SupportDataBase(Product.Plugin plugin)
        {
            return Product.IsProjectManager(plugin)
                || plugin.HasAnyEnum(Plugin.MaterialsManager, Plugin.ModelsManager);
        }

        public static bool IsProjectManager(Product.Plugin plugin)
        {
            return plugin.HasAnyEnum(Plugin.ProjectManager, Plugin.ProjectManager_3);
        }
    }
}
