using System;
using System.Timers;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Item Status Enum
    /// </summary>
    public enum ExpListItemState
    {
        Normal,
        /// <summary>
        /// Cut marks an item pending a move.
        /// </summary>
        Cut
    }

    /// <summary>
    /// Item Change Type Enum
    /// </summary>
    public enum ItemChangeType
    {
        BitmapInfo
    }
}
