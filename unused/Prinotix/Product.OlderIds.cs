/*
 * Numbers the plugins, turns an id into its display label, and builds a label with a cleaned
 * version and an optional Demo tag. It also groups ids into the Project Manager set and the
 * database-capable set.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Prinotix.Classes.Extensions;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Prinotix.WinApi.Window;

namespace Prinotix
{
    public static class Product
    {
        /// <summary>
        /// Ids are fixed and not contiguous; ProjectManager and ProjectManager_3 share one
        /// Description, so both display the same name.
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
            SweepPro = 46,

        }

        /// <summary>
        /// Finds the enum field by the value's name and returns its Description; a member without
        /// one, such as Unknown, yields its own name.
        /// </summary>
        public static string GetName(Enum value)
        {
            if (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()),
                            typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                return attribute.Description;

            return value.ToString();
        }

        public static string GetFullName(Plugin plugin, Plugin parentPlugin, string version)
        {
            // Cuts everything up to the last dot that follows a character other than a digit or
            // dot, so "beta.2.0" becomes "2.0" and "3.1.0" stays unchanged.
            version = Regex.Replace(version, @".*[^0-9\.]\.", "");

            // The demo check uses the parent plugin and the current mouse position; a result above
            // zero inserts Demo before the version.
            if (DragDropTarget.GetWindowInfoEx(parentPlugin, Control.MousePosition.X, Control.MousePosition.Y, true) > 0)
                return string.Format("{0} Demo {1}", GetName(plugin), version);
            else return string.Format("{0} {1}", GetName(plugin), version);
        }

        public static string GetFullName(Plugin plugin, string version)
        {
            version = Regex.Replace(version, @".*[^0-9\.]\.", "");

            if (DragDropTarget.GetWindowInfoEx(plugin, Control.MousePosition.X, Control.MousePosition.Y, true) > 0)
                return string.Format("{0} Demo {1}", GetName(plugin), version);
            else return string.Format("{0} {1}", GetName(plugin), version);
        }

        public static bool SupportDataBase(Plugin plugin)
        {
            return IsProjectManager(plugin) || plugin.HasAnyEnum(Plugin.MaterialsManager, Plugin.ModelsManager);
        }

        public static bool IsProjectManager(Plugin plugin)
        {
            return plugin.HasAnyEnum(Plugin.ProjectManager, Plugin.ProjectManager_3);
        }
    }
}
