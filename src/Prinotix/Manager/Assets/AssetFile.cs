/*
 * Adds to the shared asset-file base a FoundFiles list of file paths, which starts out empty.
 */
using System;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using System.Windows.Forms;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.Assets
{
    public class AssetFile : AssetFileBase
    {
        public AssetFile(string fileName, string resolvedFile, Status fileStatus, MaxFile parent) : base(fileName, resolvedFile, fileStatus, parent)
        {
            // Starts as an empty array rather than null, so callers can enumerate it without
            // checking.
            FoundFiles = Array.Empty<string>();
        }

        public string[] FoundFiles { get; set; }
    }
}
