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
		BitmapLights = 1 << 8,
		Asset = 1 << 9,
		// The "open with" programs' categories (ProgramsList).
		Max = 1 << 10,
		Map = 1 << 11,
		File = 1 << 12,
		Directory = 1 << 13,
		Bitmap = 1 << 14,
		Video = 1 << 15,
		Audio = 1 << 16,
		WebFile = 1 << 17,
		Systems = 1 << 18,
		Property = 1 << 19,
		ColorLabels = 1 << 20,
		Catalog = 1 << 21,
		Scene = 1 << 22,
		GeometryAssert = 1 << 23,
		MaxFiles = 1 << 24,
		MaxFilesRecursively = 1 << 25,
		AllTypes = 1 << 26,
		// The singular name that most of the code uses.
		Model = Models,
		// The renamer's, the AI folder namer's and the collector's catch-all.
		Other = 1 << 27,
		// The main window's tree and tab kinds: 3ds Max's plug-in classes, the project, the
		// material editor's library.
		Plugin = 1 << 28,
		Project = 1 << 29,
		MaterialEditorLibrary = 1 << 30,
		LIGHT = Plugin | BitmapLights,
		POST_PROCESS = Plugin | Video,
		CONVERTER = Plugin | File,
		OSD = Plugin | Systems,
		Atmospherics = Plugin | Property,
		Presets = Plugin | Catalog,
		Scripts = Plugin | WebFile,
		SceneMaterials = Scene | Materials,
		MaterialMap = Materials | Map,
		MaterialAsset = Materials | Asset,
		MaterialSettings = Materials | Property,
		MatLibFile = Materials | File,
		Font = Other | Bitmap,
		AI = Other | Catalog,
		ScanTrash = Catalog | Unknown
	}
}
