/*
 * Three material view modes whose underlying values are 16, 24 and 48.
 */
namespace Prinotix.Configuration
{
	public enum MaterialViewType
	{
		Details = 16,
		Small = 24,
		Large = 48
	}
}
