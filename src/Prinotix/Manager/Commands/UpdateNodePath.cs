/*
 * Lets the user rebind a system folder node that has no shell object to a directory chosen in a
 * folder browser. IsEnable shows the command only for a single focused SystemFolder with a
 * database record and a null NodeShell. Execute opens the browser at the nearest existing ancestor
 * of the stored path. On OK with an existing directory, it sets the node's shell, updates the
 * database rename against the old name, refreshes the node's children and repaints.
 */
#nullable disable
using System.IO;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Microsoft.WindowsAPICodePack.Shell;
using TreeView = System.Windows.Forms.TreeView;

namespace Prinotix.Manager.Commands;

internal class UpdateNodePath : TreeViewCommand
{
    public UpdateNodePath(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.UpdateNodePath)
        : base(plugin, treeView, name)
    {
    }

    public override void Execute()
    {
        UpdateState(fastLook: false);
        if (!base.Enabled)
        {
            return;
        }

        FolderBase focusedNode = GetFocusedNode();
        FolderBrowser folderBrowser = new FolderBrowser(string.Empty, multiSelect: false);
        // Starts the browser at the closest existing ancestor of the stored path, and only when
        // that path is legal.
        string initialDirectory = GetInitialDirectory(focusedNode.Name);
        if (AssetPath.IsLegalPath(initialDirectory))
        {
            folderBrowser.SelectedPath = initialDirectory;
        }

        // On cancel, or when the chosen directory does not exist, the node is left unchanged and
        // the browser is disposed.
        if (folderBrowser.ShowDialog(TreeView) != DialogResult.OK || !AssetDirectory.Exists(folderBrowser.SelectedPath))
        {
            folderBrowser.Dispose();
            return;
        }

        // The old name is captured before SetShell so the database rename can locate the previous
        // entry.
        string name = focusedNode.Name;
        focusedNode.SetShell(ShellObject.FromParsingName(folderBrowser.SelectedPath));
        base.PluginContext.DataBase.UpdateNodeRename(focusedNode, name, null);
        focusedNode.UpdateNodes(refresh: true, invalidate: true);
        TreeView.Invalidate(focusedNode.Bounds);
        MainForm.RefreshFolder(false, false);
        folderBrowser.Dispose();
    }

    protected override bool IsEnable()
    {
        base.Visible = true;
        if (IsSeveralTreeNodesProcessed())
        {
            return false;
        }

        FolderBase focusedNode = GetFocusedNode();
        // Any failed condition also hides the command, so it appears only for unresolved system
        // folders.
        if (focusedNode == null || focusedNode.NodeShell != null || !(focusedNode is SystemFolder) || focusedNode.DbIndex < 1)
        {
            base.Visible = false;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Climbs toward the root until the path exists, is illegal, or is no longer rooted. For
    /// "D:\Lib\Old\Sub", where only "D:\Lib\Old" exists, it returns "D:\Lib\Old".
    /// </summary>
    private static string GetInitialDirectory(string path)
    {
        while (AssetPath.IsPathRooted(path))
        {
            if (!AssetPath.IsLegalPath(path) || Directory.Exists(path))
            {
                break;
            }

            path = AssetPath.GetDirectoryName(path).TrimEnd(Path.DirectorySeparatorChar);
        }

        return path;
    }
}
