/*
 * Loads, saves and resets the filename masks that tell PBR texture channels apart, and turns them
 * into regular-expression patterns. Each channel property is a list of regex fragments, and its
 * DefaultValue attribute holds the preset list. ReadSettings deserializes the XML file, or applies
 * those presets through SettingFromDefault when the file is missing or cannot be read. GetSettings
 * reads the file, builds one prefix group and one suffix group, and places every channel's
 * alternation between them. It returns those patterns, with the exclude list, in a
 * PbrTexturesSettings. The file path lives in a static field that ReadSettings sets and that Save
 * and Reset use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Prinotix.IO;

namespace Prinotix.Configuration
{
    [Serializable]
    public class PBRSettings
    {
        /// <summary>
        /// Used for both writing and reading, so the files carry no byte-order mark.
        /// </summary>
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        /// <summary>
        /// Static, so every instance saves to and resets the path given to the latest ReadSettings
        /// call.
        /// </summary>
        private static string _file;
        
        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; it leaves the static path untouched.
        /// </summary>
        public PBRSettings() { }
        /// <summary>
        /// Records the path; ReadSettings calls it first so the path is set even when the returned
        /// object comes from deserialization through the public constructor.
        /// </summary>
        private PBRSettings(string file)
        {
            _file = file;
        }
        
        /// <summary>
        /// Deletes the file if present, then puts the attribute presets back into this instance;
        /// nothing is written until Save is called.
        /// </summary>
        public void Reset()
        {
            if (File.Exists(_file))
            {
                File.Delete(_file);
            }
            SettingFromDefault(this);
        }
        /// <summary>
        /// Save settings file
        /// </summary>
        public void Save()
        {
            // No "standalone", no formatting ...
            using (TextWriter writer = new StreamWriter(_file, false, Utf8NoBom))
            {
                // Replaces the file at the stored path (append is off) with this object's public
                // properties as XML elements.
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Load and prepare for use
        /// config param is settings file
        /// </summary>
        public static PBRSettings ReadSettings(string config)
        {
            PBRSettings settings = new PBRSettings(config);
            // A missing file yields the presets, and no file is created.
            if (!File.Exists(config))
            {
                SettingFromDefault(settings);
                return settings;
            }
            try
            {
                using (StreamReader reader = new StreamReader(config, Utf8NoBom))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(PBRSettings));
                    using (XmlTextReader textReader = new XmlTextReader(reader))
                    {
                        // DTDs are refused and no resolver is set, so the reader loads no external
                        // entities or documents.
                        textReader.DtdProcessing = DtdProcessing.Prohibit;
                        textReader.XmlResolver = null;
                        settings = (PBRSettings)deserializer.Deserialize(textReader);
                    }
                }
            }
            catch
            {
                // Any failure while reading or parsing gives a fresh object with the presets
                // instead of an exception.
                settings = new PBRSettings(config);
                SettingFromDefault(settings);
            }
            return settings;
        }

        /// <summary>
        /// Turns the stored masks into full patterns; ReadSettings runs on each call, so the file
        /// is read again every time.
        /// </summary>
        public static PbrTexturesSettings GetSettings(string config)
        {
            PbrTexturesSettings result = new PbrTexturesSettings();
            PBRSettings settings = ReadSettings(config);

            // With the presets, Prefix {_, -, ^} gains \s and joins to (_|-|^|\s), and Suffix
            // joins to (_|-|\.|\s). A null or all-blank list gives an empty group, and the channel
            // patterns then have no boundary on that side.
            string prefix = JoinMasks(WithWhitespaceSeparator(settings.Prefix));
            string suffix = JoinMasks(WithWhitespaceSeparator(settings.Suffix));

            // An Exclude still null after reading gets its attribute preset, and if that is null
            // too, the result receives an empty array.
            if (settings.Exclude == null)
            {
                settings.Exclude = settings.GetDefaultValue<string[]>("Exclude");
            }

            result.Exclude = settings.Exclude ?? System.Array.Empty<string>();


            // Walks every public property: the int Version is skipped, all others are string
            // arrays, and only names handled in the switch are used, so Prefix, Suffix and Exclude
            // pass through without effect.
            var props = settings.GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                var value = prop.GetValue(settings, null);
                if (value is int)
                {
                    continue;
                }
                string exprs;
                // A null list counts as no masks and leaves that channel empty.
                if (value == null)
                {
                    exprs = string.Empty;
                }
                else
                {
                    exprs = JoinMasks((string[])value);
                }

                // Each channel becomes prefix + alternation + suffix, or an empty string when it
                // has no non-blank mask; e.g. the Roughness presets give
                // (_|-|^|\s)(roughness|rough)(_|-|\.|\s).
                switch (prop.Name)
                {
                    // The Diffuse preset .* lets this channel match any text that sits between a
                    // prefix and a suffix.
                    case "Diffuse":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Diffuse = string.Empty;
                        }
                        else
                        {
                            result.Diffuse = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Reflection":
                        
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Reflection = string.Empty;
                        }
                        else
                        {
                            result.Reflection = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Specular":
                        
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Specular = string.Empty;
                        }
                        else
                        {
                            result.Specular = $"{prefix}{exprs}{suffix}";
                        }

                        break;
                    case "Glossiness":
                        
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Glossiness = string.Empty;
                        }
                        else
                        {
                            result.Glossiness = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Metallic":
                        
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Metallic = string.Empty;
                        }
                        else
                        {
                            result.Metallic = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Roughness":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Roughness = string.Empty;
                        }
                        else
                        {
                            result.Roughness = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Normal":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Normal = string.Empty;
                        }
                        else
                        {
                            result.Normal = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Displacement":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Displacement = string.Empty;
                        }
                        else
                        {
                            result.Displacement = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Opacity":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Opacity = string.Empty;
                        }
                        else
                        {
                            result.Opacity = $"{prefix}{exprs}{suffix}";
                        }

                        break;
                    case "Refraction":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Refraction = string.Empty;
                        }
                        else
                        {
                            result.Refraction = $"{prefix}{exprs}{suffix}";
                        }
                        break;
                    case "Emissive":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Emissive = string.Empty;
                        }
                        else
                        {
                            result.Emissive = $"{prefix}{exprs}{suffix}";
                        }

                        break;
                    case "AmbientOcclusion":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.AmbientOcclusion = string.Empty;
                        }
                        else
                        {
                            result.AmbientOcclusion = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                    case "Translucency":
                        if (string.IsNullOrWhiteSpace(exprs))
                        {
                            result.Translucency = string.Empty;
                        }
                        else
                        {
                            result.Translucency = $"{prefix}{exprs}{suffix}";
                        }
                        
                        break;
                }
            }
            
            
            return result;
        }
        /// <summary>
        /// Adds the whitespace token \s so names split by spaces match too. A null or empty list
        /// comes back unchanged, so no separator group is made from nothing. A list already holding
        /// \s, ignoring surrounding blanks, also comes back unchanged, which avoids a second copy
        /// of that alternative.
        /// </summary>
        private static string[] WithWhitespaceSeparator(string[] separators)
        {
            if (separators == null || separators.Length == 0)
            {
                return separators;
            }
            // if already present, return as-is
            if (separators.Any(s => s != null && s.Trim() == @"\s"))
            {
                return separators;
            }
            // append a whitespace separator
            return separators.Concat(new[] { @"\s" }).ToArray();
        }

        /// <summary>
        /// Written to the file but has no DefaultValue, and GetSettings skips it as the one int
        /// property.
        /// </summary>
        [XmlElement]
        public int Version { get; set; }

        /// <summary>
        /// Channel lists hold regex fragments, not plain words: the Diffuse preset is .*, and
        /// others use forms such as normal.?map or s[0-9]{3}.g[0-9]{3}.
        /// </summary>
        [XmlElement]
        [DefaultValue(new[] { @".*" })]
        public string[] Diffuse { get; set; } = System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"reflection", "reflect", "refl" })]
        public string[] Reflection { get; set; } = System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"specular", "spec", "s", @"s[0-9]{3}.g[0-9]{3}" })]
        public string[] Specular { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { "glossiness", "glossness", "gloss", "g", "glossy" })]
        public string[] Glossiness { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"metallic", "metalness", "metal", "m" })]
        public string[] Metallic { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"roughness", "rough" })]
        public string[] Roughness { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"normal", "nrm", "nmap", @"normal.?map", "n", "bump", "nor" })]
        public string[] Normal { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { "disp", "height", "displacement", "displace", "b" , "b[0-9]{3}"})]
        public string[] Displacement { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"transparency", "transparent", "opacity", "opac", "mask", "alpha" })]
        public string[] Opacity { get; set; } = System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { "refraction", "refract", "refr", "refractionglossiness" })]
        public string[] Refraction { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"emissive", "emission", "emit" })]
        public string[] Emissive { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"ambient.?occlusion", "ao", "occlusion", "lightmap", "diffuseintensity" })]
        public string[] AmbientOcclusion { get; set; }= System.Array.Empty<string>();

        [XmlElement]
        [DefaultValue(new[] { @"translucency", "translucent", "translucence", "sss", "subsurface", "scatter", "scattering", "transmission", "trans" })]
        public string[] Translucency { get; set; }= System.Array.Empty<string>();

        /// <summary>
        /// Separators allowed before a channel word; ^ lets the word start the name, and entries
        /// are joined unescaped, so each one is itself a regex fragment.
        /// </summary>
        [XmlElement]
        [DefaultValue(new[] { @"_", "-", @"^" })]
        public string[] Prefix { get; set; }= System.Array.Empty<string>();

        /// <summary>
        /// Separators allowed after a channel word; \. lets the word end right before the extension
        /// dot.
        /// </summary>
        [XmlElement]
        [DefaultValue(new[] { @"_", "-", @"\." })]
        public string[] Suffix { get; set; }= System.Array.Empty<string>();

        /// <summary>
        /// Copied to the result as given rather than joined into a pattern.
        /// </summary>
        [XmlElement]
        [DefaultValue(new[] { @"_sphere.", "_cube.", "_preview.", })]
        public string[] Exclude { get; set; } = System.Array.Empty<string>();
        /// <summary>
        /// Reads the DefaultValue preset of the named property; an unknown name or a property
        /// without the attribute gives null.
        /// </summary>
        public T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetType().GetProperty(propertyName)?.GetCustomAttribute<DefaultValueAttribute>()?.Value;
        }
        /// <summary>
        /// Sets every public property from its DefaultValue attribute, so the presets replace
        /// whatever lists the instance held.
        /// </summary>
        private static void SettingFromDefault(PBRSettings settings)
        {
            var properties = settings.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                var defaultValue = ((DefaultValueAttribute)Attribute.GetCustomAttribute(prop, typeof(DefaultValueAttribute)))?.Value;
                prop.SetValue(settings, defaultValue);
            }
        }
        /// <summary>
        /// Trims each mask, skips null or blank ones, optionally regex-escapes them and joins them
        /// into one alternation group. E.g. {" refl ", "", "spec"} gives (refl|spec), and with
        /// regexEscape {"a.b"} gives (a\.b). A null list or one holding only blanks gives the empty
        /// string, which GetSettings treats as no masks.
        /// </summary>
        internal static string JoinMasks(string[] maskList, bool regexEscape = false)
        {
            List<string> filters = new List<string>();
            if (maskList == null)
            {
                return string.Empty;
            }
            foreach (string mask in maskList)
            {
                if (string.IsNullOrWhiteSpace(mask))
                {
                    continue;
                }

                if (regexEscape)
                {
                    filters.Add(Regex.Escape(mask.Trim()));
                }
                else
                {
                    filters.Add(mask.Trim());
                }
            }
            if (filters.Count == 0)
            {
                return string.Empty;
            }
            return "(" + string.Join("|", filters.ToArray()) + ")";
        }
    }
}
