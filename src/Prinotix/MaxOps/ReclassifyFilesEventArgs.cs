/*
 * Pairs a read-only list of file paths with one asset category for a reclassify request; the list
 * is stored as given.
 */
using Prinotix.Configuration;
using System;
using System.Collections.Generic;

namespace Prinotix.MaxOps
{
    public class ReclassifyFilesEventArgs : EventArgs
    {
        public ReclassifyFilesEventArgs(IReadOnlyList<string> files, AssetCategory type)
        {
            Files = files;
            Type = type;
        }
        public IReadOnlyList<string> Files { get; }
        public AssetCategory Type { get; }
    }
}
