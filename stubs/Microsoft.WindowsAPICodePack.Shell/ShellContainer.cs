// Stand-in for the Windows API Code Pack Shell's containers (ShellContainer, ShellFolder,
// ShellFileSystemFolder) and ShellFile: folders enumerate the file system.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Which children a folder enumeration returns.</summary>
    [Flags]
    public enum ShellFolderEnumerationOptions
    {
        Folders = 0x20,
        NonFolders = 0x40,
        IncludeHidden = 0x80,
        Storage = 0x800,
        FastItems = 0x2000,
    }

    /// <summary>A shell item that holds other items.</summary>
    public abstract class ShellContainer : ShellObject, IEnumerable<ShellObject>
    {
        protected ShellContainer(string parsingName) : base(parsingName) { }

        public override ShellObjectType Type => ShellObjectType.Folder;

        /// <summary>The children chosen by <paramref name="options"/>: folders first, each group by name.</summary>
        public IEnumerator<ShellObject> GetEnumerator(ShellFolderEnumerationOptions options) => Children(options).GetEnumerator();

        public IEnumerator<ShellObject> GetEnumerator() =>
            GetEnumerator(ShellFolderEnumerationOptions.Folders | ShellFolderEnumerationOptions.NonFolders);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected virtual IEnumerable<ShellObject> Children(ShellFolderEnumerationOptions options)
        {
            var dir = new DirectoryInfo(ParsingName);
            var hidden = (options & ShellFolderEnumerationOptions.IncludeHidden) != 0;
            IEnumerable<ShellObject> result = Enumerable.Empty<ShellObject>();
            if ((options & ShellFolderEnumerationOptions.Folders) != 0)
            {
                result = result.Concat(Visible(dir.EnumerateDirectories(), hidden).Select(d => (ShellObject)new ShellFileSystemFolder(d.FullName)));
            }
            if ((options & ShellFolderEnumerationOptions.NonFolders) != 0)
            {
                result = result.Concat(Visible(dir.EnumerateFiles(), hidden).Select(f => (ShellObject)new ShellFile(f.FullName)));
            }
            return result;
        }

        private static IEnumerable<T> Visible<T>(IEnumerable<T> entries, bool includeHidden) where T : FileSystemInfo =>
            entries.Where(e => includeHidden || ((e.Attributes & FileAttributes.Hidden) == 0 && !e.Name.StartsWith(".", StringComparison.Ordinal)))
                   .OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A folder of the shell.</summary>
    public abstract class ShellFolder : ShellContainer
    {
        protected ShellFolder(string parsingName) : base(parsingName) { }
    }

    /// <summary>A folder on the file system.</summary>
    public class ShellFileSystemFolder : ShellFolder
    {
        public ShellFileSystemFolder(string path) : base(path) { }

        public string Path => ParsingName;
    }

    /// <summary>A file on the file system.</summary>
    public class ShellFile : ShellObject
    {
        public ShellFile(string path) : base(path) { }

        public string Path => ParsingName;

        public override ShellObjectType Type => ShellObjectType.File;
    }
}
