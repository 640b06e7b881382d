using System;
using System.Runtime.InteropServices;

namespace Prinotix.Forms.WinApi
{
    /// <summary>
    /// The shell setting that asks before files go to the recycle bin. Where shell32 is missing
    /// (Mono) the setting is kept for the process only.
    /// </summary>
    public static class Shell32
    {
        private const uint SSF_NOCONFIRMRECYCLE = 0x00008000;

        /// <summary>
        /// SHELLSTATE's flag bits; bit 2 of the first word is fNoConfirmRecycle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SHELLSTATE
        {
            public uint Flags1;
            public uint dwWin95Unused;
            public uint uWin95Unused;
            public int lParamSort;
            public int iSortDirection;
            public uint version;
            public uint uNotUsed;
            public uint Flags2;
        }

        private const uint NoConfirmRecycleBit = 0x4;

        [DllImport("shell32.dll")]
        private static extern void SHGetSetSettings(ref SHELLSTATE lpss, uint dwMask, bool bSet);

        private static bool _managedConfirm = true;

        /// <summary>
        /// True when deleting to the recycle bin asks for confirmation.
        /// </summary>
        public static bool GetRecycleConfirm()
        {
            try
            {
                var state = new SHELLSTATE();
                SHGetSetSettings(ref state, SSF_NOCONFIRMRECYCLE, false);
                return (state.Flags1 & NoConfirmRecycleBit) == 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return _managedConfirm;
            }
        }

        public static void SetRecycleConfirm(bool confirm)
        {
            try
            {
                var state = new SHELLSTATE { Flags1 = confirm ? 0 : NoConfirmRecycleBit };
                SHGetSetSettings(ref state, SSF_NOCONFIRMRECYCLE, true);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _managedConfirm = confirm;
            }
        }
    }
}
