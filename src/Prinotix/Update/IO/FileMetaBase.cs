/*
 * Holds per-file metadata, a tag string and a comment, and loads it lazily: the Tags, TagsList and
 * Comment getters call the subclass's ReadMeta only while their backing field is still null.
 * UpdateMeta changes the values in memory and records in UpdatedMeta which kinds changed.
 * Subclasses supply ReadMeta, Save and Clone. ReadMeta is expected to fill _tags and _comment so
 * the getters stop reloading. Once UpdateMeta has run, both fields are non-null, so no later get
 * triggers a read.
 */
namespace Prinotix.Update.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Classes.Extensions;
    using MetaData;

    public abstract class FileMetaBase
    {
        /// <summary>
        /// Null means not yet loaded, and the getters use that to decide whether to call ReadMeta.
        /// </summary>
        protected string _tags;
        protected string _comment;
        /// <summary>
        /// Kinds of metadata changed through UpdateMeta, added with AddUnique.
        /// </summary>
        protected readonly List<Meta> UpdatedMeta;

        protected abstract void ReadMeta();
        public abstract FileMetaBase Clone();

        protected FileMetaBase(string file)
        {
            FileName = file;
            UpdatedMeta = new List<Meta>();
        }

        public string FileName { get; private set; }

        [Obsolete("Tags is deprecated. Now tags stored in database as Categories.")]
        public virtual string Tags
        {
            get
            {
                if (_tags == null)
                    ReadMeta();
                return _tags == null ? string.Empty : _tags.Trim();
            }
            protected set { _tags = value; }
        }
        [Obsolete("Tags is deprecated. Now tags stored in database as Categories.")]
        public virtual List<string> TagsList
        {
            get
            {
                if(_tags == null)
                    ReadMeta();
                // Splits on Path.PathSeparator, ';' and ',' and drops empty pieces, so "a;b,,c"
                // gives a, b and c. Only the whole string is trimmed, so " a; b" yields "a" and "
                // b".
                return _tags == null
                    ? new List<string>()
                    : _tags.Trim().Split(new[] {Path.PathSeparator, ';', ','},
                                         StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }
        public virtual string Comment
        {
            get
            {
                if (_comment == null)
                    ReadMeta();
                return _comment == null ? string.Empty : _comment.Trim();
            }
            protected set { _comment = value; }
        }

        public void DeleteMeta(Meta meta)
        {
            UpdateMeta(meta, string.Empty);
        }

        public virtual void UpdateMeta(Meta meta, string newValue)
        {
            if (newValue == null)
                newValue = string.Empty;

            // Filling both fields here keeps the getters from calling ReadMeta later, which would
            // overwrite the value being set.
            if (_tags == null)
                _tags = string.Empty;
            if (_comment == null)
                _comment = string.Empty;

            switch (meta)
            {
                case Meta.Tags:
                    var input = newValue.Split(new[] { Path.PathSeparator, ';', ',' },
                        StringSplitOptions.RemoveEmptyEntries).ToList();

                    var items = new List<string>();
                    foreach (var res in input)
                        if (!string.IsNullOrWhiteSpace(res.Trim()))
                            items.AddUnique(res.Trim());

                    // Input made only of separators or blanks clears the tags but still records
                    // the change.
                    if (items.Count == 0)
                    {
                        UpdatedMeta.AddUnique(meta);
                        Tags = string.Empty;
                        break;
                    }

                    // Tags are stored joined with Path.PathSeparator, so on Windows, where that is
                    // ';', "a, b" becomes "a;b".
                    var result = string.Join(Path.PathSeparator.ToString(), items.ToArray());
                    UpdatedMeta.AddUnique(meta);
                    Tags = result;
                    break;
                case Meta.Comment:
                    UpdatedMeta.AddUnique(meta);
                    Comment = newValue;
                    break;
                case Meta.Unknown:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("meta", meta, null);
            }
        }

        public abstract bool Save();
    }
}
