/*
 * Event data holding one FavoritesData category, set once in the constructor and read through a
 * get-only property.
 */
namespace Prinotix.Manager.ToolStripStatus
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using Prinotix.Configuration;
    using Prinotix.Manager.AssetData;
    using Prinotix.Manager.ToolStripStatus;

    public class CategoryClickEventArgs : EventArgs
    {
        // Constructor

        public CategoryClickEventArgs(FavoritesData category)
        {
            // Stored unchecked, so a null category reaches handlers as null.
            this.Category = category;
        }

        // Properties

        public FavoritesData Category { get; }
    }
}
