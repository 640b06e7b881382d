// The host example: it plays 3ds Max's part for the plug-in and no more. 3ds Max creates the main
// window with the plug-in's number and runs it; it also runs the MAXScript the plug-in sends, and
// the plug-in's macros create its other windows. Here every script sent is printed, and the macro
// that opens the batch render and relink window creates that window.
using System;
using System.Windows.Forms;
using ManagedServices;
using Prinotix;
using Prinotix.Manager;

namespace Host
{
    internal static class Program
    {
        /// <summary>args[0]: the plug-in's number (51: Project Manager).</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var plugin = args.Length > 0 ? int.Parse(args[0]) : (int)Product.Plugin.ProjectManager_3;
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
                    if (script.Contains($"macros.run \"Prinotix\" \"{Product.Plugin.BatchRenderRelink}\""))
                        new BatchRenderRelink((int)Product.Plugin.BatchRenderRelink).Show();
                }
            };
            scripts.Start();
            Application.Run(form);
            return 0;
        }
    }
}
