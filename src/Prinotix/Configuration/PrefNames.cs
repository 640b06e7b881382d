using System.ComponentModel;

namespace Prinotix.Configuration
{
	/// <summary>
	/// DefaultValue attributes supply the fallback used when a key has no stored entry.
	/// </summary>
	public enum PrefNames
	{
		[DefaultValue(false)]
		ClearMatEditor,
		[DefaultValue(true)]
		ClearMatxRef,
		[DefaultValue(true)]
		MakeLog,
		[DefaultValue(true)]
		BitmapProxyDisable,
		/// <summary>
		/// UserName and UserEmail carry no declared default.
		/// </summary>
		UserName,
		UserEmail,
		[DefaultValue(false)]
		RefreshStart,
		[DefaultValue("current")]
		AiSearchLanguage,
		/// <summary>
		/// Integer defaults are stored and parsed as int.
		/// </summary>
		[DefaultValue(-1)]
		AiSearchSimilarityPercent,
		[DefaultValue(true)]
		MaterialPreviewUpscale,
		[DefaultValue(-2)]
		MaterialPreviewUpscaleDevice,
		[DefaultValue(4)]
		MaterialPreviewUpscaleBatchSize,
		[DefaultValue(6)]
		MaterialPreviewUpscaleAntiRing,
		[DefaultValue(256)]
		MaterialPreviewSize,
		// The support request dialog's sender.
		SupportRequestName,
		SupportRequestEmail,
		// The batch window's name for the logging preference.
		LogKeepALogFile = MakeLog,
		// The preferences' names: each key is read under the first and written under the second.
		LOG_RELINKED = MakeLog,
		REMOVE_MATERIAL_FROM_OBJECT = ClearMatEditor,
		RemoveMaterials = ClearMatEditor,
		REMOVE_MATERIAL_FROM_XREF = ClearMatxRef,
		RemoveMaterials_inxRef = ClearMatxRef,
		REFRESH_START = RefreshStart,
		RefreshTreeOnStart = RefreshStart,
		MAX_ICON = MaterialPreviewSize,
		MaterialPreviewWindowSize = MaterialPreviewSize,
		LBL_USE_MAPS = BitmapProxyDisable,
		// The main window's names for the AI search's language and its text filter's threshold.
		Prinotix_Explorer_AiSearch_TranslateLanguage = AiSearchLanguage,
		TextFilterMinSimilarity = AiSearchSimilarityPercent,
		SearchLanguage = AiSearchLanguage,
		SearchUseFolders = AiSearchLanguage
	}
}
