/*
 * Renderer flags with one bit each from Missing_Renderer upward, so several can be combined.
 * Unknown is zero, meaning no bit is set.
 */
using System;

namespace Prinotix.Configuration
{
	[Flags]
	public enum Renderer
	{
		Unknown = 0,
		Missing_Renderer = 1 << 0,
		Scanline = 1 << 1,
		VRay = 1 << 2,
		VrayRT = 1 << 3,
		MentalRay = 1 << 4,
		Iray = 1 << 5,
		Octane = 1 << 6,
		Corona = 1 << 7,
		Maxwell = 1 << 8,
		Thea_Render = 1 << 9,
		Arion = 1 << 10,
		Indigo = 1 << 11,
		FinalRender = 1 << 12,
		FStormRender = 1 << 13,
		Redshift_Renderer = 1 << 14,
		Arnold = 1 << 15,
	}
}
