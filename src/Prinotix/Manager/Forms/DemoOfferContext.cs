using System;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Stan prezentowany scenariuszowi (bez I/O — dane ze storage podstawia DemoOffer).
    /// </summary>
    public sealed class DemoOfferContext
    {
        public int LockedClicks { get; set; }
        /// <summary>
        /// Process-wide flag copied in by DemoOffer, and the only field the default scenario reads.
        /// </summary>
        public bool DialogShownInSession { get; set; }
        public DateTime? LastPromptUtc { get; set; }
    }
}
