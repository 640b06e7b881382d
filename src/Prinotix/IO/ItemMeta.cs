using System;
using System.ComponentModel;
using Prinotix.Manager.ItemMeta;

namespace Prinotix.IO
{
    /// <summary>
    /// The comment (description) of one item, keyed by its path (or a material's id): a file meta whose comment is
    /// read once, when first asked for. The handlers of <see cref="GetMeta"/> fill it from the catalogue, else the
    /// file itself gives it where its format holds one. <see cref="Save()"/> hands it to the handlers of
    /// <see cref="SaveMeta"/>, which clear <see cref="CancelEventArgs.Cancel"/> once they stored it, else writes it
    /// into the file.
    /// </summary>
    public class ItemMeta : FileMetaBase
    {
        [Flags]
        public enum MetaSource
        {
            None = 0,
            /// <summary>Given with the item's data (a bundled asset's description).</summary>
            Data = 1,
            /// <summary>Set by a call of the program.</summary>
            Customer = 2,
            /// <summary>Typed by the user.</summary>
            UserInput = 4,
            /// <summary>Read from the catalogue.</summary>
            MaterialDatabase = 8,
            /// <summary>Read from the file.</summary>
            File = 16,
        }

        /// <summary>Raised with the meta as sender when its description is first read.</summary>
        public static event EventHandler GetMeta;

        /// <summary>Raised with the meta as sender to store it; a handler that stored it clears Cancel.</summary>
        public static event CancelEventHandler SaveMeta;

        public ItemMeta(string itemID) : base(itemID)
        {
        }

        public string ItemID => FileName;

        public MetaSource Source { get; set; }

        /// <summary>Whether the catalogue is left out (neither read nor written).</summary>
        public bool ExcludeDatabase { get; set; }

        public string Description => Comment;

        /// <summary>Takes a new description (not saved yet).</summary>
        public void Update(string description)
        {
            UpdateMeta(Meta.Comment, description ?? string.Empty);
        }

        public override bool Save()
        {
            return Save(UserComment.Save.Auto);
        }

        public bool Save(UserComment.Save save)
        {
            if (save != UserComment.Save.File && !ExcludeDatabase)
            {
                var args = new CancelEventArgs(true);
                SaveMeta?.Invoke(this, args);
                if (!args.Cancel)
                {
                    return true;
                }
                if (save == UserComment.Save.Database)
                {
                    return false;
                }
            }
            return WriteDescription(Description);
        }

        public override FileMetaBase Clone()
        {
            return (FileMetaBase)MemberwiseClone();
        }

        /// <summary>Asks the handlers of <see cref="GetMeta"/>, then the file.</summary>
        protected override void ReadMeta()
        {
            _comment = string.Empty;
            _tags ??= string.Empty;
            if (!ExcludeDatabase)
            {
                GetMeta?.Invoke(this, EventArgs.Empty);
            }
            if (string.IsNullOrEmpty(_comment))
            {
                var description = ReadDescription();
                if (!string.IsNullOrEmpty(description))
                {
                    _comment = description;
                    Source |= MetaSource.File;
                }
            }
        }

        /// <summary>The description the file holds; none for a format without one.</summary>
        protected virtual string ReadDescription() => null;

        /// <summary>Writes the description into the file; false for a format without one.</summary>
        protected virtual bool WriteDescription(string description) => false;
    }
}
