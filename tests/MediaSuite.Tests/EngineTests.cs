/*
 * Round-trips media through MediaEncoder and DecoderEngine entirely in memory. Encoding writes
 * through MemoryEncoderSettings into a MemoryStream. Decoding reads back through MemoryHooks,
 * registered in MediaEncoder.SettingsDictionary under a fresh GUID string that is passed to
 * DecoderEngine.Open. Encode keeps the required call order (AddEncoder, WriteHeader, EncodeFrame
 * for each frame, WriteTrailer, RemoveEncoder), and NextFrame pulls decoded frames of one media
 * type while disposing of the rest. The tests check reported settings, timestamps, seeking and
 * resizing, audio byte totals and the error text on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MediaSuite.Encoder;
using Xunit;

namespace MediaSuite.Tests
{
    /// <summary>
    /// Encoder settings whose hooks write to a memory stream.
    /// </summary>
    public class MemoryEncoderSettings : EncoderSettings
    {
        /// <summary>
        /// Receives every byte the encoder writes; tests read it with ToArray once encoding is
        /// done.
        /// </summary>
        public readonly MemoryStream Output = new MemoryStream();

        public MemoryEncoderSettings()
        {
            this.CanSeek = true;
        }

        public override int Write(byte[] buf, int size)
        {
            this.Output.Write(buf, 0, size);
            return size;
        }

        public override long Seek(long pos, int whence)
        {
            // FFSEEK_SIZE asks for the total length; any other whence is cast straight to
            // SeekOrigin, so set, current and end must use SeekOrigin's numbers 0, 1 and 2.
            return whence == this.FFSEEK_SIZE ? this.Output.Length : this.Output.Seek(pos, (SeekOrigin)whence);
        }
    }

    /// <summary>
    /// Decoder hooks over bytes in memory.
    /// </summary>
    public class MemoryHooks : ISettings
    {
        private readonly MemoryStream m_input;

        public MemoryHooks(byte[] data)
        {
            this.m_input = new MemoryStream(data);
            this.MarshalDataBuffer = new byte[4096];
            this.CanSeek = true;
        }

        public byte[] MarshalDataBuffer { get; set; }
        public Stream BaseStream { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public bool CanSeek { get; set; }
        public bool Open() { return true; }
        public bool Close() { return true; }
        /// <summary>
        /// Returns fewer bytes than asked near the end, and 0 once all data has been read.
        /// </summary>
        public int Read(byte[] buf, int size) { return this.m_input.Read(buf, 0, size); }
        /// <summary>
        /// Nothing is ever written through these hooks; each write reports 0 bytes.
        /// </summary>
        public int Write(byte[] buf, int size) { return 0; }
        /// <summary>
        /// Whence 65536 returns the whole length; any other value is cast to SeekOrigin.
        /// </summary>
        public long Seek(long pos, int whence) { return whence == 65536 ? this.m_input.Length : this.m_input.Seek(pos, (SeekOrigin)whence); }
    }

    public unsafe class EngineTests
    {
        private const int RATE = 44100;

        /// <summary>
        /// Encodes a second of 64x48 pictures at 25 fps (when asked) and of a stereo tone.
        /// </summary>
        private static void Encode(TestEncoder encoder, MemoryEncoderSettings settings, bool video)
        {
            // Every step asserts true and shows LastError as the failure message; every call after
            // AddEncoder is addressed by the settings' GuidID.
            Assert.True(encoder.AddEncoder(settings), encoder.LastError);
            Assert.True(encoder.WriteHeader(settings.GuidID), encoder.LastError);
            int sample = 0;
            // Twenty-five rounds of one picture and 1/25 s of audio make one second.
            for (int i = 0; i < 25; i++)
            {
                if (video)
                {
                    // Each picture is filled with its own value, 16 + i*8, which runs from 16 up
                    // to 208.
                    FrameData* picture = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_YUV420P, 64, 48, (byte)(16 + i * 8));
                    // Timestamps are in millionths of a second, so picture i sits at i*40000, 1/25
                    // s apart.
                    picture->Pts = i * 40000L;
                    // The test marks these frames for deletion and never frees them itself.
                    picture->MarkForDelete = true;
                    encoder.Current = picture;
                    Assert.True(encoder.EncodeFrame(settings.GuidID), encoder.LastError);
                }
                // RATE/25 is 1764 sample pairs, stored as 3528 interleaved values.
                int[] tone = new int[RATE / 25 * 2];
                for (int n = 0; n < tone.Length; n += 2)
                {
                    // Both channels get the same 440 Hz sine with peak 8000, and sample carries
                    // the phase over so the tone continues across frames.
                    tone[n] = tone[n + 1] = (int)(8000 * Math.Sin((sample + n / 2) * 2 * Math.PI * 440 / RATE));
                }
                FrameData* audio = TestEncoder.AudioFrame(1, 2, tone);
                audio->SampleRate = RATE;
                // For example, the second audio frame starts at sample 1764, giving
                // 1764*1000000/44100 = 40000, the same time as the second picture.
                audio->Pts = sample * 1000000L / RATE;
                audio->MarkForDelete = true;
                // After 25 frames, sample reaches 44100, which is one second.
                sample += tone.Length / 2;
                encoder.Current = audio;
                Assert.True(encoder.EncodeFrame(settings.GuidID), encoder.LastError);
            }
            Assert.True(encoder.WriteTrailer(settings.GuidID), encoder.LastError);
            Assert.True(encoder.RemoveEncoder(settings.GuidID));
        }

        private static CNativeDecoder* OpenDecoder(byte[] data, DecoderOptions options, NativeDecoderSettings** settings)
        {
            string guid = Guid.NewGuid().ToString();
            // The decoder finds its input hooks through this dictionary entry, keyed by the GUID
            // passed to Open.
            MediaEncoder.SettingsDictionary[guid] = new MemoryHooks(data);
            string error;
            // On failure, Open returns null and error holds the reason, which becomes the
            // assertion message.
            CNativeDecoder* decoder = DecoderEngine.Open(guid, options, settings, out error);
            Assert.True(decoder != null, error);
            return decoder;
        }

        private static FrameData* NextFrame(CNativeDecoder* decoder, int mediaType)
        {
            // The native decoder holds a handle to its managed DecoderEngine, which is looked up
            // in NativeHandles.
            DecoderEngine engine = (DecoderEngine)NativeHandles.Get(decoder->Handle);
            FrameData* frame;
            // Loops until a frame of mediaType arrives (0 for pictures, 1 for audio, as VideoFrame
            // and AudioFrame set them) or Decode gives null at the end of the source; frames of
            // other types are disposed of inside the loop.
            while ((frame = engine.Decode()) != null && frame->MediaType != mediaType)
            {
                Module1.aax(frame->AudioBuffer);
                Module1.aaz(frame->Picture, frame->PixelBuffer);
                Module1.delete(frame);
            }
            return frame;
        }

        [Fact]
        public void Mp4RoundTripGivesBackWhatWasEncodedAndSeeksAndResizes()
        {
            MemoryEncoderSettings output = new MemoryEncoderSettings();
            output.OutputFormat = "mp4";
            output.VideoCodecName = "libx264";
            output.AudioCodecName = "aac";
            output.VideoSize = new Resolution(64, 48);
            output.VideoFrameRateNumerator = 1;
            output.VideoFrameRateDenominator = 25;
            output.AudioSampleRate = RATE;
            output.AudioChannels = 2;
            output.EncoderThreads = 1;
            using (TestEncoder encoder = new TestEncoder())
            {
                Encode(encoder, output, true);
                // The 1/25 frame-rate pair gives a step of 40000 in millionths of a second.
                Assert.Equal(40000, encoder.EncoderPTSIncrement);
            }

            NativeDecoderSettings* settings;
            CNativeDecoder* decoder = OpenDecoder(output.Output.ToArray(), new DecoderOptions(), &settings);
            Assert.True(settings->HasVideo && settings->HasAudio);
            Assert.Equal(64, settings->Width);
            Assert.Equal(48, settings->Height);
            Assert.Equal(25f, settings->FrameRate);
            // Duration only has to round to 1.0 at one decimal place.
            Assert.Equal(1.0, settings->Duration, 1);
            Assert.Equal(2, settings->AudioChannels);
            Assert.Equal(RATE, settings->AudioSampleRate);
            // The decoder is expected to report S16 samples even though the encoder used another
            // audio codec.
            Assert.Equal(AVSampleFormat.AV_SAMPLE_FMT_S16, settings->AudioSampleFormat);

            int pictures = 0;
            FrameData* frame;
            while ((frame = NextFrame(decoder, 0)) != null)
            {
                Assert.Equal(64, frame->Width);
                // Pictures come back in order, with the encoder's timestamps 40000 apart.
                Assert.Equal(pictures * 40000L, frame->Pts);
                Module1.aaz(frame->Picture, frame->PixelBuffer);
                Module1.delete(frame);
                pictures++;
            }
            Assert.Equal(25, pictures);
            // EOF is expected to be set once NextFrame has returned null.
            Assert.True(settings->EOF);

            // After abr with 0.6, the test expects EOF cleared and the next picture at 600000,
            // which is 0.6 s in millionths.
            Assert.True(Module1.abr(decoder, 0.6));
            Assert.False(settings->EOF);
            // abq with 32 and 24 is expected to make the following picture 32 wide and 24 high.
            Assert.True(Module1.abq(decoder, 32, 24));
            frame = NextFrame(decoder, 0);
            Assert.Equal(600000L, frame->Pts);
            Assert.Equal(32, frame->Width);
            Assert.Equal(24, ((PictureHeader*)frame->Picture)->Height);
            Module1.aaz(frame->Picture, frame->PixelBuffer);
            Module1.delete(frame);

            // Offsets move the times given; a start cap makes them count from its offset.
            Module1.zc(decoder, 1000000);
            frame = NextFrame(decoder, 0);
            // 640000, the picture after the one at 600000, plus the 1000000 passed just above.
            Assert.Equal(1640000L, frame->Pts);
            Module1.zc(decoder, 0);
            Module1.abs(decoder);
            Module1.zi(decoder, 500000);
            long[] capped = new long[2];
            for (int i = 0; i < 2; i++)
            {
                Module1.aaz(frame->Picture, frame->PixelBuffer);
                Module1.delete(frame);
                frame = NextFrame(decoder, 0);
                capped[i] = frame->Pts;
            }
            // The two pictures after these calls are expected at 500000 and 540000, 40000 apart.
            Assert.Equal(new[] { 500000L, 540000L }, capped);
            // abn is expected to give 580000, one 40000 step past the last of them.
            Assert.Equal(580000ul, Module1.abn(decoder));
            Module1.aaz(frame->Picture, frame->PixelBuffer);
            Module1.delete(frame);
            Module1.nu(decoder, 1u);
            Module1.nv(settings, 1u);
        }

        [Fact]
        public void WavHoldsTheToneAndDecodesAsAudioOnly()
        {
            MemoryEncoderSettings output = new MemoryEncoderSettings();
            output.OutputFormat = "wav";
            output.AudioCodecName = "pcm_s16le";
            // With video off, Encode is called without pictures.
            output.EncodeVideo = false;
            output.AudioSampleRate = RATE;
            output.AudioChannels = 2;
            using (TestEncoder encoder = new TestEncoder())
            {
                Encode(encoder, output, false);
            }
            byte[] data = output.Output.ToArray();
            // WAV output starts with the ASCII tag RIFF.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(data, 0, 4));

            NativeDecoderSettings* settings;
            CNativeDecoder* decoder = OpenDecoder(data, new DecoderOptions(), &settings);
            Assert.False(settings->HasVideo);
            long bytes = 0;
            FrameData* frame;
            while ((frame = NextFrame(decoder, 1)) != null)
            {
                bytes += frame->AudioDataSize;
                Module1.aax(frame->AudioBuffer);
                Module1.delete(frame);
            }
            // One second of 16-bit stereo is 44100 * 2 channels * 2 bytes = 176400 bytes, summed
            // across all audio frames.
            Assert.Equal(RATE * 2 * 2, bytes);
            Module1.nu(decoder, 1u);
            Module1.nv(settings, 1u);
        }

        [Fact]
        public void AMissingCodecOrAnUnreadableSourceFailsWithTheReason()
        {
            string guid = Guid.NewGuid().ToString();
            // Eight arbitrary bytes cannot be read as media, so Open must fail.
            MediaEncoder.SettingsDictionary[guid] = new MemoryHooks(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            NativeDecoderSettings* settings;
            string error;
            Assert.True(DecoderEngine.Open(guid, new DecoderOptions(), &settings, out error) == null);
            // On failure the settings pointer comes back null as well.
            Assert.True(settings == null);
            Assert.StartsWith("The source could not be read", error);

            MemoryEncoderSettings output = new MemoryEncoderSettings();
            output.OutputFormat = "mp4";
            output.VideoCodecName = "no_such_codec";
            output.VideoSize = new Resolution(64, 48);
            using (TestEncoder encoder = new TestEncoder())
            {
                // An unknown codec name makes AddEncoder fail, puts the name in LastError and
                // leaves no settings entry under its GuidID.
                Assert.False(encoder.AddEncoder(output));
                Assert.Contains("no_such_codec", encoder.LastError);
                Assert.False(MediaEncoder.SettingsDictionary.ContainsKey(output.GuidID));
            }
        }
    }
}
