using System;
using System.Runtime.InteropServices;

/// <summary>
/// Pixel formats by MediaPixelFormat's numbers; FFmpeg is told them by name (see PictureFormats).
/// </summary>
public enum AVPixelFormat
{
    AV_PIX_FMT_YUV420P = 0,
    AV_PIX_FMT_RGB24 = 2,
    AV_PIX_FMT_BGR24 = 3,
    AV_PIX_FMT_YUVA420P = 35
}

/// <summary>
/// FFmpeg's sample format numbers.
/// </summary>
public enum AVSampleFormat
{
    AV_SAMPLE_FMT_NONE = -1,
    AV_SAMPLE_FMT_U8 = 0,
    AV_SAMPLE_FMT_S16 = 1,
    AV_SAMPLE_FMT_S32 = 2,
    AV_SAMPLE_FMT_FLT = 3,
    AV_SAMPLE_FMT_DBL = 4,
    AV_SAMPLE_FMT_U8P = 5,
    AV_SAMPLE_FMT_S16P = 6,
    AV_SAMPLE_FMT_S32P = 7,
    AV_SAMPLE_FMT_FLTP = 8,
    AV_SAMPLE_FMT_DBLP = 9
}

/// <summary>
/// One decoded video picture or block of audio, 160 bytes, at the offsets MediaEncoder reads.
/// Pointers are 4-byte ints (all native memory lies below 2 GB).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 160)]
public struct FrameData
{
    /// <summary>0 video, 1 audio, -1 other.</summary>
    [FieldOffset(4)] public int MediaType;
    /// <summary>The PictureHeader.</summary>
    [FieldOffset(12)] public int Picture;
    /// <summary>The pixel buffer the picture's planes point into.</summary>
    [FieldOffset(16)] public int PixelBuffer;
    [FieldOffset(24)] public AVPixelFormat PixelFormat;
    [FieldOffset(28)] public int Width;
    [FieldOffset(32)] public int Height;
    /// <summary>Interleaved samples.</summary>
    [FieldOffset(40)] public int AudioBuffer;
    [FieldOffset(44)] public int AudioDataSize;
    [FieldOffset(48)] public int AudioStreamIndex;
    [FieldOffset(52)] public int SampleRate;
    [FieldOffset(56)] public int Channels;
    [FieldOffset(60)] public int BitsPerSample;
    [FieldOffset(64)] public AVSampleFormat SampleFormat;
    [FieldOffset(96)] public long ChannelLayout;
    /// <summary>Microseconds.</summary>
    [FieldOffset(104)] public long Pts;
    [FieldOffset(112)] public double Seconds;
    [FieldOffset(120)] public long NextPts;
    [FieldOffset(128)] public double NextSeconds;
    [FieldOffset(136)] public bool Discontinuous;
    [FieldOffset(153)] public bool MarkForDelete;
    [FieldOffset(154)] public bool Stored;
    [FieldOffset(155)] public bool NewStream;
    [FieldOffset(156)] public bool IsPicture;
}

/// <summary>
/// Plane pointers and line sizes of a picture in one of the four pixel formats.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct PictureHeader
{
    public fixed long Planes[4];
    public fixed int LineSizes[4];
    public int Width;
    public int Height;
    public AVPixelFormat PixelFormat;

    /// <summary>
    /// The plane addresses as the pointer array FFmpeg takes.
    /// </summary>
    public void PlanePointers(byte** planes)
    {
        for (int i = 0; i < 4; i++)
        {
            planes[i] = (byte*)this.Planes[i];
        }
    }
}

public static unsafe class PictureFormats
{
    private const int ALIGN = 64;

    public static string Name(AVPixelFormat format)
    {
        switch (format)
        {
            case AVPixelFormat.AV_PIX_FMT_YUV420P: return "yuv420p";
            case AVPixelFormat.AV_PIX_FMT_YUVA420P: return "yuva420p";
            case AVPixelFormat.AV_PIX_FMT_RGB24: return "rgb24";
            case AVPixelFormat.AV_PIX_FMT_BGR24: return "bgr24";
            default: throw new NotSupportedException("Pixel format " + (int)format + " is not supported.");
        }
    }

    /// <summary>
    /// Plane count, and each plane's width in bytes and height in rows.
    /// </summary>
    public static int Planes(AVPixelFormat format, int width, int height, int* bytesWide, int* rows)
    {
        int chromaWidth = (width + 1) / 2;
        int chromaHeight = (height + 1) / 2;
        switch (format)
        {
            case AVPixelFormat.AV_PIX_FMT_RGB24:
            case AVPixelFormat.AV_PIX_FMT_BGR24:
                bytesWide[0] = width * 3;
                rows[0] = height;
                return 1;
            case AVPixelFormat.AV_PIX_FMT_YUV420P:
            case AVPixelFormat.AV_PIX_FMT_YUVA420P:
                bytesWide[0] = width;
                rows[0] = height;
                bytesWide[1] = bytesWide[2] = chromaWidth;
                rows[1] = rows[2] = chromaHeight;
                if (format == AVPixelFormat.AV_PIX_FMT_YUV420P)
                {
                    return 3;
                }
                bytesWide[3] = width;
                rows[3] = height;
                return 4;
            default:
                throw new NotSupportedException("Pixel format " + (int)format + " is not supported.");
        }
    }

    /// <summary>
    /// A new header and pixel buffer for a picture; null when memory can't be had.
    /// </summary>
    public static PictureHeader* Allocate(AVPixelFormat format, int width, int height, byte** buffer)
    {
        int* bytesWide = stackalloc int[4];
        int* rows = stackalloc int[4];
        int planes = Planes(format, width, height, bytesWide, rows);
        long total = 0;
        long* offsets = stackalloc long[4];
        for (int i = 0; i < planes; i++)
        {
            offsets[i] = total;
            total += (long)((bytesWide[i] + ALIGN - 1) & ~(ALIGN - 1)) * rows[i];
        }
        PictureHeader* header = (PictureHeader*)NativeRuntime.New((uint)sizeof(PictureHeader));
        byte* pixels = (byte*)NativeRuntime.New((uint)Math.Max(total, 1));
        if (header == null || pixels == null)
        {
            NativeRuntime.Delete(header);
            NativeRuntime.Delete(pixels);
            *buffer = null;
            return null;
        }
        for (int i = 0; i < planes; i++)
        {
            header->Planes[i] = (long)(pixels + offsets[i]);
            header->LineSizes[i] = (bytesWide[i] + ALIGN - 1) & ~(ALIGN - 1);
        }
        header->Width = width;
        header->Height = height;
        header->PixelFormat = format;
        *buffer = pixels;
        return header;
    }
}
