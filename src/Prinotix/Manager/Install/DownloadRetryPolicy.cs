using System;
using System.Net;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Decides whether and how long to back off when a file download is throttled
    /// with "429 Too Many Requests", which may carry a Retry-After header.
    /// </summary>
    internal static class DownloadRetryPolicy
    {
        /// <summary>
        /// The back-off ladder below has one entry, matching this count.
        /// </summary>
        public const int MaxRetries = 1;

        private const int TooManyRequests = 429;

        // Fallback waits when the server gives no Retry-After hint
        private static readonly TimeSpan[] Backoff =
        {
            TimeSpan.FromSeconds(30), // 1st retry
        };

        // An honored Retry-After can be arbitrarily large, so it is capped
        private static readonly TimeSpan MaxDelay = TimeSpan.FromMinutes(3);

        public static bool IsRateLimited(Exception error)
        {
            return GetStatusCode(error) == TooManyRequests;
        }

        /// <summary>
        /// Delay before the retry. retryNumber is 1-based; a server-supplied
        /// Retry-After takes precedence over the fixed back-off ladder.
        /// </summary>
        public static TimeSpan GetDelay(Exception error, int retryNumber)
        {
            var retryAfter = ReadRetryAfter(error);
            // A zero wait, or a date already past, falls through to the ladder. A large hint is
            // capped, so Retry-After "600" gives 3 minutes.
            if (retryAfter.HasValue && retryAfter.Value > TimeSpan.Zero)
            {
                return retryAfter.Value > MaxDelay ? MaxDelay : retryAfter.Value;
            }

            // retryNumber is clamped: 0 or less uses the first entry, and numbers past the ladder
            // reuse the last. So 0, 1 and 5 all give 30 seconds.
            int index = Math.Min(Math.Max(retryNumber, 1), Backoff.Length) - 1;
            return Backoff[index];
        }

        private static int GetStatusCode(Exception error)
        {
            var response = FindHttpResponse(error);
            // Returns 0 when no HTTP response is found, so failures without one never count as
            // throttled.
            return response != null ? (int)response.StatusCode : 0;
        }

        private static HttpWebResponse FindHttpResponse(Exception error)
        {
            // HttpWebRequest surfaces throttling as a WebException whose Response
            // carries the actual status code; walk the chain in case a wrapper added
            // a layer around it.
            Exception current = error;
            while (current != null)
            {
                var webException = current as WebException;
                var response = webException != null ? webException.Response as HttpWebResponse : null;
                if (response != null)
                {
                    return response;
                }

                current = current.InnerException;
            }

            return null;
        }

        private static TimeSpan? ReadRetryAfter(Exception error)
        {
            string value;
            // Any failure while reading the header is treated as no hint.
            try
            {
                value = FindHttpResponse(error)?.Headers?["Retry-After"];
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Retry-After is either a number of seconds or an HTTP date (RFC 7231 7.1.3)
            if (int.TryParse(value.Trim(), out int seconds) && seconds >= 0)
            {
                // Negative numbers are not taken as seconds and go on to the date parse.
                return TimeSpan.FromSeconds(seconds);
            }

            // The date is parsed with current culture settings. A date in the past yields zero,
            // which GetDelay then ignores.
            if (DateTimeOffset.TryParse(value, out DateTimeOffset date))
            {
                var wait = date - DateTimeOffset.UtcNow;
                return wait > TimeSpan.Zero ? wait : TimeSpan.Zero;
            }

            return null;
        }
    }

    internal sealed class DownloadRetryEventArgs : EventArgs
    {
        /// <summary>
        /// The delay is carried in whole seconds.
        /// </summary>
        public DownloadRetryEventArgs(int delaySeconds)
        {
            DelaySeconds = delaySeconds;
        }

        public int DelaySeconds { get; }
    }
}
