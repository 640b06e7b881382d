using System;

namespace Prinotix.Settings
{
	/// <summary>
	/// Bits start at 2, so a zero ActionDefault names no member.
	/// </summary>
	[Flags]
	public enum ActionDefault
	{
		DoNotChange = 1 << 1,
		ApplyToSession = 1 << 2,
		SetDefault = 1 << 3,
		// The asset collector's names: no remembered choice, this file, the session, saved.
		Ask = 0,
		This = DoNotChange,
		Session = ApplyToSession,
		Save = SetDefault
	}

	public enum DuplicateFileCollect
	{
		KeepOldPath = 1,
		SetNewPath = 2,
		SetNewPathReplace = 5,
		SetNewPathNotReplaceAutoRename = 3,
		DisplayFileCompareDialog = 4,
		StopRelink = 5,
		// The preferences' names for the relink choices.
		KeepExisting = KeepOldPath,
		Rename = SetNewPath,
		CopyRename = SetNewPathNotReplaceAutoRename,
		Dialog = DisplayFileCompareDialog,
		// The asset collector's names for what it does with a file already at the target.
		Ignore = KeepOldPath,
		RemapTarget = SetNewPathNotReplaceAutoRename,
		RemapSourceAlpha = SetNewPathReplace,
		Ask = DisplayFileCompareDialog,
		// The asset tracking window's choice: copy each file under a new name.
		AllForceCopyRename = SetNewPathNotReplaceAutoRename
	}
}
