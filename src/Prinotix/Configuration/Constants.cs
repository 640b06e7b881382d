/*
 * Holds one internal constant: the display text for the default material.
 */
namespace Prinotix.Configuration
{
	internal static class Constants
	{
		public const string DefaultMaterialDisplayText = "Default Material";
	}
}
