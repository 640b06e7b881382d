using System;
using System.Drawing;
using System.Threading;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// One queued upscale job. Whoever wins TryClaim owns the callback duty for it.
    /// </summary>
    internal sealed class UpscaleRequest
    {
        public string Key;
        public long Generation;
        public Bitmap Source;
        public Action<UpscaleRequest, Bitmap> OnReady;
        public Action<UpscaleRequest> OnDropped;

        private int _claimed;

        public bool TryClaim()
        {
            // Only the first caller gets true; the flag is never reset, so a request is claimed
            // once for its lifetime.
            return Interlocked.Exchange(ref _claimed, 1) == 0;
        }
    }
}
