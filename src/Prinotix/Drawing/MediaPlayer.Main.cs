/*
 * Finds the first video and first audio stream of the opened file, opens an FFmpeg decoder for
 * each, and prepares a scaler to BGR24 and a resampler to 16-bit stereo. DecodeMedia then reads
 * packets in order, sends each to the decoder of its stream, times video frames against a
 * stopwatch and passes decoded audio to PlayAudio. The stream indexes, codec contexts and
 * _seekTime are shared by these steps, so the streams must be found and initialised before
 * decoding. CleanupResources frees every native object and sets the indexes back to -1.
 */
using System;
using System.Diagnostics;
using System.Threading;
using FFmpeg.AutoGen;
using NAudio.Wave;

namespace Prinotix.Drawing
{
    /// <summary>
    /// The decoding half of the media player: the streams of the opened file, their decoders and
    /// converters, and the loop that plays them (video frames as BGR bitmaps at their time, audio
    /// as 16-bit stereo PCM through NAudio). Times are in seconds.
    /// </summary>
    public partial class MediaPlayer
    {
        private unsafe void FindStreams()
        {
            // Starting from -1 means only the first stream of each type is taken; a type that is
            // absent stays -1.
            videoStreamIndex = audioStreamIndex = -1;
            for (var i = 0; i < _formatContext->nb_streams; i++)
            {
                var type = _formatContext->streams[i]->codecpar->codec_type;
                if (type == AVMediaType.AVMEDIA_TYPE_VIDEO && videoStreamIndex < 0)
                    videoStreamIndex = i;
                else if (type == AVMediaType.AVMEDIA_TYPE_AUDIO && audioStreamIndex < 0)
                    audioStreamIndex = i;
            }

            // The container's duration is in AV_TIME_BASE units (microseconds): 90,000,000 gives
            // 90 seconds. An unknown or non-positive duration gives 0.
            Duration = _formatContext->duration > 0 ? _formatContext->duration / (double)ffmpeg.AV_TIME_BASE : 0;
        }

        /// <summary>
        /// Returns null when no decoder exists or it fails to open; on failure the context is freed
        /// here, so the caller owns only a non-null result.
        /// </summary>
        private unsafe AVCodecContext* OpenDecoder(int streamIndex)
        {
            var parameters = _formatContext->streams[streamIndex]->codecpar;
            var codec = ffmpeg.avcodec_find_decoder(parameters->codec_id);
            if (codec == null)
                return null;
            var context = ffmpeg.avcodec_alloc_context3(codec);
            if (ffmpeg.avcodec_parameters_to_context(context, parameters) < 0 || ffmpeg.avcodec_open2(context, codec, null) < 0)
            {
                ffmpeg.avcodec_free_context(&context);
                return null;
            }
            return context;
        }

        /// <summary>A video stream that cannot be decoded counts as none.</summary>
        private unsafe void InitializeVideo()
        {
            if (!HasVideo)
                return;
            _codecContext = OpenDecoder(videoStreamIndex);
            if (_codecContext == null)
            {
                // Dropping the index makes later steps treat the file as having no video.
                videoStreamIndex = -1;
                return;
            }

            videoWidth = _codecContext->width;
            videoHeight = _codecContext->height;
            // Source and target sizes are equal, so the scaler only converts the pixel format to
            // BGR24.
            _swsContext = ffmpeg.sws_getContext(videoWidth, videoHeight, _codecContext->pix_fmt, videoWidth, videoHeight,
                AVPixelFormat.AV_PIX_FMT_BGR24, ffmpeg.SWS_BILINEAR, null, null, null);
        }

        /// <summary>
        /// An audio stream that cannot be decoded counts as none; one without an output device is
        /// decoded but not heard.
        /// </summary>
        private unsafe void InitializeAudio()
        {
            if (!HasAudio)
                return;
            _audioCodecContext = OpenDecoder(audioStreamIndex);
            if (_audioCodecContext == null)
            {
                audioStreamIndex = -1;
                return;
            }

            AVChannelLayout stereo;
            // The output rate equals the input rate, so the resampler only changes the channel
            // layout to stereo and the samples to 16-bit.
            ffmpeg.av_channel_layout_default(&stereo, 2);
            SwrContext* swr = null;
            ffmpeg.swr_alloc_set_opts2(&swr, &stereo, AVSampleFormat.AV_SAMPLE_FMT_S16, _audioCodecContext->sample_rate,
                &_audioCodecContext->ch_layout, _audioCodecContext->sample_fmt, _audioCodecContext->sample_rate, 0, null);
            ffmpeg.swr_init(swr);
            _swrContext = swr;

            try
            {
                // With DiscardOnBufferOverflow, samples that arrive while the buffer is full are
                // dropped instead of raising an error.
                waveProvider = new BufferedWaveProvider(new WaveFormat(_audioCodecContext->sample_rate, 16, 2)) { DiscardOnBufferOverflow = true };
                waveOut = new WaveOutEvent();
                waveOut.Init(waveProvider);
                waveOut.Volume = _volume;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is NAudio.MmException)
            {
                // With no output, waveOut and waveProvider stay null; the null-conditional calls
                // elsewhere skip playback while decoding goes on.
                waveOut?.Dispose();
                waveOut = null;
                waveProvider = null;
            }
        }

        /// <summary>
        /// Reads packets until the end of the file or until the token is cancelled. A pending seek
        /// (SeekTime, or a pause) restarts the clock at _seekTime. Each video frame waits for its
        /// time and is then handed to FrameUpdated with its whole second; the end raises MediaEnd.
        /// </summary>
        private unsafe void DecodeMedia(CancellationToken token)
        {
            isStarted = true;
            waveOut?.Play();
            var packet = ffmpeg.av_packet_alloc();
            var frame = ffmpeg.av_frame_alloc();
            // bgrFrame only points into bgrBuffer, which is allocated once and reused for each
            // converted frame.
            var bgrFrame = ffmpeg.av_frame_alloc();
            byte* bgrBuffer = null;
            if (HasVideo)
            {
                // With alignment 1 the buffer is width × height × 3 bytes: 1920x1080 needs
                // 6,220,800.
                var size = ffmpeg.av_image_get_buffer_size(AVPixelFormat.AV_PIX_FMT_BGR24, videoWidth, videoHeight, 1);
                bgrBuffer = (byte*)ffmpeg.av_malloc((ulong)size);
                var data = new byte_ptrArray4();
                var linesize = new int_array4();
                ffmpeg.av_image_fill_arrays(ref data, ref linesize, bgrBuffer, AVPixelFormat.AV_PIX_FMT_BGR24, videoWidth, videoHeight, 1);
                bgrFrame->data.UpdateFrom(data);
                bgrFrame->linesize.UpdateFrom(linesize);
            }

            var clock = Stopwatch.StartNew();
            // clockStart is the media time that the stopwatch's zero stands for.
            var clockStart = _seekTime;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Seeks are handled here, on the decoding thread, before the next packet is
                    // read.
                    if (_isSeeking)
                    {
                        _isSeeking = false;
                        // With stream index -1 the target is in AV_TIME_BASE units, and BACKWARD
                        // lands on a keyframe at or before it. Both decoders are flushed and the
                        // audio buffer cleared so frames from before the seek are not shown or
                        // heard.
                        ffmpeg.av_seek_frame(_formatContext, -1, (long)(_seekTime * ffmpeg.AV_TIME_BASE), ffmpeg.AVSEEK_FLAG_BACKWARD);
                        if (_codecContext != null)
                            ffmpeg.avcodec_flush_buffers(_codecContext);
                        if (_audioCodecContext != null)
                            ffmpeg.avcodec_flush_buffers(_audioCodecContext);
                        waveProvider?.ClearBuffer();
                        clockStart = _seekTime;
                        clock.Restart();
                    }

                    // A negative result is the end of the file or a read error; both raise
                    // MediaEnd and end the loop.
                    if (ffmpeg.av_read_frame(_formatContext, packet) < 0)
                    {
                        MediaEnd?.Invoke(this);
                        break;
                    }

                    var isVideo = packet->stream_index == videoStreamIndex;
                    // Packets of other streams get no context and are only unreferenced.
                    var context = isVideo ? _codecContext : packet->stream_index == audioStreamIndex ? _audioCodecContext : null;
                    if (context != null && ffmpeg.avcodec_send_packet(context, packet) >= 0)
                    {
                        // One packet can yield several frames, so frames are received until the
                        // decoder returns a negative result.
                        while (!token.IsCancellationRequested && ffmpeg.avcodec_receive_frame(context, frame) >= 0)
                        {
                            if (!isVideo)
                            {
                                PlayAudio(frame);
                                continue;
                            }

                            var stream = _formatContext->streams[videoStreamIndex];
                            // Time in seconds is the timestamp times the stream's time base: 3003
                            // × 1/30000 gives 0.1001.
                            var time = frame->best_effort_timestamp * ffmpeg.av_q2d(stream->time_base);
                            // A frame at 12.5 s with clockStart 10 and 2.0 s elapsed waits 0.5 s.
                            // Each wait is at most 1 s and ends early when the token is cancelled.
                            var wait = (time - clockStart) - clock.Elapsed.TotalSeconds;
                            if (wait > 0)
                                token.WaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Min(wait, 1)));
                            ffmpeg.sws_scale(_swsContext, frame->data, frame->linesize, 0, videoHeight, bgrFrame->data, bgrFrame->linesize);
                            // Keeping the last shown time here lets a later start resume the clock
                            // from it.
                            _seekTime = time;
                            // The time passed with the bitmap is truncated to whole seconds.
                            FrameUpdated?.Invoke(this, ConvertFrameToBitmap(bgrFrame, videoWidth, videoHeight), (long)time);
                        }
                    }

                    // The packet is unreferenced every pass so av_read_frame can refill it.
                    ffmpeg.av_packet_unref(packet);
                }
            }
            finally
            {
                // Runs after the end, after cancellation or after an error; audio is paused, not
                // stopped.
                waveOut?.Pause();
                ffmpeg.av_packet_free(&packet);
                ffmpeg.av_frame_free(&frame);
                ffmpeg.av_frame_free(&bgrFrame);
                if (bgrBuffer != null)
                    ffmpeg.av_free(bgrBuffer);
            }
        }

        /// <summary>
        /// Audio output, converters and decoders are freed first and the format context last. The
        /// free functions take the address of the pointer, hence the local copies.
        /// </summary>
        private unsafe void CleanupResources()
        {
            waveOut?.Stop();
            waveOut?.Dispose();
            waveOut = null;
            waveProvider = null;
            if (_swsContext != null)
            {
                ffmpeg.sws_freeContext(_swsContext);
                _swsContext = null;
            }
            if (_swrContext != null)
            {
                var swr = _swrContext;
                ffmpeg.swr_free(&swr);
                _swrContext = null;
            }
            if (_codecContext != null)
            {
                var video = _codecContext;
                ffmpeg.avcodec_free_context(&video);
                _codecContext = null;
            }
            if (_audioCodecContext != null)
            {
                var audio = _audioCodecContext;
                ffmpeg.avcodec_free_context(&audio);
                _audioCodecContext = null;
            }
            if (_formatContext != null)
            {
                var format = _formatContext;
                ffmpeg.avformat_close_input(&format);
                _formatContext = null;
            }
            // -1 marks both streams as absent until the next file is opened.
            videoStreamIndex = audioStreamIndex = -1;
        }
    }
}
