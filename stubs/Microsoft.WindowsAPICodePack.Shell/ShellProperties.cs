// Stand-in for the Windows API Code Pack Shell's property system: the size of a file and the target of
// a shortcut (.lnk), read from the file system.
using System;
using System.IO;
using System.Text;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>The properties of a shell item.</summary>
    public class ShellProperties
    {
        internal ShellProperties(ShellObject shell)
        {
            System = new SystemProperties(shell);
        }

        public SystemProperties System { get; }
    }

    /// <summary>The "System.*" properties.</summary>
    public class SystemProperties
    {
        private readonly ShellObject _shell;

        internal SystemProperties(ShellObject shell)
        {
            _shell = shell;
            Link = new LinkProperties(shell);
        }

        /// <summary>System.Size: the length of a file; folders have none.</summary>
        public ShellProperty<ulong?> Size => new ShellProperty<ulong?>(() =>
            _shell is ShellFile && File.Exists(_shell.ParsingName) ? (ulong?)new FileInfo(_shell.ParsingName).Length : null);

        public LinkProperties Link { get; }
    }

    /// <summary>The "System.Link.*" properties.</summary>
    public class LinkProperties
    {
        private readonly ShellObject _shell;

        internal LinkProperties(ShellObject shell)
        {
            _shell = shell;
        }

        /// <summary>System.Link.TargetParsingPath: the local path a shortcut points at.</summary>
        public ShellProperty<string> TargetParsingPath => new ShellProperty<string>(() => ReadLinkTarget(_shell.ParsingName));

        // A shortcut file: a 76-byte header whose flags tell whether an item id list and a link info
        // block follow; the link info holds the local base path as an ANSI string.
        private static string ReadLinkTarget(string path)
        {
            try
            {
                var data = File.ReadAllBytes(path);
                if (data.Length < 76 || BitConverter.ToInt32(data, 0) != 0x4C)
                {
                    return null;
                }
                var flags = BitConverter.ToInt32(data, 20);
                var offset = 76;
                if ((flags & 0x1) != 0)
                {
                    offset += 2 + BitConverter.ToUInt16(data, offset);
                }
                if ((flags & 0x2) == 0)
                {
                    return null;
                }
                var localBasePath = offset + BitConverter.ToInt32(data, offset + 16);
                var end = Array.IndexOf(data, (byte)0, localBasePath);
                return end > localBasePath ? Encoding.Default.GetString(data, localBasePath, end - localBasePath) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    /// <summary>One property of a shell item, read when asked.</summary>
    public class ShellProperty<T>
    {
        private readonly Func<T> _read;

        internal ShellProperty(Func<T> read)
        {
            _read = read;
        }

        public T Value => _read();
    }
}
