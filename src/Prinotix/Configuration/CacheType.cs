/*
 * Lists the two places a cache can be kept: disk or database.
 */
namespace Prinotix.Configuration
{
	public enum CacheType
	{
		Disk,
		Database
	}
}
