using System;
using System.Drawing;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.IO.WinApi;

namespace Prinotix.IO
{
    /// <summary>
    /// The shell's data of one file as a list item shows it: path, size, dates, type, icon and thumbnail. It keeps
    /// the values read when it was made, so a list can sort and draw without reading the disk again.
    /// </summary>
    public class ShellData
    {
        public ShellData(string path)
        {
            ParsingName = path;
            var file = new FileInfo(path);
            IsMissing = !file.Exists;
            if (!IsMissing)
            {
                Size = (ulong)file.Length;
                Modified = file.LastWriteTime;
                Created = file.CreationTime;
            }
        }

        public ShellData(ShellObject shell) : this(shell.ParsingName)
        {
        }

        /// <summary>A found file: its size and dates come from the search.</summary>
        public ShellData(FileFindData data)
        {
            ParsingName = data.Path;
            Size = (ulong)data.Size;
            Modified = data.Modified;
            Created = data.Created;
            IsMissing = !File.Exists(data.Path);
        }

        public string ParsingName { get; }

        public ulong Size { get; }

        public DateTime Modified { get; }

        public DateTime Created { get; }

        /// <summary>Whether the file was not there when the data was read.</summary>
        public bool IsMissing { get; set; }

        /// <summary>The type the shell shows: the extension's name, e.g. "MAX File".</summary>
        public string FileType
        {
            get
            {
                var extension = Path.GetExtension(ParsingName).TrimStart('.');
                return string.IsNullOrEmpty(extension) ? "File" : extension.ToUpperInvariant() + " File";
            }
        }

        public Bitmap GetIconBitmap(System.Windows.Size size)
        {
            var shell = Shell();
            if (shell == null)
            {
                return null;
            }
            shell.Thumbnail.FormatOption = ShellThumbnailFormatOption.IconOnly;
            return shell.Thumbnail.GetIconBitmap(size);
        }

        /// <summary>The file's thumbnail (or icon, as <paramref name="format"/> asks) fitted into <paramref name="size"/>.</summary>
        public Bitmap GetImage(System.Windows.Size size, ShellThumbnailFormatOption format)
        {
            var shell = Shell();
            if (shell == null)
            {
                return null;
            }
            shell.Thumbnail.FormatOption = format;
            return shell.Thumbnail.CustomSizeBitmap(size);
        }

        private ShellObject Shell()
        {
            try
            {
                return ShellObject.FromParsingName(ParsingName);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }
    }
}
