using System;
using System.IO;
using System.Linq;
using System.Threading;
using Prinotix.Manager.Forms;
using Xunit;

namespace Prinotix.Tests.Dialogs
{
    public class RenameTests
    {
        // The runner names the entry and its next path; where the entry is now is the caller's to know.
        private static FolderRenameRunResult Run(RenameEntry[] entries)
        {
            // The runner passes only the entry's index and its next path, so this array tracks
            // where each entry is now. A swapped entry moves twice, first to a temporary name and
            // then to its final one, and the second move must start from the temporary name.
            var current = entries.Select(entry => entry.OldPath).ToArray();
            // The existence check covers folders as well as files, so a target taken by either
            // counts as a collision.
            return FolderRenameRunner.Run(entries, path => File.Exists(path) || Directory.Exists(path), (index, to) =>
            {
                File.Move(current[index], to);
                current[index] = to;
                return true;
            });
        }

        [Fact]
        public void MaskRenamesFilesOnDiskAndJournalUndoesIt()
        {
            var dir = TestFiles.NewFolder("rename");
            var files = new[] { "chair.max", "table.max" }.Select(name => Path.Combine(dir, name)).ToArray();
            foreach (var file in files) File.WriteAllText(file, file);

            // Worked example: "chair" becomes "choir" after the find and replace, then "Choir"
            // after the first-letter case. The mask adds "_", a two-digit counter starting at 01
            // and the extension, giving "Choir_01.max".
            var names = NameComposer.Compute(files.Select(file => new RenameItem(file)).ToArray(),
                new RenameSettings { Mask = "[N]_[C][E]", CounterDigits = 2, Find = "a", Replace = "o", Case = CaseMode.FirstLetter },
                CancellationToken.None);
            Assert.Equal(new[] { "Choir_01.max", "Toble_02.max" }, names);

            var entries = files.Select((file, i) => new RenameEntry(file, Path.Combine(dir, names[i]))).ToArray();
            var result = Run(entries);
            Assert.False(result.Failed);
            Assert.True(File.Exists(Path.Combine(dir, "Choir_01.max")) && !File.Exists(files[0]));

            var journalPath = Path.Combine(dir, RenameJournal.FileName);
            // The journal holds only the completed entries; its undo entries reverse each of them.
            new RenameJournal("files", DateTime.UtcNow, result.Completed).Save(journalPath);
            var undo = RenameJournal.Load(journalPath).GetUndoEntries().ToArray();
            Assert.False(Run(undo).Failed);
            // Each file's content is its original path, so reading it back at that path shows that
            // the file went back to where it came from.
            Assert.All(files, file => Assert.Equal(file, File.ReadAllText(file)));
        }

        [Fact]
        public void SwappedNamesGoThroughATempNameAndCollisionsAreNumbered()
        {
            var dir = TestFiles.NewFolder("rename-swap");
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt"), c = Path.Combine(dir, "c.txt");
            File.WriteAllText(a, "a"); File.WriteAllText(b, "b"); File.WriteAllText(c, "c");

            // a and b swap names, so one of them has to pass through a temporary name. c also
            // wants "a.txt", which a's new owner takes, so c gets " 2" appended after the
            // extension.
            var result = Run(new[] { new RenameEntry(a, b), new RenameEntry(b, a), new RenameEntry(c, a) });

            Assert.Contains(result.Plan.Steps, step => step.ToTemp);
            Assert.Equal("a", File.ReadAllText(b));
            Assert.Equal("b", File.ReadAllText(a));
            Assert.Equal("c", File.ReadAllText(Path.Combine(dir, "a.txt 2")));
            // "CON" is a reserved device name on Windows; the planner marks the entry as skipped
            // instead of moving it.
            Assert.Equal(PlanSkipReason.InvalidName,
                RenamePlanner.Plan(new[] { new RenameEntry(a, Path.Combine(dir, "CON.txt")) }, new RenamePlannerOptions { Exists = File.Exists }).Entries[0].Skip);
        }
    }
    public class DeferredMovesTests
    {
        /// <summary>
        /// Backs both interfaces with the real disk; the move registered under the key FailOn
        /// reports failure.
        /// </summary>
        private sealed class Disk : IMoveFileSystem, IDeferredMoveHost<string>
        {
            public string FailOn;
            public bool Exists(string path) => File.Exists(path);
            /// <summary>
            /// The backup moves the file aside under a ".bak" suffix, so the target path is free
            /// for the incoming move.
            /// </summary>
            public string Backup(string path) { var backup = path + ".bak"; File.Move(path, backup); return backup; }
            public void RestoreBackup(string backupPath, string path) => File.Move(backupPath, path);
            public void DeleteBackup(string backupPath) => File.Delete(backupPath);
            public bool Move(string key, string source, ref string target, bool targetExists, ref bool cancelled)
            {
                if (key == FailOn) return false;
                File.Move(source, target);
                return true;
            }
            public bool MoveBack(string key, string currentPath, string restoreTo) { File.Move(currentPath, restoreTo); return true; }
            public void Moved(string key, string finalPath) { }
            public void Restored(string key, string source, string target) { }
        }

        [Fact]
        public void AFailedMoveRollsBackTheDoneOnesAndRestoresWhatTheyReplaced()
        {
            var dir = TestFiles.NewFolder("deferred");
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt"), taken = Path.Combine(dir, "x.txt");
            File.WriteAllText(a, "a"); File.WriteAllText(b, "b"); File.WriteAllText(taken, "old x");
            var disk = new Disk { FailOn = "b" };
            var moves = new DeferredMoves<string>(disk);
            // x.txt already exists, so a's move has to back it up first, and a rollback must
            // restore it.
            Assert.True(moves.Register("a", a, taken));
            Assert.True(moves.Register("b", b, Path.Combine(dir, "y.txt")));
            // a is moved before b fails, so the rollback has to undo a's move and then put the old
            // x.txt back.
            var result = moves.Commit(disk);

            Assert.False(result.Succeeded);
            Assert.False(result.RollbackIncomplete);
            Assert.Equal("a", File.ReadAllText(a));
            Assert.Equal("old x", File.ReadAllText(taken));
            // Both stay deferred for a retry; a rename back to the original drops its move.
            Assert.False(moves.Register("b", b, b));
            Assert.Equal(1, moves.Count);
        }
    }
}
