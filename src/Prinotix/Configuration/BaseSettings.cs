/*
 * Declares the contract for objects that expose a PreferencesClass instance, and the HDRI map
 * projections, each with a Description attribute holding its display text.
 */
using System.Xml.Serialization;

namespace Prinotix.Configuration
{
	public interface IPreferences
	{
		PreferencesClass Preferences { get; set; }
	}

	public enum HDRIMapType
	{
		[System.ComponentModel.Description("Angular map")]
		Angular,
		[System.ComponentModel.Description("Cubic environment")]
		Cubic,
		[System.ComponentModel.Description("Spherical environment")]
		Spherical,
		[System.ComponentModel.Description("Mirrored ball")]
		Mirrored
	}
}
