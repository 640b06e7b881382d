/*
 * Commands for a scene list tree view that act on the file of its selected node. Each command
 * works out Visible, Enabled and sometimes Checked in UpdateState. Execute calls UpdateState first
 * and returns early when the command is disabled, so a state left over from an earlier selection
 * cannot run the action. Actions reach the host application through MaxScript, either as script
 * text or as typed commands that get the selected file. Merge, enable and remove pause
 * MaxNotifications around the command, then refresh MainForm's AssetUtility or update the list
 * view directly.
 */
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Base for commands acting on the selected scene file; enabled only when that file exists.
    /// </summary>
    abstract class SceneListItemCommand : AbstractCommand
    {
        /// <summary>
        /// Subclasses use this only to reach AssetUtility after a successful change.
        /// </summary>
        protected readonly MainFormBase MainForm;
        protected readonly MaxTreeListView SceneListView;

        protected SceneListItemCommand(Plugin plugin, MaxTreeListView treeView)
            : base(plugin)
        {
            SceneListView = treeView;
            // MainForm is null when the list view is not hosted in a MainFormBase.
            MainForm = treeView.FindForm() as MainFormBase;
        }

        /// <summary>
        /// Default rule for subclasses: a node must be selected, it must carry a file, and that
        /// file's status must not be NotExists. For example, a selected reference whose file is
        /// missing on disk gives Enabled false.
        /// </summary>
        public override void UpdateState()
        {
            Visible = true;
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null
                      && SceneListView.SelectedNode.File.FileStatus != Status.NotExists;
        }
    }

    /// <summary>
    /// Loads the selected scene file as the open scene.
    /// </summary>
    class OpenMaxFile : SceneListItemCommand
    {
        public OpenMaxFile(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            // State is recomputed here because the selection can change after the menu was last
            // updated.
            UpdateState();
            if (!Enabled) return;
            // The resolved path is used for both the session directories call and the load call.
            var file = SceneListView.SelectedNode.File.ResolvedFile;
            // The path is passed through GetSafePath before going into the script string;
            // checkForSave lets the user keep or discard unsaved changes first.
            MaxScript.OnExecuteMaxScript(String.Format(
                "try(PrinotixPathHelper.LoadSessionDirs \"{0}\";if (checkForSave()) do loadMaxFile \"{0}\" useFileUnits:true)catch()",
                MaxScript.GetSafePath(file)), Plugin.Unknown);
        }

        public override void UpdateState()
        {
            Visible = true;
            // The primary scene is already open, so it cannot be opened again.
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null
                      && SceneListView.SelectedNode.File.FileStatus != Status.NotExists
                      && SceneListView.SelectedNode.File.SceneType != SceneType.Primary;
        }
    }

    /// <summary>
    /// Merges the selected external reference into the current scene after the user confirms.
    /// </summary>
    class XrefMerge : SceneListItemCommand
    {
        public XrefMerge(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            // Answering No returns before notifications are paused, so each Pause below is matched
            // by the Resume at the end.
            if (MessageBox.Show(SceneListView, "确实要将选定的外部参考合并到当前场景中吗？?",
                "合并外部参考", MessageBoxButtons.YesNo) == DialogResult.No)
                return;
            {
                // Scene notifications are paused so the merge does not trigger refreshes midway;
                // Resume follows whatever the result.
                MaxNotifications.Instance.Pause();
                // The bool result decides whether to refresh; the selected file is the command's
                // argument.
                if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.XrefObjectsMerge,
                    SceneListView.SelectedNode.File))
                {
                    // A full refresh follows a successful merge because merged objects change the
                    // scene's layers.
                    MainForm.AssetUtility.Refresh(true, NotificationCode.LayerManagerDirty);
                }

                MaxNotifications.Instance.Resume();
            }
        }

        /// <summary>
        /// Same rule as OpenMaxFile: the file must exist and must not be the primary scene.
        /// </summary>
        public override void UpdateState()
        {
            Visible = true;
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null
                      && SceneListView.SelectedNode.File.FileStatus != Status.NotExists
                      && SceneListView.SelectedNode.File.SceneType != SceneType.Primary;
        }
    }

    /// <summary>
    /// Acts on whether the selected reference is enabled; the menu check mark shows the current
    /// state.
    /// </summary>
    class XrefEnable : SceneListItemCommand
    {
        public XrefEnable(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            {
                MaxNotifications.Instance.Pause();
                if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.XrefEnabled,
                    SceneListView.SelectedNode.File))
                {
                    // Passes false as the first Refresh argument, while merge and object removal
                    // pass true.
                    MainForm.AssetUtility.Refresh(false, NotificationCode.LayerManagerDirty);
                }
                // Redrawn even on failure so the check state matches the file's real state.
                SceneListView.Invalidate(true);
                // Update paints the invalidated area straight away instead of waiting for the next
                // paint message.
                SceneListView.Update();
                MaxNotifications.Instance.Resume();
            }
        }

        /// <summary>
        /// Checked is true when the file is not disabled. Enabled ignores FileStatus, so a
        /// reference whose file is missing can still be toggled. Only the primary scene is
        /// excluded.
        /// </summary>
        public override void UpdateState()
        {
            Visible = true;
            Checked = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && !SceneListView.SelectedNode.File.IsDisabled;
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null && SceneListView.SelectedNode.File.SceneType != SceneType.Primary;
        }
    }

    /// <summary>
    /// Removes the selected external reference from the current scene after the user confirms.
    /// </summary>
    class XrefRemove : SceneListItemCommand
    {
        public XrefRemove(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            if (MessageBox.Show(SceneListView, "是否确实要从当前场景中移除选定的外部参考?", "删除外部参考",
                MessageBoxButtons.YesNo) == DialogResult.No) return;
            MaxNotifications.Instance.Pause();
            if (MaxScript.OnMaxScriptCommand<bool>(SceneListView, MaxScriptCommands.XrefObjectRemove, SceneListView.SelectedNode.File))
            {
                // Object references need a full refresh; a scene reference is simply dropped from
                // its parent in the list.
                if (SceneListView.SelectedNode.File.SceneType == SceneType.XrefedObjects)
                {
                    MainForm.AssetUtility.Refresh(true, NotificationCode.LayerManagerDirty);
                }
                else
                {
                    // The node's file is taken out of its parent's collection, which removes the
                    // entry without a full refresh.
                    SceneListView.SelectedNode.File.Parent.Remove(SceneListView.SelectedNode.File);
                }
            }
            MaxNotifications.Instance.Resume();
        }

        /// <summary>
        /// Worked cases: primary scene gives false; a scene reference whose parent is the primary
        /// gives true; a scene reference nested under another reference gives false; object
        /// references give true; any other scene type gives false. FileStatus is not checked here.
        /// </summary>
        public override void UpdateState()
        {
            Visible = true;
            if ((SceneListView.SelectedNode == null) || (SceneListView.SelectedNode.File == null)
                || SceneListView.SelectedNode.File.SceneType == SceneType.Primary)
            {
                Enabled = false; return;
            }

            if (SceneListView.SelectedNode.File.SceneType == SceneType.XrefedScene)
            {
                // Only scene references directly under the primary scene can be removed; nested
                // ones are not.
                Enabled = SceneListView.SelectedNode.File.Parent.SceneType == SceneType.Primary; return;
            }
            Enabled = SceneListView.SelectedNode.File.SceneType == SceneType.XrefedObjects;
        }
    }

    /// <summary>
    /// Makes the selected file the list's current file.
    /// </summary>
    class XRefSetCurrent : SceneListItemCommand
    {
        public XRefSetCurrent(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            // The list view records the new current file first, so the refresh that follows
            // reflects it.
            SceneListView.ListView.SetCurrentMaxFile(SceneListView.SelectedNode.File);
            MainForm.AssetUtility.Refresh(false, NotificationCode.LayerManagerDirty);
        }

        public override void UpdateState()
        {
            Visible = true;
            // Disabled when the file is already current. The primary scene is not excluded, so it
            // can be made current again.
            Enabled = SceneListView.SelectedNode != null && SceneListView.SelectedNode.File != null &&
                      SceneListView.SelectedNode.File.FileStatus != Status.NotExists
                      && !SceneListView.SelectedNode.File.IsCurrent;
        }
    }

    /// <summary>
    /// Inherits the base UpdateState, so the command is always enabled.
    /// </summary>
    class XRefObjectsDialog : XRefScenesDialog
    {
        /// <summary>
        /// Differs from XRefScenesDialog only in the script text that Execute runs.
        /// </summary>
        public XRefObjectsDialog(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        public override void Execute()
        {
            // Sets the state itself and does not look at the selection.
            Visible = true;
            Enabled = true;
            // Runs fixed script text with no file argument.
            MaxScript.OnExecuteMaxScript("max文件外部参考对象", Plugin.Unknown);
        }
    }

    class XRefScenesDialog : SceneListItemCommand
    {
        public XRefScenesDialog(Plugin plugin, MaxTreeListView treeView)
            : base(plugin, treeView)
        {
        }

        /// <summary>
        /// Needs no selected node: Execute sets its own state and runs a fixed script.
        /// </summary>
        public override void Execute()
        {
            Visible = true;
            Enabled = true;
            MaxScript.OnExecuteMaxScript("max文件外部参考场景", Plugin.Unknown);
        }

        /// <summary>
        /// Overrides the base rule, so this command and XRefObjectsDialog stay available even with
        /// nothing selected.
        /// </summary>
        public override void UpdateState()
        {
            Visible = true;
            Enabled = true;
        }
    }
}
