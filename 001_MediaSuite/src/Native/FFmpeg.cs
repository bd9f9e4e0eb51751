/*
 * Binds the FFmpeg libraries through P/Invoke, lets callers read and write fields of opaque FFmpeg
 * structs by byte offset, and wraps an AVIOContext around managed read, write and seek hooks. The
 * static constructor registers the library resolver before any native call runs, because it runs
 * on the first touch of any FFmpeg member. Get, Set and Stream use the offset constants to reach
 * fields such as a format context's stream array or an IO context's buffer. HookedIO hands FFmpeg
 * a GCHandle as its opaque pointer, and its static callbacks turn that pointer back into the
 * instance whose ISettings hooks do the reading, writing or seeking.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Two ints in sequence, so it is passed by value to av_rescale_q and av_packet_rescale_ts.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AVRational
{
    public int num;
    public int den;

    public AVRational(int num, int den)
    {
        this.num = num;
        this.den = den;
    }
}

/// <summary>
/// FFmpeg 5.1's AVChannelLayout (order, channel count, mask, opaque).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AVChannelLayout
{
    public int order;
    public int nb_channels;
    public ulong mask;
    public IntPtr opaque;
}

/// <summary>
/// FFmpeg 5.1's shared libraries by P/Invoke; one resolver maps the names for Linux and Windows.
/// The offsets are those of FFmpeg 5.1's headers (64-bit).
/// </summary>
public static unsafe class FFmpeg
{
    /// <summary>
    /// Resolve matches on these exact strings; a DllImport naming any other library gets
    /// IntPtr.Zero back and falls to the runtime's default probing.
    /// </summary>
    private const string AVUTIL = "avutil";
    private const string AVCODEC = "avcodec";
    private const string AVFORMAT = "avformat";
    private const string SWSCALE = "swscale";
    private const string SWRESAMPLE = "swresample";

    public const int AVMEDIA_TYPE_VIDEO = 0;
    public const int AVMEDIA_TYPE_AUDIO = 1;
    /// <summary>
    /// FFmpeg's value for an unknown timestamp; compare against it before rescaling a start time or
    /// pts.
    /// </summary>
    public const long AV_NOPTS_VALUE = long.MinValue;
    /// <summary>
    /// ReadPacket returns this when the Read hook reports 0 bytes, which FFmpeg takes as end of
    /// stream.
    /// </summary>
    public const int AVERROR_EOF = -541478725;
    public const int AVERROR_EAGAIN = -11;
    /// <summary>
    /// A whence flag asking the seek callback for the stream's total size rather than a new
    /// position; SeekHook passes it on to the Seek hook unchanged.
    /// </summary>
    public const int AVSEEK_SIZE = 0x10000;
    public const int AVSEEK_FLAG_BACKWARD = 1;
    public const int AVSEEK_FLAG_BYTE = 2;
    public const int AVFMT_GLOBALHEADER = 0x40;
    public const int AVFMT_FLAG_CUSTOM_IO = 0x80;
    public const int AV_CODEC_FLAG_GLOBAL_HEADER = 1 << 22;
    public const int AV_CODEC_CAP_VARIABLE_FRAME_SIZE = 1 << 16;
    public const int SWS_BICUBIC = 4;
    /// <summary>
    /// Time base for converting stream times to microseconds: av_rescale_q(90000, 1/90000,
    /// MICROSECONDS) gives 1,000,000.
    /// </summary>
    public static readonly AVRational MICROSECONDS = new AVRational(1, 1000000);

    // AVFormatContext
    public const int FMT_OFORMAT = 16, FMT_PB = 32, FMT_NB_STREAMS = 44, FMT_STREAMS = 48, FMT_START_TIME = 64, FMT_DURATION = 72, FMT_MAX_DELAY = 92, FMT_FLAGS = 96, FMT_METADATA = 176;
    // AVStream
    public const int ST_TIME_BASE = 16, ST_START_TIME = 24, ST_DURATION = 32, ST_AVG_FRAME_RATE = 72, ST_R_FRAME_RATE = 200, ST_CODECPAR = 208;
    // AVCodecParameters
    public const int PAR_CODEC_TYPE = 0, PAR_CODEC_ID = 4, PAR_FORMAT = 28, PAR_BITS_PER_RAW_SAMPLE = 44, PAR_WIDTH = 56, PAR_HEIGHT = 60, PAR_SAMPLE_RATE = 116, PAR_FRAME_SIZE = 124, PAR_CH_LAYOUT = 144;
    // AVCodecContext
    public const int CTX_CODEC_TAG = 28, CTX_BIT_RATE = 56, CTX_FLAGS = 76, CTX_TIME_BASE = 100, CTX_WIDTH = 116, CTX_HEIGHT = 120, CTX_GOP_SIZE = 132, CTX_PIX_FMT = 136, CTX_SAMPLE_RATE = 352, CTX_SAMPLE_FMT = 360, CTX_FRAME_SIZE = 364, CTX_RC_MAX_RATE = 456, CTX_THREAD_COUNT = 636, CTX_FRAMERATE = 712, CTX_PKT_TIMEBASE = 724, CTX_CH_LAYOUT = 920;
    // AVFrame
    public const int FRAME_DATA = 0, FRAME_LINESIZE = 64, FRAME_EXTENDED_DATA = 96, FRAME_WIDTH = 104, FRAME_HEIGHT = 108, FRAME_NB_SAMPLES = 112, FRAME_FORMAT = 116, FRAME_PTS = 136, FRAME_SAMPLE_RATE = 208, FRAME_BEST_EFFORT_TIMESTAMP = 344, FRAME_PKT_DURATION = 360, FRAME_CH_LAYOUT = 448;
    // AVPacket
    public const int PKT_STREAM_INDEX = 36, PKT_DURATION = 64;
    // AVOutputFormat, AVCodec, AVIOContext
    public const int OFMT_AUDIO_CODEC = 32, OFMT_VIDEO_CODEC = 36, OFMT_FLAGS = 44;
    public const int CODEC_CAPABILITIES = 24, CODEC_PIX_FMTS = 40, CODEC_SAMPLE_FMTS = 56;
    /// <summary>
    /// Offset of the AVIOContext's buffer pointer; Dispose frees the buffer found there, since
    /// FFmpeg may have swapped it for another.
    /// </summary>
    public const int IO_BUFFER = 8;

    /// <summary>
    /// Only one resolver may be set per assembly, and a static constructor runs once, so it is
    /// registered a single time before the first extern call loads a library.
    /// </summary>
    static FFmpeg()
    {
        NativeLibrary.SetDllImportResolver(typeof(FFmpeg).Assembly, Resolve);
        // Errors only: the codecs' statistics are not the program's output.
        av_log_set_level(16);
    }

    /// <summary>
    /// Maps each base name to its major version, then builds the platform's file name: avcodec
    /// becomes avcodec-59.dll on Windows, libavcodec.59.dylib on macOS and libavcodec.so.59
    /// elsewhere. NativeLibrary.Load throws when the file cannot be found, so a missing library
    /// surfaces at the first call into it.
    /// </summary>
    private static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath)
    {
        int version;
        switch (name)
        {
            case AVUTIL: version = 57; break;
            case AVCODEC: version = 59; break;
            case AVFORMAT: version = 59; break;
            case SWSCALE: version = 6; break;
            case SWRESAMPLE: version = 4; break;
            default: return IntPtr.Zero;
        }
        string file = OperatingSystem.IsWindows() ? name + "-" + version + ".dll" : OperatingSystem.IsMacOS() ? "lib" + name + "." + version + ".dylib" : "lib" + name + ".so." + version;
        return NativeLibrary.Load(file, assembly, searchPath);
    }

    /// <summary>
    /// Reinterprets the bytes at item plus offset as a T, with no null or bounds check. The offset
    /// must match the struct layout of the loaded library, or the value read belongs to another
    /// field. Set writes the same way.
    /// </summary>
    public static T Get<T>(void* item, int offset) where T : unmanaged
    {
        return *(T*)((byte*)item + offset);
    }

    public static void Set<T>(void* item, int offset, T value) where T : unmanaged
    {
        *(T*)((byte*)item + offset) = value;
    }

    /// <summary>
    /// Reads the stream pointer array stored at FMT_STREAMS and indexes it; index must be below the
    /// count at FMT_NB_STREAMS, which is not checked.
    /// </summary>
    public static void* Stream(void* format, int index)
    {
        return ((void**)Get<IntPtr>(format, FMT_STREAMS))[index];
    }

    /// <summary>
    /// Frees the codec contexts, packet, frame, scaler and resampler an engine holds, and nulls them.
    /// </summary>
    public static void FreeCoding(ref void* videoCodec, ref void* audioCodec, ref void* packet, ref void* frame, ref void* scaler, ref void* resampler)
    {
        // fixed pins the caller's variables so their addresses can go to the FFmpeg free
        // functions, which take a pointer to the pointer and set it to null. They also accept
        // null, so calling this again on freed items does nothing.
        fixed (void** video = &videoCodec, audio = &audioCodec, packetItem = &packet, frameItem = &frame, resamplerItem = &resampler)
        {
            avcodec_free_context(video);
            avcodec_free_context(audio);
            av_packet_free(packetItem);
            av_frame_free(frameItem);
            swr_free(resamplerItem);
        }
        // sws_freeContext takes the pointer itself and cannot clear it, so the caller's variable
        // is nulled by hand.
        sws_freeContext(scaler);
        scaler = null;
    }

    /// <summary>
    /// av_strerror writes a NUL-terminated message into the 256-byte stack buffer, and
    /// PtrToStringUTF8 reads up to that NUL.
    /// </summary>
    public static string ErrorText(int error)
    {
        byte* text = stackalloc byte[256];
        av_strerror(error, text, 256);
        return Marshal.PtrToStringUTF8((IntPtr)text);
    }

    [DllImport(AVUTIL)] public static extern void* av_malloc(UIntPtr size);
    [DllImport(AVUTIL)] public static extern void av_freep(void* pointer);
    [DllImport(AVUTIL)] public static extern int av_strerror(int error, byte* buffer, UIntPtr size);
    [DllImport(AVUTIL)] public static extern int av_dict_set(void** dictionary, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, int flags);
    [DllImport(AVUTIL)] public static extern void av_dict_free(void** dictionary);
    [DllImport(AVUTIL)] public static extern int av_get_pix_fmt([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(AVUTIL)] public static extern long av_rescale_q(long value, AVRational from, AVRational to);
    [DllImport(AVUTIL)] public static extern void* av_frame_alloc();
    [DllImport(AVUTIL)] public static extern void av_frame_free(void** frame);
    [DllImport(AVUTIL)] public static extern int av_frame_get_buffer(void* frame, int align);
    [DllImport(AVUTIL)] public static extern void av_frame_unref(void* frame);
    [DllImport(AVUTIL)] public static extern void av_channel_layout_default(AVChannelLayout* layout, int channels);
    [DllImport(AVUTIL)] public static extern int av_channel_layout_copy(AVChannelLayout* destination, AVChannelLayout* source);
    [DllImport(AVUTIL)] public static extern void av_channel_layout_uninit(AVChannelLayout* layout);
    [DllImport(AVUTIL)] public static extern void* av_audio_fifo_alloc(int sampleFormat, int channels, int samples);
    [DllImport(AVUTIL)] public static extern void av_audio_fifo_free(void* fifo);
    [DllImport(AVUTIL)] public static extern int av_audio_fifo_write(void* fifo, void** data, int samples);
    [DllImport(AVUTIL)] public static extern int av_audio_fifo_read(void* fifo, void** data, int samples);
    [DllImport(AVUTIL)] public static extern int av_audio_fifo_size(void* fifo);
    [DllImport(AVUTIL)] public static extern void av_log_set_level(int level);

    [DllImport(AVCODEC)] public static extern void* avcodec_find_decoder(int id);
    [DllImport(AVCODEC)] public static extern void* avcodec_find_encoder(int id);
    [DllImport(AVCODEC)] public static extern void* avcodec_find_encoder_by_name([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
    [DllImport(AVCODEC)] public static extern void* avcodec_alloc_context3(void* codec);
    [DllImport(AVCODEC)] public static extern void avcodec_free_context(void** context);
    [DllImport(AVCODEC)] public static extern int avcodec_parameters_to_context(void* context, void* parameters);
    [DllImport(AVCODEC)] public static extern int avcodec_parameters_from_context(void* parameters, void* context);
    [DllImport(AVCODEC)] public static extern int avcodec_open2(void* context, void* codec, void** options);
    [DllImport(AVCODEC)] public static extern int avcodec_send_packet(void* context, void* packet);
    [DllImport(AVCODEC)] public static extern int avcodec_receive_frame(void* context, void* frame);
    [DllImport(AVCODEC)] public static extern int avcodec_send_frame(void* context, void* frame);
    [DllImport(AVCODEC)] public static extern int avcodec_receive_packet(void* context, void* packet);
    [DllImport(AVCODEC)] public static extern void avcodec_flush_buffers(void* context);
    [DllImport(AVCODEC)] public static extern void* av_packet_alloc();
    [DllImport(AVCODEC)] public static extern void av_packet_free(void** packet);
    [DllImport(AVCODEC)] public static extern void av_packet_unref(void* packet);
    [DllImport(AVCODEC)] public static extern void av_packet_rescale_ts(void* packet, AVRational from, AVRational to);

    [DllImport(AVFORMAT)] public static extern void* avformat_alloc_context();
    /// <summary>
    /// url is a raw pointer, so the caller passes NUL-terminated UTF-8 bytes held fixed for the
    /// length of the call.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern int avformat_open_input(void** context, byte* url, void* format, void** options);
    [DllImport(AVFORMAT)] public static extern int avformat_find_stream_info(void* context, void** options);
    [DllImport(AVFORMAT)] public static extern int av_find_best_stream(void* context, int type, int wanted, int related, void** decoder, int flags);
    [DllImport(AVFORMAT)] public static extern int av_read_frame(void* context, void* packet);
    [DllImport(AVFORMAT)] public static extern int av_seek_frame(void* context, int stream, long timestamp, int flags);
    [DllImport(AVFORMAT)] public static extern void avformat_close_input(void** context);
    [DllImport(AVFORMAT)] public static extern int avformat_alloc_output_context2(void** context, void* format, [MarshalAs(UnmanagedType.LPUTF8Str)] string formatName, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);
    [DllImport(AVFORMAT)] public static extern void avformat_free_context(void* context);
    [DllImport(AVFORMAT)] public static extern void* avformat_new_stream(void* context, void* codec);
    [DllImport(AVFORMAT)] public static extern int avformat_write_header(void* context, void** options);
    [DllImport(AVFORMAT)] public static extern int av_interleaved_write_frame(void* context, void* packet);
    [DllImport(AVFORMAT)] public static extern int av_write_trailer(void* context);
    /// <summary>
    /// FFmpeg may replace or free the buffer, so it must come from av_malloc, as HookedIO's does.
    /// read, write and seek are unmanaged function pointers, any of which may be null.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern void* avio_alloc_context(byte* buffer, int size, int writeFlag, void* opaque, void* read, void* write, void* seek);
    [DllImport(AVFORMAT)] public static extern void avio_context_free(void** context);
    [DllImport(AVFORMAT)] public static extern void avio_flush(void* context);

    [DllImport(SWSCALE)] public static extern void* sws_getCachedContext(void* context, int sourceWidth, int sourceHeight, int sourceFormat, int width, int height, int format, int flags, void* sourceFilter, void* filter, double* parameters);
    [DllImport(SWSCALE)] public static extern int sws_scale(void* context, byte** source, int* sourceStride, int sliceY, int sliceHeight, byte** destination, int* destinationStride);
    [DllImport(SWSCALE)] public static extern void sws_freeContext(void* context);

    /// <summary>
    /// Both layouts go by pointer; the function fills *context and returns a negative code on
    /// failure.
    /// </summary>
    [DllImport(SWRESAMPLE)] public static extern int swr_alloc_set_opts2(void** context, AVChannelLayout* outLayout, int outFormat, int outRate, AVChannelLayout* inLayout, int inFormat, int inRate, int logOffset, void* logContext);
    [DllImport(SWRESAMPLE)] public static extern int swr_init(void* context);
    [DllImport(SWRESAMPLE)] public static extern int swr_convert(void* context, byte** output, int outCount, byte** input, int inCount);
    [DllImport(SWRESAMPLE)] public static extern int swr_get_out_samples(void* context, int inSamples);
    [DllImport(SWRESAMPLE)] public static extern void swr_free(void** context);
}

/// <summary>
/// An AVIOContext over ISettings' Open/Read/Write/Seek/Close hooks.
/// </summary>
public unsafe class HookedIO : IDisposable
{
    /// <summary>
    /// Size of the native IO buffer, and of the managed MarshalDataBuffer when the hooks have none
    /// yet.
    /// </summary>
    private const int BUFFER_SIZE = 32768;

    private readonly MediaSuite.Encoder.ISettings m_hooks;
    private readonly bool m_write;
    /// <summary>
    /// Keeps this object reachable while native code holds its address as the opaque pointer;
    /// Dispose frees it.
    /// </summary>
    private GCHandle m_self;
    /// <summary>
    /// The AVIOContext to attach to a format context; null once disposed.
    /// </summary>
    public void* Context;

    /// <summary>
    /// A MarshalDataBuffer already set on the hooks is kept, so its length may differ from
    /// BUFFER_SIZE. ReadPacket caps each read at that length, and WritePacket splits writes by it.
    /// Only the read or the write callback is given, depending on write, and seek only when the
    /// hooks can seek.
    /// </summary>
    public HookedIO(MediaSuite.Encoder.ISettings hooks, bool write)
    {
        this.m_hooks = hooks;
        this.m_write = write;
        if (hooks.MarshalDataBuffer == null)
        {
            hooks.MarshalDataBuffer = new byte[BUFFER_SIZE];
        }
        this.m_self = GCHandle.Alloc(this);
        byte* buffer = (byte*)FFmpeg.av_malloc((UIntPtr)BUFFER_SIZE);
        // Address-of works only on static methods marked UnmanagedCallersOnly, which is why the
        // callbacks are static and find their instance through From.
        delegate* unmanaged<void*, byte*, int, int> read = &ReadPacket;
        delegate* unmanaged<void*, byte*, int, int> writePacket = &WritePacket;
        delegate* unmanaged<void*, long, int, long> seek = &SeekHook;
        this.Context = FFmpeg.avio_alloc_context(buffer, BUFFER_SIZE, write ? 1 : 0, (void*)GCHandle.ToIntPtr(this.m_self), write ? null : read, write ? writePacket : null, hooks.CanSeek ? seek : null);
    }

    /// <summary>
    /// Turns the opaque pointer back into the instance through the GCHandle made in the
    /// constructor; it is valid only until Dispose frees the handle.
    /// </summary>
    private static HookedIO From(void* opaque)
    {
        return (HookedIO)GCHandle.FromIntPtr((IntPtr)opaque).Target;
    }

    /// <summary>
    /// Copies at most min(size, buffer length) bytes; with size 32768 and a 4096-byte buffer,
    /// FFmpeg gets 4096 and calls again. A result of 0 becomes end of stream, and a negative result
    /// passes through as an error code. An exception must not leave an UnmanagedCallersOnly method,
    /// so it is logged and a negative code returned.
    /// </summary>
    [UnmanagedCallersOnly]
    private static int ReadPacket(void* opaque, byte* buffer, int size)
    {
        try
        {
            MediaSuite.Encoder.ISettings hooks = From(opaque).m_hooks;
            byte[] data = hooks.MarshalDataBuffer;
            int read = hooks.Read(data, Math.Min(size, data.Length));
            if (read <= 0)
            {
                return read == 0 ? FFmpeg.AVERROR_EOF : read;
            }
            Marshal.Copy(data, 0, (IntPtr)buffer, read);
            return read;
        }
        catch (Exception ex)
        {
            MediaSuite.Core.Logger.WriteLine(ex);
            return -5;
        }
    }

    /// <summary>
    /// Copies the native bytes out in buffer-sized chunks: 32768 bytes through an 8192-byte buffer
    /// take four Write calls. A result of zero or less stops with an error. Any positive result
    /// counts the whole chunk as written, and the full size is returned.
    /// </summary>
    [UnmanagedCallersOnly]
    private static int WritePacket(void* opaque, byte* buffer, int size)
    {
        try
        {
            MediaSuite.Encoder.ISettings hooks = From(opaque).m_hooks;
            byte[] data = hooks.MarshalDataBuffer;
            int written = 0;
            while (written < size)
            {
                int chunk = Math.Min(size - written, data.Length);
                Marshal.Copy((IntPtr)(buffer + written), data, 0, chunk);
                int result = hooks.Write(data, chunk);
                if (result <= 0)
                {
                    return -5;
                }
                written += chunk;
            }
            return size;
        }
        catch (Exception ex)
        {
            MediaSuite.Core.Logger.WriteLine(ex);
            return -5;
        }
    }

    /// <summary>
    /// Clears the 0x20000 bit of whence and passes the rest to the hook. Its result goes back to
    /// FFmpeg as the new position, or as the size when AVSEEK_SIZE is set. A thrown exception
    /// becomes -1.
    /// </summary>
    [UnmanagedCallersOnly]
    private static long SeekHook(void* opaque, long offset, int whence)
    {
        try
        {
            return From(opaque).m_hooks.Seek(offset, whence & ~0x20000);
        }
        catch (Exception ex)
        {
            MediaSuite.Core.Logger.WriteLine(ex);
            return -1;
        }
    }

    /// <summary>
    /// Flushes first so buffered output reaches the Write hook, then frees the buffer through its
    /// field, because avio_context_free leaves the buffer alone. The context is freed through a
    /// local copy, since a field of a class cannot have its address taken without fixed. The handle
    /// is freed last, after no callback can run, and a second call finds both gone and does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (this.Context != null)
        {
            if (this.m_write)
            {
                FFmpeg.avio_flush(this.Context);
            }
            FFmpeg.av_freep((byte*)this.Context + FFmpeg.IO_BUFFER);
            void* context = this.Context;
            FFmpeg.avio_context_free(&context);
            this.Context = null;
        }
        if (this.m_self.IsAllocated)
        {
            this.m_self.Free();
        }
    }
}
