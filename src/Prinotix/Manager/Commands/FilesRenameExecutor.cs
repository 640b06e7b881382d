/*
 * Renames the files shown in a shell list view. The requested old-to-new mappings are planned into
 * ordered steps, run batch by batch, and partial work is undone when a batch goes wrong. Execute
 * plans with RenamePlanner using PathExists, prepares each batch's list items, then passes the
 * batch to MassItemsRename. Every step that succeeds is recorded in a set keyed by StepKey.
 * Batching stops at the first batch that throws or leaves a step undone, and RenameOutcome then
 * chooses which mappings count as completed and which steps to reverse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    internal sealed class FilesRenameExecutor : IRenameExecutor
    {
        private readonly ShellListView _listView;

        public FilesRenameExecutor(ShellListView listView)
        {
            // The list view is needed for every rename call and for finding the owner form of the
            // message boxes.
            _listView = listView ?? throw new ArgumentNullException("listView");
        }

        public RenameResult Execute(RenameRequest request)
        {
            // This one watch covers the whole call: its reading after planning is logged as plan
            // time and its final reading as the total.
            Stopwatch watch = Stopwatch.StartNew();
            long prepareMilliseconds = 0L;
            long renameMilliseconds = 0L;
            List<RenameEntry> entries = (from mapping in request.Mappings
                                         select new RenameEntry(mapping.OldPath, mapping.NewPath)).ToList();
            RenamePlan plan = RenamePlanner.Plan(entries, new RenamePlannerOptions
            {
                Exists = PathExists
            });
            long planMilliseconds = watch.ElapsedMilliseconds;
            // Case-insensitive, so step keys that differ only in letter case are treated as the
            // same step.
            HashSet<string> performed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Shared across all batches; MassItemsRename appends the mappings it could not apply.
            List<NameMapping> failedMappings = new List<NameMapping>();
            foreach (IReadOnlyList<RenameStep> batch in RenameBatching.Split(plan.Steps))
            {
                List<NameMapping> mappings = (from step in batch
                                              select new NameMapping(step.From, step.To)).ToList();
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Prepare and rename times are measured separately and summed over batches for the
                // log line.
                PrepareItems(mappings);
                prepareMilliseconds += stopwatch.ElapsedMilliseconds;
                stopwatch.Restart();
                List<NameMapping> renamed = new List<NameMapping>();
                bool failed = false;
                try
                {
                    MassItemsRename.RenameItems(_listView, mappings, keepExtension: false, sparseBatch: true, renamed, failedMappings);
                }
                catch (Exception ex)
                {
                    // Mappings already added to renamed before the exception are still recorded in
                    // performed below, so rollback can take them into account.
                    failed = true;
                    Logging.Instance.Error(ex, "Rename batch failed", null);
                    MessageBox.Show(_listView.FindForm(), ex.Message, Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                renameMilliseconds += stopwatch.ElapsedMilliseconds;
                foreach (NameMapping renamedMapping in renamed)
                {
                    performed.Add(StepKey(renamedMapping.OldPath, renamedMapping.NewPath));
                }
                if (failed)
                {
                    // After an exception no further batch is attempted, whatever remains in the
                    // plan.
                    break;
                }
                // A batch that lost any step is aborting; later dependent batches
                // would be based on a state that never happened on disk.
                if (batch.Any((RenameStep step) => !performed.Contains(StepKey(step.From, step.To))))
                {
                    break;
                }
            }
            // What actually happened on disk: a mapping only counts as renamed once its
            // own step succeeded.
            RenameOutcome renameOutcome = RenameOutcome.Evaluate(plan, (string from, string to) => performed.Contains(StepKey(from, to)));
            List<NameMapping> rolledBack = new List<NameMapping>();
            List<NameMapping> rollbackFailed = new List<NameMapping>();
            if (renameOutcome.Rollback.Count > 0)
            {
                try
                {
                    List<NameMapping> rollbackMappings = (from entry in renameOutcome.Rollback
                                                          select new NameMapping(entry.OldPath, entry.NewPath)).ToList();
                    MassItemsRename.RenameItems(_listView, rollbackMappings, keepExtension: false, sparseBatch: true, rolledBack, rollbackFailed);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "Rename rollback failed", null);
                }
                // With three rollback steps and only two reported as reverted, the user is shown
                // "2 of 3".
                if (rolledBack.Count < renameOutcome.Rollback.Count)
                {
                    Logging.Instance.Error(string.Format("[Rename] rollback incomplete: {0} of {1} steps", rolledBack.Count, renameOutcome.Rollback.Count));
                    MessageBox.Show(_listView.FindForm(), string.Format(Resources.Renamer_RollbackIncomplete, rolledBack.Count, renameOutcome.Rollback.Count), Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            List<NameMapping> applied = renameOutcome.Completed.Select((RenameEntry entry) => new NameMapping(entry.OldPath, entry.NewPath)).ToList();
            Logging.Instance.Info(string.Format("[Rename] requested={0}, planned={1}, numbered={2}, skipped={3}, steps={4}, applied={5}, rollbackSteps={6}, rolledBack={7}; plan={8} ms, prepare={9} ms, rename={10} ms, total={11} ms", entries.Count, plan.RenameCount, plan.NumberedCount, plan.SkippedCount, plan.Steps.Count, applied.Count, renameOutcome.Rollback.Count, rolledBack.Count, planMilliseconds, prepareMilliseconds, renameMilliseconds, watch.ElapsedMilliseconds));
            // The request is changed in place, so the caller's mapping list afterwards holds only
            // the applied renames.
            request.Mappings.Clear();
            request.Mappings.AddRange(applied);
            // Keys are built in reverse order to match forward mappings: a failed rollback B→A
            // gives "A|B", which removes the failed mapping A→B from the dependents.
            HashSet<string> reverted = new HashSet<string>(rollbackFailed.Select((NameMapping mapping) => mapping.NewPath + "|" + mapping.OldPath), StringComparer.OrdinalIgnoreCase);
            List<NameMapping> dependents = failedMappings.Where((NameMapping mapping) => !reverted.Contains(mapping.OldPath + "|" + mapping.NewPath)).ToList();
            return new RenameResult(applied, plan.NumberedCount, plan.SkippedCount)
            {
                Dependents = dependents
            };
        }

        /// <summary>
        /// Finds list items whose key equals each old path, skipping subitems. An item without a
        /// shell object gets one attached when its name is an existing file. For items with a shell
        /// object, DependentFiles is read before the rename runs.
        /// </summary>
        private void PrepareItems(IEnumerable<NameMapping> mappings)
        {
            foreach (NameMapping mapping in mappings)
            {
                ListViewItem[] source = _listView.Items.Find(mapping.OldPath, false);
                foreach (ListItemBase item in source.OfType<ListItemBase>())
                {
                    if (item.Shell == null && !string.IsNullOrWhiteSpace(item.Name) && FileEx.Exists(item.Name))
                    {
                        item.SetShell(item.Name);
                    }
                    if (item.Shell != null)
                    {
                        GC.KeepAlive(item.DependentFiles);
                    }
                }
            }
        }

        /// <summary>
        /// The separator joins both paths into one set key; from "C:\a" and to "C:\b" give
        /// "C:\a|C:\b".
        /// </summary>
        private static string StepKey(string from, string to)
        {
            return from + "|" + to;
        }

        private static bool PathExists(string path)
        {
            // A name held by a directory counts as taken, not only one held by a file.
            return Prinotix.IO.FileEx.Exists(path) || System.IO.Directory.Exists(path);
        }
    }
}
