/// <summary>
/// The decoder's functions: its timestamp state lives in CNativeDecoder, its FFmpeg work in the
/// DecoderEngine its handle names.
/// </summary>
public static unsafe partial class Module1
{
    private static DecoderEngine Engine(CNativeDecoder* decoder)
    {
        return decoder == null ? null : NativeHandles.Get(decoder->Handle) as DecoderEngine;
    }

    /// <summary>
    /// AddDecoderStartCap: the next video and audio frames' source times become the streams'
    /// start, so the times given count from the start-cap offsets, and the correction starts over.
    /// </summary>
    public static void abs(CNativeDecoder* decoder)
    {
        decoder->StartCapPending = 3;
        abt(decoder);
    }

    /// <summary>
    /// Resizes the output pictures.
    /// </summary>
    public static bool abq(CNativeDecoder* decoder, int width, int height)
    {
        DecoderEngine engine = Engine(decoder);
        return engine != null && engine.Resize(width, height);
    }

    /// <summary>
    /// Seeks to a byte position.
    /// </summary>
    public static bool abr(CNativeDecoder* decoder, long seekByte)
    {
        DecoderEngine engine = Engine(decoder);
        return engine != null && engine.SeekByte(seekByte);
    }

    /// <summary>
    /// Seeks to a time in seconds.
    /// </summary>
    public static bool abr(CNativeDecoder* decoder, double seconds)
    {
        DecoderEngine engine = Engine(decoder);
        return engine != null && engine.SeekSeconds(seconds);
    }

    public static ulong abp(CNativeDecoder* decoder)
    {
        return decoder->VideoDurationPTS;
    }

    public static ulong abo(CNativeDecoder* decoder)
    {
        return decoder->AudioDurationPTS;
    }

    public static ulong abn(CNativeDecoder* decoder)
    {
        return decoder->NextVideoPTS;
    }

    public static double abm(CNativeDecoder* decoder)
    {
        return decoder->NextVideoPTS / 1000000.0;
    }

    public static ulong abl(CNativeDecoder* decoder)
    {
        return decoder->NextAudioPTS;
    }

    public static double abk(CNativeDecoder* decoder)
    {
        return decoder->NextAudioPTS / 1000000.0;
    }

    public static ulong abj(CNativeDecoder* decoder)
    {
        return decoder->FirstVideoPTS;
    }

    public static ulong abi(CNativeDecoder* decoder)
    {
        return decoder->FirstAudioPTS;
    }

    /// <summary>
    /// SetDecoderTSOffset: an offset added to every timestamp.
    /// </summary>
    public static void abh(CNativeDecoder* decoder, long pts)
    {
        decoder->TSOffset = pts;
    }

    /// <summary>
    /// AddDecoderAudio: audio from pts on is given again; false when there is no audio.
    /// </summary>
    public static bool aav(CNativeDecoder* decoder, long pts)
    {
        return SwitchAudio(decoder, pts, false);
    }

    /// <summary>
    /// RemoveDecoderAudio: audio from pts on is left out; false when there is no audio.
    /// </summary>
    public static bool aau(CNativeDecoder* decoder, long pts)
    {
        return SwitchAudio(decoder, pts, true);
    }

    private static bool SwitchAudio(CNativeDecoder* decoder, long pts, bool removed)
    {
        DecoderEngine engine = Engine(decoder);
        if (engine == null || !engine.HasAudio)
        {
            return false;
        }
        decoder->AudioRemoved = removed;
        decoder->AudioSwitchPTS = pts;
        return true;
    }

    public static long zd(CNativeDecoder* decoder)
    {
        return decoder->VideoPTSOffset;
    }

    public static long zf(CNativeDecoder* decoder)
    {
        return decoder->AudioPTSOffset;
    }

    public static long zh(CNativeDecoder* decoder)
    {
        return decoder->SubtitlePTSOffset;
    }

    public static void zc(CNativeDecoder* decoder, long offset)
    {
        decoder->VideoPTSOffset = offset;
    }

    public static void ze(CNativeDecoder* decoder, long offset)
    {
        decoder->AudioPTSOffset = offset;
    }

    public static void zg(CNativeDecoder* decoder, long offset)
    {
        decoder->SubtitlePTSOffset = offset;
    }

    /// <summary>
    /// The next video frame starts at pts; the video PTS offset follows from it.
    /// </summary>
    public static void zk(CNativeDecoder* decoder, ulong pts)
    {
        decoder->VideoNextPTSOffset = pts;
        decoder->NextPTSPending |= 1;
    }

    public static void zl(CNativeDecoder* decoder, ulong pts)
    {
        decoder->AudioNextPTSOffset = pts;
        decoder->NextPTSPending |= 2;
    }

    public static void zm(CNativeDecoder* decoder, ulong pts)
    {
        decoder->SubtitleNextPTSOffset = pts;
        decoder->NextPTSPending |= 4;
    }

    /// <summary>
    /// Forgets the last times given, so the correction starts over.
    /// </summary>
    public static void abt(CNativeDecoder* decoder)
    {
        decoder->VideoCorrectionPTS = long.MinValue;
        decoder->AudioCorrectionPTS = long.MinValue;
    }

    public static void zi(CNativeDecoder* decoder, long offset)
    {
        decoder->VideoStartCapOffset = offset;
    }

    public static void zj(CNativeDecoder* decoder, long offset)
    {
        decoder->AudioStartCapOffset = offset;
    }

    public static int za(CNativeDecoder* decoder)
    {
        return decoder->AudioStreamIndex;
    }

    public static int zb(CNativeDecoder* decoder)
    {
        return decoder->BitsPerSample;
    }

    public static ulong yx(CNativeDecoder* decoder)
    {
        return decoder->ChannelLayout;
    }

    /// <summary>
    /// The time a frame of the source is given at: its start cap, then its offsets, never before
    /// the last time given. Returns -1 for audio that is left out.
    /// </summary>
    public static long AdjustTimestamp(CNativeDecoder* decoder, bool video, long sourcePts)
    {
        int bit = video ? 1 : 2;
        long* capBase = video ? &decoder->VideoStartCapBase : &decoder->AudioStartCapBase;
        if ((decoder->StartCapPending & bit) != 0)
        {
            *capBase = sourcePts;
            decoder->StartCapPending &= ~bit;
        }
        long pts = sourcePts - *capBase + (video ? decoder->VideoStartCapOffset : decoder->AudioStartCapOffset);
        long* offset = video ? &decoder->VideoPTSOffset : &decoder->AudioPTSOffset;
        if ((decoder->NextPTSPending & bit) != 0)
        {
            *offset = (long)(video ? decoder->VideoNextPTSOffset : decoder->AudioNextPTSOffset) - pts - decoder->TSOffset;
            decoder->NextPTSPending &= ~bit;
        }
        pts += *offset + decoder->TSOffset;
        long* last = video ? &decoder->VideoCorrectionPTS : &decoder->AudioCorrectionPTS;
        if (pts < *last)
        {
            pts = *last;
        }
        *last = pts;
        if (!video && decoder->AudioRemoved && pts >= decoder->AudioSwitchPTS)
        {
            return -1;
        }
        return pts;
    }
}
