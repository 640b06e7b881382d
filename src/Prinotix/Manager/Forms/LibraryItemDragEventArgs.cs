/*
 * Passes the hovered index to DrawInsertion subscribers, who set InsertionMode to restrict or
 * disable the line.
 */
using System;

namespace Prinotix.Manager.Forms;

public class LibraryItemDragEventArgs : EventArgs
{
	public int InsertionIndex { get; }

	public InsertionMode InsertionMode { get; set; }

	public LibraryItemDragEventArgs(int index)
	{
		InsertionIndex = index;
	}
}
