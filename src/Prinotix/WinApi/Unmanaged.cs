using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Prinotix.WinApi
{
    /// <summary>
    /// Reads and frees the pointer arrays that the native relink libraries hand to their callbacks:
    /// arrays of size pointers, each to a block allocated with the global heap.
    /// </summary>
    public static class Unmanaged
    {
        /// <summary>Each element points to a Unicode string; a null element gives null.</summary>
        public static string[] ConvertIntPtrArrayToStringArray(IntPtr array, int size)
        {
            var result = new string[size];
            for (var i = 0; i < size; i++)
            {
                result[i] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(array, i * IntPtr.Size));
            }
            return result;
        }

        /// <summary>
        /// Frees each element and then the array itself. freed holds the element pointers already
        /// freed by earlier calls, so a block shared by several arrays is freed once.
        /// </summary>
        public static void FreeIntPtrArray(IntPtr array, ref List<IntPtr> freed, int size)
        {
            if (array == IntPtr.Zero)
                return;
            for (var i = 0; i < size; i++)
            {
                var element = Marshal.ReadIntPtr(array, i * IntPtr.Size);
                if (element == IntPtr.Zero || freed.Contains(element))
                    continue;
                Marshal.FreeHGlobal(element);
                freed.Add(element);
            }
            Marshal.FreeHGlobal(array);
        }
    }
}
