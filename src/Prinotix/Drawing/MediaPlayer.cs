/*
 * Plays a media file through FFmpeg, sending decoded audio to an NAudio wave output and offering
 * video frames to listeners as bitmaps. OpenMedia first closes any previous media, then opens the
 * file into a native format context and keeps it only when a video or an audio stream is found.
 * Play starts decoding on a background task tied to a new cancellation token. Pause and CloseMedia
 * cancel that token, and CloseMedia waits for the task to end before the native contexts are
 * released. A seek request is only recorded in fields shared with the decode task.
 */
using FFmpeg.AutoGen;
using FreeImageAPI;
using NAudio.Wave;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Image = System.Drawing.Image;

namespace Prinotix.Drawing
{
    public partial class MediaPlayer
    {
        /// <summary>
        /// Native FFmpeg contexts owned by this instance; _formatContext is assigned only after
        /// avformat_find_stream_info succeeds in OpenMedia.
        /// </summary>
        private unsafe AVFormatContext* _formatContext;
        private unsafe AVCodecContext* _codecContext;
        private unsafe AVCodecContext* _audioCodecContext;
        private unsafe SwsContext* _swsContext;
        private unsafe SwrContext* _swrContext;

        /// <summary>
        /// HasVideo and HasAudio test these indices for being zero or more, so a negative index
        /// means that stream is absent.
        /// </summary>
        private int videoStreamIndex, audioStreamIndex;
        private bool isPaused = false; // New flag to track pause state
        private bool isStarted = false;

        public event Action<MediaPlayer> MediaEnd = null;
        public event Action<MediaPlayer, System.Drawing.Bitmap, long> FrameUpdated = null;

        bool scrolling = false;

        bool getImage = false;

        double _seekTime = 0; // Store the seek time
        bool _isSeeking = false; // Flag to indicate if a seek operation is needed

        private WaveOutEvent waveOut;
        private BufferedWaveProvider waveProvider;
        int videoWidth = 0;
        int videoHeight = 0;

        /// <summary>
        /// Static and filled lazily by GetFfmpegRootPath, so every player shares one root path.
        /// </summary>
        static string ffmpegRootPath = null;

        private static string GetFfmpegRootPath()
        {
            if (string.IsNullOrWhiteSpace(ffmpegRootPath))
            {
                // The root is an "ffmpeg" folder beside the executing assembly. IsInstalled only
                // checks that this folder exists.
                ffmpegRootPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg");
            }
            return ffmpegRootPath;
        }

        /// <summary>
        /// A null or blank file leaves the player unopened. The default volume of -1 keeps the
        /// stored level, which starts at 100.
        /// </summary>
        public MediaPlayer(string file, int volume = -1)
        {
            if (!string.IsNullOrWhiteSpace(file))
            {
                OpenMedia(file);
            }

            if (volume > -1)
            {
                this.Volume = volume;
            }
        }

        public MediaPlayer()
        {
        }

        public bool IsOpened { get; private set; }

        public double Duration { get; private set; }

        float _volume = 1;
        /// <summary>
        /// Exposed as 0 to 100 but stored as a 0 to 1 float. Values are clamped first: 150 becomes
        /// 100 (1.0) and -5 becomes 0.
        /// </summary>
        public int Volume
        {
            get
            {
                if (waveOut == null)
                {
                    // With no output device the stored level is reported, so a volume set before
                    // playback is kept and read back.
                    return (int)(this._volume * 100);
                }

                return (int)(waveOut.Volume * 100);
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 100)
                {
                    value = 100;
                }

                _volume = value / 100F;

                if (waveOut == null)
                {
                    return;
                }

                waveOut.Volume = _volume;
            }
        }

        public bool Paused
        {
            get
            {
                // Reports paused until playback has started, so a player that is only opened reads
                // as paused.
                if (!isStarted)
                {
                    return true;
                }

                return isPaused;
            }
        }

        public bool HasVideo => videoStreamIndex >= 0;
        public bool HasAudio => audioStreamIndex >= 0;

        public static bool IsInstalled => Directory.Exists(GetFfmpegRootPath());

        /// <summary>
        /// Returns true as soon as FFmpeg can open the container. Stream info is not read, so a
        /// file that opens but has no playable stream still counts.
        /// </summary>
        public unsafe bool IsMediaFile(string filePath)
        {
            if (!IsInstalled)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            // RootPath is set before any other FFmpeg call so the native libraries load from the
            // bundled folder.
            ffmpeg.RootPath = GetFfmpegRootPath();

            ffmpeg.av_log_set_level(ffmpeg.AV_LOG_ERROR);

            AVFormatContext* pFormatContext = null;

            // Open the input file to read from it.
            if (ffmpeg.avformat_open_input(&pFormatContext, filePath, null, null) != 0)
            {
                return false;
            }

            // Cleanup & Reset
            ffmpeg.avformat_close_input(&pFormatContext);

            return true;
        }

        /// <summary>
        /// Order matters: Pause cancels the decode token, the wait below blocks until the decode
        /// task has ended, and only then are native contexts freed, so the decode task is not left reading
        /// freed memory.
        /// </summary>
        public void CloseMedia()
        {
            // Shared flags are reset before Pause is called, and Pause then sets isPaused and
            // _isSeeking to true.
            getImage = false;


            isPaused = false;
            isStarted = false;

            _isSeeking = false;   // Flag to indicate if a seek operation is needed
            scrolling = false;

            this.IsOpened = false;
            _seekTime = 0;
            this.Pause();

            // With no token source, Play was never called, so no decode task can be running.
            if (cancellationTokenSource != null)
            {
                WaitForDecodeTask();
            }

            CleanupResources();

            Thread.Sleep(100);
        }

        private string filename = null;

        public unsafe void OpenMedia(string file)
        {
            if (!IsInstalled)
            {
                return;
            }

            // The previous media is closed first so its task and native contexts are released
            // before new ones replace the fields.
            CloseMedia();

            ffmpeg.RootPath = GetFfmpegRootPath();

            ffmpeg.av_log_set_level(ffmpeg.AV_LOG_ERROR);

            filename = file;

            AVFormatContext* formatContext = ffmpeg.avformat_alloc_context();
            // If avformat_open_input fails, FFmpeg frees the context passed in and sets it to
            // null, so nothing is left to free here.
            if (ffmpeg.avformat_open_input(&formatContext, filename, null, null) != 0)
            {
                return;
            }

            // On this failure the context has not yet been stored in _formatContext, so it must be
            // closed here.
            if (ffmpeg.avformat_find_stream_info(formatContext, null) < 0)
            {
                ffmpeg.avformat_close_input(&formatContext);

                return;
            }

            _formatContext = formatContext;

            // All three calls follow the assignment of _formatContext above.
            FindStreams();
            InitializeVideo();
            InitializeAudio();

            // A container with neither stream is rejected. IsOpened stays false, so Play does
            // nothing.
            if (!HasVideo && !HasAudio)
            {
                CleanupResources();
                return;
            }

            this.IsOpened = true;
        }

        /// <summary>
        /// Only records the target in fields shared with the decode task. Nothing is moved here,
        /// and the long is stored as a double.
        /// </summary>
        public void SeekTime(long seekTime)
        {
            scrolling = true;
            _isSeeking = true;
            _seekTime = seekTime;
            scrolling = false;
        }
        CancellationTokenSource cancellationTokenSource;
        Task decodeTask;

        /// <summary>
        /// Polls every 10 ms instead of blocking. The Task.CurrentId check stops the decode task
        /// from waiting for its own completion, which would never come.
        /// </summary>
        private void WaitForDecodeTask()
        {
            Task task = decodeTask;
            // The frame handlers Invoke onto the UI thread, so a UI thread keeps its messages
            // flowing while it waits.
            while (task != null && Task.CurrentId != task.Id && !task.IsCompleted)
            {
                if (System.Windows.Forms.Application.MessageLoop)
                    System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Does nothing unless OpenMedia has succeeded.
        /// </summary>
        public void Play()
        {
            if (!IsOpened)
            {
                return;
            }

            isPaused = false;

            // Each Play gets a new token source; the previous one is cancelled, its decode task
            // is awaited, and then it is disposed.
            cancellationTokenSource?.Cancel();
            WaitForDecodeTask();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();

            CancellationToken token = cancellationTokenSource.Token;
            // The token is captured in a local, so the task keeps watching its own source even
            // after a later Play replaces the field.
            decodeTask = Task.Run(() => DecodeMedia(token));
        }

        /// <summary>
        /// Pausing ends the decode task by cancelling it rather than suspending it; a later Play
        /// starts a new task.
        /// </summary>
        public void Pause()
        {
            isPaused = true;
            cancellationTokenSource?.Cancel();

            _isSeeking = true;
        }

        private unsafe void PlayAudio(AVFrame* frame)
        {
            if (!HasAudio)
            {
                return; // No audio to play.
            }

            if (waveOut == null || waveProvider == null)
            {
                return;
            }

            // Resample audio to PCM 16-bit stereo
            int bufferSize = ffmpeg.av_samples_get_buffer_size(null, 2, frame->nb_samples, AVSampleFormat.AV_SAMPLE_FMT_S16, 1);

            byte* buffer = (byte*)ffmpeg.av_malloc((ulong)bufferSize);

            // S16 output is interleaved, so one output plane is written through the address of the
            // single buffer pointer.
            ffmpeg.swr_convert(_swrContext, &buffer, frame->nb_samples, frame->extended_data, frame->nb_samples);
            // Copy buffer to managed array
            byte[] buffer2 = new byte[bufferSize];

            Marshal.Copy((IntPtr)buffer, buffer2, 0, bufferSize);

            // Back-pressure: the decode thread sleeps while more than two seconds of audio are
            // queued, which paces decoding to playback. If output is torn down or playback stops,
            // the native buffer is freed and the frame is dropped.
            while (waveProvider.BufferedDuration.TotalMilliseconds > 2000) // Keep buffer size under control
            {
                Thread.Sleep(10);

                if (waveOut == null || waveProvider == null || !isStarted)
                {


                    ffmpeg.av_free(buffer);
                    return;
                }
            }

            waveProvider.AddSamples(buffer2, 0, bufferSize);
            ffmpeg.av_free(buffer);
        }

        /// <summary>
        /// Copies row by row because the frame's linesize and the bitmap's stride may both include
        /// padding. Only width × 3 bytes are copied per row, so plane 0 is expected to hold packed
        /// 24-bit pixels. For width 641, 1923 bytes are copied into a row whose stride is 1924.
        /// </summary>
        private static unsafe Bitmap ConvertFrameToBitmap(AVFrame* frame, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            for (int y = 0; y < height; y++)
            {
                IntPtr destScanline = (IntPtr)((byte*)bmpData.Scan0 + (y * bmpData.Stride));
                IntPtr sourceScanline = (IntPtr)(&((byte*)frame->data[0])[y * frame->linesize[0]]);

                byte[] scanlineBuffer = new byte[width * 3];
                Marshal.Copy(sourceScanline, scanlineBuffer, 0, scanlineBuffer.Length);
                Marshal.Copy(scanlineBuffer, 0, destScanline, scanlineBuffer.Length);
            }

            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        // Resize image to new dimensions
        static System.Drawing.Image ResizeImage(System.Drawing.Image img, System.Drawing.Size newSize)
        {
            // A matching size still returns a new bitmap, so the caller owns a separate image in
            // every case.
            if (img.Width == newSize.Width && img.Height == newSize.Height)
            {
                return new System.Drawing.Bitmap(img);
            }

            // The smaller ratio keeps the aspect ratio. For example, 1920×1080 into 640×640 gives
            // a ratio of 1/3 and a 640×360 result.
            var ratio = Math.Min((float)newSize.Width / img.Width, (float)newSize.Height / img.Height);
            int newW = (int)(img.Width * ratio);
            int newH = (int)(img.Height * ratio);

            var bmp = new System.Drawing.Bitmap(newW, newH);
            using (var gfx = System.Drawing.Graphics.FromImage(bmp))
            {
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.DrawImage(img, 0, 0, newW, newH);
            }

            return bmp;
        }

        /// <summary>
        /// Delegates to CloseMedia; OpenMedia can open a file again afterwards.
        /// </summary>
        public void Dispose()
        {
            CloseMedia();
        }
    }
}
