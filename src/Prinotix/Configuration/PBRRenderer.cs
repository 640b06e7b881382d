/*
 * Renderer choices for PBR setup, numbered from 0 with Other last.
 */
namespace Prinotix.Configuration
{
	public enum PBRRenderer
	{
		Vray,
		CoronaRenderer,
		Arnold,
		Redshift_Renderer,
		Octane3dsmax,
		FStormRender,
		Other
	}
}
