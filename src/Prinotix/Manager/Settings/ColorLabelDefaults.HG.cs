/*
 * Holds a fixed, ordered list of nine label entries. Each entry pairs a display name with a Color:
 * the first two use named system colors and the other seven use explicit RGB values.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Prinotix.Manager.Settings {
    public static class ColorLabelDefaults {
        /// <summary>
        /// The list is built once and shared by all callers, who can only read it through this
        /// interface.
        /// </summary>
        public static readonly IReadOnlyList<(string name, Color color)> Labels =
            new List<(string, Color)> {
                ("Draft", Color.White),
                ("Archived", Color.DarkGray),
                ("Urgent", Color.FromArgb(255, 0, 0)),
                ("In Progress", Color.FromArgb(255, 110, 11)),
                ("Client", Color.FromArgb(0, 0, 128)),
                ("Review", Color.FromArgb(255, 206, 0)),
                ("Ready", Color.FromArgb(45, 219, 14)),
                ("Reference", Color.FromArgb(112, 191, 255)),
                ("Premium", Color.FromArgb(72, 0, 165))
            };
    }
}
