// The host example: it plays 3ds Max's part for the plug-in and no more. 3ds Max creates the main
// window with the plug-in's number and runs it; it also runs the MAXScript the plug-in sends, and
// the plug-in's macros create its other windows. Here every script sent is printed, and the macro
// that opens the batch render and relink window creates that window as the plug-in's tool (its batch lists
// beside the plug-in's settings, where the main window adds to them). Like the installer, it first puts
// the plug-in's data files (Renderer.xml, Material.xml, the library template matIcon.mat) where the plug-in reads them.
using System;
using System.IO;
using System.Windows.Forms;
using ManagedServices;
using Prinotix;
using Prinotix.Manager;
using Prinotix.MaxOps;
using Prinotix.Shared;

// The version 3ds Max 2024 reports (Application.ProductVersion), which the plug-in reads as the host's.
[assembly: System.Reflection.AssemblyInformationalVersion("26.0.0.0")]
// The tests start the main window as this example does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Prinotix.Tests")]

namespace Host
{
    internal static class Program
    {
        /// <summary>args[0]: the plug-in's number (51: Project Manager).</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var plugin = args.Length > 0 ? int.Parse(args[0]) : (int)Product.Plugin.ProjectManager_3;
            Install((Product.Plugin)plugin);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var form = new MainForm(plugin);
            var scripts = new Timer { Interval = 200 };
            var seen = 0;
            scripts.Tick += (_, _) =>
            {
                while (seen < MaxscriptSDK.Executed.Count)
                {
                    var script = MaxscriptSDK.Executed[seen++];
                    Console.WriteLine("MAXScript: " + script);
                    Macros.Open(plugin, script)?.Show();
                }
            };
            scripts.Start();
            EndWithWindow(form);
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Closing the window only hides it, for 3ds Max to show again; the example has nothing else, so it then
        /// closes the window for good, as 3ds Max's shut-down does, and ends.
        /// </summary>
        internal static void EndWithWindow(MainForm form) => form.FormClosing += (_, e) =>
        {
            if (e.Cancel && form.FormHide)
                form.BeginInvoke(new Action(() => { form.FormHide = false; form.Close(); }));
        };

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        /// <summary>Removes a link; a folder stays (unlink refuses it).</summary>
        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int unlink(string path);

        /// <summary>
        /// What the installer does before the first start: the plug-in's settings folder and folder are made, and the data files
        /// beside the program (data/assets) go to the local application data's Prinotix\data\assets; files already
        /// there stay.
        /// </summary>
        internal static void Install(Product.Plugin plugin)
        {
            Directory.CreateDirectory(Path.Combine(PluginPaths.GetSettingsRoot(plugin, MaxScript.MaxVersion), "Settings"));
            // The plug-in's folder, where the main window starts its programs (bin/AssetViewer.exe), is this
            // program's folder: a link to it where the installer would put the plug-in, in place of a link to
            // another folder (an installed plug-in's folder stays). A folder without the viewer is not linked.
            string root = PluginPaths.GetAssembliesRoot(plugin, MaxScript.MaxVersion).TrimEnd(Path.DirectorySeparatorChar);
            if (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "AssetViewer.exe")))
            {
                unlink(root);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(root));
                    symlink(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), root);
                }
            }
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets");
            string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets");
            if (!Directory.Exists(source))
                return;
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                string copy = Path.Combine(target, Path.GetFileName(file));
                if (!File.Exists(copy))
                    File.Copy(file, copy);
            }
        }
    }
}
