// Stand-in for the OpenMcdf 2 API that the code calls (CompoundFile, CFStorage, CFStream): only
// OpenMcdf 3.3.0 is served, whose API differs, so each called member hands on to it. A file
// opened for update is transacted: nothing reaches the disk before Commit.
using System;
using System.IO;

namespace OpenMcdf
{
    public enum CFSUpdateMode
    {
        ReadOnly,
        Update,
    }

    [Flags]
    public enum CFSConfiguration
    {
        Default = 1,
    }

    public class CFFileFormatException : Exception
    {
        public CFFileFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class CompoundFile : IDisposable
    {
        private readonly global::OpenMcdf.RootStorage _root;

        public CompoundFile(string fileName, CFSUpdateMode updateMode, CFSConfiguration configParameters)
        {
            try
            {
                _root = updateMode == CFSUpdateMode.Update
                    ? global::OpenMcdf.RootStorage.Open(fileName, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.Transacted)
                    : global::OpenMcdf.RootStorage.OpenRead(fileName, StorageModeFlags.None);
            }
            catch (FileFormatException e)
            {
                throw new CFFileFormatException(e.Message, e);
            }

            RootStorage = new CFStorage(_root, string.Empty);
        }

        /// <summary>
        /// sectorRecycle and eraseFreeSectors are ignored in this stub. In OpenMcdf 2 they control
        /// whether freed sectors are reused and zeroed.
        /// </summary>
        public CompoundFile(string fileName, CFSUpdateMode updateMode, bool sectorRecycle, bool eraseFreeSectors)
            : this(fileName, updateMode, CFSConfiguration.Default)
        {
        }

        public CFStorage RootStorage { get; }

        /// <summary>The file was opened from a source on disk.</summary>
        public bool HasSourceStream => true;

        public void Commit()
        {
            _root.Commit();
        }

        public void Close()
        {
            _root.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public abstract class CFItem
    {
        protected CFItem(Storage parent, string name, long size)
        {
            Parent = parent;
            Name = name;
            Size = size;
        }

        protected Storage Parent { get; }
        public string Name { get; }
        public long Size { get; }
    }

    public class CFStorage : CFItem
    {
        private readonly Storage _storage;

        internal CFStorage(Storage storage, string name) : base(storage.Parent, name, 0)
        {
            _storage = storage;
        }

        /// <summary>The stream of that name in this storage; null where there is none.</summary>
        public CFStream GetStream(string streamName)
        {
            foreach (var entry in _storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream && entry.Name == streamName)
                    return new CFStream(_storage, entry.Name, entry.Length);
            }
            // In this stub, a stream that is not there gives null. OpenMcdf 2's GetStream throws
            // CFItemNotFound in that case, and its TryGetStream gives null.
            return null;
        }

        public void VisitEntries(Action<CFItem> action, bool recursive)
        {
            foreach (var entry in _storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream)
                {
                    action(new CFStream(_storage, entry.Name, entry.Length));
                    continue;
                }

                var storage = new CFStorage(_storage.OpenStorage(entry.Name), entry.Name);
                action(storage);
                if (recursive)
                    storage.VisitEntries(action, true);
            }
        }
    }

    public class CFStream : CFItem
    {
        internal CFStream(Storage parent, string name, long size) : base(parent, name, size)
        {
        }

        public byte[] GetData()
        {
            using (var stream = Parent.OpenStream(Name))
            using (var data = new MemoryStream())
            {
                stream.CopyTo(data);
                return data.ToArray();
            }
        }

        public void SetData(byte[] data)
        {
            using (var stream = Parent.OpenStream(Name))
            {
                stream.SetLength(0);
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
