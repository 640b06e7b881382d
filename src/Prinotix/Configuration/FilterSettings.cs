using System;
using System.ComponentModel;

namespace Prinotix.Configuration
{
	public static class FilterSettings
	{
		[Flags]
		public enum FilterHas
		{
			/// <summary>
			/// Any is Yes | No, which is 4 | 8 = 12.
			/// </summary>
			Ignore = 0,
			Any = Yes | No,
			Yes = 1 << 2,
			No = 1 << 3,
			Disable = 1 << 4,
			Advanced = 1 << 5,
			Selected = 1 << 6,
		}

		/// <summary>
		/// Bits, so that several filters can be cleared at once; 0 is no filter.
		/// </summary>
		[Flags]
		public enum AssetFilter
		{
			Preview = 1 << 0,
			Description = 1 << 1,
			Version = 1 << 2,
			Renderer = 1 << 3,
			/// <summary>
			/// Description attributes give display text where it differs from the name.
			/// </summary>
			[Description("Isolate Selection")]
			IsolateSelection = 1 << 4,
			[Description("Color Label")]
			ColorLabel = 1 << 5,
			Text = 1 << 6,
			Categories = 1 << 7,
			[Description("Color(s)")]
			Color = 1 << 8,
			[Description("Similar Object(s)")]
			Embedding = 1 << 9,
			// The main window's other filters.
			Extension = 1 << 10,
			DuplicateFiles = 1 << 11,
			MissingFiles = 1 << 12,
			ObjectsFilter = 1 << 13,
			OpenedCategories = 1 << 14,
			OpenedMaterialCategories = 1 << 15,
			SmartNodes = 1 << 16,
			Additional = 1 << 17
		}
	}
}
