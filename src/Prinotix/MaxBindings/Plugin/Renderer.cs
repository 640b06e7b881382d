/*
 * Serializable renderer entry that GetRenderers deserializes from Renderer.xml and then links to a
 * material, texture, IES data and proxy. It also provides a helper that reduces a full renderer
 * name to a short label.
 */
using Prinotix.AssetData;
using Prinotix.Classes.Extensions;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using System;

namespace Prinotix.MaxBindings.Plugin
{
	[Serializable]
	public class Renderer : RendererBase
	{
		public Renderer(TextureBase texture)
		{

		}
		public Renderer()
		{

		}

		public override RenderFlags RenderFlags { get; set; }

		public override RenderFlags Parent { get; set; }

		// Reads the field that SetClassName writes, so the host's class name replaces the XML one.
		public override string ClassName { get { return _className; } set { _className = value; } }

		public override string DisplayName { get; set; }

		public override List<long> ClassID { get; set; }

		public override Proxy Proxy { get; set; }

		public override Proxy[] Proxies { get; set; }

		public override Texture Texture { get; set; }

		public override MaterialBase Material { get; set; }

		public IES IES { get; set; }

		#region Fields

		/// <summary>
		/// Renderer display names.
		/// </summary>
		private static readonly RenderNames[] _renderers =
			(RenderNames[])Enum.GetValues(typeof(RenderNames));
		#endregion Fields

		/// <summary>
		/// Tries each RenderNames value in enum order and returns the Description of the first
		/// whose pattern matches, ignoring case. Blank or unmatched input comes back unchanged. For
		/// example, "V_Ray Adv" matches \b(VRay|V.Ray)\b because the dot accepts the underscore.
		/// </summary>
		public static string GetRendererShort(string renderer)
		{
			if (string.IsNullOrWhiteSpace(renderer))
			{
				return renderer;
			}

			foreach (RenderNames rend in _renderers)
			{
				string regexText;
				switch (rend)
				{
					case RenderNames.Scanline:
						regexText = @"\bScanline\b";
						break;

					case RenderNames.VRay:
						regexText = @"\b(VRay|V.Ray)\b";
						break;

					case RenderNames.MentalRay:
						regexText = @"\bMental.Ray\b";
						break;

					case RenderNames.IrayRenderer:
						// There is no trailing word boundary, so both "Iray Renderer" and "Iray
						// Render" match.
						regexText = @"\bIray.Render";
						break;

					default:
						// The description is used as an unescaped pattern, so any regex characters
						// in it act as syntax.
						regexText = @"\b" + rend.GetDescription();
						break;
				}

				if (Regex.IsMatch(renderer, regexText, RegexOptions.IgnoreCase))
				{
					return rend.GetDescription();
				}
			}

			return renderer;
		}
	}
}
