/*
 * Opens the file, plays it muted, counts every decoded frame and keeps scaled copies of frames
 * taken about every Duration/maxFrames seconds, until the end of the media or a timeout. The two
 * local handlers are attached to FrameUpdated and MediaEnd only while it plays, and are detached
 * before the media is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Prinotix.Drawing
{
    public partial class MediaPlayer
    {
        /// <summary>
        /// Plays the video silently through and keeps up to <paramref name="maxFrames"/> frames spread over its
        /// length, each fitted into <paramref name="maxSize"/>; <paramref name="totalFrames"/> counts the frames
        /// decoded. A file without video gives none.
        /// </summary>
        public List<Image> GetKeyFramesFromVideo(string file, Size maxSize, out int totalFrames, int maxFrames)
        {
            var frames = new List<Image>();
            int decoded = 0;
            OpenMedia(file);
            if (!IsOpened || !HasVideo)
            {
                totalFrames = 0;
                CloseMedia();
                return frames;
            }

            // Spacing between kept frames: a 100-second video with maxFrames 10 gives 10, so
            // frames from seconds 0, 10, 20 and so on are kept. With no known length the step is
            // 0, so the first maxFrames frames are kept.
            double step = Duration > 0 && maxFrames > 0 ? Duration / maxFrames : 0;
            double next = 0;
            using var done = new ManualResetEventSlim();
            void OnFrame(MediaPlayer player, Bitmap frame, long second)
            {
                decoded++;
                if (frames.Count < maxFrames && second >= next)
                {
                    // The scale is capped at 1 so frames are never enlarged: 1920x1080 into
                    // 320x240 gives min(0.167, 0.222), so 320x180.
                    double scale = Math.Min(1, Math.Min(maxSize.Width / (double)frame.Width, maxSize.Height / (double)frame.Height));
                    frames.Add(new Bitmap(frame, Math.Max(1, (int)(frame.Width * scale)), Math.Max(1, (int)(frame.Height * scale))));
                    next += step;
                }
                // The player's frame is disposed here, whether it was kept or not.
                frame.Dispose();
            }
            void OnEnd(MediaPlayer player) => done.Set();

            FrameUpdated += OnFrame;
            MediaEnd += OnEnd;
            try
            {
                Volume = 0;
                Play();
                // Waits at most the length plus 5 seconds, then returns whatever was gathered.
                done.Wait(TimeSpan.FromSeconds(Duration + 5));
            }
            finally
            {
                FrameUpdated -= OnFrame;
                MediaEnd -= OnEnd;
                CloseMedia();
            }
            totalFrames = decoded;
            return frames;
        }
    }
}
