/*
 * Turns item names into Windows locale sort keys and orders those keys byte by byte. Comparing two
 * keys thus matches a case-insensitive locale comparison that reads digit runs as numbers.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using Prinotix.IO;
using static Prinotix.Forms.WinApi.User32;
using Prinotix.Forms;

// ReSharper disable once CheckNamespace
namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Builds and compares locale sort keys for item names (case-insensitive, digits as numbers).
    /// </summary>
    public static class NameSortKey
    {
        private const uint LCMAP_SORTKEY = 0x00000400;
        private const uint NORM_IGNORECASE = 0x00000001;
        private const uint SORT_DIGITSASNUMBERS = 0x00000008;
        private const uint Flags = LCMAP_SORTKEY | NORM_IGNORECASE | SORT_DIGITSASNUMBERS;

        private static readonly byte[] Empty = new byte[0];

        /// <summary>
        /// Asks LCMapStringEx for the key size with no buffer, then fills a buffer of that size. A
        /// nonpositive size or a length mismatch yields null, and null or empty text yields the
        /// shared empty key. The null locale name selects the user's default locale.
        /// </summary>
        public static byte[] Create(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Empty;

            int size = NativeMethods.LCMapStringEx(null, Flags, text, text.Length, null, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (size <= 0)
                return null;

            byte[] key = new byte[size];
            if (NativeMethods.LCMapStringEx(null, Flags, text, text.Length, key, size, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != size)
                return null;

            return key;
        }

        /// <summary>
        /// Compares bytes as unsigned values and puts the shorter key first when one is a prefix of
        /// the other, so {1,2} against {1,2,3} gives -1. Both keys must be non-null.
        /// </summary>
        public static int Compare(byte[] x, byte[] y)
        {
            int length = Math.Min(x.Length, y.Length);
            for (int i = 0; i < length; i++)
            {
                if (x[i] != y[i])
                    return x[i] < y[i] ? -1 : 1;
            }

            return x.Length.CompareTo(y.Length);
        }

        [SuppressUnmanagedCodeSecurity]
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "LCMapStringEx", ExactSpelling = true, CharSet = CharSet.Unicode)]
            internal static extern int LCMapStringEx(string lpLocaleName, uint dwMapFlags, string lpSrcStr, int cchSrc,
                byte[] lpDestStr, int cchDest, IntPtr lpVersionInformation, IntPtr lpReserved, IntPtr sortHandle);
        }
    }
}
