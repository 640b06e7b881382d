/*
 * Holds one texture-name string per PBR channel, plus an Exclude list. Because this is a struct, a
 * copy gets its own strings but still shares the same Exclude array.
 */
using System.Xml.Serialization;
using Prinotix.Extensions;

namespace Prinotix.Configuration
{
	public struct PbrTexturesSettings
	{
		public string Diffuse;
		public string Reflection;
		public string Specular;
		public string Glossiness;
		public string Metallic;
		public string Roughness;
		public string Normal;
		public string Displacement;
		public string Opacity;
		public string Refraction;
		public string Emissive;
		public string AmbientOcclusion;
		
		public string Translucency;
		public string[] Exclude;
	}
}
