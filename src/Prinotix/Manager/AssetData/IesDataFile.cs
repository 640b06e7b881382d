/*
 * Reads photometric lamp data from IES files, and from .ldt files after converting them to IES
 * text, into display strings for manufacturer, lamp type, flux, power and emitter shape. Every
 * getter calls Init on first use, so the file is parsed once. A failure part-way leaves the fields
 * not yet reached null. GetResult pulls bracketed keyword lines and joins any [MORE] continuation
 * lines, while IesData parses the numeric lamp block.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using Prinotix.Drawing;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.AssetData
{
    public class IesDataFile : AssetDataFile
    {
        /// <summary>
        /// Filled by Init; each field stays null, or the default lamp type, when the file is
        /// missing, malformed or throws while parsing.
        /// </summary>
        private string _manufacturer;
        private IesData.LampType _type;
        private string _luminous;
        private string _power;
        private string _lamps;
        private string _description;
        private string _shape;

        public IesDataFile(ListItemBase item) : base(item)
        {

        }

        [Description("Manufacturer: ")]
        public string Manufacturer
        {
            get
            {
                if (!IsInit)
                    Init();
                return _manufacturer;
            }
        }

        [Description("Type: ")]
        public IesData.LampType Type
        {
            get
            {
                if (!IsInit)
                    Init();
                return _type;
            }
        }

        [Description("Lumin. flux: ")]
        public string Luminous
        {
            get
            {
                if (!IsInit)
                    Init();
                return _luminous;
            }
        }

        [Description("Power: ")]
        public string Power
        {
            get
            {
                if (!IsInit)
                    Init();
                return _power;
            }
        }

        [Description("Lamps: ")]
        public string Lamps
        {
            get
            {
                if (!IsInit)
                    Init();
                return _lamps;
            }
        }

        [Description("Description: ")]
        public string Description
        {
            get
            {
                if (!IsInit)
                    Init();
                return _description;
            }
        }

        [Description("Shape: ")]
        public string Shape
        {
            get
            {
                if (!IsInit)
                    Init();
                return _shape;
            }
        }

        /// <summary>
        /// IsInit is set on every exit, including the early returns and the catch, so a broken file
        /// is not reread on each property access.
        /// </summary>
        public override void Init()
        {
            if (!IsExist())
            {
                IsInit = true;
                return;
            }
            try
            {
                string[] iesInfo;

                if (item.Name.EndsWith(".ldt", StringComparison.OrdinalIgnoreCase))
                {
                    // The converted text is split on CRLF only, so lines separated any other way
                    // stay joined in one entry.
                    iesInfo = PhotometricConverter.LdtToIes(System.IO.File.ReadAllText(item.Name, Encoding.Default)).Split(new []{"\r\n"}, StringSplitOptions.None);
                }
                else
                {
                    iesInfo = System.IO.File.ReadAllLines(item.Name, Encoding.Default);
                }
                
                
                _manufacturer = GetDescription(iesInfo, "MANUFAC");
                _description = GetDescription(iesInfo, "LAMP");
                var lampData = IesData.GetDescription(iesInfo, -1);
                // A lamp block with fewer than twelve values ends parsing, but the manufacturer
                // and description already read are kept.
                if (lampData == null || lampData.Count < 12)
                {
                    IsInit = true;
                    return; // Bad file
                }
                // The first value becomes the lamp count and the sixth the lamp type; an
                // unparsable sixth value gives type 0.
                _lamps = lampData[0];
                int.TryParse(lampData[5], out int type);
                _type = (IesData.LampType)type;

                IesData iesData = new IesData(lampData);
                if (iesData.IsValid)
                {
                    _luminous = $"{iesData.Luminous} lm";
                    _power = $"{iesData.Power} W";

                    // An Unknown shape leaves _shape null. Any value outside the listed cases
                    // throws, and the catch below turns that into a quiet finish.
                    switch (iesData.Shape)
                    {
                        case IesData.ShapeData.Unknown:
                            break;
                        case IesData.ShapeData.Circle:
                            _shape = $"{iesData.Shape} {iesData.Width}mm";
                            break;
                        case IesData.ShapeData.Rect:
                            _shape = $"{iesData.Shape} {iesData.Width}x{iesData.Length}mm";
                            break;
                        case IesData.ShapeData.Box:
                            _shape = $"{iesData.Shape} {iesData.Width}x{iesData.Length}x{iesData.Height}mm";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                lampData.Clear();
            }
            catch
            {
                IsInit = true;
                return;
            }

            IsInit = true;
        }

        /// <summary>
        /// Thin wrapper that starts the keyword search at the first line.
        /// </summary>
        private static string GetDescription(String[] input, string pattern)
        {
            string result = GetResult(input, pattern);
            return result;
        }
        
        /// <summary>
        /// Get the data from the source file for the specified pattern
        /// </summary>
        /// <param name="input">Source file</param>
        /// <param name="pattern">data pattern</param>
        private static string GetResult(String[] input, string pattern, int startIndex = 0)
        {
            string result = string.Empty;
            // Only the first line containing the bracketed keyword is used, and that match is
            // case-sensitive. Its tag is cut out, and while the next line holds [MORE], the
            // recursive call appends that line with a space. For example, "[LAMP] LED" followed by
            // "[MORE] module" gives "LED module".
            for (int i = startIndex; i < input.Length; i++)
            {
                string lineStr = input[i];   
                if (!lineStr.Contains("["+pattern+"]")) continue;
                
                result = Regex.Replace(lineStr, @"\[" + pattern + @"\]", string.Empty,RegexOptions.IgnoreCase);
                pattern = "MORE";
                int nextLine = i + 1;
                if (nextLine >= input.Length || !input[nextLine].Contains("[" + pattern + "]")) break;
                result += " " + GetResult(input, pattern, nextLine);
                break;

            }
            
            // Trimming removes the space left where the tag was cut; no match gives an empty
            // string.
            result = result.Trim();

            return result;
        }
        
    }
}
