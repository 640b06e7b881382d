using System;

namespace Prinotix.Configuration
{
	/// <summary>
	/// Bits combine. For example, the default filter AND | FileName | AiSearch is 2 + 256 + 32768 =
	/// 33026.
	/// </summary>
	[Flags]
	public enum SearchFlags : long
	{
		None = 1 << 0,
		AND = 1 << 1,
		OR = 1 << 2,
		CustomRegex = 1 << 3,
		Regex = 1 << 4,
		AssetFileNames = 1 << 5,
		UserComment = 1 << 6,
		Categories = 1 << 7,
		FileName = 1 << 8,
		EverywhereDatabase = 1 << 9,
		DirectoryName = 1 << 10,
		ByColor = 1 << 11,
		ByAiCategories = 1 << 12,
		ByColorLabel = 1 << 13,
		ByEmbedding = 1 << 14,
		AiSearch = 1 << 15,
		ByFilePaths = 1 << 16,
		SQL = 1 << 17,
		FindList = 1 << 18,
		Highlight = 1 << 19,
		ImageColor = ByColor,
		AiCategory = ByAiCategories,
		ColorLabel = ByColorLabel,
		Embedding = ByEmbedding,
		FilePaths = ByFilePaths,
		FileNameAndLabel = FileName,
		TagsAndCategory = Categories,
		// The main window's filter and smart-category flags: new ones, then its other names.
		FileType = 1 << 20,
		FileSubtype = 1 << 21,
		FileExtension = 1 << 22,
		AssetType = 1 << 23,
		UsedMaterials = 1 << 24,
		UnusedMaterials = 1 << 25,
		SmartCategory = 1 << 26,
		Advanced = 1 << 27,
		String = 1 << 28,
		// The relink's and the asset tracking window's file searches.
		DontPromptForCaching = 1 << 29,
		FileAttributes = 1 << 30,
		// The main window's search scopes: the shown folder, the selected catalogue, the subfolders of
		// the selected folder; and its searches started from outside (the host, the posterized colour search).
		CurrentFolder = 1L << 31,
		SelectedDb = 1L << 32,
		IsSubdirsSearch = 1L << 33,
		ExternalSearch = 1L << 34,
		SearchPosterized = 1L << 35,
		And = AND,
		Or = OR,
		Name = FileName,
		Filename = FileName,
		Description = UserComment,
		Comments = UserComment,
		Category = Categories,
		Tags = Categories,
		FullPath = ByFilePaths,
		Path = ByFilePaths,
		Everywhere = EverywhereDatabase,
		WholeDatabase = EverywhereDatabase,
		RegularExpression = Regex,
		SimpleRegex = Regex,
		ExtendedSearch = CustomRegex,
		AiFilter = AiSearch,
		Directory = DirectoryName,
		Directories = DirectoryName,
		Assets = AssetFileNames,
		EmbeddingCombined = ByEmbedding,
	}

	public enum SearchSort
	{
		Continuous,
		FinalOnly,
		Disabled,
		// The main window's names.
		SearchContinuous = Continuous,
		Result = FinalOnly,
	}
}
