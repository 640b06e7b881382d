/*
 * Choices for an existing target: overwrite, auto-rename or skip. Numbering starts at 1, so the
 * default value 0 matches no member.
 */
namespace Prinotix.Configuration
{
	public enum Overwrite
	{
		Overwrite = 1,
		AutoRename = 2,
		Skip = 3
	}
}
