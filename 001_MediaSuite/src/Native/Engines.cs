using System;

/// <summary>
/// The FFmpeg decoder behind a CNativeDecoder. Not built yet: every call fails.
/// </summary>
public unsafe class DecoderEngine : IDisposable
{
    public bool HasAudio { get { return false; } }
    public bool Resize(int width, int height) { return false; }
    public bool SeekByte(long position) { return false; }
    public bool SeekSeconds(double seconds) { return false; }
    public long GetStreamStartTime(int streamid) { return 0; }
    public void Dispose() { }
}

/// <summary>
/// The FFmpeg encoder behind a CNativeEncoder. Not built yet: every call fails with that message.
/// </summary>
public unsafe class EncoderEngine : IDisposable
{
    private static bool Fail(CNativeEncoder* encoder) { encoder->SetError("The FFmpeg encoder is not built."); return false; }
    public bool Encode(CNativeEncoder* encoder, FrameData* frame) { return Fail(encoder); }
    public bool WriteHeader(CNativeEncoder* encoder) { return Fail(encoder); }
    public bool WriteTrailer(CNativeEncoder* encoder) { return Fail(encoder); }
    public void Dispose() { }
}
