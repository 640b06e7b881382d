using System;

namespace Prinotix.Configuration
{
	/// <summary>
	/// Bits start at 2 (1 &lt;&lt; 1), so 0 and 1 name no member.
	/// </summary>
	[Flags]
	public enum AssetCategory
	{
		Models = 1 << 1,
		Materials = 1 << 2,
		Textures = 1 << 3,
		IES = 1<<4,
		Explorer = 1 << 5,
		AssetTracking = 1 << 6,
		Unknown = 1 << 7,
		// Members the code names that the enum did not hold.
		BitmapLights = 1 << 8,
		Asset = 1 << 9,
		// The "open with" programs' categories (012).
		Max = 1 << 10,
		Map = 1 << 11,
		File = 1 << 12,
		Directory = 1 << 13,
		// The singular names that most of the code uses.
		Model = Models,
		Material = Materials
	}
}
