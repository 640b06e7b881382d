// The host example's part of the plug-in's macros and scripts (3ds Max runs them; they create the
// plug-in's own windows): batch render and relink, the registration script, the support request macro
// and the place objects dialog.
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix;
using Prinotix.Manager;
using Prinotix.Manager.Forms;
using Prinotix.MaxOps;
using Prinotix.Settings;
using Prinotix.Shared;

namespace Host
{
    internal static class Macros
    {
        /// <summary>The plug-in's window that <paramref name="script"/> opens, or null.</summary>
        internal static Form Open(int plugin, string script)
        {
            var paths = new PluginPaths((Product.Plugin)plugin, MaxScript.MaxVersion);
            if (script.Contains($"macros.run \"Prinotix\" \"{Product.Plugin.BatchRenderRelink}\""))
                return new BatchRenderRelink(plugin);
            if (script.StartsWith("fileIn ") && script.Contains("Registration.ms"))
                return new RegistrationForm(plugin, MaxScript.MaxVersion);
            if (script.Contains($"macros.run \"Prinotix\" \"{(Product.Plugin)plugin}_Support\""))
                return new SupportRequest(plugin, IniSettings.GetIniSetting(System.IO.Path.Combine(paths.AssembliesRoot, "version.ini"), "Main", "Version", ""), paths.ConfigFile);
            // PrinotixPlaceDialog.Show #() "<settings file, as a MAXScript string>" hideForm:<bool>
            var place = Regex.Match(script, @"^PrinotixPlaceDialog\.Show #\(\) ""((?:[^""\\]|\\.)*)""");
            if (place.Success)
                return new ObjectPlaceDialogForm(Regex.Replace(place.Groups[1].Value, @"\\(.)", "$1"));
            return null;
        }
    }
}
