using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// List-view item state through LVM_SETITEMSTATE, which sets the state of many items without a
    /// managed event per item. Where user32 is missing (Mono) the same state is set on the managed
    /// ListView items.
    /// </summary>
    public static partial class NativeMethods
    {
        private const int LVM_SETITEMSTATE = 0x1000 + 43;
        private const uint LVIS_FOCUSED = 0x1;
        private const uint LVIS_SELECTED = 0x2;
        private const uint LVIS_STATEIMAGEMASK = 0xF000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LVITEM
        {
            public uint mask;
            public int iItem;
            public int iSubItem;
            public uint state;
            public uint stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVITEM lParam);

        /// <summary>
        /// Sets the state bits chosen by mask of item index (-1: every item) to those of state.
        /// </summary>
        public static void SetItemState(IntPtr handle, int index, uint mask, long state)
        {
            var item = new LVITEM { mask = 0x8 /* LVIF_STATE */, state = (uint)state, stateMask = mask };
            try
            {
                SendMessage(handle, LVM_SETITEMSTATE, new IntPtr(index), ref item);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                if (Control.FromHandle(handle) is ListView listView)
                {
                    if (index >= 0)
                        SetManagedState(listView.Items[index], mask, (uint)state);
                    else
                        foreach (ListViewItem listItem in listView.Items)
                            SetManagedState(listItem, mask, (uint)state);
                }
            }
        }

        private static void SetManagedState(ListViewItem item, uint mask, uint state)
        {
            if ((mask & LVIS_SELECTED) != 0)
                item.Selected = (state & LVIS_SELECTED) != 0;
            if ((mask & LVIS_FOCUSED) != 0)
                item.Focused = (state & LVIS_FOCUSED) != 0;
            if ((mask & LVIS_STATEIMAGEMASK) != 0 && item.ListView.CheckBoxes)
                item.Checked = ((state & LVIS_STATEIMAGEMASK) >> 12) == 2;
        }
    }
}
