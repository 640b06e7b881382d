/*
 * Reclassifies assets with the AssetAI tray app. Execute confirms through a dialog whose checkbox
 * value persists in a static field. It then builds the files and directories from either the
 * focused tree (category or folder nodes) or the selected list items. RunInBackground runs the
 * removal of old database classifications and StartClassification on a thread pool thread. A
 * static flag keeps this to one run at a time, and a completion callback is posted back to the
 * main form. StartClassification writes file and directory lists to temp files and sends their
 * paths to the running tray instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Configuration;
using static Prinotix.Drawing.Thumbnail;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Shared;
using Control = System.Windows.Forms.Control;

namespace Prinotix.Manager.Commands
{
    using AssetAI = Prinotix.Shared.AssetAI;
    using Prinotix.Manager.Localization.Properties;

    internal class ReclassifyAI : EditCommand
    {
        /// <summary>
        /// Static 0/1 flag changed with Interlocked; shared by every instance, so only one
        /// reclassification runs at a time in the process.
        /// </summary>
        private static int _reclassifyRunning;
        /// <summary>
        /// Static, so the skip-manually-modified choice is remembered for later runs in the same
        /// process; it starts as true.
        /// </summary>
        private static bool skipExcludedFiles = true;

        public ReclassifyAI(Plugin plugin, Control subject, CommandNames name = CommandNames.ReclassifyAI) :
            base(plugin, subject, name)
        {
            Caption = Resources.EditCommand_ReclassifyAiCaption;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            TreeviewAsset trview = TargetControl as TreeviewAsset;
            ShellListView listview = TargetControl as ShellListView;

            // A tree target gets the all-files text, a list target gets the selected-files text,
            // and any other control gets an empty message.
            string msg;
            if (trview != null)
                msg = Resources.EditCommand_ReclassifyAllFilesMessage;
            else if (listview != null)
                msg = Resources.EditCommand_ReclassifySelectedFilesMessage;
            else msg = string.Empty;

            var form = new CustomMessageForm();
            form.Caption = Resources.EditCommand_ReclassifyAiCaption;
            form.Message = msg;
            form.AddButton(Resources.EditCommand_ReclassifyButton, DialogResult.Yes);
            form.AddButton(Resources.Common_Cancel, DialogResult.Cancel);
            form.HelpTooltip = Resources.EditCommand_SkipManuallyModifiedTooltip;
            form.Show(MainForm, Resources.EditCommand_SkipManuallyModifiedFilesLabel, skipExcludedFiles);

            // Only the Reclassify button (Yes) continues; Cancel or closing the dialog stops.
            if (!Equals(form.DialogResult, DialogResult.Yes))
                return;

            skipExcludedFiles = form.Checked;

            // Grab current category
            AssetCategory currentCategory = MainForm.CurrentCategory;

            if (trview != null)
            {
                // When the focused node's own tree is a TreeviewAsset, it replaces the target, so
                // the category check below uses the tree holding the focus.
                var fivol = GetFocusedNode();

                if (fivol?.TreeView is TreeviewAsset v)
                    trview = v;

                List<ShellTreeNode> nodes = GetProcessedTreeNodes();

                if (trview is TreeviewCategory)
                {
                    // Adjust to clean up category database if the category list was processed directly.

                    long[] categories = nodes.OfType<Favorites>().Select(node => node.DbIndex).ToArray();
                    var allFiles = new List<string>();

                    // The current list's files are sent for classification only when the focused
                    // node is selected; otherwise only cleanup directories are sent.
                    if (fivol?.IsSelected is true)
                        allFiles = MainForm.CurrentList.GetAllItems(true).Select(item => item.Name).ToList();

                    RunInBackground(() =>
                    {
                        // Read before the removal call, then passed to the tray as cleanup
                        // directories.
                        string[] beforeDirectories = PluginContext.DataBase?.GetDbService()?.GetFileDirectoriesByCategories(categories) ?? Array.Empty<string>();

                        PluginContext.DataBase?.GetDbService()?.RemoveAiClassificationsByCategories(categories, skipExcludedFiles);

                        StartClassification(allFiles, currentCategory, beforeDirectories);
                    },
                    () =>
                    {
                        MainForm.StatusDataPanel.UpdateData();
                    });
                }
                else
                {
                    var dirs = new List<string>();
                    var topFolders = new List<ShellTreeNode>();

                    // Collects the top subfolders of each processed node; if none qualify, the
                    // nodes themselves are used below.
                    foreach (var folder in nodes)
                        SearchTree.GetNodeTopSubfolders(folder, topFolders);

                    // Add all listed selected top folders and subfolders.
                    foreach (var folder in topFolders)
                    {
                        // Catalog nodes and folders missing on disk are skipped.
                        if (folder is not Catalog && AssetDirectory.Exists(folder.Name))
                            dirs.Add(folder.Name);
                    }

                    if (dirs.Count == 0)
                    {
                        foreach (var folder in nodes)
                        {
                            if (folder is not Catalog && AssetDirectory.Exists(folder.Name))
                                dirs.Add(folder.Name);
                        }
                    }

                    // The same optimized list drives both the database removal and the tray
                    // cleanup directories.
                    string[] optimized = AssetDirectory.GetOptimizedDirs(dirs);

                    var allFiles = new List<string>();

                    if (fivol?.IsSelected is true)
                        allFiles = MainForm.CurrentList.GetAllItems(true).Select(item => item.Name).ToList();

                    RunInBackground(() =>
                    {
                        // Delete everything in the selected directories from the database, we will re-import it.
                        PluginContext.DataBase?.GetDbService()?.RemoveAiClassificationsForDirectories(optimized, skipExcludedFiles);

                        StartClassification(allFiles, currentCategory, optimized);
                    },
                    () =>
                    {
                        MainForm.StatusDataPanel.UpdateData();
                    });
                }
            }
            else if (listview != null)
            {
                // Extract selected files.
                var selectedItems = listview.SelectedShellItems.ToList();
                var allFiles = selectedItems.Select(item => item.Name).ToList();
                // Parent directories with any trailing separator trimmed and case-sensitive
                // duplicates removed; C:\A\x.png and C:\A\y.png give the single entry C:\A.
                string[] allDirectories = allFiles.Select(file => Path.GetDirectoryName(file).TrimEnd(Path.DirectorySeparatorChar)).Distinct().ToArray();

                // Only items implementing IDataBaseItem contribute database ids.
                long[] fileDataIds = selectedItems.OfType<IDataBaseItem>().Select(item => item.DbIndex).ToArray();

                RunInBackground(() =>
                {
                    // Delete previous ones from the database, we are going to re-import them.
                    PluginContext.DataBase?.GetDbService()?.RemoveAiClassifications(fileDataIds, allDirectories, skipExcludedFiles);

                    // No cleanup directories are passed, so the tray receives only the file list
                    // and its settings.
                    StartClassification(allFiles, currentCategory);
                },
                () =>
                {
                    // After the background work, each selected item's shell is reset from its name
                    // and the selection is reapplied, with drawing suspended so the list repaints
                    // once.
                    listview.SuspendDrawing();

                    listview.ClearSelection();

                    foreach (var item in selectedItems)
                        item.SetShell(item.Name);

                    listview.SelectItems(selectedItems, true);

                    listview.ResumeDrawing(true);

                    MainForm.StatusDataPanel.UpdateData();
                });
            }
        }

        private void RunInBackground(Action work, Action uiCompleted)
        {
            // Re-entrancy guard.
            if (Interlocked.CompareExchange(ref _reclassifyRunning, 1, 0) != 0)
            {
                // A request while another run is active only shows this message and leaves the
                // flag untouched.
                MessageBox.Show(
                    MainForm,
                    Resources.EditCommand_ReclassifyAiInProgressMessage,
                    Resources.EditCommand_ReclassifyAiCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Captured on the UI thread so the worker never reads MainForm itself.
            MainFormBase form = MainForm;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // Exceptions are logged and swallowed, so the flag reset and UI callback still
                    // happen.
                    work();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "ReclassifyAI background work failed");
                }
                finally
                {
                    // The flag is cleared before the callback is posted, so a new run can start
                    // while the callback is still queued.
                    Interlocked.Exchange(ref _reclassifyRunning, 0);

                    try
                    {
                        // BeginInvoke posts without waiting; if the form is disposed or has no
                        // handle, the callback is skipped.
                        if (uiCompleted != null && form != null && !form.IsDisposed && form.IsHandleCreated)
                            form.BeginInvoke(uiCompleted);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Warn(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Sends the file and/or directory commands to the running tray instance.
        /// </summary>
        /// <param name="allFiles">Files to classify. A temp file is written for the tray to read.</param>
        /// <param name="currentCategory">Asset category the files came from (selects the database table for scenes and maps).</param>
        /// <param name="cleanupDirs">Directories passed to the tray for cleanup. Null = nothing.</param>
        internal static void StartClassification(List<string> allFiles, AssetCategory currentCategory, IEnumerable<string> cleanupDirs = null)
        {
            // Each command is a "--name\nvalue" string. A Scene run with files yields filelist,
            // assetType, maxVersion and sqltype ScenesTable, then ForceOpen.
            var commands = new List<string>();

            // Blank entries are dropped and duplicates removed ignoring case, so "C:\A" and "c:\a"
            // count once.
            List<string> cleanDirs = cleanupDirs != null
                ? cleanupDirs.Where(d => !string.IsNullOrWhiteSpace(d)).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                : null;
            if (cleanDirs != null && cleanDirs.Count > 0)
            {
                // Only the temp file's path goes into the argument; the directory list itself is
                // in the UTF-8 file.
                string tempCleanup = Path.GetTempFileName();
                File.WriteAllLines(tempCleanup, cleanDirs, Encoding.UTF8);
                commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.cleanupDirs, tempCleanup));
            }

            if (allFiles != null && allFiles.Any())
            {
                string temp = Path.GetTempFileName();
                File.WriteAllLines(temp, allFiles, Encoding.UTF8);

                // Categories other than Scene and Textures get no sqltype argument below.
                commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.filelist, temp));
                commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.assetType, currentCategory));
                commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.maxVersion, MaxScript.MaxVersion));

                // Select the database table for the current category.
                if (currentCategory == AssetCategory.Scene)
                    commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.sqltype, AssetAI.AnalyzeMode.ScenesTable));
                else if (currentCategory == AssetCategory.Textures)
                    commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.sqltype, AssetAI.AnalyzeMode.MaterialTable));
            }

            // With neither cleanup directories nor files, nothing is sent and the tray is not
            // asked to open.
            if (commands.Count == 0)
                return;

            // The open-window request is always appended last.
            commands.Add(string.Format("--{0}\n{1}", AssetAI.Arguments.ForceOpen, AssetAI.Actions.OpenWindow));
            AssetAI.SendArgumentsToRunningInstance(commands.ToArray());
        }

        public override void UpdateState(bool fastLook = false)
        {
            // Any category other than Scene hides and disables the command.
            if (MainForm.CurrentCategory != AssetCategory.Scene)
            {
                Visible = false;
                Enabled = false;
                return;
            }

            Control control = TargetControl;

            if (control is TreeviewAsset)
            {
                // A tree with no focused ShellTreeNode disables the command but leaves Visible as
                // it was.
                if (GetFocusedNode() is not ShellTreeNode node)
                {
                    Enabled = false;
                    return;
                }

                // Smart lists are read only; show the command disabled.
                if (node is SmartCategory || GetProcessedTreeNodes().Any(n => n is SmartCategory))
                {
                    Visible = true;
                    Enabled = false;
                    return;
                }
            }
            else if (control is ShellListView listview)
            {
                // A list with nothing selected is disabled, with visibility unchanged.
                if (listview.SelectedIndices.Count == 0)
                {
                    Enabled = false;
                    return;
                }
            }
            else
            {
                // Any other control type disables the command.
                Enabled = false;
                return;
            }

            Visible = true;
            Enabled = true;
        }
    }
}
