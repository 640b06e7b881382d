using System;

namespace Prinotix.TimeUtils
{
    public static partial class UnixTime
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetNowUnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
