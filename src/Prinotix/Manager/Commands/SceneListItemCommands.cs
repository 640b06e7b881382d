/*
 * Commands act on the single selected node of a scene tree-list view and reach the host
 * application through MaxScript. Each Execute first calls UpdateState(false), so it acts only on
 * the selection as it is now and returns quietly when the command is disabled. The merge, toggle
 * and remove commands pause host notifications around their script call, and they refresh the
 * asset utility only when the script reports true. The base class holds the view and its form, and
 * it enables a command for any selected file that is not missing. Subclasses replace that check
 * with their own checks on scene type.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    abstract class SceneListItemCommand : AbstractCommand
    {
        /// <summary>
        /// Resolved once in the constructor with an as cast, so it holds null when the form hosting
        /// the view is not a MainFormBase.
        /// </summary>
        protected readonly MainFormBase MainForm;
        protected readonly MaxTreeListView SceneListView;

        protected SceneListItemCommand(Product.Plugin plugin, MaxTreeListView treeView) : base(plugin)
        {
            SceneListView = treeView;
            MainForm = treeView.FindForm() as MainFormBase;
        }

        /// <summary>
        /// Default rule for subclasses that do not override it: always visible, enabled when a file
        /// is selected and not missing.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            Visible = true;
            // Disabled for missing files, which cannot be loaded.
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null &&
                      SceneListView.SelectedNode.File.FileStatus != Status.Missing;
        }
    }

    class OpenMaxFile : SceneListItemCommand
    {
        public OpenMaxFile(Product.Plugin plugin, MaxTreeListView treeView) : base(plugin, treeView) { }

        /// <summary>
        /// UpdateState is called again here so the command does not act on state left from an
        /// earlier menu refresh.
        /// </summary>
        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled) return;

            // The load uses the resolved path of the file rather than the path stored on the node.
            var fileNode = SceneListView.SelectedNode.File;
            var fileName = fileNode.ResolvedFile;

            // The path is escaped for MaxScript; the scene loads only if the user agrees to save
            // or drop the current one, and any script error is caught.
            MaxScript.OnExecuteMaxScript(
                $"try(PrinotixPathHelper.LoadSessionDirs \"{MaxScript.GetSafePath(fileName)}\";if (checkForSave()) do "
                    + $"loadMaxFile \"{MaxScript.GetSafePath(fileName)}\" useFileUnits:true)catch()");
        }

        /// <summary>
        /// Same as the base rule, plus the scene type must be known, so entries of Unknown type
        /// cannot be opened.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            Visible = true;
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && SceneListView.SelectedNode.File.FileStatus != Status.Missing &&
                      SceneListView.SelectedNode.File.SceneType != SceneType.Unknown;
        }
    }

    class XrefMerge : SceneListItemCommand
    {
        public XrefMerge(Product.Plugin plugin, MaxTreeListView treeView) : base(plugin, treeView) { }

        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled) return;

            if (MessageBox.Show(SceneListView, Resources.XRefScenes_MergeQuestion,
                    Resources.XRefScenes_MergeCaption, MessageBoxButtons.YesNo) == DialogResult.No) return;

            // Host notifications pause during the merge so the refresh below does not run twice;
            // they resume after even when the merge fails.
            MaxNotifications.Instance.Pause();

            // The selected file is passed to the script command, and its boolean result decides
            // whether the asset view is refreshed.
            if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.CommandMergeXRef, SceneListView.SelectedNode.File))
            {
                MainForm.AssetUtility.Refresh(true, NotificationCode.XRefChanged);
            }

            MaxNotifications.Instance.Resume();
        }

        public override void UpdateState(bool fastLook = false)
        {
            Visible = true;
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && SceneListView.SelectedNode.File.FileStatus != Status.Missing &&
                      SceneListView.SelectedNode.File.SceneType != SceneType.Unknown;
        }
    }

    class XrefEnable : SceneListItemCommand
    {
        public XrefEnable(Product.Plugin plugin, MaxTreeListView treeView) : base(plugin, treeView) { }

        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled) return;

            // Unlike merge and remove, the toggle runs at once without asking the user to confirm.
            MaxNotifications.Instance.Pause();

            if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.CommandXrefToggle, SceneListView.SelectedNode.File))
            {
                MainForm.AssetUtility.Refresh(true, NotificationCode.XRefChanged);
            }

            // Redraws at once so the checked state follows the new enable state.
            SceneListView.Invalidate(true);
            SceneListView.Update();

            MaxNotifications.Instance.Resume();
        }

        public override void UpdateState(bool fastLook = false)
        {
            Visible = true;
            // Checked means the reference is currently enabled.
            Checked = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && !SceneListView.SelectedNode.File.IsDisabled;
            // Enabling does not look at missing status, so a missing reference can still be
            // toggled, though it cannot be merged or opened.
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && SceneListView.SelectedNode.File.SceneType != SceneType.Unknown;
        }
    }

    class XrefRemove : SceneListItemCommand
    {
        public XrefRemove(Product.Plugin plugin, MaxTreeListView treeView) : base(plugin, treeView) { }

        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled) return;

            if (MessageBox.Show(SceneListView, Resources.XRefScenes_RemoveQuestion,
                Resources.XRefScenes_RemoveCaption, MessageBoxButtons.YesNo) == DialogResult.No) return;

            // The node is captured before the current file is changed, and this same node is used
            // for both the script call and the list removal.
            var node = SceneListView.SelectedNode;
            // The first root node is the open scene, set as current before a reference is removed
            // from it.
            var parentNode = (TreeListViewNode)SceneListView.Nodes[0];

            // The current scene is switched before notifications are paused.
            SceneListView.ListView.SetCurrentMaxFile(parentNode.File);

            MaxNotifications.Instance.Pause();

            if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.CommandXrefRemove, node.File))
            {
                // A referenced scene change needs a full refresh; other kinds are just removed
                // from their parent's list.
                if (node.File.SceneType == SceneType.XRefScene)
                {
                    MainForm.AssetUtility.Refresh(true, NotificationCode.XRefChanged);
                }
                else
                {
                    // Only a MaxFile whose parent has an Unknown scene type reaches this branch,
                    // as UpdateState allows; it is dropped from the parent's list with no full
                    // refresh.
                    node.File.Parent.Remove(node.File);
                }
            }

            MaxNotifications.Instance.Resume();
        }

        public override void UpdateState(bool fastLook = false)
        {
            Visible = true;

            // With no selection, no file, or an Unknown scene type, the command stays visible but
            // disabled.
            if (SceneListView.SelectedNode == null || SceneListView.SelectedNode.File == null ||
                SceneListView.SelectedNode.File.SceneType == SceneType.Unknown)
            {
                Enabled = false;
                return;
            }

            // A scene file can be removed only when its parent's scene type is Unknown.
            if (SceneListView.SelectedNode.File.SceneType == SceneType.MaxFile)
            {
                Enabled = SceneListView.SelectedNode.File.Parent.SceneType == SceneType.Unknown;
                return;
            }

            // Every other scene type is enabled only when it is a referenced scene; any other type
            // stays disabled.
            Enabled = SceneListView.SelectedNode.File.SceneType == SceneType.XRefScene;
        }
    }
}
