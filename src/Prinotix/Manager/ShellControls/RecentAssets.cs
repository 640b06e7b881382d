using System;
using System.Runtime.Serialization;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The category of the assets used last: it holds files only, and is neither renamed nor moved.</summary>
    [Serializable]
    public class RecentAssets : Favorites
    {
        public RecentAssets() { }

        public RecentAssets(string text) : base(text) { }

        public override string DefaultImageKey => "Recent";

        public override bool CanCopy => false;

        public override bool CanRename => false;

        public override bool CanMove => false;

        public override bool CanDelete => false;

        public override bool Rename(string newName, bool silent = false) => false;

        protected RecentAssets(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
