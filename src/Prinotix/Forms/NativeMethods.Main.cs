/*
 * Steps the selection of a list view one item forward or back, where the list view may belong to
 * another process. On Windows the item count and the focused index are read by window messages.
 * The owning process is then opened, one LVITEM-sized block is allocated in it, the state is
 * written there and LVM_SETITEMSTATE is sent pointing at that block. The pointer in that message
 * must be valid in the list view's own process. The finally block frees the block if it was
 * allocated and closes the process handle. On other platforms only a list view of this process,
 * found through Control.FromHandle, is stepped.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// Moves the selection of a list view that may belong to another process (the asset
        /// viewer steps through the manager's list). The item state is written into that process's
        /// memory, as LVM_SETITEMSTATE needs. Where user32 is missing (Mono) only a list view of this
        /// process can be reached, and it is stepped through its managed items.
        /// </summary>
        public static class RemoteHelper
        {
            /// <summary>
            /// List-view message numbers are offsets from 0x1000; LVM_SETITEMSTATE (0x1000 + 43)
            /// comes from the enclosing NativeMethods class.
            /// </summary>
            private const int LVM_GETITEMCOUNT = 0x1000 + 4;
            private const int LVM_GETNEXTITEM = 0x1000 + 12;
            private const int LVM_ENSUREVISIBLE = 0x1000 + 19;
            private const int LVNI_FOCUSED = 0x1;
            /// <summary>
            /// The access rights asked of OpenProcess, and a committed read-write page so the
            /// LVITEM can be written at once.
            /// </summary>
            private const uint PROCESS_VM_OPERATION = 0x8, PROCESS_VM_READ = 0x10, PROCESS_VM_WRITE = 0x20;
            private const uint MEM_COMMIT = 0x1000, MEM_RELEASE = 0x8000, PAGE_READWRITE = 0x4;

            [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
            private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out int processId);

            [DllImport("user32.dll")]
            private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern IntPtr OpenProcess(uint access, bool inheritHandle, int processId);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, UIntPtr size, uint allocationType, uint protect);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool VirtualFreeEx(IntPtr process, IntPtr address, UIntPtr size, uint freeType);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool WriteProcessMemory(IntPtr process, IntPtr address, ref LVITEM buffer, UIntPtr size, out UIntPtr written);

            [DllImport("kernel32.dll")]
            private static extern bool CloseHandle(IntPtr handle);

            /// <summary>
            /// Both public methods call the user32 and kernel32 imports only when this is true.
            /// </summary>
            private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

            public static uint GetWindowThreadProcessId(IntPtr hWnd, out int processId)
            {
                if (IsWindows)
                    return NativeGetWindowThreadProcessId(hWnd, out processId);
                // Off Windows, a handle yields this process's id only when it belongs to one of
                // its controls, and 0 otherwise. The thread id returned is always 0.
                processId = hWnd != IntPtr.Zero && Control.FromHandle(hWnd) != null ? Process.GetCurrentProcess().Id : 0;
                return 0;
            }

            /// <summary>
            /// Selects and focuses the item after (forward) or before the focused one; at either end
            /// the selection stays.
            /// </summary>
            public static void SelectNextItem(IntPtr listView, int processId, bool forward)
            {
                if (listView == IntPtr.Zero)
                    return;
                if (!IsWindows)
                {
                    if (Control.FromHandle(listView) is ListView managed && managed.Items.Count > 0)
                    {
                        // Same rule as the native path: with nothing focused or selected, current
                        // is -1, so forward picks item 0 and backward gives -2 and returns.
                        var current = managed.FocusedItem?.Index ?? (managed.SelectedIndices.Count > 0 ? managed.SelectedIndices[0] : -1);
                        var next = forward ? current + 1 : current - 1;
                        if (next < 0 || next >= managed.Items.Count)
                            return;
                        managed.SelectedIndices.Clear();
                        managed.Items[next].Selected = managed.Items[next].Focused = true;
                        managed.EnsureVisible(next);
                    }
                    return;
                }

                var count = SendMessage(listView, LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();
                // A start of -1 searches from the beginning, so this returns the focused item or
                // -1 when none is focused. Example: with 5 items and item 4 focused, forward gives
                // 5, which is out of range, so nothing changes.
                var focused = SendMessage(listView, LVM_GETNEXTITEM, new IntPtr(-1), new IntPtr(LVNI_FOCUSED)).ToInt32();
                var index = forward ? focused + 1 : focused - 1;
                if (count == 0 || index < 0 || index >= count)
                    return;

                var process = OpenProcess(PROCESS_VM_OPERATION | PROCESS_VM_READ | PROCESS_VM_WRITE, false, processId);
                if (process == IntPtr.Zero)
                    return;
                var size = new UIntPtr((uint)Marshal.SizeOf(typeof(LVITEM)));
                var remote = VirtualAllocEx(process, IntPtr.Zero, size, MEM_COMMIT, PAGE_READWRITE);
                try
                {
                    if (remote == IntPtr.Zero)
                        return;
                    // First clears selected and focused on every item (index -1, state 0 under
                    // that mask), then sets both on the target. The same remote block is reused
                    // for both writes.
                    SetRemoteState(process, listView, remote, size, -1, 0, LVIS_SELECTED | LVIS_FOCUSED);
                    SetRemoteState(process, listView, remote, size, index, LVIS_SELECTED | LVIS_FOCUSED, LVIS_SELECTED | LVIS_FOCUSED);
                    SendMessage(listView, LVM_ENSUREVISIBLE, new IntPtr(index), IntPtr.Zero);
                }
                finally
                {
                    if (remote != IntPtr.Zero)
                        VirtualFreeEx(process, remote, UIntPtr.Zero, MEM_RELEASE);
                    CloseHandle(process);
                }
            }

            private static void SetRemoteState(IntPtr process, IntPtr listView, IntPtr remote, UIntPtr size, int index, uint state, uint mask)
            {
                // Under LVIF_STATE only the state fields are read, and the item index travels in
                // wParam. When the write fails the message is not sent, so a failed clear can
                // still be followed by the set.
                var item = new LVITEM { mask = 0x8 /* LVIF_STATE */, state = state, stateMask = mask };
                if (WriteProcessMemory(process, remote, ref item, size, out _))
                    SendMessage(listView, LVM_SETITEMSTATE, new IntPtr(index), remote);
            }
        }
    }
}
