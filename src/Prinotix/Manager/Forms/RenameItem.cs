namespace Prinotix.Manager.Forms
{
    /// <summary>One path handed to the renamer, with what the database knows of it.</summary>
    public sealed class RenameItem
    {
        public RenameItem(string path, long fileDataId = 0, int maxVersion = 0, string renderer = null, bool isFolder = false)
        {
            Path = path;
            FileDataId = fileDataId;
            MaxVersion = maxVersion;
            Renderer = renderer;
            IsFolder = isFolder;
        }

        /// <summary>A folder; <paramref name="enumerate"/> tells whether its content may be listed.</summary>
        public RenameItem(string path, bool enumerate) : this(path, 0, 0, null, true)
        {
            Enumerate = enumerate;
        }

        public string Path { get; }

        public long FileDataId { get; }

        /// <summary>The 3ds Max version the file was saved with; 0 when unknown.</summary>
        public int MaxVersion { get; }

        public string Renderer { get; }

        public bool IsFolder { get; }

        public bool Enumerate { get; }

        /// <summary>An item whose version and renderer come from the file cache.</summary>
        public static RenameItem FromCache(string path, long fileDataId, int maxVersion, string renderer)
        {
            return new RenameItem(path, fileDataId, maxVersion, renderer);
        }
    }
}
