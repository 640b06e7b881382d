/*
 * Choices when extraction meets an existing file: skip, overwrite, ask, or cancel.
 */
namespace Prinotix.Configuration
{
	public enum ExtractPolicy
	{
		SkipIfExists,
		OverwriteIfNewer,
		AlwaysOverwrite,
		AskUser,
		CancelOperation,
	}
}
