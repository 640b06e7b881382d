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
		// The asset collector's name for no remembered choice.
		Ask = 0,
	}

	public enum DuplicateFileCollect
	{
		KeepOldPath = 1,
		SetNewPath = 2,
		SetNewPathReplace = 6,
		SetNewPathNotReplaceAutoRename = 3,
		DisplayFileCompareDialog = 4,
		StopRelink = 5,
	}
}
