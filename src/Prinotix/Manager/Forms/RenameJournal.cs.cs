using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Describes one executed rename.
    /// </summary>
    public sealed class RenameEntry
    {
        public RenameEntry(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public string OldPath { get; }

        public string NewPath { get; }
    }

    /// <summary>
    /// The journal of the last rename: enough to undo it.
    /// </summary>
    public sealed class RenameJournal
    {
        public const string FileName = "rename_journal.txt";

        private const string Header = "PRINOTIX-RENAME-JOURNAL\t1";

        // 'D' marks a row describing a dependent file: dependents follow
        // the entry's rename and are undone with it.
        private const string DependentMark = "D";

        public RenameJournal(string context, DateTime timeUtc,
            IReadOnlyList<RenameEntry> entries,
            IReadOnlyList<RenameEntry> dependents = null)
        {
            Context = context ?? string.Empty;
            TimeUtc = timeUtc;
            Entries = entries ?? throw new ArgumentNullException(nameof(entries));
            Dependents = dependents ?? new RenameEntry[0];
        }

        /// <summary>
        /// The context the journal was written in.
        /// </summary>
        public string Context { get; }

        public DateTime TimeUtc { get; }

        public IReadOnlyList<RenameEntry> Entries { get; }

        /// <summary>
        /// Dependent files moved along with the entries.
        /// </summary>
        public IReadOnlyList<RenameEntry> Dependents { get; }

        /// <summary>
        /// %LocalAppData%\Prinotix\data\rename_journal.txt.
        /// </summary>
        public static string DefaultPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Prinotix", "data", FileName);

        /// <summary>
        /// The inverse (undo) entries: every rename flipped back, last
        /// executed first.
        /// </summary>
        public IReadOnlyList<RenameEntry> GetUndoEntries() => Reverse(Entries);

        /// <summary>
        /// Undo entries for the dependent files, reversed like the main ones.
        /// </summary>
        public IReadOnlyList<RenameEntry> GetUndoDependentEntries() => Reverse(Dependents);

        private static IReadOnlyList<RenameEntry> Reverse(IReadOnlyList<RenameEntry> source)
        {
            var inverse = new List<RenameEntry>(source.Count);
            // Walking from the end undoes the last move first, so a path freed by a later step is
            // refilled before an earlier step needs it.
            for (int i = source.Count - 1; i >= 0; i--)
                inverse.Add(new RenameEntry(source[i].NewPath, source[i].OldPath));
            return inverse;
        }

        /// <summary>
        /// Writes the journal atomically (tmp file + Replace). The parent
        /// directory is created if missing.
        /// </summary>
        public void Save(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Path is required.", nameof(path));

            var builder = new StringBuilder();
            builder.Append(Header).Append('\n');
            // Tabs and line breaks would split the context across lines or columns and shift every
            // later row, so they become spaces.
            builder.Append(Context.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '))
                .Append('\n');
            // Ticks in invariant culture keep the value readable on a machine with other regional
            // settings.
            builder.Append(TimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)).Append('\n');
            AppendEntries(builder, Entries, dependent: false);
            AppendEntries(builder, Dependents, dependent: true);

            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // Writing to a side file first means a crash mid-write leaves the previous journal
            // intact.
            string tempPath = path + ".tmp";
            File.WriteAllText(tempPath, builder.ToString(), new UTF8Encoding(false));
            // File.Replace requires the destination to exist, so a first save falls back to Move.
            if (File.Exists(path))
                File.Replace(tempPath, path, null);
            else
                File.Move(tempPath, path);
        }

        /// <summary>
        /// Reads the journal; null if the file is missing or unreadable.
        /// </summary>
        public static RenameJournal Load(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    return null;

                string[] lines = File.ReadAllText(path, Encoding.UTF8).Split('\n');
                // The first three lines are header, context and ticks, so a journal needs at least
                // one more line to hold any entry.
                if (lines.Length < 4 || lines[0] != Header)
                    return null;

                // Out-of-range ticks would make the DateTime constructor throw, which the catch
                // below does not cover, so they are rejected here.
                if (!long.TryParse(lines[2], out long ticks) ||
                    ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                {
                    return null;
                }

                var entries = new List<RenameEntry>();
                var dependents = new List<RenameEntry>();
                for (int index = 3; index < lines.Length; index++)
                {
                    string line = lines[index];
                    if (line.Length == 0)
                        continue;

                    string[] columns = line.Split('\t');
                    // Two columns is a main entry, three a dependent one; anything else means the
                    // file is not a journal this code wrote.
                    if ((columns.Length != 2 && columns.Length != 3) ||
                        columns[0].Length == 0 || columns[1].Length == 0)
                    {
                        return null;
                    }

                    if (columns.Length == 3)
                    {
                        if (columns[2] != DependentMark)
                            return null;
                        dependents.Add(new RenameEntry(columns[0], columns[1]));
                    }
                    else
                    {
                        entries.Add(new RenameEntry(columns[0], columns[1]));
                    }
                }

                // A journal with no rows has nothing to undo and is treated like a missing one.
                if (entries.Count == 0 && dependents.Count == 0)
                    return null;

                return new RenameJournal(lines[1],
                    new DateTime(ticks, DateTimeKind.Utc), entries, dependents);
            }
            catch (Exception exception) when (exception is IOException ||
                exception is UnauthorizedAccessException ||
                exception is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the journal file; I/O and access errors are ignored.
        /// </summary>
        public static void Delete(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception exception) when (exception is IOException ||
                exception is UnauthorizedAccessException)
            {
            }
        }

        private static void AppendEntries(StringBuilder builder,
            IReadOnlyList<RenameEntry> entries, bool dependent)
        {
            foreach (var entry in entries)
            {
                // Entries whose paths contain the storage separators are
                // omitted rather than corrupting the line.
                if (!IsStorable(entry.OldPath) || !IsStorable(entry.NewPath))
                    continue;

                builder.Append(entry.OldPath).Append('\t').Append(entry.NewPath);
                if (dependent)
                    builder.Append('\t').Append(DependentMark);
                builder.Append('\n');
            }
        }

        private static bool IsStorable(string path)
        {
            return !string.IsNullOrEmpty(path) &&
                path.IndexOfAny(new[] { '\t', '\r', '\n' }) < 0;
        }
    }

    /// <summary>
    /// The result of an execution: what is done and what to roll back.
    /// </summary>
    public sealed class RenameOutcome
    {
        private RenameOutcome(IReadOnlyList<RenameEntry> completed, IReadOnlyList<RenameEntry> rollback)
        {
            Completed = completed;
            Rollback = rollback;
        }

        /// <summary>
        /// Entries whose steps all actually moved, in old->final form. This
        /// is what remains renamed.
        /// </summary>
        public IReadOnlyList<RenameEntry> Completed { get; }

        /// <summary>
        /// Undo log in new->old form: the performed steps of the incomplete
        /// entries, latest first.
        /// </summary>
        public IReadOnlyList<RenameEntry> Rollback { get; }

        /// <summary>
        /// Splits a finished execution into what is done and what to take
        /// back.
        /// </summary>
        /// <param name="plan">The plan that was executed.</param>
        /// <param name="wasPerformed">
        /// Whether the move from the first path to the second one took
        /// place; it is consulted once per step.
        /// </param>
        /// <remarks>
        /// An entry is done when every one of its steps was performed, and
        /// incomplete when only a leading part of them was. A done entry
        /// whose final path is the old path of an incomplete one is rolled
        /// back too, since the incomplete entry returns there.
        /// </remarks>
        public static RenameOutcome Evaluate(RenamePlan plan, Func<string, string, bool> wasPerformed)
        {
            if (plan == null)
                throw new ArgumentNullException(nameof(plan));

            if (wasPerformed == null)
                throw new ArgumentNullException(nameof(wasPerformed));

            var stepsByEntry = plan.Steps.ToLookup(step => step.EntryIndex);
            var performedSteps = new HashSet<RenameStep>(
                plan.Steps.Where(step => wasPerformed(step.From, step.To)));

            var allDone = new HashSet<int>();
            var incomplete = new HashSet<int>();
            foreach (var entry in plan.Entries.Where(entry => entry.WillRename))
            {
                var steps = stepsByEntry[entry.Index].ToList();
                // Only a leading run of performed steps counts: a performed step after an
                // unperformed one is not progress for this entry.
                int progress = steps.TakeWhile(performedSteps.Contains).Count();
                // An entry with no steps never counts as done, and one with no performed step is
                // neither done nor incomplete.
                if (steps.Count > 0 && progress == steps.Count)
                    allDone.Add(entry.Index);
                else if (progress > 0)
                    incomplete.Add(entry.Index);
            }

            // Demoting one entry adds its old path to the busy set, which can demote another, so
            // the loop runs until a pass changes nothing.
            bool changed = true;
            while (changed)
            {
                changed = false;

                // A done entry whose final path is the old path of an
                // incomplete one must be rolled back as well; that may in
                // turn free or block others, so repeat until stable.
                var busyPaths = new HashSet<string>(
                    plan.Entries.Where(entry => incomplete.Contains(entry.Index))
                        .Select(entry => entry.OldPath),
                    StringComparer.OrdinalIgnoreCase);
                foreach (var entry in plan.Entries.Where(entry => allDone.Contains(entry.Index))
                        .ToList())
                {
                    if (busyPaths.Contains(entry.FinalPath))
                    {
                        allDone.Remove(entry.Index);
                        incomplete.Add(entry.Index);
                        changed = true;
                    }
                }
            }

            var completed = plan.Entries.Where(entry => allDone.Contains(entry.Index))
                .Select(entry => new RenameEntry(entry.OldPath, entry.FinalPath)).ToList();

            // Steps are reversed so the rollback undoes the latest move first, matching the order
            // files must return.
            var rollback = plan.Steps.Reverse()
                .Where(step => performedSteps.Contains(step) && incomplete.Contains(step.EntryIndex))
                .Select(step => new RenameEntry(step.To, step.From)).ToList();

            return new RenameOutcome(completed, rollback);
        }
    }
}
