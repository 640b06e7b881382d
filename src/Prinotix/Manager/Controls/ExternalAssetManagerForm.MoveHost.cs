/*
 * Runs each deferred move and its rollback for the form through the shell file helpers. It passes
 * the form's duplicateOption by reference, so a collision choice made during one move carries over
 * to the later moves. After a move or a restore, it writes the resulting paths onto the item's
 * asset file.
 */
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Settings;

namespace Prinotix.Manager.Controls;

public sealed partial class ExternalAssetManagerForm
{
	private sealed class MoveHost : IDeferredMoveHost<AssetListItem>
	{
		private readonly ExternalAssetManagerForm _form;

		public MoveHost(ExternalAssetManagerForm form)
		{
			_form = form;
		}

		public bool Move(AssetListItem item, string source, ref string target, bool targetExists, ref bool cancelled)
		{
			if (!targetExists)
			{
				// No file sits at the target, so the move runs directly and a collision does not
				// rename the file.
				return Utility.ShellFileProcessEnd(item, FileOperationType.Move, ref target, renameOnCollision: false);
			}
			ActionDefault fileAction = ActionDefault.DoNotChange;
			// The target already exists, so the helper handles the collision and may change the
			// target or set cancelled.
			return Utility.ShellFileProcessStart(item, FileOperationType.Move, ref target, ref cancelled, ref _form.duplicateOption, ref fileAction);
		}

		public bool MoveBack(AssetListItem item, string currentPath, string restoreTo)
		{
			string path = restoreTo;
			return Utility.ShellFileProcessEnd(item, FileOperationType.Move, ref path, renameOnCollision: false);
		}

		public void Moved(AssetListItem item, string finalPath)
		{
			item.AssetFile.Update(finalPath, finalPath, Status.Ok);
		}

		public void Restored(AssetListItem item, string source, string target)
		{
			// After a rollback, the asset name stays at the target while the file resolves back at
			// its source.
			item.AssetFile.Update(target, source, Status.Ok);
		}
	}
}
