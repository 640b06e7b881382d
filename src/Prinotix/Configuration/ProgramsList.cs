/*
 * Keeps the list of external programs that assets can be opened with, and the default program for
 * each asset category. Programm describes one entry: its path, display text, icon, categories and
 * shortcut. ProgramsList holds the entries in a list and the chosen defaults in a dictionary. The
 * list fills itself with the built-in entries when InterfaceElements is read while the list is
 * empty, and GetProgramsByType and GetDefault read through that property. Two entries are the same
 * program by path when compared as Programm, but by display text when compared as object.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;
using Prinotix.Resources;
using Prinotix.Resources.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using InterfaceElement = Prinotix.Manager.Forms.InterfaceElement;

namespace Prinotix.Configuration
{
    /// <summary>
    /// Only Path, DisplayText, Tooltip, Category and Shortcut are written to XML, so a deserialized
    /// entry has Icon, Element and CommandName at their default values.
    /// </summary>
    [Serializable]
    public class Programm : IEquatable<Programm>
    {
        private Shortcut _shortcut;
        private AssetCategory[] _category;

        [System.Xml.Serialization.XmlElement]
        public string Path;

        [System.Xml.Serialization.XmlElement]
        public string DisplayText;

        [System.Xml.Serialization.XmlElement]
        public string Tooltip;

        [System.Xml.Serialization.XmlIgnore]
        public Image Icon;

        [System.Xml.Serialization.XmlIgnore]
        public InterfaceElement Element;

        [System.Xml.Serialization.XmlElement]
        public AssetCategory[] Category
        {
            get
            {
                // Never returns null: a missing array is replaced with an empty one and stored, so
                // callers can use Length or Contains directly.
                return _category ??= [];
            }
            set
            {
                _category = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public CommandNames CommandName;

        [System.Xml.Serialization.XmlElement]

        public Shortcut Shortcut
        {
            get
            {
                return _shortcut;
            }
            set
            {
                _shortcut = value;
                // The name is taken from CommandName first and then from DisplayText, so both
                // should be set before Shortcut is assigned.
                if (string.IsNullOrWhiteSpace(_shortcut.Name))
                {
                    _shortcut.Name = CommandName.ToString();
                }

                if (string.IsNullOrWhiteSpace(_shortcut.Name))
                {
                    _shortcut.Name = DisplayText;
                }

                // Each assignment registers the shortcut with CommandManager again, even when the
                // same value is assigned twice.
                CommandManager.AddShortcut(_shortcut);
            }
        }

       

        public override string ToString()
        {
            return $"[{base.ToString()}:{DisplayText}, {Shortcut.Key}]";
        }

        /// <summary>
        /// A rooted path is cut to its file name without extension, then underscores become spaces.
        /// For example, "C:\Tools\VRmesh_Viewer.exe" gives "VRmesh Viewer" and "View_Image" gives
        /// "View Image".
        /// </summary>
        public static string GetDisplayText(string path)
        {
            string displayText = path;
            if (System.IO.Path.IsPathRooted(path))
            {
                displayText = System.IO.Path.GetFileNameWithoutExtension(path);
            }

            displayText = displayText.Replace("_", " ");
            return displayText;
        }

        /// <summary>
        /// Compares by path. Because the class implements IEquatable&lt;Programm&gt;, this overload
        /// is the one that List.Contains, IndexOf and Remove use on the entry list.
        /// </summary>
        public bool Equals(Programm element2)
        {
            return AssetPath.IsPathEquals(Path, element2?.Path);
        }

        /// <summary>
        /// element1 is dereferenced, so it must not be null; element2 may be null.
        /// </summary>
        public static bool Equals(Programm element1, Programm element2)
        {
            return AssetPath.IsPathEquals(element1.Path, element2?.Path);
        }

        /// <summary>
        /// Unlike the typed overload, this compares display text and ignores case. Any other object
        /// is turned into a display text through ToString and GetDisplayText, so the string
        /// "C:\Tools\VRmesh_Viewer.exe" equals a program whose DisplayText is "VRmesh Viewer".
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (other is not Programm element)
            {
                string path = other.ToString();
                return DisplayText.Equals(GetDisplayText(path), StringComparison.OrdinalIgnoreCase);
            }

            return DisplayText.Equals(element.DisplayText, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return DisplayText?.GetHashCode() ?? 0;
        }
    }

    public class ProgramsList
    {
        public const string PhotoShop = "PhotoShop";

        public const string Explorer = "Explorer";

        public const string VRmesh_Viewer = "VRmesh Viewer";

        /// <summary>
        /// View_Image and View_Image_3ds_Max are the display texts of the two entries that
        /// FillProgrammList adds directly.
        /// </summary>
        public const string View_Image = "View Image";

        public const string View_Image_3ds_Max = "View Image(3ds Max)";

        /// <summary>
        /// Returns a new array, so changing the array does not change the list; the entries
        /// themselves are shared. A list that is empty, including one emptied by Remove, is filled
        /// again with the built-in programs on the next read.
        /// </summary>
        internal Programm[] InterfaceElements
        {
            get
            {
                if (_interfaceElements.Count == 0)
                {
                    FillProgrammList();
                }

                return _interfaceElements.ToArray();
            }
        }

        /// <summary>
        /// Order matters: Add and Remove move a replaced or trimmed entry to the end.
        /// </summary>
        private readonly List<Programm> _interfaceElements = [];

        /// <summary>
        /// Cache of the default program for each category. GetDefault and SetDefault fill it and
        /// Remove prunes it.
        /// </summary>
        private readonly Dictionary<AssetCategory, Programm> _defaultProgramsList = [];

        internal ProgramsList()
        {

        }

        /// <summary>
        /// Only the first program that equals the argument is affected, and a program that is not
        /// in the list is ignored. Matching prefers a program equal by both path and display text,
        /// and otherwise falls back to path equality alone.
        /// </summary>
        internal void Remove(Programm program, AssetCategory type)
        {
            Programm programm = _interfaceElements.FirstOrDefault(p => program.Equals(p) && program.Equals((object)p))
                ?? _interfaceElements.FirstOrDefault(program.Equals);
            if (programm == null)
            {
                return;
            }

            // A program with a single category is dropped whole, whatever type is passed.
            // Otherwise only type is taken out of its categories.
            if (programm.Category.Length == 1)
            {
                // Removes by reference, because FindIndex with path equality could hit an earlier
                // entry with the same path instead of the one selected.
                _interfaceElements.RemoveAt(_interfaceElements.FindIndex(p => ReferenceEquals(p, programm)));
                // The cached default for type is cleared when it has the same path, so GetDefault
                // chooses a new one next time.
                if (_defaultProgramsList.ContainsKey(type) 
                    && _defaultProgramsList[type].Equals(programm))
                {
                    _defaultProgramsList.Remove(type);
                }
            }
            else
            {
                _interfaceElements.RemoveAt(_interfaceElements.FindIndex(p => ReferenceEquals(p, programm)));
                if (_defaultProgramsList.ContainsKey(type) 
                    && _defaultProgramsList[type].Equals(programm))
                {
                    _defaultProgramsList.Remove(type);
                }

                List<AssetCategory> category = programm.Category.ToList();
                category.Remove(type);
                programm.Category = category.ToArray();
                // The trimmed entry is appended, so it moves to the end of the list. For example,
                // categories Max and Map with type Map leave only Max.
                _interfaceElements.Add(programm);
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by the caller affect later
        /// GetDefault calls.
        /// </summary>
        internal Dictionary<AssetCategory, Programm> GetDefaults()
        {
            return _defaultProgramsList;
        }

        /// <summary>
        /// Looks first in the cache, then for the first program in the category whose Element marks
        /// it as default for type, then takes the first program in the category. The choice is
        /// cached. If the category has no program, null is returned and nothing is cached, so the
        /// search runs again on the next call.
        /// </summary>
        internal Programm GetDefault(AssetCategory type)
        {
            if (_defaultProgramsList.TryGetValue(type, out Programm value))
            {
                return value;
            }

            Programm[] programsByType = GetProgramsByType(type);
            foreach (Programm obj in programsByType)
            {
                AssetCategory[] defaultForCategory = obj.Element.DefaultForCategory;
                if (defaultForCategory != null && defaultForCategory.Contains(type))
                {
                    _defaultProgramsList.Add(type, obj);
                    return obj;
                }
            }

            if (programsByType.Any())
            {
                _defaultProgramsList.Add(type, programsByType.First());
                return programsByType.First();
            }

            return null;
        }

        /// <summary>
        /// With updateAll, every listed program's Element.DefaultForCategory is rewritten so that
        /// only entries with the same path as program contain type, and each element is written
        /// back to its program. With updateAll false only the cache changes; GetDefault reads the
        /// cache first, so the element flags may still name another program.
        /// </summary>
        internal void SetDefault(Programm program, AssetCategory type, bool updateAll = true)
        {
            if (program == null)
            {
                return;
            }

            if (updateAll)
            {
                foreach (Programm programm in InterfaceElements)
                {
                    InterfaceElement element = programm?.Element ?? default;
                    if (programm != null)
                    {
                        // A null DefaultForCategory starts as an empty list, and type is added
                        // only once.
                        List<AssetCategory> list = element.DefaultForCategory?.ToList() ?? [];

                        if (programm.Equals(program))
                        {
                            if (!list.Contains(type))
                            {
                                list.Add(type);
                            }
                        }
                        else
                        {
                            list.Remove(type);
                        }

                        element.DefaultForCategory = list.ToArray();
                        programm.Element = element;
                    }
                }
            }

            _defaultProgramsList[type] = program;
        }

        /// <summary>
        /// Reading InterfaceElements fills the list if it is empty. The result is a new array,
        /// empty when no program has type.
        /// </summary>
        internal Programm[] GetProgramsByType(AssetCategory type)
        {
            IEnumerable<Programm> enumerable =
                InterfaceElements.Where((Programm item) => item.Category.Contains(type));
            Programm[] array = enumerable as Programm[] ?? enumerable.ToArray();
            if (array.Any())
            {
                return array.ToArray();
            }

            return [];
        }

        /// <summary>
        /// Each program looked up on disk goes through AddProgram, which skips a path that is
        /// blank, missing or already listed. The two image viewers have an empty Path and are added
        /// directly, since AddProgram would reject them.
        /// </summary>
        private void FillProgrammList()
        {
            // The PhotoShop constant serves both as the registry lookup name and as the display
            // text.
            const string explorerAppName = PhotoShop;
            string executablePathByAppName = FindExecutableRegistry(explorerAppName);

            AssetCategory[] categories =
            [
                AssetCategory.Max,
                AssetCategory.Map
            ];
            AddProgram(executablePathByAppName, explorerAppName, "Open in Photoshop", categories);
            
            executablePathByAppName = Path.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "Explorer.exe");
            const string name = Explorer;
            categories =
            [
                AssetCategory.Max,
                AssetCategory.Directory,
                AssetCategory.File,
                AssetCategory.Map
            ];
            // AddProgram returns the entry's index, or -1 when it skipped the program, so the
            // ShowFile command is attached only when Explorer was actually added.
            int intoList = AddProgram(executablePathByAppName, name, $"Open in {name}", categories, ImageResources.directory_simple);
            if (intoList >= 0)
            {
                Programm programm = _interfaceElements[intoList];
                programm.CommandName = CommandNames.ShowFile;
                _interfaceElements[intoList] = programm;
            }

            const string vrmeshAppName = "VRmesh_Viewer.exe";
            // The viewer is searched for with the file name and MaxScript.MaxVersion. Its display
            // text is the file name "VRmesh_Viewer.exe" itself.
            executablePathByAppName = ShellHelper.FindVray(vrmeshAppName, MaxScript.MaxVersion);
            categories =
            [
                AssetCategory.File,
                AssetCategory.Max,
            ];
            AddProgram(executablePathByAppName, vrmeshAppName, "Open with VRmesh Viewer", categories,
                ResourceImages.vrMmatIco);

            executablePathByAppName = string.Empty;
            Programm programmTmp = new()
            {
                Path = executablePathByAppName,
                DisplayText = View_Image,
                Tooltip = "View Image in associated application",
                Category = 
                [
                    AssetCategory.Max,
                    AssetCategory.Map
                ],
                CommandName = CommandNames.View_Image
            };
            programmTmp.Icon = ImageResources.view_image;
            _interfaceElements.Add(programmTmp);

            programmTmp = new()
            {
                Path = executablePathByAppName,
                DisplayText = View_Image_3ds_Max,
                Tooltip = "View Image using 3ds Max viewer",
                Category =
                [
                    AssetCategory.Max,
                    AssetCategory.Map
                ],
                CommandName = CommandNames.View_Image_3ds_Max
            };
            programmTmp.Icon = ImageResources.view_image_3dmax;
            _interfaceElements.Add(programmTmp);
        }

        /// <summary>
        /// An entry with the same path is replaced. The old entry's categories are merged with
        /// program's through AddUnique and stored on program, the old entry is removed, and program
        /// is appended at the end. For example, a.exe listed with Max and then added with Map
        /// leaves a single a.exe entry, the new object, so the second Contains check finds nothing
        /// and appends it.
        /// </summary>
        public void Add(Programm program)
        {
            if (_interfaceElements.Contains(program))
            {
                int item = _interfaceElements.IndexOf(program);
                if (item >= 0)
                {
                    List<AssetCategory> categoryes2 = _interfaceElements[item].Category.ToList();
                    categoryes2.AddUnique(program.Category);
                    program.Category = categoryes2.ToArray();
                    _interfaceElements.RemoveAt(item);
                }
            }

            if (!_interfaceElements.Contains(program))
            {
                _interfaceElements.Add(program);
            }
        }

        /// <summary>
        /// Returns -1 without adding anything when appPath is blank, is not an existing file, or
        /// has the same path as a listed entry. Otherwise it returns the new entry's index, which
        /// is the last one.
        /// </summary>
        internal int AddProgram(string appPath, string appName, string tooltip, AssetCategory[] type, Image image = null)
        {
            if (string.IsNullOrWhiteSpace(appPath) || !File.Exists(appPath) ||
                _interfaceElements.Any((Programm prog) => AssetPath.IsPathEquals(prog.Path, appPath)))
            {
                return -1;
            }

            Programm programm = new()
            {
                Path = appPath,
                DisplayText = appName,
                Tooltip = tooltip,
                Category = type
            };

            // Without a supplied image, the file's associated icon is drawn into a 36 by 36
            // bitmap, and the using declaration disposes the icon.
            if (image == null)
            {
                using Icon icon = Icon.ExtractAssociatedIcon(appPath);
                if (icon != null)
                {
                    image = new Bitmap(icon.ToBitmap(), 36, 36);
                }
            }

            programm.Icon = image;
            if (_interfaceElements.Contains(programm))
            {
                int index = _interfaceElements.IndexOf(programm);
                if (index >= 0)
                {
                    List<AssetCategory> categoryes2 = _interfaceElements[index].Category.ToList();
                    categoryes2.AddUnique(type);
                    programm.Category = categoryes2.ToArray();
                    _interfaceElements.RemoveAt(index);
                }
            }

            _interfaceElements.Add(programm);
            return _interfaceElements.IndexOf(programm);
        }

        /// <summary>
        /// Returns a full executable path or an empty string. Only the first registry hit is used:
        /// a value ending in .exe is taken as it is, and anything else is treated as a folder to
        /// which appName plus .exe is added. For example, C:\Apps\PS with PhotoShop gives
        /// C:\Apps\PS\PhotoShop.exe.
        /// </summary>
        private static string FindExecutableRegistry(string appName)
        {
            string excecutablePath = string.Empty;
            List<string> appRegPath = [];
            List<string> registryPaths = [];
            try
            {
                ShellHelper.FindExecutableRegistry(appName, ref appRegPath, ref registryPaths);
            }
            catch (Exception ex)
            {
                // A failed lookup is shown in a message box and not rethrown; whatever appRegPath
                // holds afterwards is still used.
                MessageBox.Show(ex.Message, Prinotix.Manager.Localization.Properties.Resources.Common_Error);
            }

            if (appRegPath.Count > 0)
            {
                if (appRegPath[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    excecutablePath = appRegPath[0];
                }
                else
                {
                    excecutablePath = Path.Combine(appRegPath[0], appName + ".exe");
                }
            }

            // A path that does not exist on disk becomes an empty string, which AddProgram
            // rejects.
            if (!FileEx.Exists(excecutablePath))
            {
                excecutablePath = string.Empty;
            }

            return excecutablePath;
        }
    }
}
