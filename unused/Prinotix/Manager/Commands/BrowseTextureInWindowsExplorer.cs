/*
 * Opens Windows Explorer with the selected texture file highlighted. GetArguments both builds the
 * Explorer command line and sets Enabled. UpdateState therefore just calls it, and Execute calls
 * it again to get the arguments for the launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class BrowseTextureInWindowsExplorer : MaterialTreeViewCommand
    {
        #region constructor

        public BrowseTextureInWindowsExplorer(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "在Windows资源管理器中显示";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;
            string arguments = GetArguments();
            if (string.IsNullOrEmpty(arguments))
                return;

            try
            {
                // explorer.exe is taken from the parent of the system directory; for example,
                // C:\Windows\System32 gives C:\Windows\explorer.exe.
                string explorer = AssetPath.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                Process.Start(new ProcessStartInfo
                {
                    FileName = explorer,
                    Arguments = arguments
                });
            }
            catch {}
        }

        public override void UpdateState()
        {
            GetArguments();
        }

        #endregion

        private string GetArguments()
        {
            string arguments = null;
            if (TreeView != null)

                if (TreeView.SelectedNode != null)
                {
                    // The cast throws if the selected tree node is not a MaterialNode.
                    string fullName = ((MaterialNode) TreeView.SelectedNode).MaterialInfo.BitmapPath;

                    // When the stored path does not exist but its drive is ready, the bare file
                    // name is resolved through the 3ds Max map paths instead.
                    if (!FileEx.Exists(fullName) && FileEx.IsPathReady(fullName))
                        fullName =
                            MaxScript.OnExecuteMaxScript<string>(
                                string.Format("mapPaths.getFullFilePath \"{0}\";", AssetPath.GetFileName(fullName)));

                    // Produces, for example, /e, /select, "C:\maps\wood.jpg". If no existing file
                    // is found, arguments stays null and the command is disabled.
                    if (FileEx.Exists(fullName))
                        arguments = string.Format("/{0} \"{1}\"", "e, /select,", fullName);
                }
            Enabled = arguments != null;
            return arguments;
        }
    }
}
