/*
 * Carries event data for one of three folder assignments: a color with a subfolder flag, one icon
 * id, or a per-folder icon map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Controls.ToolMenuStrip;

public sealed class AssignColorEventArgs(Color color, bool toSubfolders) : EventArgs
{
    public Color Color { get; } = color;
    public bool ColorToSubfolders { get; } = toSubfolders;

    /// <summary>
    /// Stays -1 unless the single-id constructor sets it.
    /// </summary>
    public long IconId { get; } = -1;

    public AssignColorEventArgs(long iconId) : this(Color.Empty, false)
    {
        IconId = iconId;
    }

    /// <summary>
    /// Null unless the map constructor is used.
    /// </summary>
    public IReadOnlyDictionary<FolderBase, long> IconsByNode { get; }

    public AssignColorEventArgs(IReadOnlyDictionary<FolderBase, long> iconsByNode) : this(Color.Empty, false)
    {
        IconsByNode = iconsByNode;
    }
}
