/*
 * Keeps a user's list of interface entries (path, display text, toolbar flag, icon, categories)
 * and stores it as an XML array in UserScripts.xml inside a settings folder. The list is loaded
 * lazily the first time InterfaceElements is read while it is empty. The Update methods change it
 * only in memory. SaveUserScripts writes the whole list back and then raises a static event so
 * listeners can refresh. Icons live in memory as images and travel through XML as PNG bytes, and
 * entries are matched by path alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Resources;

namespace Prinotix.Manager.Forms {

    [Serializable]
    public partial struct InterfaceElement {

        [XmlElement]
		public string Path;

        [XmlElement]
		public string DisplayText;

        [XmlElement]
		public bool DisplayOnToolbar;

        [XmlIgnore]
		public Image Icon { get; set; }

        /// <summary>
        /// The XML form of Icon: the getter encodes it as PNG bytes, and the setter turns a null or
        /// zero-length array into no icon.
        /// </summary>
        [XmlElement("Icon")]
        public byte[] IconSerialized {
            get {
                if (Icon == null) return null;
                using (var ms = new MemoryStream()) {
                    Icon.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
            set {
                if (value == null || value.Length == 0) {
                    Icon = null;
                    return;
                }
                using (var ms = new MemoryStream(value)) {
                    // Copying into a second Bitmap lets the stream be disposed, because a GDI+
                    // bitmap built from a stream needs that stream open for as long as it lives.
                    using (var loaded = new Bitmap(ms)) Icon = new Bitmap(loaded);
                }
            }
        }

        [XmlElement]
		public AssetCategory[] Category;

        /// <summary>
        /// Returns a new bitmap, owned by the caller, scaled square to the current DPI class: 20
        /// for Small or Unknown, 24 for Medium, 30 for Large.
        /// </summary>
        public Image GetSized() {
            if (Icon == null) return null;
            var dpi = Images.GetCurrentDpi(false);
            Size size;
            switch (dpi) {
                case Images.Dpi.Unknown:
                case Images.Dpi.Small:
                    size = new Size(20, 20);
                    break;
                case Images.Dpi.Medium:
                    size = new Size(24, 24);
                    break;
                case Images.Dpi.Large:
                    size = new Size(30, 30);
                    break;
                default:
                    // Reached only for a Dpi value not listed above.
                    throw new ArgumentOutOfRangeException();
            }
            return new Bitmap(Icon, size);
        }

        /// <summary>
        /// Only Path is compared, so entries that differ only in text, icon or categories count as
        /// equal.
        /// </summary>
        public bool Equals(InterfaceElement element2) {
            return AssetPath.IsPathEquals(Path, element2.Path);
        }

        public static bool Equals(InterfaceElement element1, InterfaceElement element2) {
            return AssetPath.IsPathEquals(element1.Path, element2.Path);
        }

    }

    public partial class UserCustomizeInterface {
        private readonly string _settingsPath;
        private readonly List<InterfaceElement> _interfaceElements;

        public Plugin Plugin { get; }

        public static event EventHandler OnUpdateInterfaceElements;

        public UserCustomizeInterface(string settingsPath, Plugin plugin) {
            _settingsPath = settingsPath;
            Plugin = plugin;
            _interfaceElements = new List<InterfaceElement>();
        }

        public ReadOnlyCollection<InterfaceElement> InterfaceElements {
            get {
                // When the file is missing or holds no entries, the list stays empty, so every
                // read tries the load again.
                if (_interfaceElements.Count == 0) GetUserScripts();
                return _interfaceElements.AsReadOnly();
            }
        }

        /// <summary>
        /// With clear false the new entries are appended, and duplicates are not filtered.
        /// </summary>
        public void Update(IEnumerable<InterfaceElement> scripts, bool clear) {
            if (clear)
                _interfaceElements.Clear();
            _interfaceElements.AddRange(scripts);
        }

        /// <summary>Replaces the entry at the index (the main window's toolbar edits one entry).</summary>
        public void Update(int index, InterfaceElement element) {
            // An index out of range is ignored without any signal to the caller.
            if (index >= 0 && index < _interfaceElements.Count)
                _interfaceElements[index] = element;
        }

        public int IndexOf(InterfaceElement element) {
            // Finds the first entry whose path matches, then asks for its position in the list.
            var obj = InterfaceElements.FirstOrDefault(script => script.Equals(element));
            return InterfaceElements.IndexOf(obj);
        }

        public void SaveUserScripts() {
            try {
                var filePath = GetFullPath(_settingsPath);
                // Reading through InterfaceElements loads the file first if the list has not been
                // loaded yet.
                var scripts = InterfaceElements.ToArray();

                using (TextWriter writer = new StreamWriter(filePath, false)) {
                    var serializer = new XmlSerializer(typeof(InterfaceElement[]));
                    serializer.Serialize(writer, scripts);
                }

                // Raised only after the file is written, because an exception skips it.
                OnUpdateInterfaceElements?.Invoke(this, EventArgs.Empty);
            } catch (Exception ex) {
                // Errors go to the console and are swallowed, so the caller cannot tell that the
                // save failed.
                Console.WriteLine(ex);
            }
        }

        private void GetUserScripts() {
            var filePath = GetFullPath(_settingsPath);
            if (!File.Exists(filePath)) return;
            try {
                using (var reader = new FileStream(filePath, FileMode.Open)) {
                    var serializer = new XmlSerializer(typeof(InterfaceElement[]));
                    var scripts = (InterfaceElement[])serializer.Deserialize(reader);
                    // If deserialization throws, execution never reaches this point and the list
                    // keeps its old contents.
                    _interfaceElements.Clear();
                    _interfaceElements.AddRange(scripts);
                }
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        private static string GetFullPath(string settingsPath) {
            return Path.Combine(settingsPath, "UserScripts.xml");
        }
    }
}
