using System.Collections.Generic;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// A category of the naming vocabulary.
    /// </summary>
    public sealed class VocabularyCategory
    {
        public string Name { get; internal set; }
        public NameAttributeGroup Group { get; internal set; }
        public float Margin { get; internal set; }
        public bool Context { get; internal set; }
        public bool Generic { get; internal set; }
        public int PhraseStart { get; internal set; }
        public int PhraseCount { get; internal set; }
        public int ColorRow { get; internal set; }
    }

    /// <summary>A style of the naming vocabulary with its key.</summary>
    public sealed class VocabularyStyle
    {
        public string Name { get; internal set; }
        public string Key { get; internal set; }
    }

    /// <summary>
    /// Parameters of a rename session, filled by the UI.
    /// </summary>
    public sealed class RenameSettings
    {
        /// <summary>
        /// The rename mask; tokens ([N], [E], ...) are meaningful only to
        /// the renamer, the settings store their text.
        /// </summary>
        public string Mask { get; set; } = "[N][E]";

        /// <summary>
        /// In regex mode - a regular expression instead of a substring.
        /// </summary>
        public bool UseRegex { get; set; }

        /// <summary>
        /// The «find» text (substring or regex, per UseRegex).
        /// </summary>
        public string Find { get; set; } = string.Empty;

        /// <summary>
        /// The «replace with» text.
        /// </summary>
        public string Replace { get; set; } = string.Empty;

        /// <summary>
        /// Case-insensitive find and replace.
        /// </summary>
        public bool IgnoreCase { get; set; } = true;

        /// <summary>
        /// Find and replace leave the extension alone.
        /// </summary>
        public bool IgnoreExtensions { get; set; } = true;

        public bool TransliterateCyrillic { get; set; }

        public bool ReplaceDiacritic { get; set; }

        public CaseMode Case { get; set; }

        public bool ModelTokens { get; set; }

        /// <summary>
        /// Formats keyed by renderer.
        /// </summary>
        public IReadOnlyDictionary<string, string> RendererFormats { get; set; }

        /// <summary>
        /// Counter start, step and digits are stored as entered; this class applies no range checks
        /// to them.
        /// </summary>
        public int CounterStart { get; set; } = 1;

        public int CounterStep { get; set; } = 1;

        public int CounterDigits { get; set; } = 1;

        public bool IgnorePath { get; set; } = true;
    }
}
