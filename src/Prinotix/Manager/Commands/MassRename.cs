using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Configuration;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using static Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Commands
{
    class MassRename : ListItemCommand
    {
        const string RenameJournalContext = "files";

        public MassRename(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.FILES_RENAME;
            Caption = EditCommand_BulkAssetRenamerCaption;
        }

        public override void Execute()
        {
            UpdateState();
            
            if (!Enabled || ListView == null) return;

            var context = CreateRenameContext();
            if (context == null) return;
            var form = context.Form;
            var allowedItems = context.AllowedItems;
            form.TranslationProvider = new NameTranslationProvider();

            if (ListView is ShellListView shellListView && shellListView.TreeView?.Type == AssetCategory.Explorer)
                form.AiNameProvider = new AiNameProvider(ListView.Plugin, MapItemsByPath(allowedItems));

            // Immediate apply: the form renames through the handlers instead of returning the edited items.
            if (context.Executor != null && form.SupportsImmediateApply)
            {
                // Here the form drives renames itself, and every applied batch is journalled for
                // undo.
                form.ApplyHandler = request => RunRename(context, request, true);
                form.UndoHandler = () => UndoLastRename(context);
            }

            ListView?.SuspendDrawing();
            
            // Update the command states. We open a modal dialog, so any shortcut key event will be taken away.
            // Therefore it's necessary to trigger all command updates manually, so for example the Undo becomes available.
            OnRunCommand();

            var result = BlurHelper.ShowDialogWithBlur((Form)MainForm, form);
            List<NameMapping> mappings;
            // In immediate mode the edits were already performed through the handlers, so only the
            // applied mappings are collected; an empty list means nothing to refresh.
            if (form.UsesImmediateApply)
            {
                mappings = form.AppliedMappings;
                if (mappings.Count == 0) { ListView?.ResumeDrawing(true); OnCompleteCommand(); return; }
            }
            else
            {
                // Every early return must resume drawing and complete the command, or the list
                // stays suspended.
                if (result == DialogResult.Cancel) { ListView?.ResumeDrawing(true); OnCompleteCommand(); return; }
                mappings = new List<NameMapping>();
                foreach (var item in form.Items)
                    if (item.OldFileName != item.NewFileName) mappings.Add(new NameMapping(item.OldFileName, item.NewFileName));
                RunRename(context, new RenameRequest(form.Items, form.AllowShellRename, mappings), false);
            }
            // Items without a thumbnail are flagged for re-initialisation so the new names get
            // thumbnails.
            foreach (var item in allowedItems) if (item.Thumbnail == null) item.HasThumbnail = ThumbFlag.ReInit;
            ListView?.ResumeDrawing(true);
            base.OnCompleteCommand(mappings);
        }

        private RenameResult RunRename(RenameContext context, RenameRequest request, bool writeJournal)
        {
            // FileEx update dependent assets too. However, let's call GC collect to be sure.
            GC.Collect();
            Application.DoEvents();
            // Removing before adding keeps the handler subscribed once even if a previous run left
            // it attached.
            FileProcess.OnErrorHandler -= FileProcess_OnErrorHandler;
            FileProcess.OnErrorHandler += FileProcess_OnErrorHandler;
            RenameResult renameResult;
            try
            {
                // Without an executor the requested mappings are reported as done with zero
                // numbered and zero skipped.
                renameResult = context.Executor?.Execute(request) ?? new RenameResult(request.Mappings, 0, 0);
            }
            finally
            {
                // Unsubscribed in finally so an exception from the executor does not leave the
                // handler firing for later unrelated file operations.
                FileProcess.OnErrorHandler -= FileProcess_OnErrorHandler;
            }

            // Only immediate applies write a journal; undo passes false so it does not overwrite
            // the journal it is restoring from.
            if (writeJournal && renameResult.Mappings.Count > 0)
            {
                try
                {
                    var entries = renameResult.Mappings.Select(mapping => new RenameEntry(mapping.OldPath, mapping.NewPath)).ToList();
                    var dependents = renameResult.Dependents.Select(mapping => new RenameEntry(mapping.OldPath, mapping.NewPath)).ToList();
                    // Times are stored in UTC and converted to local only when shown in the undo
                    // prompt.
                    new RenameJournal(RenameJournalContext, DateTime.UtcNow, entries, dependents).Save(RenameJournal.DefaultPath);
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, "Rename journal was not saved");
                }
            }

            return renameResult;
        }

        private RenameResult UndoLastRename(RenameContext context)
        {
            var journal = RenameJournal.Load(RenameJournal.DefaultPath);
            // A journal written by another rename context is not ours to undo; null signals that
            // nothing was undone, unlike the cancelled result below.
            if (journal == null || journal.Context != RenameJournalContext) return null;
            var journalEntries = journal.Entries.Concat(journal.Dependents).ToList();
            string sample = string.Join(Environment.NewLine, journalEntries.Take(3).Select(entry => "  " + AssetPath.GetFileName(entry.NewPath)));
            // With 5 entries, three names are listed followed by "...".
            if (journalEntries.Count > 3) sample += Environment.NewLine + "  ...";
            string message = string.Format(Renamer_UndoConfirm, journalEntries.Count, journal.TimeUtc.ToLocalTime().ToString("g"), sample);
            if (MessageBox.Show(context.Form, message, Renamer_UndoLastRename, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return RenameResult.CreateCancelled();

            var entries = journal.GetUndoEntries();
            var dependentEntries = journal.GetUndoDependentEntries();
            var mappings = entries.Concat(dependentEntries).Select(entry => new NameMapping(entry.OldPath, entry.NewPath)).ToList();
            var restoredResult = RunRename(context, new RenameRequest(Array.Empty<ListItemRename>(), true, mappings), false);

            // The restored set is keyed on the undo source, so comparison is case-insensitive to
            // match Windows paths; an entry counts as restored only if the executor reported it
            // back.
            var restored = new HashSet<string>(restoredResult.Mappings.Select(mapping => mapping.OldPath), StringComparer.OrdinalIgnoreCase);
            var remainingEntries = entries.Where(entry => !restored.Contains(entry.OldPath)).ToList();
            var remainingDependents = dependentEntries.Where(entry => !restored.Contains(entry.OldPath)).ToList();
            // Only the main entries are "the last rename"; dependent records are restored alongside them
            // and must not be reported as part of the rename the user undid.
            var mainSources = new HashSet<string>(entries.Select(entry => entry.OldPath), StringComparer.OrdinalIgnoreCase);
            // Counts are taken from the whole undo run, while the mappings are limited to main
            // entries.
            var renameResult = new RenameResult(restoredResult.Mappings.Where(mapping => mainSources.Contains(mapping.OldPath)).ToList(), restoredResult.NumberedCount, restoredResult.SkippedCount);
            // An undo that restored everything deletes the journal, so a second undo finds nothing
            // and returns null.
            if (remainingEntries.Count == 0 && remainingDependents.Count == 0)
            {
                // Everything is back; the journal has served its purpose.
                RenameJournal.Delete(RenameJournal.DefaultPath);
                return renameResult;
            }

            // Keep the journal for the entries that were not restored, so the undo can be retried later.
            // Each kept entry remembers its journal position, so the remaining entries stay in reverse order when another entry fails during undo.
            var retryableEntries = KeepRetryable(journal.Entries, remainingEntries);
            var retryableDependents = KeepRetryable(journal.Dependents, remainingDependents);
            try
            {
                if (retryableEntries.Count == 0 && retryableDependents.Count == 0) RenameJournal.Delete(RenameJournal.DefaultPath);
                else new RenameJournal(journal.Context, journal.TimeUtc, retryableEntries, retryableDependents).Save(RenameJournal.DefaultPath);
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "Rename journal was not updated after a partial undo");
            }

            var notRestored = remainingEntries.Concat(remainingDependents).ToList();
            Proxy.Logging.Instance.Error($"[Rename] undo restored {restoredResult.Mappings.Count} of {mappings.Count}; not restored:{Environment.NewLine}" + string.Join(Environment.NewLine, notRestored.Select(entry => $"  {entry.OldPath} -> {entry.NewPath}")));
            string notRestoredSample = string.Join(Environment.NewLine, notRestored.Take(5).Select(entry => "  " + AssetPath.GetFileName(entry.OldPath)));
            if (notRestored.Count > 5) notRestoredSample += Environment.NewLine + "  ...";
            MessageBox.Show(context.Form, string.Format(Renamer_UndoPartial, restoredResult.Mappings.Count, mappings.Count, retryableEntries.Count + retryableDependents.Count, notRestoredSample), Renamer_UndoLastRename, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return renameResult;
        }

        // Keeps the journal entry of each failed entry whose source still exists, in its original journal position.
        private static List<RenameEntry> KeepRetryable(IReadOnlyList<RenameEntry> journalEntries, IEnumerable<RenameEntry> failedUndo)
        {
            // The key joins the undo entry as NewPath|OldPath because undo entries are the journal
            // entries reversed; the journal side below builds OldPath|NewPath, so both keys name
            // the same forward rename. Only entries whose source still exists are kept, since a
            // retry cannot restore a file that is gone.
            var keys = new HashSet<string>(failedUndo.Where(entry => FileEx.Exists(entry.OldPath) || Directory.Exists(entry.OldPath)).Select(entry => entry.NewPath + "|" + entry.OldPath), StringComparer.OrdinalIgnoreCase);
            // Filtering journalEntries rather than failedUndo keeps the saved journal order, so a
            // later undo still reverses in the right order.
            return journalEntries.Where(entry => keys.Contains(entry.OldPath + "|" + entry.NewPath)).ToList();
        }

        RenameContext CreateRenameContext()
        {
            if (ListView is AssetListView listView)
            {
                var allowedItems = GetAllowedAssets();
                // The cast holds because GetAllowedAssets returns only AssetListItem instances.
                var files = allowedItems.Select(item => ((AssetListItem) item).AssetFile).ToArray();
                if (!files.Any())
                {
                    MessageBox.Show(listView, EditCommand_PleaseSelectItemsToRenameMessage, Caption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                
                // The cast assumes the current max file is an AssetItem; otherwise it throws.
                var assetItem = (AssetItem) listView.CurrentMaxFile;
                var form = new AdvancedAssetRenamerForm(files, assetItem.ResolvedFile, listView.Plugin);
                return new RenameContext(form, new AssetsRenameExecutor(MainForm, listView, allowedItems), allowedItems);
            }
            
            if (ListView is ShellListView shellListView && shellListView.TreeView?.Type == AssetCategory.Materials)
            {
                var allowedItems = GetAllowedItems();
                var fileNames = allowedItems.Select(item => item.Text).ToArray();
                if (!fileNames.Any())
                {
                    MessageBox.Show(ListView, EditCommand_PleaseSelectItemsToRenameMessage, Caption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }

                return new RenameContext(new AdvancedFileRenamerForm(fileNames, ListView.Plugin), new MaterialsRenameExecutor(), allowedItems);
            }

            {
                var allowedItems = GetAllowedItems();
                var items = allowedItems.Select(CreateRenameItem).ToArray();
                if (!items.Any())
                {
                    MessageBox.Show((Form)MainForm, EditCommand_PleaseSelectItemsToRenameMessage, Caption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }

                var showNamingType = ListView is ShellListView filesListView &&
                                     filesListView.TreeView?.Type == AssetCategory.Explorer;
                var form = new AdvancedFileRenamerForm(items, ListView.Plugin, showNamingType);
                if (MainForm is MainFormBase viewerOwner)
                {
                    form.OpenInAssetViewer = item =>
                    {
                        viewerOwner.SetAssetViewerList(item.ListView as ListViewBase);
                        viewerOwner.ShowAssetViewerWindow(item);
                    };
                    form.UpdateAssetViewer = item =>
                    {
                        viewerOwner.SetAssetViewerList(item.ListView as ListViewBase);
                        viewerOwner.OpenViewport3DWindow(item, true);
                    };
                    form.FormClosed += (sender, args) => viewerOwner.ResetAssetViewerList();
                }
                // Without a main form no executor is created, which also disables immediate apply.
                var executor = MainForm != null ? new FilesRenameExecutor((ShellListView) ListView) : null;
                return new RenameContext(form, executor, allowedItems);
            }
        }

        sealed class RenameContext
        {
            public RenameContext(FormAdvancedFileRenamerBase form, IRenameExecutor executor, IReadOnlyList<ListItemBase> allowedItems)
            {
                Form = form;
                Executor = executor;
                AllowedItems = allowedItems;
            }

            public FormAdvancedFileRenamerBase Form { get; }

            public IRenameExecutor Executor { get; }

            public IReadOnlyList<ListItemBase> AllowedItems { get; }
        }

        static IReadOnlyDictionary<string, ListItemBase> MapItemsByPath(IEnumerable<ListItemBase> items)
        {
            var result = new Dictionary<string, ListItemBase>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
            {
                var path = CreateRenameItem(item).Path;
                // The first item per path wins; blank paths are skipped because they cannot be
                // looked up.
                if (!String.IsNullOrWhiteSpace(path) && !result.ContainsKey(path)) result[path] = item;
            }
            return result;
        }

        static RenameItem CreateRenameItem(ListItemBase item)
        {
            string path = item.Shell?.ParsingName;
            // Falls back to the item name only when it is a rooted path.
            if (String.IsNullOrWhiteSpace(path) && !String.IsNullOrWhiteSpace(item.Name) && AssetPath.IsPathRooted(item.Name)) path = item.Name;

            // For .max files ItemDataIfCreated is the cache record itself, so pre-init it already knows version
            // and renderer. DbIndex matches it to a dependent-row cache hit (FileEx's own expected version).
            long dbIndex = (item as ShellListItem)?.DbIndex ?? 0L;
            if (item is MaxFileListItem)
            {
                var data = item.ItemDataIfCreated;
                // Only an initialised cache record is trusted; otherwise version 0 and no renderer
                // are passed.
                if (data != null && data.IsInit) return RenameItem.FromCache(path, dbIndex, data.FileVersion, data.FileRenderer);
            }

            return new RenameItem(path, dbIndex, 0, null, false);
        }

        private void FileProcess_OnErrorHandler(FileProcess fileProcess, FileProcess.Options options, IEnumerable<Exception> exceptions)
        {
            // The handler removes itself on the first call, so only the first error batch of a run
            // is shown.
            FileProcess.OnErrorHandler -= FileProcess_OnErrorHandler;
            if (!exceptions.Any())
                return;

            // Only the first exception's message is shown; the rest are dropped.
            var firstException = exceptions.First();
            MessageBox.Show((Form)MainForm, firstException.Message, Common_Error,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            base.UpdateParentShortcut();

            if (ListView is ShellListView shellListView)
            {
                // The Content listview has no node selected. Disable for special or assets in use.
                if (shellListView.CurrentNode == null || 
                     shellListView.TreeView == null ||
                    (shellListView.TreeView.Type == AssetCategory.Materials && 
                      (shellListView.CurrentNode.Flags.HasAnyEnum(NodeFlags.SpecialTreeNode, NodeFlags.InUseTreeNode) || 
                      shellListView.CurrentNode is Favorites)))
                {
                    Enabled = false;
                    return;
                }
            }

            Visible = true;
            Enabled = true;
        }

        List<ListItemBase> GetAllowedAssets()
        {
            var items = ListView.SelectedShellItems.OfType<AssetListItem>().ToList();
            // Items whose asset file cannot be relinked, or is missing, are excluded from
            // renaming.
            items.RemoveAll(assetItem => assetItem?.AssetFile?.CanRelink != true);
            
            return items.Cast<ListItemBase>().ToList();
        }
        
        List<ListItemBase> GetAllowedItems()
        {
            return ListView.SelectedShellItems.ToList();
        }
    }
}
