using System;
using System.Collections.Generic;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// A suggestion as attribute slots: style, color, material and object words that
    /// ToName assembles into a name. Category and Group describe what was
    /// recognized.
    /// </summary>
    public sealed class NameSuggestion
    {
        /// <summary>
        /// Category and Group describe what was recognized; ToName never reads them.
        /// </summary>
        public string Category { get; set; }

        // What decided the suggestion, such as "florence" for captions. Diagnostic
        // only.
        public string Reason { get; set; }

        public NameAttributeGroup Group { get; set; }

        public string Object { get; set; }

        public string Color { get; set; }

        public string Material { get; set; }

        // A style word that leads the name.
        public string Style { get; set; }

        // The caption a Florence source produced; Object carries the name derived
        // from it. Diagnostic only.
        public string Caption { get; set; }

        /// <summary>
        /// Not read by ToName.
        /// </summary>
        public string Details { get; set; }

        // The name with every part included.
        public string Name
        {
            // Passes AiNameParts.All, so every set slot joins the name.
            get { return ToName(AiNameParts.All); }
        }

        // Assembled in the order style, color, material, object. A word joins only
        // when parts names its slot; the object always joins when it is set.
        public string ToName(AiNameParts parts)
        {
            var words = new List<string>(4);
            if ((parts & AiNameParts.Style) != 0 && !string.IsNullOrEmpty(Style))
            {
                words.Add(Style);
            }

            if ((parts & AiNameParts.Color) != 0 && !string.IsNullOrEmpty(Color))
            {
                words.Add(Color);
            }

            if ((parts & AiNameParts.Material) != 0 && !string.IsNullOrEmpty(Material))
            {
                words.Add(Material);
            }

            if (!string.IsNullOrEmpty(Object))
            {
                words.Add(Object);
            }

            // With no slot set the result is an empty string.
            return string.Join(" ", words);
        }
    }
}
