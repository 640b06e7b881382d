using System;

namespace Prinotix.TimeUtils
{
    /// <summary>
    /// Whole seconds since 1970-01-01 UTC, as the databases store times.
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime Origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetNowUnixTimestamp() => ConvertToUnixTimestamp(DateTime.UtcNow);

        /// <summary>
        /// Local times are turned to UTC first; fractions of a second are dropped.
        /// </summary>
        public static long ConvertToUnixTimestamp(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
                time = time.ToUniversalTime();

            return (long)Math.Floor((time - Origin).TotalSeconds);
        }
    }
}
