/*
 * Keeps a file's tag and comment text for subclasses that read it from and write it back to the
 * file. The Tags, TagsList and Comment getters call the subclass's ReadMeta only while the backing
 * field is still null, so the first read loads the values and later reads reuse them. UpdateMeta
 * and DeleteMeta edit those fields in memory and record in UpdatedMeta which kinds of meta
 * changed. Writing the changes back is left to the subclass's Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Prinotix.Classes.Extensions;

namespace Prinotix.IO
{
    public abstract class FileMetaBase
    {
        /// <summary>
        /// Null means "not loaded yet", and the getters use it as the cue to call ReadMeta. Empty
        /// means "loaded, nothing there".
        /// </summary>
        protected string _tags;
        protected string _comment;

        /// <summary>
        /// Lists each Meta kind that UpdateMeta has changed since construction, kept for the
        /// subclass to use.
        /// </summary>
        protected readonly List<Meta> UpdatedMeta;

        public string FileName { get; private set; }

        [Obsolete("Tags is deprecated. Now tags stored in database as Categories.")]
        public virtual string Tags
        {
            get
            {
                // If ReadMeta leaves _tags null, this runs again on every read and the result is
                // empty.
                if (_tags == null) { ReadMeta(); }
                return _tags != null ? _tags.Trim() : string.Empty;
            }
            protected set { _tags = value; }
        }

        [Obsolete("Tags is deprecated. Now tags stored in database as Categories.")]
        public virtual List<string> TagsList
        {
            get
            {
                if (_tags == null) { ReadMeta(); }
                // The split is on Path.PathSeparator, ';' and ',' with empty pieces dropped, so
                // "a,,b" gives ["a","b"]. The pieces are not trimmed, so "a, b" gives ["a"," b"].
                return _tags == null ? new List<string>() :
                    _tags.Trim().Split(new[] { Path.PathSeparator, ';', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public virtual string Comment
        {
            get
            {
                if (_comment == null) { ReadMeta(); }
                // The text is trimmed only on the way out. UpdateMeta stores the new value as
                // given.
                return _comment != null ? _comment.Trim() : string.Empty;
            }
            protected set { _comment = value; }
        }

        /// <summary>
        /// Nothing is read here. The meta loads lazily on the first getter call.
        /// </summary>
        protected FileMetaBase(string file)
        {
            FileName = file;
            UpdatedMeta = new List<Meta>();
        }

        protected abstract void ReadMeta();

        public abstract FileMetaBase Clone();

        public abstract bool Save();

        /// <summary>
        /// Passes an empty value, so tags become empty and the comment becomes an empty string. The
        /// kind is still recorded in UpdatedMeta.
        /// </summary>
        public void DeleteMeta(Meta meta)
        {
            UpdateMeta(meta, string.Empty);
        }

        /// <summary>
        /// A null value is treated as empty. An unrecognised Meta value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual void UpdateMeta(Meta meta, string newValue)
        {
            if (newValue == null) { newValue = string.Empty; }
            // Once these fields are non-null, later getter calls won't run ReadMeta and replace
            // the values set here.
            if (_tags == null) { _tags = string.Empty; }
            if (_comment == null) { _comment = string.Empty; }

            switch (meta)
            {
                case Meta.Tags:
                    // Example: "a; b,,c" splits to ["a"," b","c"]. Each piece is trimmed and
                    // passed to newTags through AddUnique, giving a, b, c.
                    var tags = newValue.Split(new[] { Path.PathSeparator, ';', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var newTags = new List<string>();
                    foreach (var tag in tags)
                    {
                        if (!string.IsNullOrEmpty(tag.Trim())) { newTags.AddUnique(tag.Trim()); }
                    }
                    // Input made only of separators or spaces leaves no tags. The change is still
                    // recorded and the tags are cleared.
                    if (newTags.Count == 0)
                    {
                        UpdatedMeta.AddUnique(meta);
                        Tags = string.Empty;
                        return;
                    }
                    // Tags are saved joined by Path.PathSeparator, which is ';' on Windows. The
                    // example above gives "a;b;c", and TagsList splits that on the same
                    // separators.
                    var strTags = string.Join(Path.PathSeparator.ToString(), newTags.ToArray()); 
                    UpdatedMeta.AddUnique(meta);
                    Tags = strTags;
                    return;
                case Meta.Comment:
                    // The comment is stored untrimmed, and the Comment getter trims it on read.
                    UpdatedMeta.AddUnique(meta);
                    Comment = newValue;
                    return;
                // Unknown is ignored, so nothing is recorded for it.
                case Meta.Unknown:
                    return;
                default:
                    throw new ArgumentOutOfRangeException("meta", meta, null);
            }
        }
    }
}
