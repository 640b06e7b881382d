/*
 * Deletes files and folders through the shell's SHFileOperation, sending them to the Recycle Bin
 * where possible, with no confirmation, progress or error dialogs. Delete(string) wraps its path
 * in an array. Delete(string[]) joins the paths into the null-separated list the shell expects,
 * fills an SHFILEOPSTRUCT and hands it to ShellFileOperation. That wrapper copies the struct into
 * the Pack = 8 layout, makes the native call and copies the fields back. Delete reports success
 * only when the native call returns 0.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinotix.Manager.Install
{
    public class ShellHelper
    {
        #region FileOperation
        /// <summary>
        /// SHFileOperation用の構造体を定義します(32ビット用)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            /// <summary>
            /// fFlags is 16 bits wide, matching the native flag word.
            /// </summary>
            public ushort fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;

            /// <summary>
            /// Copies every field back from the 64-bit layout after the native call, so values the
            /// shell writes, such as fAnyOperationsAborted, reach the caller's struct.
            /// </summary>
            public void CopyFrom(SHFILEOPSTRUCT64 initializer)
            {
                this.hwnd = initializer.hwnd;
                this.wFunc = initializer.wFunc;
                this.pFrom = initializer.pFrom;
                this.pTo = initializer.pTo;
                this.fFlags = initializer.fFlags;
                this.fAnyOperationsAborted = initializer.fAnyOperationsAborted;
                this.hNameMappings = initializer.hNameMappings;
                this.lpszProgressTitle = initializer.lpszProgressTitle;
            }
        }

        /// <summary>
        /// SHFileOperation用の構造体を定義します(64ビット用)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
        private struct SHFILEOPSTRUCT64
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;

            /// <summary>
            /// Copies every field from the caller-filled struct. This layout is the only one handed
            /// to native code.
            /// </summary>
            public SHFILEOPSTRUCT64(SHFILEOPSTRUCT initializer)
            {
                this.hwnd = initializer.hwnd;
                this.wFunc = initializer.wFunc;
                this.pFrom = initializer.pFrom;
                this.pTo = initializer.pTo;
                this.fFlags = initializer.fFlags;
                this.fAnyOperationsAborted = initializer.fAnyOperationsAborted;
                this.hNameMappings = initializer.hNameMappings;
                this.lpszProgressTitle = initializer.lpszProgressTitle;
            }
        }

        /// <summary>
        /// Only this declaration is imported, so every shell call passes the Pack = 8 layout
        /// whatever the process bitness.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = CharSet.Unicode)]
        private static extern int ShellFileOperation64(ref SHFILEOPSTRUCT64 lpFileOp);

        /// <summary>
        /// Converts to the 64-bit layout, calls the shell, then copies the struct back before
        /// returning the raw result, where 0 means success.
        /// </summary>
        private static int ShellFileOperation(ref SHFILEOPSTRUCT lpFileOp)
        {
            SHFILEOPSTRUCT64 fodst = new SHFILEOPSTRUCT64(lpFileOp);
            int result = ShellFileOperation64(ref fodst);
            lpFileOp.CopyFrom(fodst);
            return result;
        }

        #region ファイルを削除する
        /// <summary>
        /// FO_DELETE
        /// </summary>
        private const int FO_DELETE = 0x0003;

        /// <summary>
        /// FOF_ALLOWUNDO
        /// </summary>
        private const int FOF_ALLOWUNDO = 0x0040;

        /// <summary>
        /// FOF_NOCONFIRMATION
        /// </summary>
        private const int FOF_NOCONFIRMATION = 0x0010;

        /// <summary>
        /// FOF_SILENT
        /// </summary>
        private const int FOF_SILENT = 0x0004;

        /// <summary>
        /// FOF_NOERRORUI
        /// </summary>
        private const int FOF_NOERRORUI = 0x0400;

        /// <summary>
        /// FOF_MULTIDESTFILES
        /// </summary>
        private const int FOF_MULTIDESTFILES = 0x0001;

        /// <summary>
        /// 進行状況と確認ダイアログを表示しない
        /// </summary>
        private const int FOF_NO_UI = FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_SILENT;
        #endregion
        #endregion

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        public bool Delete(string path)
        {
            // A single path goes through the same list building as the array overload.
            return this.Delete(new string[] { path });
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        public bool Delete(string[] paths)
        {
            // Each path is followed by a null, so {"a", "b"} becomes a\0b\0. The extra null added
            // below and the terminator from StringToHGlobalUni then end the list with the double
            // null the shell needs. A null array throws in the loop.
            string convertLPWSTR = string.Empty;
            foreach (string path in paths)
            {
                convertLPWSTR += path + "\0";
            }

            // ファイル操作構造体の作成、初期化
            SHFILEOPSTRUCT shf = new SHFILEOPSTRUCT();
            shf.wFunc = FO_DELETE;
            shf.fAnyOperationsAborted = 0;
            // 0x0010 | 0x0400 | 0x0004 gives 0x0414, which suppresses confirmation, error UI and
            // progress. Adding 0x0040 gives 0x0454, which allows undo so deleted items go to the
            // Recycle Bin.
            shf.fFlags = FOF_NO_UI | FOF_ALLOWUNDO;

            // pFrom、pToはLPWSTR型を期待しているので文字列の終端に\0をつける
            shf.pFrom = Marshal.StringToHGlobalUni(convertLPWSTR + "\0");
            // A delete has no destination, so pTo is given an empty list.
            shf.pTo = Marshal.StringToHGlobalUni(string.Empty + "\0");

            // Only the return code decides the result; fAnyOperationsAborted is not checked.
            return ShellFileOperation(ref shf) == 0 ? true : false;
        }
    }
}
