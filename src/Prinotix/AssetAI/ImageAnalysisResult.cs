/*
 * Sequential, 4-byte-packed result block filled across the native boundary: mask and success flags
 * marshaled as single bytes, a pointer and count for further results, an ImageColorInfo summary,
 * five top-5 groups each given as a length plus fixed index and probability arrays, and a fixed
 * embedding array with its length.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ImageAnalysisResult
    {
        /// <summary>
        /// Indicates if the image analysis included a mask.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool hasMask;

        /// <summary>
        /// Marshaling copies only this address; the data behind it has to be read separately, using
        /// resultCount as its element count.
        /// </summary>
        public IntPtr result;
        public int resultCount;

        public ImageColorInfo imageResult;

        [MarshalAs(UnmanagedType.I1)]
        public bool success;

        /// <summary>
        /// The idx and prob arrays below are always marshaled at their full five slots, whatever
        /// value this length holds.
        /// </summary>
        public int top5_materials_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] top5_materials_idx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] top5_materials_prob;

        public int top5_objects_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] top5_objects_idx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] top5_objects_prob;

        public int top5_objects_l2_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] top5_objects_l2_idx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] top5_objects_l2_prob;

        public int top5_styles_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] top5_styles_idx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] top5_styles_prob;

        public int top5_textures_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] top5_textures_idx;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] top5_textures_prob;

        public int embedding_len;
        /// <summary>
        /// All 768 floats are inlined in the struct, so embedding_len does not change its size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 768)]
        public float[] embedding;

    }
}
