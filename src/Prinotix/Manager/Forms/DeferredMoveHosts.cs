namespace Prinotix.Manager.Forms
{
    /// <summary>The file operations DeferredMoves needs beside the moves themselves.</summary>
    public interface IMoveFileSystem
    {
        bool Exists(string path);

        /// <summary>Moves the file aside and gives where it went, so it can be put back.</summary>
        string Backup(string path);

        void RestoreBackup(string backupPath, string path);

        void DeleteBackup(string backupPath);
    }

    /// <summary>Whoever owns the items being moved: it moves their files and learns where they went.</summary>
    public interface IDeferredMoveHost<TKey>
    {
        /// <summary>Moves the item's file; the target may change (a numbered name), cancelled stops the commit.</summary>
        bool Move(TKey key, string source, ref string target, bool targetExists, ref bool cancelled);

        bool MoveBack(TKey key, string currentPath, string restoreTo);

        void Moved(TKey key, string finalPath);

        void Restored(TKey key, string source, string target);
    }
}
