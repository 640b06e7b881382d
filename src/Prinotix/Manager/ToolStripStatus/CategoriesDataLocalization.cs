using System;
using Prinotix.DataBase;
using Prinotix.Manager.Localization;
using System.Windows.Forms;

namespace Prinotix.Manager.ToolStripStatus
{
	/// <summary>
	/// Provides localized name for CategoriesData based on its type
	/// </summary>
	internal static class CategoriesDataLocalization
	{
		/// <summary>
		/// Gets localized or formatted name based on CategoriesData type
		/// </summary>
		/// <param name="category">CategoriesData to get name for</param>
		/// <returns>Localized or formatted name</returns>
		public static string GetName(CategoriesData category)
		{
			// Localization rules run on the raw name from GetName; a type that is neither Category
			// nor Brand returns it unchanged.
			return GetLocalizedName(category, category.GetName());
		}

		/// <summary>
		/// Gets localized or formatted display name based on CategoriesData type
		/// </summary>
		/// <param name="category">CategoriesData to get display name for</param>
		/// <returns>Localized or formatted display name</returns>
		public static string GetDisplayName(CategoriesData category)
		{
			// Same type rules as GetName; only the base text differs, taken from GetDisplayName
			// instead of GetName.
			return GetLocalizedName(category, category.GetDisplayName());
		}

		/// <summary>
		/// Gets localized name for Category (for GenericListView)
		/// </summary>
		public static string GetName(AssetFilters.Category category)
		{
			// Handle Category (Material)
			if (category.Type == VelroRen.Core.Types.DirectoryType.Favorites)
			{
				// Category types are materials, so they use the material table rather than the
				// category table.
				return AiNameLocalization.GetMaterialName(category.Name);
			}

			// Handle CategoryBrand
			if (category.Type == VelroRen.Core.Types.DirectoryType.DemoCatalog)
			{
				// This overload has no FullPath, so the brand is never treated as a library-path
				// brand here, unlike the CategoriesData version.
				return AiNameLocalization.GetCategoryName(category.Name, false);
			}

			// Default: return original name
			return category.Name;
		}

		/// <summary>
		/// Internal method to get localized name based on CategoriesData type
		/// </summary>
		private static string GetLocalizedName(CategoriesData category, string defaultName)
		{
			// Handle Category (Material)
			if (category.Type == VelroRen.Core.Types.DirectoryType.Favorites)
			{
				// The name passed in is translated, so callers choose whether raw or display text
				// is localized.
				return AiNameLocalization.GetMaterialName(defaultName);
			}

			// Handle CategoryBrand
			if (category.Type == VelroRen.Core.Types.DirectoryType.DemoCatalog)
			{
				// Brand could be Character or Assets, determine by FullPath
				return AiNameLocalization.GetCategoryName(defaultName, AiNameLocalization.IsBrandPath(category.FullPath));
			}

			// Default: return original name
			return defaultName;
		}
	}
}
