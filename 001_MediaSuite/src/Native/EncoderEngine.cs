/*
 * Encodes video pictures and audio samples from native frames into an FFmpeg output whose bytes go
 * through the hooks of the EncoderSettings registered under the encoder's GuidID. Open finds those
 * settings, builds the format context with one opened codec and stream for each enabled medium,
 * attaches a HookedIO, and stores a NativeHandles handle to the engine on the encoder. WriteHeader
 * must succeed before Encode or WriteTrailer do any work, and WriteTrailer flushes everything that
 * is still queued. Video is scaled into the codec's size and pixel format. Audio is resampled into
 * a FIFO and cut into codec-sized frames. After every frame sent, WritePackets drains the codec
 * into the muxer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MediaSuite.Encoder;

/// <summary>
/// The FFmpeg encoder behind a CNativeEncoder: streams and codecs from the EncoderSettings
/// registered under its GuidID, written through their hooks.
/// </summary>
public unsafe class EncoderEngine : IDisposable
{
    private readonly EncoderSettings m_settings;
    private HookedIO m_io;
    private void* m_format;
    private void* m_videoCodec;
    private void* m_audioCodec;
    private void* m_videoStream;
    private void* m_audioStream;
    private void* m_scaler;
    private void* m_resampler;
    private void* m_samples;
    private void* m_packet;
    private void* m_frame;
    /// <summary>
    /// Channel layout, rate and sample format of the audio the current resampler was built for; a
    /// change in any of them rebuilds it.
    /// </summary>
    private AVChannelLayout m_inLayout;
    private int m_inRate;
    private int m_inFormat = -1;
    /// <summary>
    /// MinValue as a sentinel lets the first video frame keep its own timestamp, because no
    /// rescaled pts can be lower.
    /// </summary>
    private long m_lastVideoPts = long.MinValue;
    /// <summary>
    /// Count of samples already handed to the audio codec; it is also the next audio frame's pts,
    /// since the audio time base is one sample.
    /// </summary>
    private long m_audioSamplesSent;
    /// <summary>
    /// Pts of the first audio frame in microseconds, or MinValue until one arrives;
    /// ExpectedAudioPTS is counted from it.
    /// </summary>
    private long m_firstAudioPts = long.MinValue;
    /// <summary>
    /// Set only after the settings' Open succeeded, so Dispose calls Close only when there is
    /// something to close.
    /// </summary>
    private bool m_hooksOpen;
    private bool m_headerWritten;

    private EncoderEngine(EncoderSettings settings)
    {
        this.m_settings = settings;
    }

    /// <summary>
    /// Opens the output of the EncoderSettings named by the native settings' GuidID into the
    /// encoder; false, with the error in the encoder, when it can't.
    /// </summary>
    public static bool Open(CNativeEncoder* encoder, NativeEncoderSettings* nativeSettings)
    {
        ISettings hooks;
        // The dictionary holds ISettings, so a registered entry that is not an EncoderSettings
        // ends in the same error as a missing one.
        string guid = nativeSettings->GuidID.Storage.ToString();
        EncoderSettings settings = guid != null && MediaEncoder.SettingsDictionary.TryGetValue(guid, out hooks) ? hooks as EncoderSettings : null;
        if (settings == null)
        {
            encoder->SetError("No encoder settings are registered under " + guid + ".");
            return false;
        }
        EncoderEngine engine = new EncoderEngine(settings);
        // The handle is registered before the output is opened and is released again if opening
        // fails, which leaves Handle at 0 on every false return.
        encoder->Handle = NativeHandles.Add(engine);
        string error = engine.OpenOutput();
        if (error != null)
        {
            encoder->SetError(error);
            NativeHandles.Release(encoder->Handle);
            encoder->Handle = 0;
            return false;
        }
        return true;
    }

    private string OpenOutput()
    {
        void* format = null;
        // The format is looked up by its short name alone; no file name is given, because the
        // bytes go to the hooks and not to a file.
        int result = FFmpeg.avformat_alloc_output_context2(&format, null, this.m_settings.OutputFormat, null);
        if (result < 0 || format == null)
        {
            return "The output format '" + this.m_settings.OutputFormat + "' is unknown.";
        }
        this.m_format = format;
        // The output format's default codec ids are read here so that streams without a named
        // codec use what the container prefers.
        void* outputFormat = (void*)FFmpeg.Get<IntPtr>(format, FFmpeg.FMT_OFORMAT);
        if (this.m_settings.EncodeVideo)
        {
            string error = this.AddVideo(this.FindCodec(this.m_settings.VideoCodecName, FFmpeg.Get<int>(outputFormat, FFmpeg.OFMT_VIDEO_CODEC)));
            if (error != null)
            {
                return error;
            }
        }
        if (this.m_settings.EncodeAudio)
        {
            string error = this.AddAudio(this.FindCodec(this.m_settings.AudioCodecName, FFmpeg.Get<int>(outputFormat, FFmpeg.OFMT_AUDIO_CODEC)));
            if (error != null)
            {
                return error;
            }
        }
        // Both streams may be skipped, either because they are disabled or because the format has
        // no default codec; an output with no stream is refused.
        if (this.m_videoCodec == null && this.m_audioCodec == null)
        {
            return "The output has no stream to encode.";
        }
        foreach (KeyValuePair<string, string> item in this.m_settings.MetaData)
        {
            // The dictionary pointer is addressed in place inside the format context, so
            // av_dict_set can create or grow it there.
            FFmpeg.av_dict_set((void**)((byte*)format + FFmpeg.FMT_METADATA), item.Key, item.Value, 0);
        }
        if (this.m_settings.MaxDelay != null)
        {
            FFmpeg.Set(format, FFmpeg.FMT_MAX_DELAY, Convert.ToInt32(this.m_settings.MaxDelay));
        }
        // The settings' own hooks are opened only after every codec is open, so a codec error
        // never leaves them open.
        if (!this.m_settings.Open())
        {
            return "The output could not be opened.";
        }
        this.m_hooksOpen = true;
        this.m_io = new HookedIO(this.m_settings, true);
        FFmpeg.Set(format, FFmpeg.FMT_PB, (IntPtr)this.m_io.Context);
        // With the custom IO flag set, FFmpeg leaves the pb context to its owner, and m_io is
        // disposed separately in Dispose.
        FFmpeg.Set(format, FFmpeg.FMT_FLAGS, FFmpeg.Get<int>(format, FFmpeg.FMT_FLAGS) | FFmpeg.AVFMT_FLAG_CUSTOM_IO);
        // One packet and one frame are allocated here and reused for every encode; each use
        // unreferences them afterwards.
        this.m_packet = FFmpeg.av_packet_alloc();
        this.m_frame = FFmpeg.av_frame_alloc();
        return null;
    }

    /// <summary>
    /// The named codec, or the format's own when none is named; a code the lookup can't find.
    /// </summary>
    private void* FindCodec(string name, int formatDefault)
    {
        if (name != null)
        {
            return FFmpeg.avcodec_find_encoder_by_name(name);
        }
        return formatDefault == 0 ? (void*)-1 : FFmpeg.avcodec_find_encoder(formatDefault);
    }

    private void* NewCodecContext(void* codec)
    {
        void* context = FFmpeg.avcodec_alloc_context3(codec);
        void* outputFormat = (void*)FFmpeg.Get<IntPtr>(this.m_format, FFmpeg.FMT_OFORMAT);
        // Formats that need global headers get the codec flag, so that codec extradata ends up in
        // the stream parameters and not in each keyframe.
        if ((FFmpeg.Get<int>(outputFormat, FFmpeg.OFMT_FLAGS) & FFmpeg.AVFMT_GLOBALHEADER) != 0)
        {
            FFmpeg.Set(context, FFmpeg.CTX_FLAGS, FFmpeg.Get<int>(context, FFmpeg.CTX_FLAGS) | FFmpeg.AV_CODEC_FLAG_GLOBAL_HEADER);
        }
        // A negative thread setting is clamped to 0, which lets FFmpeg pick the thread count.
        FFmpeg.Set(context, FFmpeg.CTX_THREAD_COUNT, Math.Max(this.m_settings.EncoderThreads, 0));
        return context;
    }

    /// <summary>
    /// Opens the codec with the given options and then creates the output stream from the opened
    /// context. Doing it in this order puts values that exist only after opening, such as
    /// extradata, into the stream's codec parameters. The stream is null whenever an error text is
    /// returned.
    /// </summary>
    private string OpenCodec(void* context, void* codec, Dictionary<string, string> parameters, out void* stream)
    {
        void* options = null;
        if (parameters != null)
        {
            foreach (KeyValuePair<string, string> item in parameters)
            {
                FFmpeg.av_dict_set(&options, item.Key, item.Value, 0);
            }
        }
        int result = FFmpeg.avcodec_open2(context, codec, &options);
        // avcodec_open2 removes the options it used and leaves the rest in the dictionary;
        // whatever is left is freed here and not reported.
        FFmpeg.av_dict_free(&options);
        stream = null;
        if (result < 0)
        {
            return "The codec could not be opened: " + FFmpeg.ErrorText(result);
        }
        stream = FFmpeg.avformat_new_stream(this.m_format, null);
        FFmpeg.avcodec_parameters_from_context((void*)FFmpeg.Get<IntPtr>(stream, FFmpeg.ST_CODECPAR), context);
        // This is only the time base requested for the stream; the muxer may change it when the
        // header is written, so WritePackets rescales to whatever the stream holds by then.
        FFmpeg.Set(stream, FFmpeg.ST_TIME_BASE, FFmpeg.Get<AVRational>(context, FFmpeg.CTX_TIME_BASE));
        return null;
    }

    private string AddVideo(void* codec)
    {
        if (codec == (void*)-1)
        {
            return null;
        }
        if (codec == null)
        {
            return "The video codec '" + this.m_settings.VideoCodecName + "' was not found.";
        }
        if (this.m_settings.VideoSize == null || this.m_settings.VideoSize.Width <= 0 || this.m_settings.VideoSize.Height <= 0)
        {
            return "The video size is not set.";
        }
        void* context = this.m_videoCodec = this.NewCodecContext(codec);
        EncoderSettings settings = this.m_settings;
        FFmpeg.Set(context, FFmpeg.CTX_WIDTH, settings.VideoSize.Width);
        FFmpeg.Set(context, FFmpeg.CTX_HEIGHT, settings.VideoSize.Height);
        // The time base is Numerator/Denominator and the frame rate is set to its inverse;
        // Numerator 1 with Denominator 25 gives a time base of 1/25 s and a frame rate of 25/1, so
        // each pts step is one frame.
        FFmpeg.Set(context, FFmpeg.CTX_TIME_BASE, new AVRational(settings.VideoFrameRateNumerator, settings.VideoFrameRateDenominator));
        FFmpeg.Set(context, FFmpeg.CTX_FRAMERATE, new AVRational(settings.VideoFrameRateDenominator, settings.VideoFrameRateNumerator));
        FFmpeg.Set(context, FFmpeg.CTX_GOP_SIZE, settings.VideoGopSize);
        int pixelFormat = FFmpeg.av_get_pix_fmt(PictureFormats.Name((AVPixelFormat)settings.VideoPixelFormat));
        int* supported = (int*)FFmpeg.Get<IntPtr>(codec, FFmpeg.CODEC_PIX_FMTS);
        // If the requested format is not in the codec's list, the codec's first format is used. An
        // unknown name gives -1, and since Contains never matches the -1 terminator, this also
        // falls back to the first format.
        if (supported != null && !Contains(supported, pixelFormat))
        {
            pixelFormat = supported[0];
        }
        FFmpeg.Set(context, FFmpeg.CTX_PIX_FMT, pixelFormat);
        if (settings.VideoBitRate > 0)
        {
            FFmpeg.Set(context, FFmpeg.CTX_BIT_RATE, (long)settings.VideoBitRate);
        }
        if (settings.VideoBitRateMax > 0)
        {
            FFmpeg.Set(context, FFmpeg.CTX_RC_MAX_RATE, (long)settings.VideoBitRateMax);
        }
        if (!string.IsNullOrEmpty(settings.VideoFourceCC) && settings.VideoFourceCC.Length == 4)
        {
            byte[] tag = Encoding.ASCII.GetBytes(settings.VideoFourceCC);
            // The four characters are packed little-endian, with the first character in the lowest
            // byte; "abcd" gives 0x64636261.
            FFmpeg.Set(context, FFmpeg.CTX_CODEC_TAG, tag[0] | (tag[1] << 8) | (tag[2] << 16) | (tag[3] << 24));
        }
        return this.OpenCodec(context, codec, settings.VideoParamaters, out this.m_videoStream);
    }

    /// <summary>
    /// Walks a list that ends with -1, as FFmpeg's format lists do; the terminator itself is never
    /// compared, so -1 is never reported as contained.
    /// </summary>
    private static bool Contains(int* list, int value)
    {
        for (; *list != -1; list++)
        {
            if (*list == value)
            {
                return true;
            }
        }
        return false;
    }

    private string AddAudio(void* codec)
    {
        if (codec == (void*)-1)
        {
            return null;
        }
        if (codec == null)
        {
            return "The audio codec '" + this.m_settings.AudioCodecName + "' was not found.";
        }
        void* context = this.m_audioCodec = this.NewCodecContext(codec);
        // Defaults are 44100 Hz and 2 channels. The time base of 1/rate makes audio pts a plain
        // sample count, which SendSamples relies on.
        int rate = this.m_settings.AudioSampleRate > 0 ? this.m_settings.AudioSampleRate : 44100;
        FFmpeg.Set(context, FFmpeg.CTX_SAMPLE_RATE, rate);
        FFmpeg.Set(context, FFmpeg.CTX_TIME_BASE, new AVRational(1, rate));
        FFmpeg.av_channel_layout_default((AVChannelLayout*)((byte*)context + FFmpeg.CTX_CH_LAYOUT), this.m_settings.AudioChannels > 0 ? this.m_settings.AudioChannels : 2);
        int* formats = (int*)FFmpeg.Get<IntPtr>(codec, FFmpeg.CODEC_SAMPLE_FMTS);
        // The codec's first listed sample format is taken without regard to the input; the
        // resampler converts to it later.
        FFmpeg.Set(context, FFmpeg.CTX_SAMPLE_FMT, formats != null ? formats[0] : (int)AVSampleFormat.AV_SAMPLE_FMT_S16);
        if (this.m_settings.AudioBitRate > 0)
        {
            FFmpeg.Set(context, FFmpeg.CTX_BIT_RATE, (long)this.m_settings.AudioBitRate);
        }
        return this.OpenCodec(context, codec, this.m_settings.AudioParamaters, out this.m_audioStream);
    }

    /// <summary>
    /// Returns false so that callers can return its result directly; FFmpeg's error text is
    /// appended only for negative codes, so 0 adds a plain message.
    /// </summary>
    private bool Fail(CNativeEncoder* encoder, string text, int result)
    {
        encoder->SetError(text + (result < 0 ? ": " + FFmpeg.ErrorText(result) : ""));
        return false;
    }

    public bool WriteHeader(CNativeEncoder* encoder)
    {
        int result = FFmpeg.avformat_write_header(this.m_format, null);
        if (result < 0)
        {
            // The header is written through the custom IO, so this is the first point at which
            // bytes reach the settings' hooks.
            return this.Fail(encoder, "The header could not be written", result);
        }
        this.m_headerWritten = true;
        return true;
    }

    /// <summary>
    /// Encodes a video or audio frame; audio is gathered to the codec's frame size.
    /// </summary>
    public bool Encode(CNativeEncoder* encoder, FrameData* frame)
    {
        if (!this.m_headerWritten)
        {
            return this.Fail(encoder, "The header has not been written", 0);
        }
        // MediaType 0 is video and 1 is audio; any other type is ignored. A frame whose stream was
        // not opened is dropped, and true is returned.
        if (frame->MediaType == 0)
        {
            return this.m_videoCodec == null || this.EncodePicture(encoder, frame);
        }
        if (frame->MediaType == 1)
        {
            return this.m_audioCodec == null || this.EncodeSamples(encoder, frame);
        }
        return true;
    }

    private bool EncodePicture(CNativeEncoder* encoder, FrameData* frame)
    {
        void* context = this.m_videoCodec;
        PictureHeader* picture = (PictureHeader*)frame->Picture;
        if (picture == null)
        {
            return this.Fail(encoder, "The video frame has no picture", 0);
        }
        int width = FFmpeg.Get<int>(context, FFmpeg.CTX_WIDTH);
        int height = FFmpeg.Get<int>(context, FFmpeg.CTX_HEIGHT);
        int format = FFmpeg.Get<int>(context, FFmpeg.CTX_PIX_FMT);
        void* output = this.m_frame;
        FFmpeg.Set(output, FFmpeg.FRAME_WIDTH, width);
        FFmpeg.Set(output, FFmpeg.FRAME_HEIGHT, height);
        FFmpeg.Set(output, FFmpeg.FRAME_FORMAT, format);
        // A fresh buffer is taken for each picture, because the codec may keep a reference to the
        // previous one after av_frame_unref.
        int result = FFmpeg.av_frame_get_buffer(output, 0);
        if (result < 0)
        {
            return this.Fail(encoder, "No picture buffer", result);
        }
        // The scaler is rebuilt only when the source size or format or the target changes;
        // otherwise the cached context is returned as it is.
        this.m_scaler = FFmpeg.sws_getCachedContext(this.m_scaler, frame->Width, frame->Height, FFmpeg.av_get_pix_fmt(PictureFormats.Name(frame->PixelFormat)), width, height, format, FFmpeg.SWS_BICUBIC, null, null, null);
        byte** planes = stackalloc byte*[4];
        picture->PlanePointers(planes);
        FFmpeg.sws_scale(this.m_scaler, planes, picture->LineSizes, 0, frame->Height, (byte**)((byte*)output + FFmpeg.FRAME_DATA), (int*)((byte*)output + FFmpeg.FRAME_LINESIZE));
        // Frame pts are in microseconds. If rounding or jitter makes a pts equal to or below the
        // last one, it is bumped by one. With a 1/25 time base, 40000 µs gives 1 and 50000 µs also
        // rounds to 1, so that frame is sent as 2.
        long pts = FFmpeg.av_rescale_q(frame->Pts, FFmpeg.MICROSECONDS, FFmpeg.Get<AVRational>(context, FFmpeg.CTX_TIME_BASE));
        if (pts <= this.m_lastVideoPts)
        {
            pts = this.m_lastVideoPts + 1;
        }
        this.m_lastVideoPts = pts;
        FFmpeg.Set(output, FFmpeg.FRAME_PTS, pts);
        result = FFmpeg.avcodec_send_frame(context, output);
        // avcodec_send_frame has taken its own reference by now, so the reusable frame is cleared
        // for the next picture.
        FFmpeg.av_frame_unref(output);
        return result < 0 ? this.Fail(encoder, "The picture could not be encoded", result) : this.WritePackets(encoder, context, this.m_videoStream);
    }

    private bool EncodeSamples(CNativeEncoder* encoder, FrameData* frame)
    {
        void* context = this.m_audioCodec;
        AVChannelLayout* outLayout = (AVChannelLayout*)((byte*)context + FFmpeg.CTX_CH_LAYOUT);
        int outFormat = FFmpeg.Get<int>(context, FFmpeg.CTX_SAMPLE_FMT);
        int outRate = FFmpeg.Get<int>(context, FFmpeg.CTX_SAMPLE_RATE);
        // Input audio is taken as 32-bit for S32 and as 16-bit for every other format.
        int bytesPerSample = frame->SampleFormat == AVSampleFormat.AV_SAMPLE_FMT_S32 ? 4 : 2;
        // The resampler is rebuilt whenever the input rate, channel count or format differs from
        // the last one, and also on the first call.
        if (this.m_resampler == null || this.m_inRate != frame->SampleRate || this.m_inLayout.nb_channels != frame->Channels || this.m_inFormat != (int)frame->SampleFormat)
        {
            void* resampler = this.m_resampler;
            FFmpeg.swr_free(&resampler);
            fixed (AVChannelLayout* inLayout = &this.m_inLayout)
            {
                FFmpeg.av_channel_layout_uninit(inLayout);
                // Only the channel count of the input is known, so its layout is FFmpeg's default
                // layout for that count.
                FFmpeg.av_channel_layout_default(inLayout, frame->Channels);
                FFmpeg.swr_alloc_set_opts2(&resampler, outLayout, outFormat, outRate, inLayout, (int)frame->SampleFormat, frame->SampleRate, 0, null);
            }
            this.m_resampler = resampler;
            this.m_inRate = frame->SampleRate;
            this.m_inFormat = (int)frame->SampleFormat;
            int result = FFmpeg.swr_init(resampler);
            if (result < 0)
            {
                return this.Fail(encoder, "The audio could not be converted", result);
            }
            if (this.m_samples == null)
            {
                // The FIFO is created once, in the codec's format and channel count, which do not
                // change; 4096 is only its starting size, since writes grow it.
                this.m_samples = FFmpeg.av_audio_fifo_alloc(outFormat, outLayout->nb_channels, 4096);
            }
        }
        // Only the first audio pts is kept. Later frames are timed by counting samples, so gaps or
        // jitter in their pts do not move the audio.
        if (this.m_firstAudioPts == long.MinValue)
        {
            this.m_firstAudioPts = frame->Pts;
        }
        // The number of samples per channel comes from the byte size; 4096 bytes of S16 stereo
        // gives 4096 / (2 × 2) = 1024.
        int inSamples = frame->AudioDataSize / (bytesPerSample * frame->Channels);
        // Upper bound of output samples, including those the resampler still holds from earlier
        // calls; it is at least 1 so that the temporary buffer can be allocated.
        int room = FFmpeg.swr_get_out_samples(this.m_resampler, inSamples);
        void* converted = FFmpeg.av_frame_alloc();
        FFmpeg.Set(converted, FFmpeg.FRAME_NB_SAMPLES, Math.Max(room, 1));
        FFmpeg.Set(converted, FFmpeg.FRAME_FORMAT, outFormat);
        FFmpeg.av_channel_layout_copy((AVChannelLayout*)((byte*)converted + FFmpeg.FRAME_CH_LAYOUT), outLayout);
        FFmpeg.av_frame_get_buffer(converted, 0);
        byte* input = (byte*)frame->AudioBuffer;
        int count = FFmpeg.swr_convert(this.m_resampler, (byte**)FFmpeg.Get<IntPtr>(converted, FFmpeg.FRAME_EXTENDED_DATA), room, &input, inSamples);
        if (count > 0)
        {
            // Only converted samples go into the FIFO. Any resampler delay stays inside swr until
            // later calls produce it.
            FFmpeg.av_audio_fifo_write(this.m_samples, (void**)FFmpeg.Get<IntPtr>(converted, FFmpeg.FRAME_EXTENDED_DATA), count);
        }
        FFmpeg.av_frame_free(&converted);
        bool written = this.SendSamples(encoder, false);
        // Microsecond time just after the last sample accepted. First pts 0, 44100 sent and 0
        // queued at 44100 Hz gives 1000000.
        encoder->ExpectedAudioPTS = (ulong)(this.m_firstAudioPts + (this.m_audioSamplesSent + FFmpeg.av_audio_fifo_size(this.m_samples)) * 1000000L / outRate);
        return written;
    }

    /// <summary>
    /// Encodes the gathered samples a codec frame at a time; at the end also the rest.
    /// </summary>
    private bool SendSamples(CNativeEncoder* encoder, bool final)
    {
        void* context = this.m_audioCodec;
        if (this.m_samples == null)
        {
            return true;
        }
        // A frame size of 0 means the codec accepts any size, so chunks of 1024 samples are used.
        int frameSize = FFmpeg.Get<int>(context, FFmpeg.CTX_FRAME_SIZE);
        if (frameSize <= 0)
        {
            frameSize = 1024;
        }
        // Full frames are sent while enough samples are queued; on the final pass the shorter rest
        // is sent too. With 1024 per frame and 2500 queued, two frames go out and 452 are left for
        // later or for the final pass.
        while (FFmpeg.av_audio_fifo_size(this.m_samples) >= frameSize || (final && FFmpeg.av_audio_fifo_size(this.m_samples) > 0))
        {
            int count = Math.Min(frameSize, FFmpeg.av_audio_fifo_size(this.m_samples));
            void* output = this.m_frame;
            FFmpeg.Set(output, FFmpeg.FRAME_NB_SAMPLES, count);
            FFmpeg.Set(output, FFmpeg.FRAME_FORMAT, FFmpeg.Get<int>(context, FFmpeg.CTX_SAMPLE_FMT));
            FFmpeg.Set(output, FFmpeg.FRAME_SAMPLE_RATE, FFmpeg.Get<int>(context, FFmpeg.CTX_SAMPLE_RATE));
            FFmpeg.av_channel_layout_copy((AVChannelLayout*)((byte*)output + FFmpeg.FRAME_CH_LAYOUT), (AVChannelLayout*)((byte*)context + FFmpeg.CTX_CH_LAYOUT));
            int result = FFmpeg.av_frame_get_buffer(output, 0);
            if (result < 0)
            {
                return this.Fail(encoder, "No sample buffer", result);
            }
            FFmpeg.av_audio_fifo_read(this.m_samples, (void**)FFmpeg.Get<IntPtr>(output, FFmpeg.FRAME_EXTENDED_DATA), count);
            // The pts is the count of samples sent so far, which matches the 1/rate codec time
            // base set in AddAudio.
            FFmpeg.Set(output, FFmpeg.FRAME_PTS, this.m_audioSamplesSent);
            this.m_audioSamplesSent += count;
            result = FFmpeg.avcodec_send_frame(context, output);
            FFmpeg.av_frame_unref(output);
            if (result < 0)
            {
                return this.Fail(encoder, "The audio could not be encoded", result);
            }
            if (!this.WritePackets(encoder, context, this.m_audioStream))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Drains every packet the codec has ready. EAGAIN, meaning it needs more input, and EOF,
    /// meaning it is fully flushed, both count as success.
    /// </summary>
    private bool WritePackets(CNativeEncoder* encoder, void* context, void* stream)
    {
        while (true)
        {
            int result = FFmpeg.avcodec_receive_packet(context, this.m_packet);
            if (result == FFmpeg.AVERROR_EAGAIN || result == FFmpeg.AVERROR_EOF)
            {
                return true;
            }
            if (result < 0)
            {
                return this.Fail(encoder, "The encoder failed", result);
            }
            // A video codec's time base is one frame; a packet without a duration lasts one frame.
            if (context == this.m_videoCodec && FFmpeg.Get<long>(this.m_packet, FFmpeg.PKT_DURATION) == 0)
            {
                FFmpeg.Set(this.m_packet, FFmpeg.PKT_DURATION, 1L);
            }
            // Packets come out in codec time base and are converted to the stream's time base,
            // which the muxer may have changed while writing the header.
            FFmpeg.av_packet_rescale_ts(this.m_packet, FFmpeg.Get<AVRational>(context, FFmpeg.CTX_TIME_BASE), FFmpeg.Get<AVRational>(stream, FFmpeg.ST_TIME_BASE));
            FFmpeg.Set(this.m_packet, FFmpeg.PKT_STREAM_INDEX, FFmpeg.Get<int>(stream, 0));
            // The interleaving write takes the packet's data and leaves the packet empty, so
            // m_packet can be reused on the next loop.
            result = FFmpeg.av_interleaved_write_frame(this.m_format, this.m_packet);
            if (result < 0)
            {
                return this.Fail(encoder, "The output could not be written", result);
            }
        }
    }

    public bool WriteTrailer(CNativeEncoder* encoder)
    {
        if (!this.m_headerWritten)
        {
            return this.Fail(encoder, "The header has not been written", 0);
        }
        // The partial last audio frame must go into the codec before the codec is flushed, or
        // those samples would be lost.
        if (this.m_audioCodec != null && !this.SendSamples(encoder, true))
        {
            return false;
        }
        if (this.m_videoCodec != null)
        {
            // A null frame puts the codec into draining mode, so WritePackets runs until EOF and
            // returns the delayed packets.
            FFmpeg.avcodec_send_frame(this.m_videoCodec, null);
            if (!this.WritePackets(encoder, this.m_videoCodec, this.m_videoStream))
            {
                return false;
            }
        }
        if (this.m_audioCodec != null)
        {
            FFmpeg.avcodec_send_frame(this.m_audioCodec, null);
            if (!this.WritePackets(encoder, this.m_audioCodec, this.m_audioStream))
            {
                return false;
            }
        }
        int result = FFmpeg.av_write_trailer(this.m_format);
        // The flag is cleared even if writing the trailer fails, so later Encode and WriteTrailer
        // calls report an error and write nothing.
        this.m_headerWritten = false;
        if (result < 0)
        {
            return this.Fail(encoder, "The trailer could not be written", result);
        }
        // Pushes what the IO context still buffers through the hooks before the caller treats the
        // output as complete.
        FFmpeg.avio_flush(this.m_io.Context);
        return true;
    }

    public void Dispose()
    {
        FFmpeg.FreeCoding(ref this.m_videoCodec, ref this.m_audioCodec, ref this.m_packet, ref this.m_frame, ref this.m_scaler, ref this.m_resampler);
        // The IO wrapper goes before the format context; the custom IO flag keeps
        // avformat_free_context from touching pb.
        if (this.m_io != null)
        {
            this.m_io.Dispose();
            this.m_io = null;
        }
        if (this.m_format != null)
        {
            FFmpeg.avformat_free_context(this.m_format);
            this.m_format = null;
        }
        if (this.m_samples != null)
        {
            FFmpeg.av_audio_fifo_free(this.m_samples);
            this.m_samples = null;
        }
        fixed (AVChannelLayout* layout = &this.m_inLayout)
        {
            FFmpeg.av_channel_layout_uninit(layout);
        }
        // The settings' hooks are closed last, after everything that could still write through
        // them has been released.
        if (this.m_hooksOpen)
        {
            this.m_settings.Close();
            this.m_hooksOpen = false;
        }
    }
}
