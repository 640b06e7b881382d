using System;
using System.Runtime.Serialization;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Top-level catalog that cannot be copied, moved or renamed.
    /// </summary>
    [Serializable]
    public sealed class DemoRootCatalog : Catalog
    {
        public DemoRootCatalog() { }

        public DemoRootCatalog(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Serialization constructor. It calls base.Deserialize to fill in the inherited state from
        /// the stream.
        /// </summary>
        DemoRootCatalog(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base()
        {
            base.Deserialize(serializationInfo, streamingContext);
        }

        public override bool CanCopy
        {
            get { return false; }
        }

        public override bool CanMove
        {
            get { return false; }
        }

        public override bool CanRename
        {
            get { return false; }
        }

        /// <summary>
        /// Refuses every rename, including silent ones, to match CanRename.
        /// </summary>
        public override bool Rename(string newName, bool silent = false)
        {
            return false;
        }
    }
}
