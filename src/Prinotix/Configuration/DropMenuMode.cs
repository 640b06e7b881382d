/*
 * When the drop menu appears: never, only with Ctrl, or always.
 */
namespace Prinotix.Configuration
{
	public enum DropMenuMode
	{
		Off,
		WithCtrl,
		Always,
	}
}
