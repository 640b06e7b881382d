using System.IO;

namespace Prinotix.Classes.Extensions
{
    public static partial class StreamExtensions
    {
        /// <summary>
        /// The position of the first occurrence of <paramref name="pattern"/> from the stream's
        /// current position, or -1. The stream is left just past the match (at its end when none).
        /// </summary>
        public static long FindPosition(this Stream stream, byte[] pattern)
        {
            if (pattern == null || pattern.Length == 0)
                return -1;

            int matched = 0, value;
            while ((value = stream.ReadByte()) >= 0)
            {
                if (value == pattern[matched])
                {
                    if (++matched == pattern.Length)
                        return stream.Position - pattern.Length;
                }
                else if (matched > 0)
                {
                    // Try again from the byte after the partial match's start.
                    stream.Position -= matched;
                    matched = 0;
                }
            }

            return -1;
        }
    }
}
