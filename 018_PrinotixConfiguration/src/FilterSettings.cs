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

		public enum AssetFilter
		{
			Preview,
			Description,
			Version,
			Renderer,
			/// <summary>
			/// Description attributes give display text where it differs from the name.
			/// </summary>
			[Description("Isolate Selection")]
			IsolateSelection,
			[Description("Color Label")]
			ColorLabel,
			Text,
			Categories,
			[Description("Color(s)")]
			Color,
			[Description("Similar Object(s)")]
			Embedding,
			// The main window's filter buttons that have no setting of their own.
			MissingFiles,
			DuplicateFiles,
			SmartNodes,
			Extension,
			ObjectsFilter
		}
	}
}
