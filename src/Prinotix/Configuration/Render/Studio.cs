/*
 * Describes a render studio entry: a file path, an optional custom preset, a preview, a
 * description and flags, all serialized as XML elements. Preset returns the custom preset when it
 * is enabled and exists on disk, otherwise the file's "-auto.rps" sibling when that exists,
 * otherwise an empty string. GetStudios reads an array of entries from a UTF-8 config file. It
 * returns an empty array when the file is missing or any read or parse error occurs.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Prinotix.Extensions;

namespace Prinotix.Configuration.Render
{
	[Serializable]
	public class Studio
	{
		public Studio()
		{
		}

		public Studio(string file) : this(file, string.Empty, string.Empty, false, false)
		{
		}

		public Studio(string file, string customPreset, string preview, bool active, bool useCustomPreset)
		{
			File = file;
			CustomPreset = customPreset;
			Active = active;
			UseCustomPreset = useCustomPreset;
			Preview = preview;
		}

		[XmlElement]
		public string File
		{
			// An unset file reads as empty, so AutoPreset then becomes just "-auto.rps".
			get => _file ?? string.Empty;
			set => _file = value;
		}

		[XmlIgnore]
		public string Preset
		{
			get
			{
				if (UseCustomPreset && System.IO.File.Exists(CustomPreset))
				{
					return CustomPreset;
				}

				if (System.IO.File.Exists(AutoPreset))
				{
					return AutoPreset;
				}

				return string.Empty;
			}
		}

		[XmlIgnore]
		public string AutoPreset => File + "-auto.rps";

		[XmlElement]
		public string Description { get; set; }

		[XmlElement]
		public string CustomPreset { get; set; }

		[XmlElement]
		public bool Active { get; set; }

		[XmlElement]
		public bool UseCustomPreset { get; set; }

		[XmlElement]
		public string Preview { get; set; }

		protected static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);
		private string _file;

		public static Studio[] GetStudios(string config)
		{
			Studio[] studios = Array.Empty<Studio>();
			if (!System.IO.File.Exists(config)) return studios;

			try
			{
				using (StreamReader stream = new StreamReader(config, Utf8NoBom))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Studio[]));

					using (XmlTextReader reader = new XmlTextReader(stream))
					{
						// A null resolver keeps external entities and DTDs from being fetched
						// during reading.
						reader.XmlResolver = null;
						studios = (Studio[]) serializer.Deserialize(reader);
					}
				}
			}
			catch
			{
			}

			return studios;
		}
	}
}
