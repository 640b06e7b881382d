using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// One planned rename: where the file is now and where it ends up.
    /// </summary>
    public sealed class PlannedRename
    {
        internal PlannedRename(int index, string oldPath, string requestedPath)
        {
            Index = index;
            OldPath = oldPath;
            RequestedPath = requestedPath;
            FinalPath = oldPath;
        }

        /// <summary>
        /// Position of the entry in the source sequence.
        /// </summary>
        public int Index { get; }

        public string OldPath { get; }

        /// <summary>
        /// What the mask asked for.
        /// </summary>
        public string RequestedPath { get; }

        /// <summary>
        /// Equals OldPath when the name did not change or the entry was
        /// skipped.
        /// </summary>
        public string FinalPath { get; internal set; }

        /// <summary>
        /// True when a free number was appended to avoid a collision.
        /// </summary>
        public bool Numbered { get; internal set; }

        /// <summary>
        /// Why the entry stays in place; None when it will be renamed.
        /// </summary>
        public PlanSkipReason Skip { get; internal set; }

        /// <summary>
        /// The validation problem of the entry's name.
        /// </summary>
        public NameProblem Problem { get; internal set; }

        public bool WillRename => Skip == PlanSkipReason.None;
    }

    /// <summary>
    /// One filesystem rename of the plan (chain or cycle broken by a temp
    /// name).
    /// </summary>
    public sealed class RenameStep
    {
        internal RenameStep(string from, string to, int entryIndex, bool toTemp)
        {
            From = from;
            To = to;
            EntryIndex = entryIndex;
            ToTemp = toTemp;
        }

        public string From { get; }

        public string To { get; }

        /// <summary>
        /// Position of the entry the step moves.
        /// </summary>
        public int EntryIndex { get; }

        /// <summary>
        /// True for cycle-breaking steps to a temp name.
        /// </summary>
        public bool ToTemp { get; }
    }

    /// <summary>
    /// The outcome of planning a rename: per-entry decisions plus the ordered
    /// filesystem steps (temp renames included).
    /// </summary>
    public sealed class RenamePlan
    {
        internal RenamePlan(IReadOnlyList<PlannedRename> entries, IReadOnlyList<RenameStep> steps)
        {
            Entries = entries;
            Steps = steps;
        }

        /// <summary>
        /// One entry per source entry, in the same order.
        /// </summary>
        public IReadOnlyList<PlannedRename> Entries { get; }

        /// <summary>
        /// Ordered rename operations to execute.
        /// </summary>
        public IReadOnlyList<RenameStep> Steps { get; }

        /// <summary>
        /// Entries that will actually be renamed.
        /// </summary>
        public int RenameCount
        {
            get { int count = 0; foreach (var e in Entries) if (e.WillRename) count++; return count; }
        }

        /// <summary>
        /// Renamed entries that received a collision number.
        /// </summary>
        public int NumberedCount
        {
            get { int count = 0; foreach (var e in Entries) if (e.WillRename && e.Numbered) count++; return count; }
        }

        /// <summary>
        /// Entries left untouched.
        /// </summary>
        public int SkippedCount => Entries.Count - RenameCount;
    }

    /// <summary>
    /// Extension points supplied by the caller.
    /// </summary>
    public sealed class RenamePlannerOptions
    {
        /// <summary>
        /// True means the path is occupied (a file or a folder). Required.
        /// </summary>
        public Func<string, bool> Exists { get; set; }

        /// <summary>
        /// Collision numbering strategy; receives the base path and the
        /// attempt number (2 on upward). Null uses "name 2.ext" before the
        /// extension.
        /// </summary>
        public Func<string, int, string> Numberer { get; set; }

        /// <summary>
        /// Temp name for cycle-breaking; receives the file's path. Null
        /// uses "~rn&lt;guid&gt;.tmp" in the same folder.
        /// </summary>
        public Func<string, string> TempName { get; set; }

        /// <summary>
        /// Whether an entry whose old path does not exist is skipped.
        /// </summary>
        public bool CheckSourceExists { get; set; } = true;

        /// <summary>
        /// Whether to use the platform naming rules (length limits,
        /// reserved device names).
        /// </summary>
        public bool ValidateNames { get; set; } = true;

        /// <summary>
        /// Limit on the file path length.
        /// </summary>
        public int MaxPathLength { get; set; } = 32767;

        /// <summary>
        /// Limit on the file name length (per component).
        /// </summary>
        public int MaxNameLength { get; set; } = 255;
    }

    /// <summary>
    /// Pure rename planner: validation, collision numbering and cycle-safe
    /// ordering. The Exists of the options is a snapshot of the disk.
    /// </summary>
    public static class RenamePlanner
    {
        // Attempt caps: beyond them the entry is skipped rather than loop.
        private const int MaxNumberAttempts = 1000;
        private const int MaxTempAttempts = 100;

        private static readonly StringComparer Comparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// Plans renames fail-soft; per-entry skips are reported in the
        /// plan.
        /// </summary>
        public static RenamePlan Plan(IReadOnlyList<RenameEntry> entries, RenamePlannerOptions options)
        {
            if (entries == null)
                throw new ArgumentNullException(nameof(entries));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (options.Exists == null)
                throw new ArgumentException("RenamePlannerOptions.Exists is required.", nameof(options));

            Func<string, int, string> numberer = options.Numberer ?? NumberBeforeExtension;
            Func<string, string> tempName = options.TempName ?? DefaultTempName;

            // Classification runs once; only numbering and step building are repeated below.
            PlannedRename[] planned = Classify(entries, options);

            // A new terminal skip keeps its file on its old path, which can
            // collide with numbers already handed out, so assignment starts
            // over. The same holds when a cycle cannot be broken and its
            // parked entry stays put. Every round skips at least one more
            // entry, so the number of rounds is bounded.
            List<RenameStep> steps = null;
            while (true)
            {
                // Assignments from the previous round are cleared, but skip reasons and their
                // problems are kept so skips only accumulate.
                foreach (var entry in planned)
                {
                    entry.FinalPath = entry.OldPath;
                    entry.Numbered = false;
                    if (entry.Skip == PlanSkipReason.None)
                        entry.Problem = NameProblem.None;
                }

                // False means no new terminal skip appeared, so the assigned finals are stable and
                // steps can be built from them.
                if (!AssignFinals(planned, options, numberer))
                {
                    int blocked = BuildSteps(planned, options, tempName, out steps);
                    if (blocked < 0)
                        break;

                    // A cycle that cannot be parked pins this entry in place; marking it skipped
                    // and rerunning frees its old path from the others' plans.
                    planned[blocked].Skip = PlanSkipReason.NoTempName;
                }
            }

            return new RenamePlan(planned, steps);
        }

        private static PlannedRename[] Classify(IReadOnlyList<RenameEntry> entries, RenamePlannerOptions options)
        {
            var planned = new PlannedRename[entries.Count];
            var seenSources = new HashSet<string>(Comparer);
            for (int index = 0; index < entries.Count; index++)
            {
                var requested = entries[index];
                var entry = new PlannedRename(index, requested.OldPath, requested.NewPath);
                planned[index] = entry;

                if (string.IsNullOrEmpty(requested.OldPath))
                {
                    entry.Skip = PlanSkipReason.SourceMissing;
                    continue;
                }

                // Only the first occurrence of a source path participates:
                // a second one would move the same source twice.
                if (!seenSources.Add(requested.OldPath))
                {
                    entry.Skip = PlanSkipReason.DuplicateSource;
                    continue;
                }

                // Ordinal comparison here, so a case-only change such as "a.txt" to "A.txt" still
                // counts as a rename.
                if (string.Equals(requested.OldPath, requested.NewPath, StringComparison.Ordinal))
                {
                    entry.Skip = PlanSkipReason.Unchanged;
                    continue;
                }

                // Names are validated before the disk is asked.
                if (options.ValidateNames)
                {
                    var problem = NameValidator.Validate(requested.NewPath,
                        options.MaxPathLength, options.MaxNameLength);
                    if (problem != NameProblem.None)
                    {
                        entry.Skip = PlanSkipReason.InvalidName;
                        entry.Problem = problem;
                        continue;
                    }
                }

                // Asked last, so entries already skipped for cheaper reasons never touch the disk.
                if (options.CheckSourceExists && !options.Exists(requested.OldPath))
                    entry.Skip = PlanSkipReason.SourceMissing;
            }

            return planned;
        }

        // Later numbering passes may discover new skips. Returning true asks
        // the caller to clear assignments and run this pass again, so a
        // committed number cannot strand a neighbour on its source.
        private static bool AssignFinals(PlannedRename[] planned, RenamePlannerOptions options,
            Func<string, int, string> numberer)
        {
            var willRename = planned.Where(p => p.Skip == PlanSkipReason.None).ToList();

            // Files already renaming vacate their old location, so a path
            // that others chase is free once its owner moves away.
            var vacating = new HashSet<string>(willRename.Select(p => p.OldPath), Comparer);

            // A terminal skip keeps its file put (SourceMissing excepted):
            // that path stays occupied and is never numbered onto.
            var reserved = new HashSet<string>(planned
                .Where(p => p.Skip != PlanSkipReason.None &&
                    p.Skip != PlanSkipReason.SourceMissing)
                .Select(p => p.OldPath), Comparer);

            var requestedCount = new Dictionary<string, int>(Comparer);

            // A path being vacated counts as free even if it exists on disk now, because its owner
            // moves away first.
            bool DiskOccupied(string path) =>
                !vacating.Contains(path) && (reserved.Contains(path) || options.Exists(path));

            bool RequestedByOthers(string path, PlannedRename self)
            {
                if (!requestedCount.TryGetValue(path, out int count))
                    return false;

                // A path the entry itself requested counts once for itself; only a count above
                // that means another entry wants it.
                return count > (Comparer.Equals(path, self.RequestedPath) ? 1 : 0);
            }

            foreach (var entry in willRename)
            {
                requestedCount.TryGetValue(entry.RequestedPath, out int count);
                requestedCount[entry.RequestedPath] = count + 1;
            }

            var assigned = new HashSet<string>(Comparer);
            bool terminalSkipFound = false;
            bool defaultNumberer = options.Numberer == null;

            foreach (var entry in willRename)
            {
                string candidate = entry.RequestedPath;
                if (DiskOccupied(candidate) || assigned.Contains(candidate))
                {
                    // Numbered candidates are validated like requested names.
                    entry.Numbered = true;
                    bool numbered = false;
                    // Numbering starts at 2, so a collision on "clip.mp4" tries "clip 2.mp4", then
                    // "clip 3.mp4", up to 1000.
                    for (int attempt = 2; attempt <= MaxNumberAttempts; attempt++)
                    {
                        string numberedPath = numberer(entry.RequestedPath, attempt);
                        if (options.ValidateNames)
                        {
                            var problem = NameValidator.Validate(numberedPath,
                                options.MaxPathLength, options.MaxNameLength);
                            if (problem != NameProblem.None)
                            {
                                entry.Problem = problem;
                                // With the default numberer a longer suffix
                                // cannot shorten the path, so later numbers
                                // are pointless once a length limit is hit.
                                var platformLimit = problem &
                                    (NameProblem.PathTooLong | NameProblem.NameTooLong);
                                // A custom numberer may shorten or reshape names, so every attempt
                                // is still tried with it.
                                if (!defaultNumberer || platformLimit == NameProblem.None)
                                    continue;

                                break;
                            }
                        }

                        // Avoid an occupied file, an already assigned path
                        // and a path requested by another entry.
                        if (!DiskOccupied(numberedPath) &&
                            !assigned.Contains(numberedPath) &&
                            !RequestedByOthers(numberedPath, entry))
                        {
                            candidate = numberedPath;
                            numbered = true;
                            entry.Problem = NameProblem.None;
                            break;
                        }
                    }

                    if (!numbered)
                    {
                        entry.Numbered = false;
                        entry.Skip = PlanSkipReason.NoFreeName;
                        terminalSkipFound = true;
                        continue;
                    }
                }

                // Numbering can land back on the entry's own old path; that is a no-op and becomes
                // a terminal skip.
                if (string.Equals(candidate, entry.OldPath, StringComparison.Ordinal))
                {
                    entry.Numbered = false;
                    entry.Skip = PlanSkipReason.Unchanged;
                    terminalSkipFound = true;
                    continue;
                }

                entry.FinalPath = candidate;
                assigned.Add(candidate);
            }

            return terminalSkipFound;
        }

        // Returns -1 when all steps are built, otherwise the index of the
        // entry whose cycle could not be broken.
        private static int BuildSteps(PlannedRename[] planned, RenamePlannerOptions options,
            Func<string, string> tempName, out List<RenameStep> steps)
        {
            steps = new List<RenameStep>();

            var changing = planned.Where(p => p.WillRename).Select(p => p.Index).ToList();
            var source = new Dictionary<int, string>();
            var byLocation = new Dictionary<string, int>(Comparer);
            foreach (var index in changing)
            {
                source[index] = planned[index].OldPath;
                byLocation[planned[index].OldPath] = index;
            }

            var reserved = new HashSet<string>(planned.Where(p => p.WillRename).Select(p => p.FinalPath), Comparer);
            var usedTemps = new HashSet<string>(Comparer);
            while (changing.Count > 0)
            {
                bool progressed = false;

                for (int position = 0; position < changing.Count;)
                {
                    int index = changing[position];
                    string final = planned[index].FinalPath;
                    // An entry waits while another pending entry still sits on its final path;
                    // moving now would overwrite that file.
                    if (byLocation.TryGetValue(final, out int occupant) && occupant != index)
                    {
                        position++;
                        continue;
                    }

                    steps.Add(new RenameStep(source[index], final, index, false));
                    // Removing the source marks that location vacant, which may unblock entries
                    // later in this same pass.
                    byLocation.Remove(source[index]);
                    changing.RemoveAt(position);
                    progressed = true;
                }

                // No progress with entries left means every remaining entry waits on another,
                // which only happens in a cycle or a chain into one.
                if (progressed || changing.Count == 0)
                    continue;

                // Everything left is in a cycle or walks into one: park one
                // file on a temp name to break it.
                int parked = changing[0];
                string temp = FindTemp(source[parked], tempName, options, byLocation, reserved, usedTemps);
                if (temp == null)
                    return parked;

                steps.Add(new RenameStep(source[parked], temp, parked, true));
                byLocation.Remove(source[parked]);
                // The parked entry continues from the temp name; its later step moves it from
                // there to its final path.
                source[parked] = temp;
                byLocation[temp] = parked;
            }

            return -1;
        }

        private static string FindTemp(string source, Func<string, string> tempName,
            RenamePlannerOptions options, Dictionary<string, int> byLocation,
            HashSet<string> usedFinals, HashSet<string> usedTemps)
        {
            for (int attempt = 0; attempt < MaxTempAttempts; attempt++)
            {
                string candidate = tempName(source);
                // A candidate must avoid other temps, current locations, any final path and
                // existing files, or a later step would collide with it.
                if (string.IsNullOrEmpty(candidate) ||
                    usedTemps.Contains(candidate) ||
                    byLocation.ContainsKey(candidate) ||
                    usedFinals.Contains(candidate) ||
                    options.Exists(candidate))
                {
                    continue;
                }

                // A temp name breaking the naming rules is treated like an
                // occupied candidate.
                if (options.ValidateNames &&
                    NameValidator.Validate(candidate,
                        options.MaxPathLength, options.MaxNameLength) != NameProblem.None)
                {
                    continue;
                }

                usedTemps.Add(candidate);
                return candidate;
            }

            return null;
        }

        /// <summary>
        /// Collision numbering "name 2.ext": the number goes before the
        /// extension of the last component; names without one get it at the
        /// end.
        /// </summary>
        public static string NumberBeforeExtension(string path, int number)
        {
            int separator = path.LastIndexOfAny(new[] { '\\', '/' });
            int dot = path.LastIndexOf('.');

            // A dot at the start of the last component is a hidden-file name, not an extension, so
            // ".env" becomes ".env 2".
            if (dot > separator + 1)
                return path.Substring(0, dot) + " " + number + path.Substring(dot);

            return path + " " + number;
        }

        // The GUID keeps the temp name clear of leftovers in the folder.
        private static string DefaultTempName(string path)
        {
            int separator = path.LastIndexOfAny(new[] { '\\', '/' });
            string folder = separator >= 0 ? path.Substring(0, separator + 1) : string.Empty;
            // Eight hex digits of a fresh GUID give a new candidate on each call, which the retry
            // loop in FindTemp relies on.
            return folder + "~rn" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
        }
    }
}
