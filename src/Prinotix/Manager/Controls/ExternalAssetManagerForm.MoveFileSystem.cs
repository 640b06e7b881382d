/*
 * Provides the disk operations used by deferred moves. It checks whether a file exists, copies a
 * file into a new temp folder as a backup, moves that backup back to the original path, and
 * deletes the backup together with its folder.
 */
using System;
using System.IO;
using Prinotix.IO;
using Prinotix.Manager.Forms;

namespace Prinotix.Manager.Controls;

public sealed partial class ExternalAssetManagerForm
{
	private sealed class DiskMoveFileSystem : IMoveFileSystem
	{
		public bool Exists(string path)
		{
			return FileEx.Exists(path);
		}

		public string Backup(string path)
		{
			// Each backup gets its own GUID-named folder, so files that share a name never
			// collide.
			string backupFolder = Path.Combine(Path.GetTempPath(), "PrinotixTmp", "MoveBackup", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(backupFolder);
			string backupPath = Path.Combine(backupFolder, Path.GetFileName(path));
			File.Copy(path, backupPath);
			return backupPath;
		}

		public void RestoreBackup(string backupPath, string path)
		{
			File.Move(backupPath, path);
		}

		public void DeleteBackup(string backupPath)
		{
			File.Delete(backupPath);
			// The folder holds only this backup, so it is empty and can be removed once the file
			// is deleted.
			Directory.Delete(Path.GetDirectoryName(backupPath));
		}
	}
}
