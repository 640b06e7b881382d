using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// Plays a list of frames (the frames of an animated GIF, IFL or RPC pictures) at
    /// FramesPerSecond on the UI thread and hands each frame to UpdateFrame. Loop repeats, Forward
    /// plays once to the end, ResizeFromZero plays its first image growing from 0 to 100 percent.
    /// LoopTimes (0: endless) limits the repeats; StopAnimate tells when playing ended by itself.
    /// </summary>
    public class ImageAnimator : IDisposable
    {
        public enum AnimationType
        {
            Loop,
            Forward,
            ResizeFromZero
        }

        /// <summary>
        /// Steps a ResizeFromZero animation takes from 0 to 100 percent.
        /// </summary>
        private const int ResizeSteps = 10;

        public class ImageAnimatorEventArgs : EventArgs
        {
            public ImageAnimatorEventArgs(Image image, int frame, float percent)
            {
                Image = image;
                Frame = frame;
                Percent = percent;
            }

            public Image Image { get; }

            /// <summary>Index of the frame (the step for ResizeFromZero).</summary>
            public int Frame { get; }

            /// <summary>How far the animation is, 0 to 100.</summary>
            public float Percent { get; }
        }

        private readonly List<Image> _images = new List<Image>();
        private readonly Timer _timer = new Timer();
        private double _framesPerSecond = 10;
        private int _loops;

        public event EventHandler<ImageAnimatorEventArgs> UpdateFrame;

        public event EventHandler StopAnimate;

        public ImageAnimator()
        {
            _timer.Tick += Timer_Tick;
            ApplyInterval();
        }

        public AnimationType Type { get; set; } = AnimationType.Loop;

        public double FramesPerSecond
        {
            get => _framesPerSecond;
            set
            {
                _framesPerSecond = value > 0 ? value : 1;
                ApplyInterval();
            }
        }

        /// <summary>
        /// How often a Loop or ResizeFromZero animation plays; 0 plays it endlessly.
        /// </summary>
        public int LoopTimes { get; set; }

        public int CurrentFrame { get; private set; }

        /// <summary>
        /// Length of the animation in frames (in steps for ResizeFromZero).
        /// </summary>
        public int Duratation => Type == AnimationType.ResizeFromZero ? ResizeSteps : _images.Count;

        /// <summary>
        /// The file the frames come from; set by the caller to know what is playing.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// What the frames are shown on (a control, or a list item); set by the caller to know where it plays.
        /// </summary>
        public object Target { get; set; }

        public bool IsRunning => _timer.Enabled;

        public int NumImages() => _images.Count;

        /// <summary>
        /// Adds the image, or every frame of an animated one. With clear the frames held before are
        /// released first; with copy a copy is kept, so the caller may dispose its image.
        /// </summary>
        public void AddImage(Image image, bool clear, bool copy = false)
        {
            if (clear)
                Clear();
            if (image == null)
                return;

            int frames = Array.IndexOf(image.FrameDimensionsList, FrameDimension.Time.Guid) >= 0 ? image.GetFrameCount(FrameDimension.Time) : 1;
            if (frames <= 1)
            {
                _images.Add(copy ? new Bitmap(image) : image);
                return;
            }
            for (int i = 0; i < frames; i++)
            {
                image.SelectActiveFrame(FrameDimension.Time, i);
                _images.Add(new Bitmap(image));
            }
            if (!copy)
                image.Dispose();
        }

        public void AddImages(IEnumerable<Image> images, bool clear, bool copy = false)
        {
            if (clear)
                Clear();
            foreach (var image in images)
            {
                if (image != null)
                    _images.Add(copy ? new Bitmap(image) : image);
            }
        }

        /// <summary>
        /// Plays from the frame given.
        /// </summary>
        public void Start(int frame)
        {
            // Frames loaded on another thread (the viewer's IFL frames) play on the thread of the control they
            // are shown on, whose message loop runs the timer.
            if (Target is Control control && control.IsHandleCreated && control.InvokeRequired)
            {
                control.BeginInvoke(new MethodInvoker(() => Start(frame)));
                return;
            }
            if (_images.Count == 0)
                return;
            _loops = 0;
            CurrentFrame = Math.Max(0, Math.Min(frame, Duratation - 1));
            RaiseFrame();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Shows the frame given without playing.
        /// </summary>
        public void SetFrame(int frame)
        {
            if (_images.Count == 0)
                return;
            CurrentFrame = Math.Max(0, Math.Min(frame, Duratation - 1));
            RaiseFrame();
        }

        /// <summary>
        /// Stops and releases every frame.
        /// </summary>
        public void Clear()
        {
            Stop();
            foreach (var image in _images)
                image.Dispose();
            _images.Clear();
            CurrentFrame = 0;
        }

        private void ApplyInterval()
        {
            _timer.Interval = Math.Max(1, (int)Math.Round(1000 / _framesPerSecond));
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_images.Count == 0)
            {
                Stop();
                return;
            }
            int next = CurrentFrame + 1;
            if (next >= Duratation)
            {
                _loops++;
                bool again = Type != AnimationType.Forward && (LoopTimes <= 0 || _loops < LoopTimes);
                if (!again)
                {
                    Stop();
                    StopAnimate?.Invoke(this, EventArgs.Empty);
                    return;
                }
                next = 0;
            }
            CurrentFrame = next;
            RaiseFrame();
        }

        private void RaiseFrame()
        {
            var last = Math.Max(1, Duratation - 1);
            if (Type == AnimationType.ResizeFromZero)
                UpdateFrame?.Invoke(this, new ImageAnimatorEventArgs(_images[0], CurrentFrame, 100f * CurrentFrame / last));
            else
                UpdateFrame?.Invoke(this, new ImageAnimatorEventArgs(_images[CurrentFrame], CurrentFrame, 100f * CurrentFrame / last));
        }

        public void Dispose()
        {
            Clear();
            _timer.Dispose();
        }
    }
}
