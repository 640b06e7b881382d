using System;
using System.Runtime.InteropServices;

namespace Prinotix.Forms.WinApi
{
    /// <summary>
    /// The list-view messages that lay out the items of a virtual (owner-data) list in groups, and
    /// the callback interface through which the list asks which group an item belongs to. Where
    /// user32 is missing (Mono) the calls do nothing and answer 0, and the list shows plain rows.
    /// </summary>
    public static class VirtualGroupsApi
    {
        private const int LVM_FIRST = 0x1000;
        private const int LVM_SETITEMCOUNT = LVM_FIRST + 47;
        private const int LVM_INSERTGROUP = LVM_FIRST + 145;
        private const int LVM_ENABLEGROUPVIEW = LVM_FIRST + 157;
        private const int LVM_REMOVEALLGROUPS = LVM_FIRST + 160;
        private const int LVM_SETOWNERDATACALLBACK = LVM_FIRST + 187;

        private const uint LVGF_HEADER = 0x1;
        private const uint LVGF_ALIGN = 0x8;
        private const uint LVGF_GROUPID = 0x10;
        private const uint LVGF_ITEMS = 0x4000;

        [StructLayout(LayoutKind.Sequential)]
        public struct OwnerDataPoint
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LvItemIndex
        {
            public int iItem;
            public int iGroup;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LVGROUP
        {
            public uint cbSize;
            public uint mask;
            public IntPtr pszHeader;
            public int cchHeader;
            public IntPtr pszFooter;
            public int cchFooter;
            public int iGroupId;
            public uint stateMask;
            public uint state;
            public uint uAlign;
            public IntPtr pszSubtitle;
            public uint cchSubtitle;
            public IntPtr pszTask;
            public uint cchTask;
            public IntPtr pszDescriptionTop;
            public uint cchDescriptionTop;
            public IntPtr pszDescriptionBottom;
            public uint cchDescriptionBottom;
            public int iTitleImage;
            public int iExtendedImage;
            public int iFirstItem;
            public uint cItems;
            public IntPtr pszSubsetTitle;
            public uint cchSubsetTitle;
        }

        /// <summary>
        /// The list view's owner-data callback (IOwnerDataCallback): it maps items to groups.
        /// </summary>
        [ComImport]
        [Guid("44C09D56-8D3B-419D-A462-7B956B105B47")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOwnerDataCallback
        {
            [PreserveSig] int GetItemPosition(int itemIndex, out OwnerDataPoint pPosition);
            [PreserveSig] int SetItemPosition(int itemIndex, OwnerDataPoint position);
            [PreserveSig] int GetItemInGroup(int groupId, int groupWideItemIndex, out int pTotalItemIndex);
            [PreserveSig] int GetItemGroup(int itemIndex, int occurrenceIndex, out int pGroupIndex);
            [PreserveSig] int GetItemGroupCount(int itemIndex, out int pOccurrenceCount);
            [PreserveSig] int OnCacheHint(LvItemIndex firstItem, LvItemIndex lastItem);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVGROUP lParam);

        private static int Send(Func<IntPtr> send)
        {
            try
            {
                return send().ToInt32();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Attaches the owner-data callback (IntPtr.Zero detaches it); returns the HRESULT.
        /// </summary>
        public static int SetOwnerDataCallback(IntPtr handle, IntPtr callback)
        {
            return Send(() => SendMessage(handle, LVM_SETOWNERDATACALLBACK, callback, IntPtr.Zero));
        }

        public static int EnableGroupView(IntPtr handle, bool enable)
        {
            return Send(() => SendMessage(handle, LVM_ENABLEGROUPVIEW, new IntPtr(enable ? 1 : 0), IntPtr.Zero));
        }

        public static int RemoveAllGroups(IntPtr handle)
        {
            return Send(() => SendMessage(handle, LVM_REMOVEALLGROUPS, IntPtr.Zero, IntPtr.Zero));
        }

        /// <summary>
        /// Inserts a group of itemCount items at the end; align is the LVGA_HEADER_* alignment.
        /// </summary>
        public static int InsertGroup(IntPtr handle, int groupId, string header, uint itemCount, int align)
        {
            var headerPtr = Marshal.StringToHGlobalUni(header ?? string.Empty);
            try
            {
                var group = new LVGROUP
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(LVGROUP)),
                    mask = LVGF_HEADER | LVGF_ALIGN | LVGF_GROUPID | LVGF_ITEMS,
                    pszHeader = headerPtr,
                    cchHeader = (header ?? string.Empty).Length,
                    iGroupId = groupId,
                    uAlign = (uint)align,
                    cItems = itemCount
                };
                return Send(() => SendMessage(handle, LVM_INSERTGROUP, new IntPtr(-1), ref group));
            }
            finally
            {
                Marshal.FreeHGlobal(headerPtr);
            }
        }

        public static int SetItemCount(IntPtr handle, int count, int flags)
        {
            return Send(() => SendMessage(handle, LVM_SETITEMCOUNT, new IntPtr(count), new IntPtr(flags)));
        }
    }
}
