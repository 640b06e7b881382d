/*
 * Keeps one pending move per key and applies them all in one Commit through a host that performs
 * and records each move, with IMoveFileSystem used for existence checks and backups. Register
 * chains renames of the same key back to the first source. Commit moves files in the dictionary's
 * enumeration order and backs up any file a move would replace. On the first failure it undoes the
 * finished moves newest first and leaves the queue for another attempt, except moves whose
 * rollback failed, which are tracked as unreverted. On success every backup is deleted and the
 * queue is emptied.
 */
namespace Prinotix.Manager.Forms
{
    using System;
    using System.Linq;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Prinotix.IO.Shell;

    /// <summary>
    /// Holds file moves until they are applied, then runs them in one pass and rolls back
    /// the finished ones when a move fails.
    /// </summary>
    public sealed class DeferredMoves<TKey>
    {
        private readonly IMoveFileSystem _fileSystem;
        /// <summary>
        /// Maps each key to its first source and latest target; entries stay here after a failed
        /// Commit so the moves can be retried, and Rollback reads the original source from here.
        /// </summary>
        private readonly Dictionary<TKey, PendingMove> _pending = new Dictionary<TKey, PendingMove>();
        /// <summary>
        /// Keys whose rollback failed; they are also removed from _pending so a later Commit does
        /// not try them again.
        /// </summary>
        private readonly HashSet<TKey> _unreverted = new HashSet<TKey>();

        public DeferredMoves(IMoveFileSystem fileSystem)
        {
            this._fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// Both log delegates may stay null; Info and Error then drop the message.
        /// </summary>
        public Action<string> LogInfo { get; set; }
        public Action<string> LogError { get; set; }

        /// <summary>Number of moves still waiting to be applied.</summary>
        public int Count => this._pending.Count;

        /// <summary>Number of moves whose rollback failed.</summary>
        public int UnrevertedCount => this._unreverted.Count;

        public bool IsUnreverted(TKey key) => this._unreverted.Contains(key);

        public bool TryGetValue(TKey key, out PendingMove move) => this._pending.TryGetValue(key, out move);

        public bool Remove(TKey key) => this._pending.Remove(key);

        /// <summary>Defers a move, or drops it when the new path is the original one.</summary>
        /// <returns>True when a move is now pending for the key.</returns>
        public bool Register(TKey key, string currentFile, string newPath)
        {
            // Chained renames keep the first source: Register(k, "a.txt", "b.txt") then
            // Register(k, "b.txt", "c.txt") leaves one move a.txt -> c.txt, and a later
            // Register(k, "c.txt", "a.txt") removes it and returns false.
            string source = this._pending.TryGetValue(key, out PendingMove existing) ? existing.Source : currentFile;
            // Ordinal comparison, so a case-only change such as "A.txt" to "a.txt" is still kept
            // as a move.
            if (string.Equals(newPath, source, StringComparison.Ordinal))
            {
                if (this._pending.Remove(key))
                {
                    this.Info("deferred move dropped, original name restored: " + source);
                }
                return false;
            }
            this._pending[key] = new PendingMove(source, newPath);
            this.Info("file move deferred until Apply: " + source + " -> " + newPath);
            return true;
        }

        /// <summary>Applies all pending moves; on failure the finished ones are rolled back.</summary>
        public DeferredMovesCommitResult Commit(IDeferredMoveHost<TKey> host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            // With nothing pending, Commit reports success without calling the host.
            if (this._pending.Count == 0)
            {
                return new DeferredMovesCommitResult(true, false, null, 0, 0);
            }
            this.Info(string.Format("applying {0} deferred file move(s)", this._pending.Count));
            List<CompletedMove> done = new List<CompletedMove>();
            foreach (KeyValuePair<TKey, PendingMove> entry in this._pending.ToList())
            {
                TKey key = entry.Key;
                PendingMove move = entry.Value;
                string finalPath = move.Target;
                string backupPath = null;
                bool cancelled = false;
                bool moved;
                try
                {
                    // A target that differs from the source only by case is not treated as a file
                    // to replace, since on a case-insensitive file system it names the source
                    // itself; for "Model.obj" -> "model.obj" no backup is taken.
                    bool replacing = !string.Equals(move.Source, finalPath, StringComparison.OrdinalIgnoreCase) && this._fileSystem.Exists(finalPath);
                    if (replacing)
                    {
                        backupPath = this._fileSystem.Backup(finalPath);
                    }
                    // The host performs the move and may change finalPath to where the file really
                    // went, which is the path recorded and later rolled back; it can also set
                    // cancelled.
                    moved = host.Move(key, move.Source, ref finalPath, replacing, ref cancelled);
                }
                catch (Exception ex)
                {
                    this.Error(string.Format("file move threw: {0} -> {1}; {2}", move.Source, move.Target, ex));
                    moved = false;
                }
                if (!moved)
                {
                    int restoreFailed = 0;
                    // A move that failed or threw may still have happened: if the source is gone
                    // and the file sits at finalPath, it is recorded as done so the rollback below
                    // moves it back and restores any backup.
                    if (!this._fileSystem.Exists(move.Source) && this._fileSystem.Exists(finalPath))
                    {
                        this.Error("file was moved before the error, it will be rolled back: " + move.Source + " -> " + finalPath);
                        host.Moved(key, finalPath);
                        done.Add(new CompletedMove(key, finalPath, backupPath));
                    }
                    else if (!this.RestoreReplacedTarget(move, backupPath))
                    {
                        // Counted with the done moves in the failure result, because the replaced
                        // target could not be restored and its backup is kept.
                        restoreFailed = 1;
                    }
                    if (cancelled)
                    {
                        this.Info(string.Format("file move cancelled by user: {0} -> {1}; rolling back {2} done move(s)", move.Source, move.Target, done.Count));
                    }
                    else
                    {
                        this.Error(string.Format("file move failed: {0} -> {1}; rolling back {2} done move(s), {3} move(s) stay deferred", move.Source, move.Target, done.Count, this._pending.Count));
                    }
                    // Undoes the finished moves, including the current one when it was found
                    // moved; all other moves stay in _pending.
                    int restored = this.Rollback(done, host);
                    // For example, two moves done and a third failing with a target it could not
                    // restore give a count of 3, next to the number Rollback restored.
                    return new DeferredMovesCommitResult(false, cancelled, move, done.Count + restoreFailed, restored);
                }
                host.Moved(key, finalPath);
                done.Add(new CompletedMove(key, finalPath, backupPath));
                this.Info("file moved: " + move.Source + " -> " + finalPath);
            }
            // Backups are deleted only after every move succeeded, so each replaced file stays
            // recoverable until the whole batch is done.
            foreach (CompletedMove completed in done)
            {
                this.DeleteBackup(completed.BackupPath);
            }
            this._pending.Clear();
            return new DeferredMovesCommitResult(true, false, null, 0, 0);
        }

        /// <returns>The number of moves that were restored.</returns>
        private int Rollback(List<CompletedMove> moved, IDeferredMoveHost<TKey> host)
        {
            int restored = 0;
            // Undoes moves newest first, so a later move that took a path freed by an earlier one
            // is reversed before the earlier one.
            for (int i = moved.Count - 1; i >= 0; i--)
            {
                CompletedMove done = moved[i];
                // The key is still in _pending because Commit does not clear it on failure; the
                // entry supplies the original source and planned target.
                PendingMove move = this._pending[done.Key];
                RollbackResult result;
                try
                {
                    result = this.RollbackMove(done, move, host);
                }
                catch (Exception ex)
                {
                    this.Error(string.Format("rollback threw: {0} -> {1}; {2}", done.FinalPath, move.Source, ex));
                    result = RollbackResult.NotRolledBack;
                }
                if (result == RollbackResult.Restored)
                {
                    restored++;
                    this.Info("file move rolled back: " + done.FinalPath + " -> " + move.Source);
                }
                else if (result == RollbackResult.OriginalFileLost)
                {
                    // The move itself is undone, so the key stays pending, but the backup is not
                    // deleted.
                    this.Error("file returned, but the file it replaced was not restored: " + move.Target + "; copy kept at " + done.BackupPath);
                }
                else
                {
                    // A move that could not be undone leaves the queue, so a later Commit does not
                    // try it again, and IsUnreverted reports it.
                    this._pending.Remove(done.Key);
                    this._unreverted.Add(done.Key);
                    this.Error("file move was not rolled back: " + done.FinalPath + " -> " + move.Source);
                }
            }
            // Any OriginalFileLost or NotRolledBack result leaves restored below the step count
            // and logs this message.
            if (restored < moved.Count)
            {
                this.Error(string.Format("rollback incomplete: {0} of {1} steps", restored, moved.Count));
            }
            return restored;
        }

        private RollbackResult RollbackMove(CompletedMove done, PendingMove move, IDeferredMoveHost<TKey> host)
        {
            // When the source already exists the file is taken as returned, so only the host
            // bookkeeping and the backup cleanup run. A case-only rename always moves back, since
            // its source path still resolves to the moved file on a case-insensitive file system.
            bool caseOnly = string.Equals(move.Source, done.FinalPath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(move.Source, done.FinalPath, StringComparison.Ordinal);
            bool needsMoveBack = caseOnly || !this._fileSystem.Exists(move.Source);
            if (needsMoveBack && !this.MoveFileBack(done, move, host))
            {
                return RollbackResult.NotRolledBack;
            }
            // The host is told about the restore before the replaced file is put back, so its
            // records follow the file even when that restore then fails.
            host.Restored(done.Key, move.Source, move.Target);
            // The backup is restored only when this call moved the file back and the file had
            // landed on the planned target; when the host placed it elsewhere the backup is just
            // deleted below.
            if (needsMoveBack && done.BackupPath != null && string.Equals(done.FinalPath, move.Target, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Something already occupies the target, so the backup is neither written over
                    // it nor deleted.
                    if (this._fileSystem.Exists(move.Target))
                    {
                        return RollbackResult.OriginalFileLost;
                    }
                    this._fileSystem.RestoreBackup(done.BackupPath, move.Target);
                }
                catch (Exception ex)
                {
                    this.Error(string.Format("could not restore replaced file: {0} from {1}; {2}", move.Target, done.BackupPath, ex));
                    return RollbackResult.OriginalFileLost;
                }
            }
            this.DeleteBackup(done.BackupPath);
            return RollbackResult.Restored;
        }

        /// <summary>
        /// Used when a move failed without moving the file: puts the replaced target back from its
        /// backup if the target has gone, then deletes the backup; it returns false, keeping the
        /// backup, only when that restore throws.
        /// </summary>
        private bool RestoreReplacedTarget(PendingMove move, string backupPath)
        {
            if (backupPath == null)
            {
                return true;
            }
            try
            {
                if (!this._fileSystem.Exists(move.Target))
                {
                    this._fileSystem.RestoreBackup(backupPath, move.Target);
                    this.Error("target file was deleted before the failed move, restored from the copy: " + move.Target);
                }
            }
            catch (Exception ex)
            {
                this.Error(string.Format("target file was deleted before the failed move and could not be restored: {0}; copy kept at {1}; {2}", move.Target, backupPath, ex));
                return false;
            }
            this.DeleteBackup(backupPath);
            return true;
        }

        /// <summary>
        /// Asks the host to move the file back; a false result or an exception is overridden when
        /// the disk shows the file at its source and gone from the final path.
        /// </summary>
        private bool MoveFileBack(CompletedMove done, PendingMove move, IDeferredMoveHost<TKey> host)
        {
            bool movedBack;
            try
            {
                movedBack = host.MoveBack(done.Key, done.FinalPath, move.Source);
            }
            catch (Exception ex)
            {
                this.Error(string.Format("move back threw: {0} -> {1}; {2}", done.FinalPath, move.Source, ex));
                movedBack = false;
            }
            if (!movedBack && this._fileSystem.Exists(move.Source) && !this._fileSystem.Exists(done.FinalPath))
            {
                this.Error("file was returned before the error: " + done.FinalPath + " -> " + move.Source);
                movedBack = true;
            }
            return movedBack;
        }

        /// <summary>
        /// Deletion failures are logged and swallowed, so cleanup never stops a commit or a
        /// rollback.
        /// </summary>
        private void DeleteBackup(string backupPath)
        {
            if (backupPath == null)
            {
                return;
            }
            try
            {
                this._fileSystem.DeleteBackup(backupPath);
            }
            catch (Exception ex)
            {
                this.Error(string.Format("could not delete backup {0}; {1}", backupPath, ex));
            }
        }

        private void Info(string message)
        {
            this.LogInfo?.Invoke("[ManageAssets] " + message);
        }

        private void Error(string message)
        {
            this.LogError?.Invoke("[ManageAssets] " + message);
        }

        /// <summary>
        /// One finished move: FinalPath is where the host actually put the file, which may differ
        /// from the pending target, and BackupPath is null when nothing was replaced.
        /// </summary>
        private sealed class CompletedMove
        {
            public CompletedMove(TKey key, string finalPath, string backupPath)
            {
                this.Key = key;
                this.FinalPath = finalPath;
                this.BackupPath = backupPath;
            }

            public TKey Key { get; }
            public string FinalPath { get; }
            public string BackupPath { get; }
        }

        /// <summary>
        /// Restored means moved back with any replaced file restored; OriginalFileLost means moved
        /// back but the replaced file was not put back; NotRolledBack means the file stays at its
        /// new path.
        /// </summary>
        private enum RollbackResult
        {
            Restored = 0,
            OriginalFileLost = 1,
            NotRolledBack = 2,
        }
    }
}
