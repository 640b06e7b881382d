/*
 * Opens the selected files, choosing the action by extension. MaxScript files open for editing in
 * 3ds Max and .rps files load as render presets. .max and .maxc scenes are merged, loaded into the
 * current session, or handed to the associated application; all other files go to the associated
 * application. Execute asks for confirmation when more than 15 items are selected and then runs
 * Execute(false), while a double-click path passes true. UpdateState sets the caption from the
 * single selected file's extension and disables the command for paths that are not rooted.
 * OpenFile is static so other callers can reuse its association handling and fallbacks.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    class OpenInDefaultApplication : ShellListItemCommand
    {
        public OpenInDefaultApplication(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
            this.Name = CommandNames.ShellOpenFileItem;
            this.Caption = Resources.Commands_OpenWithAssociatedApplication;
        }

        public override void Execute()
        {
            UpdateState();

            if (!this.Enabled)
            {
                return;
            }

            DialogResult confirm = DialogResult.Yes;
            // More than 15 selected files triggers a question first, with No as the default
            // button. For example, 16 selected files are opened only after the user answers Yes.
            if (ListView.SelectedIndices.Count > 15)
            {
                confirm = MessageBox.Show(this.MainForm, Resources.Commands_LargeNumberOfFilesMessage, Resources.Commands_LargeNumberOfFilesCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            }

            if (confirm == DialogResult.Yes)
            {
                Execute(false);
            }
        }

        /// <summary>
        /// Files are handled in selection order, but the first rooted, existing .max or .maxc file
        /// ends the whole loop with return, so files after it are not processed. Names that are
        /// null, not rooted, or missing on disk are skipped without a message.
        /// </summary>
        internal void Execute(bool byDoubleClick)
        {
            // Open File with association
            foreach (int index in ListView.SelectedIndices)
            {
                var file = ListView.Items[index].Name;
                if (file != null && AssetPath.IsPathRooted(file) && FileEx.Exists(file))
                {
                    var extension = AssetPath.GetExtension(file).ToLowerInvariant();
                    switch (extension)
                    {
                        case ".mcr":
                        case ".ms":
                            // The script is wrapped in try/catch, so a failing edit evaluates to
                            // false instead of raising a MaxScript error.
                            MaxScript.OnExecuteMaxScript($"try(edit \"{MaxScript.GetSafePath(file)}\";true)catch(false)", Plugin.None, true);
                            break;
                        case ".rps":
                            // checkForSave lets the user save or cancel when there are unsaved
                            // changes; cancelling skips loading the presets.
                            MaxScript.OnExecuteMaxScript($"try(if (checkForSave()) do renderpresets.LoadAll 0 \"{MaxScript.GetSafePath(file)}\";true)catch(false)", Plugin.None, true);
                            break;
                        case ".max":
                        case ".maxc":
                            // A double-click merges the first selected item without the merge
                            // dialog and stops, whatever the stored open preference is.
                            if (byDoubleClick)
                            {
                                MaxScript.OnMergeModels(ListView, new List<string>() { ListView.GetSelectedItem(0)?.Name }, false);
                                return;
                            }

                            DialogResult confirm = DialogResult.Cancel;
                            var openFileInCurrent = this.MainForm.PluginContext.Config.MergeOptions.OpenFileInCurrent;
                            // OpenFileInCurrent stores a CheckState as an int. Unchecked means ask
                            // each time, Checked means always load into the current session (Yes),
                            // and Indeterminate means always use the associated application (No).
                            // Any other value leaves confirm as Cancel, and nothing is opened.
                            switch (openFileInCurrent)
                            {
                                case (int)CheckState.Unchecked:
                                    var msgBox = new MessageBoxEx(MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)
                                    {
                                        Caption = Resources.Commands_OpenThe3DsMaxSceneCaption,
                                        CheckBoxText = Resources.Commands_SetAsDefault,
                                        Message = string.Format(Resources.Commands_OpenThe3DsMaxSceneMessageFormat, AssetPath.GetFileName(file)),
                                        FitButtons = true,
                                        Yes = Resources.Commands_OpenInCurrent,
                                        No = Resources.Commands_OpenInNew,
                                    };
                                    confirm = msgBox.ShowDialog(this.MainForm);

                                    // Recover the default value
                                    if (confirm != DialogResult.Cancel && msgBox.Checked)
                                    {
                                        var openFileInCurrentNew = confirm == DialogResult.Yes ? (int)CheckState.Checked : (int)CheckState.Indeterminate;
                                        this.MainForm.PluginContext.Config.MergeOptions.OpenFileInCurrent = openFileInCurrentNew;
                                    }
                                    break;
                                case (int)CheckState.Checked:
                                    confirm = DialogResult.Yes;
                                    break;

                                case (int)CheckState.Indeterminate:
                                    confirm = DialogResult.No;
                                    break;
                            }

                            switch (confirm)
                            {
                                case DialogResult.Yes:
                                    // LoadSessionDirs runs before checkForSave and loadMaxFile.
                                    // The empty catch swallows any script error.
                                    MaxScript.OnExecuteMaxScript($"try(PrinotixPathHelper.LoadSessionDirs \"{MaxScript.GetSafePath(file)}\";if (checkForSave()) do loadMaxFile \"{MaxScript.GetSafePath(file)}\")catch()", Plugin.None, true);
                                    break;

                                case DialogResult.No:
                                    OpenFile(file, this.MainForm);
                                    break;
                            }
                            return;
                        default:
                            OpenFile(file, this.MainForm);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a file with its associated application. For applications listed in exceptionApp,
        /// the executable is started directly with the quoted path instead of going through
        /// Helpers.OpenFile. On failure, ShellHelper.OpenAs is tried when no associated executable
        /// exists on disk.
        /// </summary>
        internal static void OpenFile(string filePath, Form parent)
        {
            string associatedApplication = null;
            try
            {
                associatedApplication = ShellHelper.GetAssociated(filePath);

                List<string> exceptionApp = new List<string>() { "xnview.exe" };
                // Only the executable's file name is compared, ignoring case, so an xnview.exe in
                // any folder qualifies.
                bool isExceptionApp = FileEx.Exists(associatedApplication) && exceptionApp.Any(name => name.EqualsIgnoreCase(Path.GetFileName(associatedApplication)));
                if (isExceptionApp)
                {
                    Process.Start(new ProcessStartInfo() { FileName = associatedApplication, Arguments = $"\"{filePath}\"", UseShellExecute = false });
                }
                else
                {
                    Prinotix.Helpers.OpenFile(filePath);
                }
            }
            catch (Exception err)
            {
                // responded stays true unless OpenAs ran without throwing, so the warning appears
                // whenever the fallback was not tried or itself failed.
                bool responded = true;
                if (!FileEx.Exists(associatedApplication))
                {
                    responded = false;
                    try
                    {
                        ShellHelper.OpenAs(parent.Handle, filePath);
                    }
                    catch
                    {
                        responded = true;
                    }
                }

                if (responded)
                {
                    MessageBox.Show(parent, string.Format(Resources.Commands_UnableToOpenFileFormat, err.Message), Resources.Commands_OpenWithAssociatedApplication, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = ListView.TreeView != null &&
                ListView.TreeView.Type != AssetCategory.Materials &&
                ListView.SelectedIndices.Count > 0;

            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            this.Enabled = true;
            string openWithAssociatedApplication = Resources.Commands_OpenWithAssociatedApplication;

            // With several items selected, the generic caption is used and no extension is
            // checked.
            if (ListView.SelectedIndices.Count > 1)
            {
                this.Caption = openWithAssociatedApplication;
                return;
            }

            // update 'name'
            string oneItemSelectedName = ListView.GetSelectedItem(0)?.Name;
            bool itemRooted = AssetPath.IsPathRooted(oneItemSelectedName);

            // Execute(bool) skips names that are not rooted, so for such an item the command is
            // disabled and shows the generic caption.
            if (itemRooted)
            {
                string oneItem = AssetPath.GetFullPath(ListView.GetSelectedItem(0)?.Name);

                bool hasExtension = Path.HasExtension(oneItem);

                if (hasExtension)
                {
                    // These captions mirror Execute's extension switch: .mcr and .ms edit a
                    // script, .rps loads a render preset, and every other extension, including
                    // .max, gets the generic caption.
                    var extension = Path.GetExtension(oneItem).ToLowerInvariant();

                    switch (extension)
                    {
                        case ".mcr":
                        case ".ms":
                            this.Caption = Resources.Commands_EditMaxscriptFile;
                            break;
                        case ".rps":
                            this.Caption = Resources.Commands_LoadRenderPreset;
                            break;
                        default:
                            this.Caption = openWithAssociatedApplication;
                            break;
                    }
                }
                else
                {
                    this.Caption = openWithAssociatedApplication;
                }
            }
            else
            {
                this.Caption = openWithAssociatedApplication;
                this.Enabled = false;
            }
        }
    }
}
