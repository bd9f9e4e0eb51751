/*
 * Opens a media source through FFmpeg and hands out its decoded pictures and audio as native
 * FrameData. Open finds the ISettings registered under a guid in MediaEncoder.SettingsDictionary
 * and allocates the native decoder and settings. It keeps the engine in NativeHandles, and
 * OpenSource then reads the source through those settings' hooks, picks the streams and opens
 * their codecs. Decode sends packets to the matching codec and converts each frame it gets back
 * into a queued FrameData. At the end of input it drains both codecs before setting EOF. Seeks
 * flush the codecs and free queued frames; a time seek also drops frames ending before its target.
 */
using System;
using System.Collections.Generic;
using MediaSuite.Encoder;

/// <summary>
/// What a decoder is asked for; AddDecoder takes it from the DecoderSettings.
/// </summary>
public class DecoderOptions
{
    /// <summary>
    /// -1 leaves the choice to FFmpeg's best-stream pick; a named index is used only when it exists
    /// and has the right media type.
    /// </summary>
    public int VideoStreamIndex = -1;
    public int AudioStreamIndex = -1;
    public bool IgnoreVideo;
    public bool IgnoreAudio;
    /// <summary>0 keeps the source's size.</summary>
    public int OutputWidth;
    public int OutputHeight;
    public AVPixelFormat PixelFormat = AVPixelFormat.AV_PIX_FMT_YUV420P;
    /// <summary>0 keeps the source's channels and rate.</summary>
    public int OutputChannels;
    public int OutputSampleRate;
    /// <summary>
    /// Passed to each codec context's thread count; FFmpeg reads 0 as choosing the count itself.
    /// </summary>
    public int ThreadCount;
}

/// <summary>
/// The FFmpeg decoder behind a CNativeDecoder: reads its source through the registered settings'
/// hooks, scales pictures and resamples audio (interleaved S16), and gives one FrameData a call.
/// </summary>
public unsafe class DecoderEngine : IDisposable
{
    private readonly ISettings m_hooks;
    private readonly DecoderOptions m_options;
    private CNativeDecoder* m_decoder;
    private NativeDecoderSettings* m_settings;
    private HookedIO m_io;
    private void* m_format;
    private void* m_videoCodec;
    private void* m_audioCodec;
    private void* m_scaler;
    private void* m_resampler;
    private void* m_packet;
    private void* m_frame;
    /// <summary>
    /// FFmpeg's number for the pixel format, found by name and used as the scaler's target. The
    /// frames record the DecoderOptions enum value instead.
    /// </summary>
    private int m_outputPixelFormat;
    private int m_videoStream = -1;
    private int m_audioStream = -1;
    private AVRational m_videoTimeBase;
    private AVRational m_audioTimeBase;
    private AVChannelLayout m_outLayout;
    private int m_outRate;
    /// <summary>
    /// Microseconds per video frame, used for each picture's end time and for the half-frame
    /// allowance after a seek.
    /// </summary>
    private long m_frameDuration;
    /// <summary>
    /// long.MinValue means no target, so no frame is dropped.
    /// </summary>
    private long m_seekTarget = long.MinValue;
    /// <summary>
    /// Set once av_read_frame fails; from then on Decode only pulls the frames the codecs still
    /// hold.
    /// </summary>
    private bool m_draining;
    /// <summary>
    /// Dispose closes the hooks only if Open had succeeded.
    /// </summary>
    private bool m_hooksOpen;
    /// <summary>
    /// Converted frames not yet handed out; one packet, or one drain pass, can produce several.
    /// </summary>
    private readonly Queue<IntPtr> m_ready = new Queue<IntPtr>();

    public bool HasAudio
    {
        // True once an audio stream was chosen in OpenSource.
        get { return this.m_audioStream >= 0; }
    }

    private DecoderEngine(ISettings hooks, DecoderOptions options)
    {
        this.m_hooks = hooks;
        this.m_options = options;
    }

    /// <summary>
    /// Opens the source of the settings registered under guid into a new native decoder and its
    /// native settings; null, with the reason in error, when it can't be opened.
    /// </summary>
    public static CNativeDecoder* Open(string guid, DecoderOptions options, NativeDecoderSettings** nativeSettings, out string error)
    {
        *nativeSettings = null;
        ISettings hooks;
        if (!MediaEncoder.SettingsDictionary.TryGetValue(guid, out hooks))
        {
            error = "No settings are registered under " + guid + ".";
            return null;
        }
        DecoderEngine engine = new DecoderEngine(hooks, options);
        CNativeDecoder* decoder = (CNativeDecoder*)NativeRuntime.New((uint)sizeof(CNativeDecoder));
        NativeDecoderSettings* settings = (NativeDecoderSettings*)NativeRuntime.New((uint)sizeof(NativeDecoderSettings));
        // If either block is missing, both are released and no decoder is returned.
        if (decoder == null || settings == null)
        {
            NativeRuntime.Delete(decoder);
            NativeRuntime.Delete(settings);
            error = "Out of native memory.";
            return null;
        }
        *decoder = default(CNativeDecoder);
        *settings = default(NativeDecoderSettings);
        Module1.abt(decoder);
        // The engine is kept in NativeHandles, and its handle is stored on the decoder.
        decoder->Handle = NativeHandles.Add(engine);
        error = engine.OpenSource(decoder, settings);
        // On failure neither native block is handed back, and *nativeSettings stays null.
        if (error != null)
        {
            Module1.nu(decoder, 1u);
            Module1.nv(settings, 1u);
            return null;
        }
        *nativeSettings = settings;
        return decoder;
    }

    private string OpenSource(CNativeDecoder* decoder, NativeDecoderSettings* settings)
    {
        this.m_decoder = decoder;
        this.m_settings = settings;
        // The hooks are opened before FFmpeg is touched; m_hooksOpen is set only after that
        // succeeds.
        if (!this.m_hooks.Open())
        {
            return "The source could not be opened.";
        }
        this.m_hooksOpen = true;
        // HookedIO exposes the hooks as an FFmpeg I/O context. Setting it as pb with
        // AVFMT_FLAG_CUSTOM_IO makes avformat read through it, which is why avformat_open_input
        // gets no URL.
        this.m_io = new HookedIO(this.m_hooks, false);
        void* format = FFmpeg.avformat_alloc_context();
        FFmpeg.Set(format, FFmpeg.FMT_PB, (IntPtr)this.m_io.Context);
        FFmpeg.Set(format, FFmpeg.FMT_FLAGS, FFmpeg.Get<int>(format, FFmpeg.FMT_FLAGS) | FFmpeg.AVFMT_FLAG_CUSTOM_IO);
        // avformat_open_input frees the context when it fails, so m_format is assigned only after
        // success.
        int result = FFmpeg.avformat_open_input(&format, null, null, null);
        if (result < 0)
        {
            return "The source could not be read: " + FFmpeg.ErrorText(result);
        }
        this.m_format = format;
        if ((result = FFmpeg.avformat_find_stream_info(format, null)) < 0)
        {
            return "The source's streams could not be read: " + FFmpeg.ErrorText(result);
        }
        if (!this.m_options.IgnoreVideo)
        {
            this.m_videoStream = this.ChooseStream(FFmpeg.AVMEDIA_TYPE_VIDEO, this.m_options.VideoStreamIndex);
        }
        if (!this.m_options.IgnoreAudio)
        {
            this.m_audioStream = this.ChooseStream(FFmpeg.AVMEDIA_TYPE_AUDIO, this.m_options.AudioStreamIndex);
        }
        if (this.m_videoStream < 0 && this.m_audioStream < 0)
        {
            return "The source has no stream to decode.";
        }
        // A two-slot block of stream indices, video first when present. StreamsBegin to StreamsEnd
        // covers those chosen, and StreamsCapacity marks the end of the block.
        int* streams = (int*)NativeRuntime.New(2 * sizeof(int));
        int count = 0;
        if (this.m_videoStream >= 0)
        {
            streams[count++] = this.m_videoStream;
        }
        if (this.m_audioStream >= 0)
        {
            streams[count++] = this.m_audioStream;
        }
        settings->StreamsBegin = (int)streams;
        settings->StreamsEnd = (int)(streams + count);
        settings->StreamsCapacity = (int)(streams + 2);
        long duration = FFmpeg.Get<long>(format, FFmpeg.FMT_DURATION);
        // The container duration is in microseconds, so 90,500,000 becomes 90.5 seconds; an
        // unknown duration gives 0.
        settings->Duration = duration == FFmpeg.AV_NOPTS_VALUE ? 0 : duration / 1000000.0;
        if (this.m_videoStream >= 0)
        {
            string error = this.OpenVideo(decoder, settings);
            if (error != null)
            {
                return error;
            }
        }
        if (this.m_audioStream >= 0)
        {
            string error = this.OpenAudio(decoder, settings);
            if (error != null)
            {
                return error;
            }
        }
        this.m_packet = FFmpeg.av_packet_alloc();
        this.m_frame = FFmpeg.av_frame_alloc();
        return null;
    }

    private int ChooseStream(int mediaType, int named)
    {
        int count = FFmpeg.Get<int>(this.m_format, FFmpeg.FMT_NB_STREAMS);
        // A named stream is taken only if it exists and has the asked media type. Otherwise
        // av_find_best_stream picks one, and a negative result means there is none.
        if (named >= 0 && named < count && FFmpeg.Get<int>(this.CodecParameters(named), FFmpeg.PAR_CODEC_TYPE) == mediaType)
        {
            return named;
        }
        int best = FFmpeg.av_find_best_stream(this.m_format, mediaType, -1, -1, null, 0);
        return best < 0 ? -1 : best;
    }

    private void* CodecParameters(int stream)
    {
        return (void*)FFmpeg.Get<IntPtr>(FFmpeg.Stream(this.m_format, stream), FFmpeg.ST_CODECPAR);
    }

    private string OpenCodec(int stream, out void* context)
    {
        void* parameters = this.CodecParameters(stream);
        void* codec = FFmpeg.avcodec_find_decoder(FFmpeg.Get<int>(parameters, FFmpeg.PAR_CODEC_ID));
        context = null;
        if (codec == null)
        {
            return "No decoder for stream " + stream + ".";
        }
        context = FFmpeg.avcodec_alloc_context3(codec);
        FFmpeg.avcodec_parameters_to_context(context, parameters);
        // Tells the codec which time base the packet timestamps use, so the frames it returns
        // carry timestamps in the stream's own time base.
        FFmpeg.Set(context, FFmpeg.CTX_PKT_TIMEBASE, FFmpeg.Get<AVRational>(FFmpeg.Stream(this.m_format, stream), FFmpeg.ST_TIME_BASE));
        FFmpeg.Set(context, FFmpeg.CTX_THREAD_COUNT, this.m_options.ThreadCount);
        int result = FFmpeg.avcodec_open2(context, codec, null);
        return result < 0 ? "The decoder of stream " + stream + " could not be opened: " + FFmpeg.ErrorText(result) : null;
    }

    private static ulong StreamDuration(void* stream, AVRational timeBase, double fallbackSeconds)
    {
        long duration = FFmpeg.Get<long>(stream, FFmpeg.ST_DURATION);
        // Rescales the stream's duration from its time base to microseconds. When the stream gives
        // none, the container duration in seconds is used, e.g. 90.5 becomes 90,500,000.
        return duration == FFmpeg.AV_NOPTS_VALUE ? (ulong)(fallbackSeconds * 1000000.0) : (ulong)FFmpeg.av_rescale_q(duration, timeBase, FFmpeg.MICROSECONDS);
    }

    private string OpenVideo(CNativeDecoder* decoder, NativeDecoderSettings* settings)
    {
        string error = this.OpenCodec(this.m_videoStream, out this.m_videoCodec);
        if (error != null)
        {
            return error;
        }
        void* stream = FFmpeg.Stream(this.m_format, this.m_videoStream);
        this.m_videoTimeBase = FFmpeg.Get<AVRational>(stream, FFmpeg.ST_TIME_BASE);
        AVRational rate = FFmpeg.Get<AVRational>(stream, FFmpeg.ST_R_FRAME_RATE);
        // The rate comes from r_frame_rate, else the average frame rate, else 25/1.
        if (rate.num <= 0 || rate.den <= 0)
        {
            rate = FFmpeg.Get<AVRational>(stream, FFmpeg.ST_AVG_FRAME_RATE);
        }
        if (rate.num <= 0 || rate.den <= 0)
        {
            rate = new AVRational(25, 1);
        }
        settings->HasVideo = true;
        settings->Width = FFmpeg.Get<int>(this.m_videoCodec, FFmpeg.CTX_WIDTH);
        settings->Height = FFmpeg.Get<int>(this.m_videoCodec, FFmpeg.CTX_HEIGHT);
        // A positive width or height from the options overrides the codec's; otherwise the
        // source's is kept.
        settings->OutputWidth = this.m_options.OutputWidth > 0 ? this.m_options.OutputWidth : settings->Width;
        settings->OutputHeight = this.m_options.OutputHeight > 0 ? this.m_options.OutputHeight : settings->Height;
        settings->FrameRate = (float)rate.num / rate.den;
        settings->FrameRateNumerator = rate.num;
        settings->FrameRateDenominator = rate.den;
        // With integer division, 30000/1001 fps gives 33,366 µs per frame, and 25/1 gives 40,000.
        this.m_frameDuration = 1000000L * rate.den / rate.num;
        decoder->VideoDurationPTS = StreamDuration(stream, this.m_videoTimeBase, settings->Duration);
        // Only formats defined in AVPixelFormat pass; the name from PictureFormats is then looked
        // up in FFmpeg.
        if (!Enum.IsDefined(typeof(AVPixelFormat), this.m_options.PixelFormat))
        {
            return "Pixel format " + (int)this.m_options.PixelFormat + " is not supported.";
        }
        this.m_outputPixelFormat = FFmpeg.av_get_pix_fmt(PictureFormats.Name(this.m_options.PixelFormat));
        return null;
    }

    private string OpenAudio(CNativeDecoder* decoder, NativeDecoderSettings* settings)
    {
        string error = this.OpenCodec(this.m_audioStream, out this.m_audioCodec);
        if (error != null)
        {
            return error;
        }
        void* stream = FFmpeg.Stream(this.m_format, this.m_audioStream);
        this.m_audioTimeBase = FFmpeg.Get<AVRational>(stream, FFmpeg.ST_TIME_BASE);
        // Points into the codec context rather than holding a copy.
        AVChannelLayout* inLayout = (AVChannelLayout*)((byte*)this.m_audioCodec + FFmpeg.CTX_CH_LAYOUT);
        int inRate = FFmpeg.Get<int>(this.m_audioCodec, FFmpeg.CTX_SAMPLE_RATE);
        int channels = this.m_options.OutputChannels > 0 ? this.m_options.OutputChannels : inLayout->nb_channels;
        this.m_outRate = this.m_options.OutputSampleRate > 0 ? this.m_options.OutputSampleRate : inRate;
        fixed (AVChannelLayout* outLayout = &this.m_outLayout)
        {
            // A kept channel count copies the source layout. A changed count takes FFmpeg's
            // default layout for it, e.g. 6 source channels with 2 asked become the default stereo
            // layout.
            if (channels == inLayout->nb_channels)
            {
                FFmpeg.av_channel_layout_copy(outLayout, inLayout);
            }
            else
            {
                FFmpeg.av_channel_layout_default(outLayout, channels);
            }
            void* resampler = null;
            // The resampler turns the codec's sample format, rate and layout into interleaved
            // signed 16-bit samples at m_outRate. It is stored before the result is checked, so
            // Dispose's FreeCoding receives it even on failure.
            int result = FFmpeg.swr_alloc_set_opts2(&resampler, outLayout, (int)AVSampleFormat.AV_SAMPLE_FMT_S16, this.m_outRate, inLayout, FFmpeg.Get<int>(this.m_audioCodec, FFmpeg.CTX_SAMPLE_FMT), inRate, 0, null);
            this.m_resampler = resampler;
            if (result < 0 || (result = FFmpeg.swr_init(resampler)) < 0)
            {
                return "The audio resampler could not be set up: " + FFmpeg.ErrorText(result);
            }
        }
        void* parameters = this.CodecParameters(this.m_audioStream);
        // The frame size comes from the stream parameters, else from the codec context.
        int frameSize = FFmpeg.Get<int>(parameters, FFmpeg.PAR_FRAME_SIZE);
        settings->HasAudio = true;
        settings->AudioChannels = channels;
        settings->AudioSampleFormat = AVSampleFormat.AV_SAMPLE_FMT_S16;
        settings->AudioSampleRate = this.m_outRate;
        settings->AudioFrameSize = frameSize > 0 ? frameSize : FFmpeg.Get<int>(this.m_audioCodec, FFmpeg.CTX_FRAME_SIZE);
        settings->BitsPerSample = 16;
        decoder->AudioStreamIndex = this.m_audioStream;
        decoder->BitsPerSample = 16;
        decoder->ChannelLayout = this.m_outLayout.mask;
        decoder->AudioDurationPTS = StreamDuration(stream, this.m_audioTimeBase, settings->Duration);
        return null;
    }

    /// <summary>
    /// The next frame, or null at the end (EOF set) or on an error.
    /// </summary>
    public FrameData* Decode()
    {
        NativeDecoderSettings* settings = this.m_settings;
        while (this.m_ready.Count == 0)
        {
            if (settings->EOF)
            {
                return null;
            }
            if (this.m_draining)
            {
                // The single "|" runs both Receive calls each pass, so both codecs are drained
                // together.
                bool more = this.Receive(this.m_videoCodec, true) | this.Receive(this.m_audioCodec, false);
                if (!more && this.m_ready.Count == 0)
                {
                    // EOF is set only once neither codec gave a frame and nothing is queued.
                    settings->EOF = true;
                }
                continue;
            }
            int result = FFmpeg.av_read_frame(this.m_format, this.m_packet);
            if (result < 0)
            {
                // Any negative result, end of file or read error alike, starts draining. A null
                // packet tells each open codec to release the frames it still holds.
                this.m_draining = true;
                if (this.m_videoCodec != null)
                {
                    FFmpeg.avcodec_send_packet(this.m_videoCodec, null);
                }
                if (this.m_audioCodec != null)
                {
                    FFmpeg.avcodec_send_packet(this.m_audioCodec, null);
                }
                continue;
            }
            int index = FFmpeg.Get<int>(this.m_packet, FFmpeg.PKT_STREAM_INDEX);
            // Packets of streams not chosen get no codec; they are only unreferenced below.
            void* codec = index == this.m_videoStream ? this.m_videoCodec : index == this.m_audioStream ? this.m_audioCodec : null;
            // A packet the codec refuses is dropped.
            if (codec != null && FFmpeg.avcodec_send_packet(codec, this.m_packet) >= 0)
            {
                this.Receive(codec, codec == this.m_videoCodec);
            }
            // The same packet object is reused for every read, so it is unreferenced each time.
            FFmpeg.av_packet_unref(this.m_packet);
        }
        return (FrameData*)this.m_ready.Dequeue();
    }

    /// <summary>
    /// Takes every frame the codec has ready; true when it gave one.
    /// </summary>
    private bool Receive(void* codec, bool video)
    {
        bool any = false;
        // Loops until the codec has no more frames. "any" is true even when a conversion returned
        // null, such as a frame dropped for a seek target.
        while (codec != null && FFmpeg.avcodec_receive_frame(codec, this.m_frame) >= 0)
        {
            any = true;
            FrameData* frame = video ? this.ConvertPicture() : this.ConvertSamples();
            if (frame != null)
            {
                this.m_ready.Enqueue((IntPtr)frame);
            }
        }
        return any;
    }

    private long SourceTime(AVRational timeBase)
    {
        // Best-effort timestamps are rescaled to microseconds; a missing one counts as 0.
        long timestamp = FFmpeg.Get<long>(this.m_frame, FFmpeg.FRAME_BEST_EFFORT_TIMESTAMP);
        return timestamp == FFmpeg.AV_NOPTS_VALUE ? 0 : FFmpeg.av_rescale_q(timestamp, timeBase, FFmpeg.MICROSECONDS);
    }

    private FrameData* NewFrame()
    {
        FrameData* frame = (FrameData*)NativeRuntime.New((uint)sizeof(FrameData));
        return frame == null ? null : Module1.qx(frame);
    }

    private static void SetTimes(FrameData* frame, long pts, long nextPts)
    {
        frame->Pts = pts;
        // Microseconds to seconds: 1,500,000 gives 1.5.
        frame->Seconds = pts / 1000000.0;
        frame->NextPts = nextPts;
        frame->NextSeconds = nextPts / 1000000.0;
    }

    private FrameData* ConvertPicture()
    {
        CNativeDecoder* decoder = this.m_decoder;
        NativeDecoderSettings* settings = this.m_settings;
        long sourcePts = this.SourceTime(this.m_videoTimeBase);
        // A picture is kept once its midpoint reaches the seek target. With a target of 10,000,000
        // µs and 40,000 µs frames, a frame at 9,960,000 is dropped (9,980,000) and one at
        // 9,990,000 is kept (10,010,000).
        if (sourcePts + this.m_frameDuration / 2 < this.m_seekTarget)
        {
            return null;
        }
        int width = settings->OutputWidth;
        int height = settings->OutputHeight;
        AVPixelFormat format = this.m_options.PixelFormat;
        int sourceWidth = FFmpeg.Get<int>(this.m_frame, FFmpeg.FRAME_WIDTH);
        int sourceHeight = FFmpeg.Get<int>(this.m_frame, FFmpeg.FRAME_HEIGHT);
        // The cached context is rebuilt only when the source or output size or format changes, so
        // a Resize takes effect on the next picture.
        this.m_scaler = FFmpeg.sws_getCachedContext(this.m_scaler, sourceWidth, sourceHeight, FFmpeg.Get<int>(this.m_frame, FFmpeg.FRAME_FORMAT), width, height, this.m_outputPixelFormat, FFmpeg.SWS_BICUBIC, null, null, null);
        FrameData* frame = this.NewFrame();
        byte* pixels = null;
        // A picture is allocated only if the frame was. If either is missing, the frame is
        // released and this picture is lost.
        PictureHeader* picture = frame == null ? null : PictureFormats.Allocate(format, width, height, &pixels);
        if (picture == null)
        {
            NativeRuntime.Delete(frame);
            return null;
        }
        byte** planes = stackalloc byte*[4];
        picture->PlanePointers(planes);
        // Every source row, 0 to sourceHeight, is scaled into the output planes.
        FFmpeg.sws_scale(this.m_scaler, (byte**)((byte*)this.m_frame + FFmpeg.FRAME_DATA), (int*)((byte*)this.m_frame + FFmpeg.FRAME_LINESIZE), 0, sourceHeight, planes, picture->LineSizes);
        // 0 marks a picture and 1 audio; FreeReady uses this to choose what to release.
        frame->MediaType = 0;
        frame->Picture = (int)picture;
        frame->PixelBuffer = (int)pixels;
        frame->PixelFormat = format;
        frame->Width = width;
        frame->Height = height;
        long pts = Module1.AdjustTimestamp(decoder, true, sourcePts);
        SetTimes(frame, pts, pts + this.m_frameDuration);
        // The first time is set only while both First and Next are still zero; negative times are
        // stored as 0.
        if (decoder->NextVideoPTS == 0 && decoder->FirstVideoPTS == 0)
        {
            decoder->FirstVideoPTS = (ulong)Math.Max(pts, 0);
        }
        decoder->NextVideoPTS = (ulong)Math.Max(frame->NextPts, 0);
        settings->CurrentVideoSeconds = frame->Seconds;
        return frame;
    }

    private FrameData* ConvertSamples()
    {
        CNativeDecoder* decoder = this.m_decoder;
        NativeDecoderSettings* settings = this.m_settings;
        int samples = FFmpeg.Get<int>(this.m_frame, FFmpeg.FRAME_NB_SAMPLES);
        long sourcePts = this.SourceTime(this.m_audioTimeBase);
        int channels = settings->AudioChannels;
        // The output room covers this frame plus anything the resampler still buffers. At 2 bytes
        // per sample, 1,024 stereo samples need 4,096 bytes; at least one sample's room is asked
        // for.
        int room = FFmpeg.swr_get_out_samples(this.m_resampler, samples);
        byte* buffer = Module1.aat(Math.Max(room, 1) * channels * 2);
        if (buffer == null)
        {
            return null;
        }
        int converted = FFmpeg.swr_convert(this.m_resampler, &buffer, room, (byte**)FFmpeg.Get<IntPtr>(this.m_frame, FFmpeg.FRAME_EXTENDED_DATA), samples);
        // The length is in microseconds: 1,024 samples at 44,100 Hz give 23,219.
        long length = converted <= 0 ? 0 : 1000000L * converted / this.m_outRate;
        // Audio is dropped only if it ends at or before the seek target, so any overlap keeps it,
        // unlike the half-frame rule for pictures.
        if (converted <= 0 || sourcePts + length <= this.m_seekTarget)
        {
            Module1.aax(buffer);
            return null;
        }
        long pts = Module1.AdjustTimestamp(decoder, false, sourcePts);
        // A negative time is dropped only while the decoder's AudioRemoved is set.
        if (pts < 0 && decoder->AudioRemoved)
        {
            Module1.aax(buffer);
            return null;
        }
        FrameData* frame = this.NewFrame();
        if (frame == null)
        {
            Module1.aax(buffer);
            return null;
        }
        frame->MediaType = 1;
        frame->AudioBuffer = (int)buffer;
        // Converted samples times channels times 2 bytes, e.g. 1,024 stereo samples give 4,096.
        frame->AudioDataSize = converted * channels * 2;
        frame->AudioStreamIndex = this.m_audioStream;
        frame->SampleRate = this.m_outRate;
        frame->Channels = channels;
        frame->BitsPerSample = 16;
        frame->SampleFormat = AVSampleFormat.AV_SAMPLE_FMT_S16;
        frame->ChannelLayout = (long)this.m_outLayout.mask;
        SetTimes(frame, pts, pts + length);
        if (decoder->NextAudioPTS == 0 && decoder->FirstAudioPTS == 0)
        {
            decoder->FirstAudioPTS = (ulong)Math.Max(pts, 0);
        }
        decoder->NextAudioPTS = (ulong)Math.Max(frame->NextPts, 0);
        settings->CurrentAudioSeconds = frame->Seconds;
        return frame;
    }

    public bool Resize(int width, int height)
    {
        // Refused without a video stream or for a non-positive side. The sizes are only stored
        // here and used at the next picture.
        if (this.m_videoStream < 0 || width <= 0 || height <= 0)
        {
            return false;
        }
        this.m_settings->OutputWidth = width;
        this.m_settings->OutputHeight = height;
        return true;
    }

    private bool Seek(long target, int flags)
    {
        // Stream -1 makes the target a time in microseconds, or a byte position when
        // AVSEEK_FLAG_BYTE is given.
        int result = FFmpeg.av_seek_frame(this.m_format, -1, target, flags);
        if (result < 0)
        {
            return false;
        }
        if (this.m_videoCodec != null)
        {
            // Flushing drops frames buffered from before the seek.
            FFmpeg.avcodec_flush_buffers(this.m_videoCodec);
        }
        if (this.m_audioCodec != null)
        {
            FFmpeg.avcodec_flush_buffers(this.m_audioCodec);
        }
        // Queued frames are freed, and draining and EOF are cleared, so Decode reads packets again
        // from the new position.
        this.FreeReady();
        this.m_draining = false;
        this.m_settings->EOF = false;
        // Times go back after a seek: the correction starts over.
        Module1.abt(this.m_decoder);
        return true;
    }

    public bool SeekSeconds(double seconds)
    {
        long target = (long)(seconds * 1000000.0);
        // AVSEEK_FLAG_BACKWARD lands at or before the target. The target is kept only after a
        // successful seek, and the conversions then skip frames until it is reached.
        if (!this.Seek(target, FFmpeg.AVSEEK_FLAG_BACKWARD))
        {
            return false;
        }
        this.m_seekTarget = target;
        return true;
    }

    public bool SeekByte(long position)
    {
        // A byte position carries no time, so no frame is dropped after it.
        this.m_seekTarget = long.MinValue;
        return this.Seek(position, FFmpeg.AVSEEK_FLAG_BYTE);
    }

    /// <summary>
    /// The stream's start time in microseconds.
    /// </summary>
    public long GetStreamStartTime(int streamid)
    {
        // Returns 0 without an open format, for an index out of range, or when the stream has no
        // start time.
        if (this.m_format == null || streamid < 0 || streamid >= FFmpeg.Get<int>(this.m_format, FFmpeg.FMT_NB_STREAMS))
        {
            return 0;
        }
        void* stream = FFmpeg.Stream(this.m_format, streamid);
        long start = FFmpeg.Get<long>(stream, FFmpeg.ST_START_TIME);
        return start == FFmpeg.AV_NOPTS_VALUE ? 0 : FFmpeg.av_rescale_q(start, FFmpeg.Get<AVRational>(stream, FFmpeg.ST_TIME_BASE), FFmpeg.MICROSECONDS);
    }

    private void FreeReady()
    {
        while (this.m_ready.Count > 0)
        {
            FrameData* frame = (FrameData*)this.m_ready.Dequeue();
            if (frame->MediaType == 0)
            {
                Module1.aaz(frame->Picture, frame->PixelBuffer);
            }
            else
            {
                Module1.aax(frame->AudioBuffer);
            }
            NativeRuntime.Delete(frame);
        }
    }

    public void Dispose()
    {
        // Queued frames go first, then the codecs, scaler and resampler. The format is closed
        // before the I/O context it reads through is disposed, and the hooks are closed last.
        this.FreeReady();
        FFmpeg.FreeCoding(ref this.m_videoCodec, ref this.m_audioCodec, ref this.m_packet, ref this.m_frame, ref this.m_scaler, ref this.m_resampler);
        void* item;
        if (this.m_format != null)
        {
            item = this.m_format;
            FFmpeg.avformat_close_input(&item);
            this.m_format = null;
        }
        if (this.m_io != null)
        {
            this.m_io.Dispose();
            this.m_io = null;
        }
        fixed (AVChannelLayout* layout = &this.m_outLayout)
        {
            // Releases whatever the copy or default layout call put into m_outLayout.
            FFmpeg.av_channel_layout_uninit(layout);
        }
        if (this.m_hooksOpen)
        {
            this.m_hooks.Close();
            this.m_hooksOpen = false;
        }
    }
}
