/*
 * Declares enums and value structs nested in DbService, plus a deep copy for SearchSettings.
 * DeepClone starts from a shallow copy, then swaps each array and collection it handles for a
 * fresh copy, so edits to the clone leave the original alone.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        private enum GalleryPosition
        {
            MAX = 0,
            MIN,
        }

        public enum MirrorSourceState
        {
            Missing = 0,
            Legacy = 1,
            Matches = 2,
            Foreign = 3,
            Unreadable = 4,
            Unknown = 5,
        }

        public struct SQLQuery
        {
            public string Query;

            public string Parameter;

            public string Search;
        }

        public struct SimilarItem
        {
            public long FileDataId;
            public string Path;
            public float Similarity;
        }

        private enum VectorCacheKind
        {
            Int8,
            Binary
        }

        private enum OrphanChunkResult
        {
            Deleted,
            Failed,
            Stopped
        }

        private struct PendingOp
        {
            public long FileDataId;
            public byte[] Embedding;
            public bool IsDelete;
        }

        public sealed partial class SearchSettings : ICloneable
        {
            public struct ParentData
            {
                public string[] Directories;

                public long[] IDs;

                public DirectoryType[] DirectoryTypes;

                /// <summary>
                /// True only when all three arrays are null; a zero-length array counts as
                /// non-empty.
                /// </summary>
                public bool IsEmpty => Directories == null && IDs == null && DirectoryTypes == null;
            }

            public SearchSettings DeepClone()
            {
                // MemberwiseClone copies fields shallowly, so any reference field not replaced
                // below stays shared with the original.
                SearchSettings clone = (SearchSettings)MemberwiseClone();
                clone.FileNames = FileNames?.ToArray();
                clone.Columns = Columns?.ToArray();
                if (SQLPatterns != null)
                    clone.SQLPatterns = new ReadOnlyCollection<SQLQuery>(SQLPatterns.ToList());
                // An empty parent stays default, which has the same three nulls; otherwise each
                // non-null array is copied and a null one stays null.
                ParentData parent = default;
                if (!Parent.IsEmpty)
                {
                    parent.Directories = Parent.Directories?.ToArray();
                    parent.IDs = Parent.IDs?.ToArray();
                    parent.DirectoryTypes = Parent.DirectoryTypes?.ToArray();
                }
                clone.Parent = parent;
                return clone;
            }
        }
    }
}
