/*
 * Event data for a switch between asset categories; the previous category defaults to
 * AssetCategory.Unknown when it is not given.
 */
using System;
using System.Windows.Forms;
using Prinotix.Configuration;

namespace Prinotix.Manager
{
    public class TabChangeEventArgs : EventArgs
    {
        public AssetCategory NewCategory { get; private set; }
        public AssetCategory PrevCategory { get; private set; }

        public TabChangeEventArgs(AssetCategory newCategory, AssetCategory prevCategory = AssetCategory.Unknown)
        {
            NewCategory = newCategory;
            PrevCategory = prevCategory;
        }
    }
}
