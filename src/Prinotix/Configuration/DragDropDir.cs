/*
 * Three drag-and-drop settings: enabled, ask the user, or disabled.
 */
namespace Prinotix.Configuration
{
	public enum DragDropDir
	{
		Enable,
		AskUser,
		Disable,
	}
}
