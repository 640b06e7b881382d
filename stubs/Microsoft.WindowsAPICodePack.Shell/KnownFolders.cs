// Stand-in for the Windows API Code Pack Shell's known folders: the desktop is the user's desktop
// folder (the home folder where there is none), "Computer" lists the mounted drives, "Network" is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>A folder the shell knows by name.</summary>
    public interface IKnownFolder
    {
        string ParsingName { get; }
    }

    public static class KnownFolders
    {
        internal const string ComputerParsingName = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
        internal const string NetworkParsingName = "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";

        public static IKnownFolder Desktop
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                return new KnownFileSystemFolder(path, "Desktop");
            }
        }

        public static IKnownFolder Computer => ComputerFolder;

        public static IKnownFolder Network => new VirtualFolder(NetworkParsingName, "Network", () => Enumerable.Empty<ShellObject>());

        internal static VirtualFolder ComputerFolder => new VirtualFolder(ComputerParsingName, "Computer", Drives);

        internal static ShellObject FromParsingName(string parsingName)
        {
            if (string.Equals(parsingName, ComputerParsingName, StringComparison.OrdinalIgnoreCase))
            {
                return ComputerFolder;
            }
            if (string.Equals(parsingName, NetworkParsingName, StringComparison.OrdinalIgnoreCase))
            {
                return (ShellObject)Network;
            }
            return null;
        }

        private static IEnumerable<ShellObject> Drives()
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                bool usable;
                try
                {
                    // Only drives that are ready and fixed, removable, network or optical are
                    // listed here, so an optical drive with no disc is left out; the shell's
                    // Computer folder also shows such a drive.
                    usable = drive.IsReady && (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable
                                               || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.CDRom);
                }
                catch (IOException)
                {
                    usable = false;
                }
                if (usable)
                {
                    yield return new ShellFileSystemFolder(drive.RootDirectory.FullName);
                }
            }
        }

        private sealed class KnownFileSystemFolder : ShellFileSystemFolder, IKnownFolder
        {
            private readonly string _name;

            public KnownFileSystemFolder(string path, string name) : base(path)
            {
                _name = name;
            }

            public override string Name => _name;
        }
    }

    /// <summary>A folder that is not on the file system; its children come from a function.</summary>
    internal sealed class VirtualFolder : ShellFolder, IKnownFolder
    {
        private readonly string _name;
        private readonly Func<IEnumerable<ShellObject>> _children;

        public VirtualFolder(string parsingName, string name, Func<IEnumerable<ShellObject>> children) : base(parsingName)
        {
            _name = name;
            _children = children;
        }

        public override string Name => _name;

        public override bool IsFileSystemObject => false;

        /// <summary>
        /// This stub gives Computer and Network no parent, whereas in the shell both sit under the
        /// Desktop.
        /// </summary>
        public override ShellObject Parent => null;

        protected override IEnumerable<ShellObject> Children(ShellFolderEnumerationOptions options) =>
            (options & ShellFolderEnumerationOptions.Folders) != 0 ? _children() : Enumerable.Empty<ShellObject>();
    }
}
