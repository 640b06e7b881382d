using System;
using System.IO;
using Autodesk.Max;

namespace Prinotix.MaxOps
{
    public static class MaxPaths
    {
        public static class PathConversion
        {
            /// <summary>
            /// Resolves against the current project folder through the 3ds Max path manager,
            /// returning the input if that yields null.
            /// </summary>
            public static string ConvertToAbsolute(string path)
            {
                return GlobalInterface
                                   .Instance.IPathConfigMgr.PathConfigMgr.CurrentProjectFolderPath
                                   .SetPath(path)?
                                   .ConvertToAbsolute.String ?? path;
            }

            /// <summary>
            /// Tries the path against the scene directory, then on its own, then the directory plus
            /// the last folder and file name; when none exists the second attempt is returned.
            /// </summary>
            public static string ConvertRelativeToAbsolute(string directory, string relativePath)
            {
                if (string.IsNullOrWhiteSpace(directory))
                {
                    return relativePath;
                }

                if (string.IsNullOrWhiteSpace(relativePath))
                {
                    return relativePath;
                }

                directory = directory.Trim();
                //iffy...
                relativePath = relativePath.Trim();

                //basic file2file relative
                var convertPath = Path.Combine(directory, relativePath);

                convertPath = ConvertToAbsolute(convertPath); //max tech art slash 's works with max builtin methods

                if (File.Exists(convertPath))
                {
                    return convertPath;
                }

                //resource override with full path insure
                convertPath = ConvertToAbsolute(relativePath); //e.g folders in explorer

                if (File.Exists(convertPath))
                {
                    return convertPath;
                }

                //that little flaw in "../", just get the last two folders (e.g if artist doesn't go with standards and w/ asset src tags)
                var split = convertPath.Split('\\');

                // With fewer than three path parts there is no folder-plus-file pair to try.
                var i = split.Length - 2;

                if (i > 0)
                {
                    var convertPath2 = Path.Combine(directory, split[i], split[i + 1]);

                    if (File.Exists(convertPath2))
                    {
                        convertPath = convertPath2;
                    }
                }

                return convertPath;
            }
        }
    }
}
