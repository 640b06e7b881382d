/*
 * Packs embedding vectors into byte blobs of two little-endian bytes per value in IEEE 754 half
 * precision, and widens them back to floats. Encode narrows each value with FloatToHalf and writes
 * the low byte first; Decode reads byte pairs in the same order and converts each with
 * HalfToFloat. The class keeps no state between calls.
 */
using System;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    /// <summary>
    /// Plain IEEE 754 binary16 codec for icon embedding blobs (dim * 2 bytes, little-endian)
    /// — half the DB size of float32.
    /// </summary>
    public static class IconEmbeddingCodec
    {
        public static byte[] Encode(float[] embedding)
        {
            // Null or empty input gives null, not an empty blob.
            if (embedding == null || embedding.Length == 0)
                return null;
            var bytes = new byte[embedding.Length * 2];
            for (int i = 0; i < embedding.Length; i++)
            {
                ushort h = FloatToHalf(embedding[i]);
                bytes[i * 2] = (byte)(h & 0xFF);
                bytes[i * 2 + 1] = (byte)(h >> 8);
            }
            return bytes;
        }

        public static float[] Decode(byte[] bytes)
        {
            // An odd trailing byte is dropped because dim is Length / 2; for example, 7 bytes
            // decode to 3 values.
            if (bytes == null || bytes.Length < 2)
                return null;
            int dim = bytes.Length / 2;
            var result = new float[dim];
            for (int i = 0; i < dim; i++)
            {
                ushort h = (ushort)(bytes[i * 2] | (bytes[i * 2 + 1] << 8));
                result[i] = HalfToFloat(h);
            }
            return result;
        }

        private static ushort FloatToHalf(float value)
        {
            uint f = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            uint sign = (f >> 16) & 0x8000;
            // Rebiases the exponent from float's 127 to half's 15; for 1.0f, the raw exponent 127
            // becomes 15.
            int exp = ((int)(f >> 23) & 0xFF) - 127 + 15;
            uint mant = f & 0x7FFFFF;

            // Values below the smallest normal half either flush to signed zero or become
            // subnormals once the implicit leading bit is restored.
            if (exp <= 0)
            {
                if (exp < -10)
                    return (ushort)sign;
                mant |= 0x800000;
                int shift = 14 - exp;
                uint half = mant >> shift;
                // round to nearest
                if (((mant >> (shift - 1)) & 1) != 0)
                    half++;
                return (ushort)(sign | half);
            }
            if (exp >= 31)
                return (ushort)(sign | 0x7C00); // overflow → infinity

            ushort result = (ushort)(sign | (exp << 10) | (mant >> 13));
            // Bit 12 is the highest mantissa bit that is dropped, and a carry from it can roll
            // into the exponent.
            if ((mant & 0x1000) != 0)
                result++; // round to nearest
            return result;
        }

        private static float HalfToFloat(ushort h)
        {
            uint sign = (uint)(h & 0x8000) << 16;
            uint exp = (uint)((h >> 10) & 0x1F);
            uint mant = (uint)(h & 0x3FF);
            uint result;
            if (exp == 0)
            {
                if (mant == 0)
                {
                    result = sign;
                }
                else
                {
                    // subnormal → normalize
                    exp = 1;
                    // Shifts until the implicit bit 0x400 appears, lowering exp by one per shift;
                    // adding 112 (127 - 15) rebiases the exponent.
                    while ((mant & 0x400) == 0)
                    {
                        mant <<= 1;
                        exp--;
                    }
                    mant &= 0x3FF;
                    result = sign | ((exp + 112) << 23) | (mant << 13);
                }
            }
            else if (exp == 31)
            {
                // A half exponent of 31 maps to float's all-ones exponent, which keeps infinity
                // and the NaN mantissa bits.
                result = sign | 0x7F800000 | (mant << 13);
            }
            else
            {
                result = sign | ((exp + 112) << 23) | (mant << 13);
            }
            return BitConverter.ToSingle(BitConverter.GetBytes(result), 0);
        }
    }
}
