/*
 * One entry read from an .ifl list file: its path as written, its resolved path and existence
 * flag, any trailing frame text, and the line it came from.
 */
using Prinotix.Classes.Extensions;
using Prinotix.IO;

namespace Prinotix.Asset
{
    public class IFL
    {
        public string Path;        
        public string FullPath;
        public string Extension;
        public string SearchFilename;
        public string Frame;
        public int LineIndex;        
        public bool Exist;

        public string Filename
        {
            get
            {
                // With no resolved path this returns empty; otherwise it returns only the file
                // name part, which the directory search compares against the names of found files.
                if (string.IsNullOrWhiteSpace(FullPath))
                {
                    return string.Empty;
                }
                return AssetPath.GetFileName(FullPath);
            }
        }

        public override string ToString()
        {
            return (FullPath ?? Path) + Frame;
        }
    }
}
