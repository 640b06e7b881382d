namespace Prinotix.Configuration
{
	/// <summary>
	/// Values follow member order: Enable 0, AskUser 1, Disable 2.
	/// </summary>
	public enum DragDropDir
	{
		Enable,
		AskUser,
		Disable,
		// The main window's names for the same modes.
		Allow = Enable,
		ConfirmDrop = AskUser,
		DropOnlyThis = Disable
	}
}
