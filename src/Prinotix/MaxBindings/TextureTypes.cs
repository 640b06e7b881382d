using System.ComponentModel;

namespace Prinotix.MaxBindings
{
    /// <summary>
    /// Enumerates the supported texture map types.
    /// Each value carries <see cref="DescriptionAttribute"/> metadata that lists
    /// the naming keywords and patterns used to identify that channel from a
    /// texture file name.
    /// </summary>
    public enum TextureTypes
    {
        /// <summary>Diffuse / Color / Base Color.</summary>
        [Description("color,diffuse,basecolor,d[0-9]{3}")]
        Diffuse,

        /// <summary>Reflection.</summary>
        [Description("reflection,reflect")]
        Reflect,

        /// <summary>Specular.</summary>
        [Description("specular,spec,s[0-9]{3}.g[0-9]{3},s[0-9]{3}.g[0-9]{3}.r[0-9]{3},r")]
        Specular,

        /// <summary>Glossiness.</summary>
        [Description("glossiness,glossness,gloss,g,glossy")]
        Glossiness,

        /// <summary>Metallic.</summary>
        [Description("metallic,metalness,metal,m")]
        Metallic,

        /// <summary>Roughness.</summary>
        [Description("roughness,rough")]
        Roughness,

        /// <summary>Normal / Bump.</summary>
        [Description("normal,nrm,nmap,normalmap")]
        Bump,

        /// <summary>Height / Displacement.</summary>
        [Description("height,displacement,displace,b,b[0-9]{3}.p[0-9]{3},b[0-9]{3}")]
        Displacement,

        /// <summary>Transparency / Opacity.</summary>
        [Description("transparency,transparent,opacity,mask,alpha")]
        Opacity,

        /// <summary>Refraction.</summary>
        [Description("refraction,refract,refractionglossiness")]
        Refraction,

        /// <summary>Emissive / Emission.</summary>
        [Description("emissive,emission,emit")]
        Emission
    }
}
