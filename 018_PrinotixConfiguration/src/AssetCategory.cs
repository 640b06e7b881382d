using System;

namespace Prinotix.Configuration
{
	/// <summary>
	/// Bits start at 2 (1 &lt;&lt; 1), so 0 and 1 name no member.
	/// </summary>
	[Flags]
	public enum AssetCategory
	{
		None = 0,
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
		Bitmap = 1 << 10,
		Video = 1 << 11,
		Audio = 1 << 12,
		WebFile = 1 << 13,
		Systems = 1 << 14,
		Property = 1 << 15,
		ColorLabels = 1 << 16,
		Catalog = 1 << 17,
		Scene = 1 << 18,
		GeometryAssert = 1 << 19,
		MaxFiles = 1 << 20,
		MaxFilesRecursively = 1 << 21,
		AllTypes = 1 << 22,
	}
}
