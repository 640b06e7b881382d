/*
 * Describes a catalog of assets grouped into directories, with URLs, icons and per-asset
 * statistics, laid out for XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Prinotix.Manager
{
	[Serializable]
	public class DemoAssets
	{
		public int Version { get; set; }
		public string Name { get; set; }
		public string Url { get; set; }
		public string SvgIcon { get; set; }

		public List<Directory> Directories { get; set; }

		[Serializable]
		public class Directory
		{
			public string Name { get; set; }
			public string Url { get; set; }
			public string SvgIcon { get; set; }

			public List<Asset> Assets { get; set; }
		}

		[Serializable]
		public class Asset
		{
			public string Url { get; set; }
			public string Path { get; set; }
			public string Thumbnail { get; set; }
			public string MaxVersion { get; set; }
			public string Renderer { get; set; }
			/// <summary>
			/// The date is serialized through ModifiedString instead, so the XML carries only a
			/// day, with no time or time-zone part.
			/// </summary>
			[XmlIgnore]
			public DateTime Modified { get; set; }
			[XmlElement("Modified")]
			public string ModifiedString
			{
				get
				{
					return Modified.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
				// Input must match yyyy-MM-dd exactly, or a FormatException is thrown. The parsed
				// value always has midnight as its time.
				set
				{
					Modified = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
			}
			public int Faces { get; set; }
			public int Vertices { get; set; }
			public int Bitmaps { get; set; }
			public int Objects { get; set; }
			public int Lights { get; set; }
			public string Description { get; set; }
			public long FileSize { get; set; }
		}
	}
}
