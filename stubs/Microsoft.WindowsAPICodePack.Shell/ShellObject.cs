// Stand-in for the Windows API Code Pack Shell's ShellObject (the assembly is not served):
// a shell item over a file-system path, with only the members the project calls.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>What kind of shell item an object is.</summary>
    [Flags]
    public enum ShellObjectType
    {
        Unknown = 0,
        File = 1,
        Folder = 2,
    }

    /// <summary>Which name <see cref="ShellObject.GetDisplayName"/> returns.</summary>
    public enum DisplayNameType
    {
        Default = 0,
    }

    /// <summary>An item of the shell: a file, a folder or a virtual folder.</summary>
    /// <summary>The attributes <see cref="ShellObject.IsShellAttributes"/> asks about.</summary>
    [Flags]
    public enum ShellFileGetAttributesOptions : uint
    {
        HasSubFolder = 0x80000000,
    }

    public abstract class ShellObject : IDisposable, IEquatable<ShellObject>
    {
        private ShellThumbnail _thumbnail;
        private ShellProperties _properties;

        protected ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        /// <summary>The full path, or the "::{GUID}" name of a virtual folder.</summary>
        public string ParsingName { get; }

        /// <summary>The name the shell shows: the file or folder name, the path of a root.</summary>
        public virtual string Name
        {
            get
            {
                var trimmed = ParsingName.TrimEnd('\\', '/');
                var name = Path.GetFileName(trimmed);
                return string.IsNullOrEmpty(name) ? ParsingName : name;
            }
        }

        public virtual bool IsFileSystemObject => true;

        /// <summary>Whether the item has all the given attributes (only the folder's having subfolders is known here).</summary>
        public bool IsShellAttributes(ShellFileGetAttributesOptions options)
        {
            if (options.HasFlag(ShellFileGetAttributesOptions.HasSubFolder))
            {
                try
                {
                    return Directory.Exists(ParsingName) && Directory.EnumerateDirectories(ParsingName).Any();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return false;
                }
            }
            return true;
        }

        public abstract ShellObjectType Type { get; }

        /// <summary>The folder that holds this item; null for a root.</summary>
        public virtual ShellObject Parent
        {
            get
            {
                var dir = Path.GetDirectoryName(ParsingName.TrimEnd('\\', '/'));
                if (string.IsNullOrEmpty(dir))
                {
                    return ParsingName.TrimEnd('\\', '/').Length == 0 || IsRoot(ParsingName) ? null : KnownFolders.ComputerFolder;
                }
                return new ShellFileSystemFolder(dir);
            }
        }

        public ShellThumbnail Thumbnail => _thumbnail ??= new ShellThumbnail(this);

        public ShellProperties Properties => _properties ??= new ShellProperties(this);

        public string GetDisplayName(DisplayNameType type) => Name;

        /// <summary>Makes the shell item of a path: a folder, a file, or a known virtual folder.</summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            if (string.IsNullOrWhiteSpace(parsingName))
            {
                throw new ArgumentNullException(nameof(parsingName));
            }
            var known = KnownFolders.FromParsingName(parsingName);
            if (known != null)
            {
                return known;
            }
            if (Directory.Exists(parsingName))
            {
                return new ShellFileSystemFolder(parsingName);
            }
            if (File.Exists(parsingName))
            {
                return new ShellFile(parsingName);
            }
            throw new FileNotFoundException("The shell item was not found.", parsingName);
        }

        /// <summary>
        /// Whether <paramref name="ancestor"/> holds <paramref name="item"/>: only as its direct parent
        /// when <paramref name="directParent"/> is set, else at any depth.
        /// </summary>
        public static bool IsAncestorOf(ShellObject ancestor, ShellObject item, bool directParent)
        {
            if (ancestor == null || item == null)
            {
                return false;
            }
            var root = Normalize(ancestor.ParsingName);
            for (var parent = Path.GetDirectoryName(Normalize(item.ParsingName)); !string.IsNullOrEmpty(parent); parent = Path.GetDirectoryName(parent))
            {
                if (string.Equals(Normalize(parent), root, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (directParent)
                {
                    return false;
                }
            }
            return false;
        }

        internal static bool IsRoot(string path)
        {
            var full = Normalize(path);
            return string.Equals(Normalize(Path.GetPathRoot(full) ?? string.Empty), full, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            var trimmed = path.TrimEnd('\\', '/');
            return trimmed.Length == 0 ? path : trimmed;
        }

        public bool Equals(ShellObject other) =>
            other != null && string.Equals(Normalize(ParsingName), Normalize(other.ParsingName), StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as ShellObject);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(ParsingName));

        public override string ToString() => Name;

        public void Dispose()
        {
            _thumbnail = null;
            _properties = null;
        }
    }
}
