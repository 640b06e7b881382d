namespace Prinotix.Manager.Forms
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;

    /// <summary>
    /// Decides when a growing list should be refreshed: often while it is small, less often once it grows,
    /// and never twice within a minimum interval.
    /// </summary>
    public sealed class IncrementalDisplay
    {
        /// <summary>Up to this many rows the list counts as small.</summary>
        public const int EarlyCount = 100;

        /// <summary>Minimum distance between two refreshes, so a burst cannot hammer the UI thread.</summary>
        public const int MinIntervalMs = 500;

        /// <summary>Refresh every 8 rows while the list is small.</summary>
        public const int EarlyStep = 8;

        /// <summary>Refresh every 50 rows once it grows.</summary>
        public const int LateStep = 50;

        private readonly Func<long> _clockMs;
        private int _total;
        private int _pending;
        private long _lastRefresh;

        /// <remarks>The clock is injected so the throttle decision is testable without a real stopwatch.</remarks>
        public IncrementalDisplay(Func<long> clockMs)
        {
            if (clockMs == null)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                clockMs = delegate()
                {
                    return stopwatch.ElapsedMilliseconds;
                };
            }
            this._clockMs = clockMs;
            // MinValue marks "never refreshed", so the first batch that reaches its step refreshes
            // at once whatever the clock reads.
            this._lastRefresh = long.MinValue;
        }

        public IncrementalDisplay() : this(null)
        {
        }

        /// <returns>True when the caller should refresh now.</returns>
        public bool Add(int count)
        {
            this._total += count;
            this._pending += count;
            // The step follows the running total: with 90 rows 8 new ones trigger a refresh, with
            // 120 rows 50 are needed.
            if (this._pending < (this._total <= EarlyCount ? EarlyStep : LateStep))
            {
                return false;
            }
            long now = this._clockMs.Invoke();
            if (this._lastRefresh != long.MinValue && now - this._lastRefresh < MinIntervalMs)
            {
                // A throttled batch keeps its pending count, so the next Add can refresh as soon
                // as the interval has passed.
                return false;
            }
            this._lastRefresh = now;
            this._pending = 0;
            return true;
        }

        /// <summary>True when a partial batch is still waiting to be refreshed.</summary>
        public bool HasPending => this._pending > 0;
    }
}
