/*
 * Adds the file-level properties shared by every asset type. Each reads the item's shell and falls
 * back to MinValue, zero or an empty value when the item is null, missing or has no shell.
 * Subclasses use FormatGeometry for their face and vertex counts. Init here only sets the flag,
 * because these properties read live data.
 */
using System;
using System.ComponentModel;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.AssetData
{
    public class AssetDataFile : AssetData
    {
        public AssetDataFile(ListItemBase item) : base(item)
        {

        }

        [Description("Modified: ")]
        public DateTime Modified
        {
            get
            {
                if (item == null || item.ItemStatus == Assets.Status.Missing || item.Shell == null)
                    return DateTime.MinValue;
                return item.Shell.Modified;
            }
        }

        [Description("Created: ")]
        public DateTime Created
        {
            get
            {
                if (item == null || item.ItemStatus == Assets.Status.Missing || item.Shell == null)
                    return DateTime.MinValue;
                return item.Shell.Created;
            }
        }

        [Description("Type: ")]
        public string FileType
        {
            get
            {
                if (item == null)
                    return String.Empty;
                // Items that implement IDemoItem and are also MaxFileListItem get a fixed label
                // without reading the shell.
                if (item is IDemoItem && item is MaxFileListItem)
                {
                    return "3dsMax scene";
                }
                if (item.Shell == null)
                {
                    // Without a shell, the type falls back to the extension of Name with any
                    // leading dots trimmed.
                    return IO.AssetPath.GetExtension(item.Name)?.TrimStart('.');
                }
                return item.Shell.FileType;
            }
        }

        [Description("Size: ")]
        public ulong FileSize
        {
            get
            {
                if (item == null || item.ItemStatus == Assets.Status.Missing || item.Shell == null)
                    return 0;
                // A positive size recorded on an IDemoItem takes precedence over the shell's size.
                if (item is IDemoItem iDemo && iDemo.AssetData.FileSize > 0)
                {
                    return (ulong)iDemo.AssetData.FileSize;
                }

                return item.Shell.Size;
            }
        }

        /// <summary>
        /// The short form joins the counts with a slash, so 1500 faces and 800 vertices give
        /// "1.5K/800", and the long form gives "1.5K faces, 800 vert.". A vertex count of zero or
        /// less drops the vertex part.
        /// </summary>
        protected static string FormatGeometry(long faces, long vertices, bool shortly = true)
        {
            string facesFormatted = FormatNumber(faces);
            if (vertices <= 0)
            {
                if (shortly) return facesFormatted;
                return facesFormatted + " faces";
            }
            string verticesFormatted = FormatNumber(vertices);
            if (shortly)
            {
                return facesFormatted + "/" + verticesFormatted;
            }
            return facesFormatted + " faces, " + verticesFormatted + " vert.";
        }

        /// <summary>
        /// Divides by the largest unit that fits and keeps fewer decimals as the scaled value
        /// grows. With a period as decimal separator, 2345678 gives "2.35M", 23456789 gives "23.5M"
        /// and 234567890 gives "235M". Values below 1000, negatives included, are printed whole
        /// with the culture's group separators.
        /// </summary>
        private static string FormatNumber(long number)
        {
            if (number >= 1_000_000_000L)
            {
                double value = number / 1_000_000_000.0;
                if (value < 10)
                    return $"{value:0.##}B"; 
                if (value < 100)
                    return $"{value:0.#}B";  
                return $"{value:0}B";  
            }

            if (number >= 1_000_000L)
            {
                double value = number / 1_000_000.0;
                if (value < 10)
                    return $"{value:0.##}M";
                if (value < 100)
                    return $"{value:0.#}M";
                return $"{value:0}M";
            }

            if (number >= 1_000L)
            {
                double value = number / 1_000.0;
                if (value < 10)
                    return $"{value:0.##}K";
                if (value < 100)
                    return $"{value:0.#}K";
                return $"{value:0}K";
            }

            return number.ToString("N0");
        }

        /// <summary>
        /// Plain files have nothing to load, so only the flag is set.
        /// </summary>
        public override void Init()
        {
            IsInit = true;
        }
    }
}
