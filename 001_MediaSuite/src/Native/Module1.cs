/*
 * Wraps the native allocator, the handle table and the byte-level media work behind the native
 * calls. Memory comes from NativeRuntime and goes back to it, so picture and sample addresses can
 * travel as ints. Mixing and compositing change the destination bytes in place. Decoder and
 * encoder structs hold only an int Handle, which Engine and child_threads_exit resolve or release
 * through NativeHandles; after release, encoder calls fail and leave error text. The lifetime
 * functions release the handle or owned storage first and free the struct's own block only when
 * flag bit 0 is set.
 */
using System;

/// <summary>
/// The native functions MediaEncoder calls, in C#: memory, frames, audio and pictures, the
/// decoder's and encoder's state; the FFmpeg work is the engines' (DecoderEngine, EncoderEngine).
/// </summary>
public static unsafe partial class Module1
{
    #region Memory and frames

    /// <summary>
    /// The block comes from NativeRuntime, so it lies below 2 GB and its address fits the int
    /// parameters the other methods take. A size of zero still maps one whole allocation granule,
    /// and null comes back when no room is left.
    /// </summary>
    public static void* @new(uint size)
    {
        return NativeRuntime.New(size);
    }

    /// <summary>
    /// NativeRuntime.Delete returns at once for null or for any address it did not hand out.
    /// </summary>
    public static void delete(void* block)
    {
        NativeRuntime.Delete(block);
    }

    /// <summary>
    /// The checks run before the copy because Buffer.MemoryCopy throws when count exceeds the
    /// destination size. Any failed check returns 22 with nothing copied, and success returns 0.
    /// </summary>
    public static int memcpy_s(void* destination, uint destinationSize, void* source, uint count)
    {
        if (destination == null || source == null || count > destinationSize)
        {
            return 22;
        }
        Buffer.MemoryCopy(source, destination, destinationSize, count);
        return 0;
    }

    /// <summary>
    /// Constructs a FrameData on its raw block: empty, of no media type.
    /// </summary>
    public static FrameData* qx(FrameData* frame)
    {
        *frame = default(FrameData);
        // -1 lets a freshly built frame be told apart from one whose type is numbered 0.
        frame->MediaType = -1;
        return frame;
    }

    /// <summary>
    /// Frees a video picture's header and its pixel buffer.
    /// </summary>
    public static void aaz(int picture, int pixelBuffer)
    {
        // Turning the ints back into pointers works only for blocks from NativeRuntime, which all
        // lie below 2 GB. A zero address becomes null and is ignored.
        NativeRuntime.Delete((void*)picture);
        NativeRuntime.Delete((void*)pixelBuffer);
    }

    public static void aax(int samples)
    {
        // Both overloads reach the same Delete, so a sample buffer can be freed by whichever form
        // of address the caller holds.
        NativeRuntime.Delete((void*)samples);
    }

    public static void aax(byte* samples)
    {
        NativeRuntime.Delete(samples);
    }

    public static byte* aat(int size)
    {
        // A negative size gives null without allocating, and zero gives a usable one-granule
        // block.
        return size < 0 ? null : (byte*)NativeRuntime.New((uint)size);
    }

    /// <summary>
    /// A new buffer holding a copy of size bytes of samples.
    /// </summary>
    public static byte* aay(int samples, int size)
    {
        // For example, size 0 returns a fresh block without reading samples, and size -4 returns
        // null.
        byte* copy = aat(size);
        if (copy != null && size > 0)
        {
            Buffer.MemoryCopy((void*)samples, copy, size, size);
        }
        return copy;
    }

    /// <summary>
    /// Copies a picture into a new header and buffer; the buffer goes to *pixelBuffer.
    /// </summary>
    public static PictureHeader* zp(int picture, AVPixelFormat pixelFormat, int width, int height, byte** pixelBuffer)
    {
        PictureHeader* source = (PictureHeader*)picture;
        // The copy is allocated before the null check, so a null source still yields a new,
        // uncopied header and buffer that the caller must free with aaz.
        PictureHeader* copy = PictureFormats.Allocate(pixelFormat, width, height, pixelBuffer);
        if (source == null || copy == null)
        {
            return copy;
        }
        // Up to four planes. Planes fills each plane's bytes per row and row count and returns how
        // many planes there are.
        int* bytesWide = stackalloc int[4];
        int* rows = stackalloc int[4];
        int planes = PictureFormats.Planes(pixelFormat, width, height, bytesWide, rows);
        for (int p = 0; p < planes; p++)
        {
            for (int y = 0; y < rows[p]; y++)
            {
                // Rows are copied one at a time because the two pictures may have different
                // LineSizes. For example, with strides of 128 and 112 and 100 bytes wide, row y
                // copies 100 bytes from y*128 to y*112, and row padding is never copied.
                Buffer.MemoryCopy((byte*)source->Planes[p] + (long)y * source->LineSizes[p], (byte*)copy->Planes[p] + (long)y * copy->LineSizes[p], bytesWide[p], bytesWide[p]);
            }
        }
        return copy;
    }

    #endregion

    #region Audio and pictures

    /// <summary>
    /// Mixes in place: destination = clip(destination * volume1 + source * volume2), for
    /// interleaved S16 or S32 of the same format and channel count on both sides.
    /// </summary>
    public static bool zo(int destination, AVSampleFormat destinationFormat, int destinationChannels, double volume1, byte* source, AVSampleFormat sourceFormat, int sourceChannels, double volume2, int sampleCount)
    {
        // Nothing is converted, so formats and channel counts must match. On false, the
        // destination is unchanged.
        if (destination == 0 || source == null || destinationFormat != sourceFormat || destinationChannels != sourceChannels)
        {
            return false;
        }
        // The samples are interleaved, so 1024 samples in stereo walk 2048 values.
        int count = sampleCount * destinationChannels;
        if (destinationFormat == AVSampleFormat.AV_SAMPLE_FMT_S16)
        {
            short* dst = (short*)destination;
            short* src = (short*)source;
            for (int i = 0; i < count; i++)
            {
                // Math.Round sends halves to even. Two samples of 20000 at volumes 1.0 give 40000,
                // which clamps to 32767. At 0.5 and 0.5, the values 3 and 0 give 1.5, which rounds
                // to 2.
                dst[i] = (short)Math.Clamp(Math.Round(dst[i] * volume1 + src[i] * volume2), short.MinValue, short.MaxValue);
            }
            return true;
        }
        if (destinationFormat == AVSampleFormat.AV_SAMPLE_FMT_S32)
        {
            int* dst = (int*)destination;
            int* src = (int*)source;
            for (int i = 0; i < count; i++)
            {
                // The product is formed in double, so an overflowing sum reaches the clamp instead
                // of wrapping.
                dst[i] = (int)Math.Clamp(Math.Round(dst[i] * volume1 + src[i] * volume2), int.MinValue, int.MaxValue);
            }
            return true;
        }
        // Any other sample format, planar or float included, returns false untouched.
        return false;
    }

    /// <summary>
    /// Copies the current picture into the base picture at (x, y), clipped to the base size; a
    /// YUVA420P picture is blended by its alpha plane.
    /// </summary>
    public static void abg(int basePicture, int currentPicture, AVPixelFormat pixelFormat, int baseWidth, int baseHeight, int x, int y, int width, int height)
    {
        PictureHeader* target = (PictureHeader*)basePicture;
        PictureHeader* source = (PictureHeader*)currentPicture;
        if (target == null || source == null)
        {
            return;
        }
        // Limiting to the current picture's size keeps sx below width and sy below height in the
        // loops below.
        width = Math.Min(width, source->Width);
        height = Math.Min(height, source->Height);
        // Clipping example: x = -10, width 100, base 50 wide gives columns 0 to 49 read from sx 10
        // to 59.
        int left = Math.Max(x, 0);
        int top = Math.Max(y, 0);
        int right = Math.Min(x + width, Math.Min(baseWidth, target->Width));
        int bottom = Math.Min(y + height, Math.Min(baseHeight, target->Height));
        // RGB24 and BGR24 are copied three bytes per pixel without blending. Every other format is
        // handled as planar, with chroma planes 1 and 2 at half size.
        bool packed = pixelFormat == AVPixelFormat.AV_PIX_FMT_RGB24 || pixelFormat == AVPixelFormat.AV_PIX_FMT_BGR24;
        bool alpha = pixelFormat == AVPixelFormat.AV_PIX_FMT_YUVA420P;
        for (int row = top; row < bottom; row++)
        {
            for (int column = left; column < right; column++)
            {
                int sx = column - x;
                int sy = row - y;
                if (packed)
                {
                    byte* from = (byte*)source->Planes[0] + (long)sy * source->LineSizes[0] + sx * 3;
                    byte* to = (byte*)target->Planes[0] + (long)row * target->LineSizes[0] + column * 3;
                    to[0] = from[0];
                    to[1] = from[1];
                    to[2] = from[2];
                    continue;
                }
                // Without an alpha plane a is 255, and BlendAt then copies exactly, since
                // (from*255+127)/255 equals from.
                int a = alpha ? ((byte*)source->Planes[3])[(long)sy * source->LineSizes[3] + sx] : 255;
                BlendAt(target, source, 0, column, row, sx, sy, a);
                if (alpha)
                {
                    // The alphas combine with truncation: a = 128 over a base of 100 gives 128 +
                    // 12700/255 = 177. A value of 255 gives 255, and 0 leaves the base unchanged.
                    byte* baseAlpha = (byte*)target->Planes[3] + (long)row * target->LineSizes[3] + column;
                    *baseAlpha = (byte)(a + *baseAlpha * (255 - a) / 255);
                }
                // One chroma sample covers two by two pixels: its top-left pixel sets it.
                if ((column & 1) == 0 && (row & 1) == 0)
                {
                    // The chroma sample takes the alpha of this top-left pixel, not an average
                    // over its two-by-two block.
                    BlendAt(target, source, 1, column / 2, row / 2, sx / 2, sy / 2, a);
                    BlendAt(target, source, 2, column / 2, row / 2, sx / 2, sy / 2, a);
                }
            }
        }
    }

    /// <summary>
    /// Rounded weighted mix: from 200, to 100 and alpha 128 give (25600 + 12700 + 127) / 255 = 150.
    /// </summary>
    private static void BlendAt(PictureHeader* target, PictureHeader* source, int plane, int column, int row, int sx, int sy, int alpha)
    {
        byte* to = (byte*)target->Planes[plane] + (long)row * target->LineSizes[plane] + column;
        byte from = ((byte*)source->Planes[plane])[(long)sy * source->LineSizes[plane] + sx];
        *to = (byte)((from * alpha + *to * (255 - alpha) + 127) / 255);
    }

    #endregion

    #region Lifetime of the decoder, the encoder and their settings

    public static void nu(CNativeDecoder* decoder, uint flags)
    {
        // The handle is released first, which disposes the engine while the block can still be
        // read. Bit 0 then frees the block; without it, the caller keeps the memory.
        CNativeDecoder.child_threads_exit(decoder);
        if ((flags & 1) != 0)
        {
            NativeRuntime.Delete(decoder);
        }
    }

    public static void nv(NativeDecoderSettings* settings, uint flags)
    {
        // Zero means no vector storage. Zeroing all three fields afterwards means a second call
        // frees nothing twice.
        if (settings->StreamsBegin != 0)
        {
            NativeHeap.DestroyStreamVector(&settings->StreamsBegin);
            NativeRuntime.Delete((void*)settings->StreamsBegin);
        }
        settings->StreamsBegin = settings->StreamsEnd = settings->StreamsCapacity = 0;
        if ((flags & 1) != 0)
        {
            NativeRuntime.Delete(settings);
        }
    }

    public static void abx(CNativeEncoder* encoder)
    {
        // This releases the engine but leaves the struct's own memory to its owner.
        encoder->Dispose();
    }

    public static void rr(std.NativeStorageBase* storage)
    {
        // This frees the characters and zeroes both fields, so a repeated call finds nothing to
        // free.
        storage->Release();
    }

    #endregion

    #region Encoder

    private static EncoderEngine Engine(CNativeEncoder* encoder)
    {
        // The result is null for a null encoder, a released handle, or a handle naming another
        // kind of object. Error text is written only when there is an encoder to hold it, so zn
        // can report it.
        EncoderEngine engine = encoder == null ? null : NativeHandles.Get(encoder->Handle) as EncoderEngine;
        if (engine == null && encoder != null)
        {
            encoder->SetError("The encoder is not open.");
        }
        return engine;
    }

    /// <summary>
    /// Encodes and writes one frame.
    /// </summary>
    public static bool abc(CNativeEncoder* encoder, FrameData* frame)
    {
        EncoderEngine engine = Engine(encoder);
        // When the lookup fails, the engine is never called and false comes back alongside the
        // text Engine wrote.
        return engine != null && engine.Encode(encoder, frame);
    }

    public static bool abb(CNativeEncoder* encoder)
    {
        EncoderEngine engine = Engine(encoder);
        return engine != null && engine.WriteHeader(encoder);
    }

    public static bool aba(CNativeEncoder* encoder)
    {
        EncoderEngine engine = Engine(encoder);
        return engine != null && engine.WriteTrailer(encoder);
    }

    /// <summary>
    /// The encoder's last error text.
    /// </summary>
    public static sbyte* zn(CNativeEncoder* encoder)
    {
        // A null encoder gets the shared static text. Otherwise the result points into the
        // encoder's fixed buffer, which is valid as long as its block.
        return encoder == null ? (sbyte*)NoEncoderText : encoder->ErrorText;
    }

    /// <summary>
    /// This is an unmanaged ANSI copy, so zn hands out the same kind of pointer for both cases.
    /// </summary>
    private static readonly IntPtr NoEncoderText = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi("No encoder.");

    /// <summary>
    /// The audio time the encoder expects next.
    /// </summary>
    public static ulong abd(CNativeEncoder* encoder)
    {
        // A null encoder reads as 0, the same as an expected time of 0.
        return encoder == null ? 0 : encoder->ExpectedAudioPTS;
    }

    #endregion
}
