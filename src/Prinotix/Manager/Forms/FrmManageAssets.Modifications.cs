/*
 * Plans a set of folder renames through RenamePlanner, runs the planned steps deepest path first,
 * and stops at the first step that fails. Each step goes through the caller's renameEntry
 * callback, with an optional disk check that accepts a rename which reported failure but happened
 * anyway. RenameOutcome then decides, from the steps actually performed, which entries are
 * complete and which must be undone. Each undo is matched back to its planned step and renamed to
 * that step's source path. The result carries the plan, the completed entries and the rollback
 * counts.
 */
namespace Prinotix.Manager.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prinotix.IO.Shell;

    /// <summary>Outcome of a folder rename run.</summary>
    public sealed class FolderRenameRunResult
    {
        internal FolderRenameRunResult(RenamePlan plan, IReadOnlyList<RenameEntry> completed, int rollbackCount, int rollbackFailed, bool failed)
        {
            this.Plan = plan;
            this.Completed = completed;
            this.RollbackCount = rollbackCount;
            this.RollbackFailed = rollbackFailed;
            this.Failed = failed;
        }

        public RenamePlan Plan { get; }
        public IReadOnlyList<RenameEntry> Completed { get; }
        /// <summary>
        /// Number of entries the outcome asked to roll back; RollbackFailed counts those that could
        /// not be undone.
        /// </summary>
        public int RollbackCount { get; }
        public int RollbackFailed { get; }
        public bool Failed { get; }
    }

    /// <summary>
    /// Renames folders by a plan, deepest first. Rolls back finished steps on failure
    /// and counts steps whose rollback fails.
    /// </summary>
    public static class FolderRenameRunner
    {
        public static FolderRenameRunResult Run(
            IReadOnlyList<RenameEntry> entries,
            Func<string, bool> exists,
            Func<int, string, bool> renameEntry,
            Func<string, string, bool> isRenamedOnDisk = null,
            Func<int, string, bool> syncAfterDiskRename = null,
            Action<string> log = null,
            Func<string, int, string> numberer = null,
            Func<string, string> tempName = null)
        {
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }
            if (exists == null)
            {
                throw new ArgumentNullException(nameof(exists));
            }
            if (renameEntry == null)
            {
                throw new ArgumentNullException(nameof(renameEntry));
            }
            // Without a numberer, the number is appended after a space: ("D:\Assets\Chair", 2)
            // gives "D:\Assets\Chair 2".
            RenamePlannerOptions options = new RenamePlannerOptions
            {
                Exists = exists,
                Numberer = numberer ?? new Func<string, int, string>((path, number) => path + " " + number.ToString()),
                TempName = tempName,
            };
            RenamePlan plan = RenamePlanner.Plan(entries, options);
            // Deepest source paths run first, so renaming a parent does not change the path of a
            // child still waiting; steps of equal depth keep their plan order.
            List<RenameStep> ordered = plan.Steps
                .Select((step, index) => new { step, index })
                .OrderByDescending(item => PathDepth(item.step.From))
                .ThenBy(item => item.index)
                .Select(item => item.step)
                .ToList();
            // Case-insensitive, so lookups from RenameOutcome match steps whose paths differ only
            // by case.
            HashSet<string> performed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // A rename that reported failure may still have happened on disk; accept it once the tree node follows.
            Func<int, string, string, bool> renamedOnDisk = (entryIndex, from, to) =>
            {
                if (isRenamedOnDisk == null || !isRenamedOnDisk(from, to))
                {
                    return false;
                }
                if (syncAfterDiskRename == null || syncAfterDiskRename(entryIndex, to))
                {
                    return true;
                }
                log?.Invoke("[Rename] folder was renamed on disk, but its tree node is out of sync; stopping: " + from + " -> " + to);
                return false;
            };

            bool failed = false;
            foreach (RenameStep step in ordered)
            {
                // A step counts as done when the callback succeeds, or when the disk shows the
                // rename and the tree node was synced; any other step ends the forward pass.
                if (!renameEntry(step.EntryIndex, step.To) && !renamedOnDisk(step.EntryIndex, step.From, step.To))
                {
                    failed = true;
                    log?.Invoke("[Rename] folder rename failed: " + step.From + " -> " + step.To);
                    break;
                }
                performed.Add(StepKey(step.From, step.To));
            }
            // The outcome sees only steps recorded in performed, so the failed step and every step
            // after it count as not done.
            RenameOutcome outcome = RenameOutcome.Evaluate(plan, (from, to) => performed.Contains(StepKey(from, to)));
            int rollbackFailed = 0;
            foreach (RenameEntry back in outcome.Rollback)
            {
                // A rollback entry runs opposite to its step: its OldPath is the step's To and its
                // NewPath the step's From.
                RenameStep match = plan.Steps.FirstOrDefault(candidate =>
                    string.Equals(candidate.To, back.OldPath, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(candidate.From, back.NewPath, StringComparison.OrdinalIgnoreCase));
                // An entry with no matching step counts as a failed rollback; otherwise the entry
                // is renamed back to the step's source, again accepting a rename found on disk.
                if (match == null || (!renameEntry(match.EntryIndex, back.NewPath) && !renamedOnDisk(match.EntryIndex, back.OldPath, back.NewPath)))
                {
                    rollbackFailed++;
                    log?.Invoke("[Rename] folder rollback failed: " + back.OldPath + " -> " + back.NewPath);
                }
            }
            return new FolderRenameRunResult(plan, outcome.Completed, outcome.Rollback.Count, rollbackFailed, failed);
        }

        /// <summary>
        /// Counts both separator kinds, so "C:\A\B" has depth 2 and "C:\A" depth 1; null counts as
        /// 0.
        /// </summary>
        private static int PathDepth(string path)
        {
            return (path ?? string.Empty).Count(ch => ch == '\\' || ch == '/');
        }

        /// <summary>
        /// The "|" join gives each from/to pair one key in the performed set.
        /// </summary>
        private static string StepKey(string from, string to)
        {
            return from + "|" + to;
        }
    }
}
