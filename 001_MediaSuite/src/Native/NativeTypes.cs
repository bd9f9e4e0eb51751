using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// What a decoder reports, at the offsets MediaEncoder and DecoderSettings read.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 968)]
public struct NativeDecoderSettings
{
    [FieldOffset(296)] public int OutputHeight;
    [FieldOffset(300)] public int OutputWidth;
    /// <summary>Takes precedence over Duration when positive.</summary>
    [FieldOffset(368)] public double DurationOverride;
    /// <summary>A vector (begin, end, capacity) of the chosen stream indexes.</summary>
    [FieldOffset(584)] public int StreamsBegin;
    [FieldOffset(588)] public int StreamsEnd;
    [FieldOffset(592)] public int StreamsCapacity;
    [FieldOffset(884)] public bool HasAudio;
    [FieldOffset(885)] public bool HasVideo;
    [FieldOffset(887)] public bool EOF;
    [FieldOffset(888)] public int Width;
    [FieldOffset(892)] public int Height;
    [FieldOffset(904)] public double Duration;
    [FieldOffset(912)] public float FrameRate;
    [FieldOffset(916)] public int FrameRateNumerator;
    [FieldOffset(920)] public int FrameRateDenominator;
    [FieldOffset(928)] public double CurrentVideoSeconds;
    [FieldOffset(936)] public double CurrentAudioSeconds;
    [FieldOffset(944)] public int AudioChannels;
    [FieldOffset(948)] public AVSampleFormat AudioSampleFormat;
    [FieldOffset(952)] public int AudioSampleRate;
    [FieldOffset(956)] public int AudioFrameSize;
    [FieldOffset(960)] public int BitsPerSample;
}

/// <summary>
/// An encoder's native settings: the settings' GuidID, by which the encoder finds them.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 2912)]
public struct NativeEncoderSettings
{
    [FieldOffset(2900)] public std.NativeSettingsStorage GuidID;
}

/// <summary>
/// A decoder's timestamp state; its FFmpeg state lives in the managed engine that Handle names.
/// All times are microseconds.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 208)]
public unsafe struct CNativeDecoder
{
    [FieldOffset(0)] public int Handle;
    [FieldOffset(8)] public long VideoPTSOffset;
    [FieldOffset(16)] public long AudioPTSOffset;
    [FieldOffset(24)] public long SubtitlePTSOffset;
    /// <summary>Where the next frame of each kind is to start; taken up by that frame.</summary>
    [FieldOffset(32)] public ulong VideoNextPTSOffset;
    [FieldOffset(40)] public ulong AudioNextPTSOffset;
    [FieldOffset(48)] public ulong SubtitleNextPTSOffset;
    [FieldOffset(56)] public long VideoStartCapOffset;
    [FieldOffset(64)] public long AudioStartCapOffset;
    /// <summary>Added to every timestamp.</summary>
    [FieldOffset(72)] public long TSOffset;
    [FieldOffset(80)] public ulong FirstVideoPTS;
    [FieldOffset(88)] public ulong FirstAudioPTS;
    [FieldOffset(96)] public ulong NextVideoPTS;
    [FieldOffset(104)] public ulong NextAudioPTS;
    [FieldOffset(112)] public ulong VideoDurationPTS;
    [FieldOffset(120)] public ulong AudioDurationPTS;
    [FieldOffset(128)] public int AudioStreamIndex;
    [FieldOffset(132)] public int BitsPerSample;
    [FieldOffset(136)] public ulong ChannelLayout;
    /// <summary>Bit 0 video, bit 1 audio: the next frame's source time becomes the start cap.</summary>
    [FieldOffset(144)] public int StartCapPending;
    /// <summary>Bit 0 video, bit 1 audio, bit 2 subtitle: a next-PTS offset waits for its frame.</summary>
    [FieldOffset(148)] public int NextPTSPending;
    [FieldOffset(152)] public long VideoStartCapBase;
    [FieldOffset(160)] public long AudioStartCapBase;
    /// <summary>The last timestamps given; a later frame never goes before them.</summary>
    [FieldOffset(168)] public long VideoCorrectionPTS;
    [FieldOffset(176)] public long AudioCorrectionPTS;
    /// <summary>Audio from this time on is left out (RemoveDecoderAudio) or given again (AddDecoderAudio).</summary>
    [FieldOffset(184)] public long AudioSwitchPTS;
    [FieldOffset(192)] public bool AudioRemoved;

    public static void child_threads_exit(CNativeDecoder* decoder)
    {
        if (decoder != null)
        {
            NativeHandles.Release(decoder->Handle);
            decoder->Handle = 0;
        }
    }

    /// <summary>
    /// The stream's start time in microseconds.
    /// </summary>
    public static long GetStreamStartTime(CNativeDecoder* decoder, int streamid)
    {
        DecoderEngine engine = NativeHandles.Get(decoder->Handle) as DecoderEngine;
        return engine == null ? 0 : engine.GetStreamStartTime(streamid);
    }
}

/// <summary>
/// An encoder's native object: the handle of its managed FFmpeg engine, the audio time it expects
/// next and its last error text.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 1912)]
public unsafe struct CNativeEncoder
{
    public const int ERROR_TEXT_SIZE = 1024;

    [FieldOffset(0)] public int Handle;
    [FieldOffset(8)] public ulong ExpectedAudioPTS;
    [FieldOffset(16)] public fixed sbyte ErrorText[ERROR_TEXT_SIZE];

    public CNativeEncoder* Construct()
    {
        fixed (CNativeEncoder* self = &this)
        {
            *self = default(CNativeEncoder);
            return self;
        }
    }

    public void Dispose()
    {
        NativeHandles.Release(this.Handle);
        this.Handle = 0;
    }

    public void SetError(string text)
    {
        int length = System.Math.Min(text.Length, ERROR_TEXT_SIZE - 1);
        for (int i = 0; i < length; i++)
        {
            this.ErrorText[i] = (sbyte)(text[i] < 128 ? text[i] : '?');
        }
        this.ErrorText[length] = 0;
    }
}

/// <summary>
/// Managed objects that native structs name by an int handle; releasing one disposes it.
/// </summary>
public static class NativeHandles
{
    private static readonly Dictionary<int, object> m_objects = new Dictionary<int, object>();
    private static int m_next;

    public static int Add(object item)
    {
        lock (m_objects)
        {
            m_objects[++m_next] = item;
            return m_next;
        }
    }

    public static object Get(int handle)
    {
        lock (m_objects)
        {
            object item;
            return m_objects.TryGetValue(handle, out item) ? item : null;
        }
    }

    public static void Release(int handle)
    {
        object item;
        lock (m_objects)
        {
            if (!m_objects.Remove(handle, out item))
            {
                return;
            }
        }
        System.IDisposable disposable = item as System.IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }
}
