/*
 * Exercises MediaEncoder's frame handling on hand-built native frames: storing and loading by ID,
 * deleting, the byte FIFO, splitting and mixing audio, transitions, overlays, timestamps and
 * reset. TestEncoder exposes the protected current frame, transition and frame step, and it builds
 * test frames. VideoFrame fills every plane with one byte value, and AudioFrame packs the given
 * samples as S16 or S32. Each test sets Current, calls one MediaEncoder method and checks the
 * frame's fields, its buffers or the LastError text.
 */
using System;
using MediaSuite.Encoder;
using Xunit;

namespace MediaSuite.Tests
{
    /// <summary>
    /// MediaEncoder with its current frame and frame step reachable, as its own subclasses have.
    /// </summary>
    public unsafe class TestEncoder : MediaEncoder
    {
        /// <summary>
        /// Assigning only swaps the pointer, so the frame it replaces stays allocated and remains
        /// the caller's to free or store.
        /// </summary>
        public FrameData* Current
        {
            get { return this.m_CurrentFrameData; }
            set { this.m_CurrentFrameData = value; }
        }

        public CTransition* Transition
        {
            get { return this.m_CurrentTransition; }
        }

        /// <summary>
        /// Sets both forms of the video step, in timestamp units and in seconds, which have to
        /// agree; for example, 40000 goes with 0.04.
        /// </summary>
        public void SetFrameStep(int ptsIncrement, double secondsIncrement)
        {
            this.m_EncoderVideoPTSIncrement = ptsIncrement;
            this.m_EncoderVideoSecondsIncrement = secondsIncrement;
        }

        public static FrameData* NewFrame()
        {
            // Every test frame starts as a 160-byte block from Module1.@new.
            return Module1.qx((FrameData*)Module1.@new(160u));
        }

        public static FrameData* VideoFrame(AVPixelFormat format, int width, int height, byte value)
        {
            FrameData* frame = NewFrame();
            frame->MediaType = 0;
            frame->PixelFormat = format;
            frame->Width = width;
            frame->Height = height;
            byte* pixels;
            // Allocate returns the plane header and, through pixels, the buffer the planes point
            // into; both pointers are stored in the frame below.
            PictureHeader* picture = PictureFormats.Allocate(format, width, height, &pixels);
            int* bytesWide = stackalloc int[4];
            int* rows = stackalloc int[4];
            // Planes gives the number of planes and, for each plane, its visible bytes per row and
            // its row count.
            int planes = PictureFormats.Planes(format, width, height, bytesWide, rows);
            for (int p = 0; p < planes; p++)
            {
                for (int y = 0; y < rows[p]; y++)
                {
                    // Rows are reached with LineSizes as the stride and filled only over
                    // bytesWide, so any bytes past that in a row are left untouched.
                    new Span<byte>((byte*)picture->Planes[p] + y * picture->LineSizes[p], bytesWide[p]).Fill(value);
                }
            }
            frame->Picture = (int)picture;
            frame->PixelBuffer = (int)pixels;
            return frame;
        }

        /// <summary>
        /// An S16 (format 1) or S32 (format 2) frame at 1000 Hz holding the given samples.
        /// </summary>
        public static FrameData* AudioFrame(int format, int channels, params int[] samples)
        {
            FrameData* frame = NewFrame();
            // Format 1 gives 2 bytes per sample and any other format 4, so AudioFrame(1, 2, 1, 2,
            // 3, 4) holds 8 bytes.
            int bytes = format == 1 ? 2 : 4;
            byte* buffer = Module1.aat(samples.Length * bytes);
            for (int i = 0; i < samples.Length; i++)
            {
                if (format == 1)
                {
                    ((short*)buffer)[i] = (short)samples[i];
                }
                else
                {
                    ((int*)buffer)[i] = samples[i];
                }
            }
            // Samples are copied in the order given, so multi-channel data has to be passed
            // already interleaved.
            frame->MediaType = 1;
            frame->AudioBuffer = (int)buffer;
            frame->AudioDataSize = samples.Length * bytes;
            frame->SampleFormat = (AVSampleFormat)format;
            frame->Channels = channels;
            frame->SampleRate = 1000;
            return frame;
        }
    }

    public unsafe class FrameTests
    {
        /// <summary>
        /// Reads count 16-bit samples from a buffer whose address is kept in an int field.
        /// </summary>
        private static short[] Shorts(int buffer, int count)
        {
            return new Span<short>((void*)buffer, count).ToArray();
        }

        [Fact]
        public void StoreCopyLoadAndDeleteKeepOwnershipMarks()
        {
            using (TestEncoder encoder = new TestEncoder())
            {
                FrameData* video = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_YUV420P, 6, 4, 9);
                video->Seconds = 1.5;
                encoder.Current = video;
                FrameInfo copy = encoder.StoreCurrentFrame(true, true);
                Assert.NotNull(copy.ID);
                Assert.Equal(1.5, copy.TimeStamp);
                // Storing with the first flag true is expected to make a copy: the loaded frame is
                // a different pointer with its own pixel buffer, marked Stored and MarkForDelete,
                // and its plane 2 still holds 9.
                Assert.True(encoder.LoadStoredFrame(copy.ID, false));
                FrameData* stored = encoder.Current;
                Assert.True(stored != video);
                Assert.True(stored->Stored && stored->MarkForDelete);
                Assert.NotEqual(video->PixelBuffer, stored->PixelBuffer);
                PictureHeader* picture = (PictureHeader*)stored->Picture;
                Assert.Equal(9, ((byte*)picture->Planes[2])[1]);

                FrameData* audio = TestEncoder.AudioFrame(1, 2, 1, 2, 3, 4);
                encoder.Current = audio;
                // Stored with false, false, the frame itself is kept: it is marked Stored but not
                // for deletion, and its 4 S16 samples report 8 bytes.
                FrameInfo shared = encoder.StoreCurrentFrame(false, false);
                Assert.Equal(8, shared.AudioDataSize);
                Assert.True(audio->Stored && !audio->MarkForDelete);
                // Loading with true hands back the very same pointer and clears Stored, and the
                // entry is gone, since a second load of that ID fails.
                Assert.True(encoder.LoadStoredFrame(shared.ID, true));
                Assert.True(encoder.Current == audio);
                Assert.False(audio->Stored);
                Assert.False(encoder.LoadStoredFrame(shared.ID, false));
                encoder.DeleteCurrentFrame(true);
                Assert.True(encoder.Current == null);
                // A second delete with nothing current is expected to do nothing.
                encoder.DeleteCurrentFrame(true);

                encoder.DeleteStoredFrame(copy.ID);
                // A deleted ID reports -1.0 as its time.
                Assert.Equal(-1.0, encoder.GetStoredFrameTime(copy.ID));
                encoder.Current = video;
                // With false, video stays current; the call with true then removes it.
                encoder.DeleteCurrentFrame(false);
                Assert.True(encoder.Current == video);
                encoder.DeleteCurrentFrame(true);
            }
        }

        [Fact]
        public void FifoKeepsOrderAndRefusesToReadMoreThanItHolds()
        {
            using (FifoWrapper fifo = new FifoWrapper())
            {
                byte* data = stackalloc byte[] { 1, 2, 3, 4, 5 };
                byte* read = stackalloc byte[5];
                Assert.True(fifo.FifoWrite(data, 3));
                Assert.True(fifo.FifoWrite(data + 3, 2));
                Assert.True(fifo.FifoRead(read, 2));
                Assert.Equal(new byte[] { 1, 2 }, new Span<byte>(read, 2).ToArray());
                // Asking for 4 of the 3 held bytes fails and consumes nothing, as the size check
                // after it shows.
                Assert.False(fifo.FifoRead(read, 4));
                Assert.Equal(3, fifo.FifoSize());
                Assert.True(fifo.FifoRead(read, 3));
                Assert.Equal(new byte[] { 3, 4, 5 }, new Span<byte>(read, 3).ToArray());
            }
        }

        [Fact]
        public void WriteCurrentFrameToFifoTakesOnlyAudio()
        {
            using (TestEncoder encoder = new TestEncoder())
            using (FifoWrapper fifo = new FifoWrapper())
            {
                encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_RGB24, 2, 2, 1);
                // A picture is refused, because only audio goes into the FIFO.
                Assert.False(encoder.WriteCurrentFrameToFifo(fifo));
                encoder.DeleteCurrentFrame(true);

                encoder.Current = TestEncoder.AudioFrame(1, 1, 7, -7);
                // The whole 2-sample mono S16 frame, 4 bytes, is written.
                Assert.True(encoder.WriteCurrentFrameToFifo(fifo));
                short* read = stackalloc short[2];
                Assert.True(fifo.FifoRead((byte*)read, 4));
                Assert.Equal(new short[] { 7, -7 }, new Span<short>(read, 2).ToArray());
            }
        }

        [Fact]
        public void WritePartOfCurrentFrameToFifoSendsTheTailAndShortensTheFrame()
        {
            using (TestEncoder encoder = new TestEncoder())
            using (FifoWrapper fifo = new FifoWrapper())
            {
                // Two channels at 1000 Hz, S16: 4000 bytes a second.
                FrameData* frame = TestEncoder.AudioFrame(1, 2, 10, 11, 12, 13, 14, 15, 16, 17);
                frame->Pts = 1000000;
                encoder.Current = frame;
                // Keeping 16 bytes keeps the whole 16-byte frame, so nothing is sent, yet the call
                // still succeeds.
                Assert.True(encoder.WritePartOfCurrentFrameToFifo(fifo, 16));
                Assert.Equal(0, fifo.FifoSize());

                // Asked to keep 9 bytes, the frame ends with 8, and the other 8 bytes (samples 14
                // to 17) go to the FIFO.
                Assert.True(encoder.WritePartOfCurrentFrameToFifo(fifo, 9));
                Assert.Equal(8, frame->AudioDataSize);
                Assert.Equal(8, fifo.FifoSize());
                short* tail = stackalloc short[4];
                fifo.FifoRead((byte*)tail, 8);
                Assert.Equal(new short[] { 14, 15, 16, 17 }, new Span<short>(tail, 4).ToArray());
                // The 8 kept bytes last 8 / 4000 s = 2 ms, so the next time is 1000000 + 2000 =
                // 1002000, or 1.002 s.
                Assert.Equal(1002000, frame->NextPts);
                Assert.Equal(1.002, frame->NextSeconds, 9);

                frame->AudioDataSize = 0;
                // A frame with no audio bytes fails with the audio size error.
                Assert.False(encoder.WritePartOfCurrentFrameToFifo(fifo, 2));
                Assert.Equal("TEXT_MIXEDENCODER_ERROR_AUDIOSIZE", encoder.LastError);
                // The size is put back before the encoder is disposed with this frame still
                // current.
                frame->AudioDataSize = 8;
            }
        }

        [Fact]
        public void SplitAndQueueCurrentAudioFrameQueuesTheTail()
        {
            using (TestEncoder encoder = new TestEncoder())
            {
                FrameData* frame = TestEncoder.AudioFrame(1, 2, 1, 2, 3, 4, 5, 6, 7, 8);
                frame->Pts = 500000;
                frame->Seconds = 0.5;
                encoder.Current = frame;
                // Asked for more than the frame holds: the queued part shrinks to what is left
                // (11 bytes), then both odd sizes go down to even.
                FrameInfo queued = encoder.SplitAndQueueCurrentAudioFrame(5, 100);
                // The 4 kept bytes are one 2-channel sample pair, 1 ms at 4000 bytes a second, so
                // the frame's next time becomes 501000.
                Assert.Equal(4, frame->AudioDataSize);
                Assert.Equal(500000 + 1000, frame->NextPts);
                Assert.Equal(10, queued.AudioDataSize);

                Assert.True(encoder.LoadStoredFrame(queued.ID, true));
                FrameData* tail = encoder.Current;
                // The tail starts at the frame's fifth byte, so its first sample is 3.
                Assert.Equal(new short[] { 3, 4, 5, 6, 7 }, Shorts(tail->AudioBuffer, 5));
                // The tail begins where the kept part ends, at 501000; its 10 bytes last 2.5 ms,
                // giving 503500 and 0.5035 s.
                Assert.Equal(501000, tail->Pts);
                Assert.Equal(503500, tail->NextPts);
                Assert.Equal(0.5035, tail->NextSeconds, 9);
                Assert.True(tail->MarkForDelete);
                encoder.DeleteCurrentFrame(false);

                // The current part alone would take everything: it keeps all but one sample.
                encoder.Current = frame;
                // Now 4 bytes long, the frame keeps 2 bytes and queues 2.
                queued = encoder.SplitAndQueueCurrentAudioFrame(4, 2);
                Assert.Equal(2, frame->AudioDataSize);
                Assert.Equal(2, queued.AudioDataSize);

                // At 2 bytes the frame holds a single sample, which cannot be split, so null comes
                // back with the error.
                Assert.Null(encoder.SplitAndQueueCurrentAudioFrame(2, 2));
                Assert.Equal("TEXT_MIXEDENCODER_ERROR_NOTENOUGHAUDIOFORSPLIT", encoder.LastError);
                encoder.DeleteCurrentFrame(true);
            }
        }

        [Fact]
        public void MixAudioMixesWithVolumesAndClips()
        {
            using (TestEncoder encoder = new TestEncoder())
            using (FifoWrapper fifo = new FifoWrapper())
            {
                FrameData* s16 = TestEncoder.AudioFrame(1, 1, 1000, 30000, -30000, 0);
                encoder.Current = s16;
                // With an empty FIFO there is nothing to mix, and the frame keeps its samples, as
                // the next results show.
                Assert.Equal(MixAudioReturn.InsufficiantData, encoder.MixAudio(fifo, 1, 1));
                short* more = stackalloc short[] { 1000, 10000, -10000, 5 };
                fifo.FifoWrite((byte*)more, 8);
                // The first volume scales the frame and the second scales the FIFO data: 1000*0.5
                // + 1000*2 = 2500; 30000*0.5 + 10000*2 = 35000, clipped to 32767; -35000 is
                // clipped to -32768; and 0 + 5*2 = 10.
                Assert.Equal(MixAudioReturn.Success, encoder.MixAudio(fifo, 0.5, 2));
                Assert.Equal(new short[] { 2500, 32767, -32768, 10 }, Shorts(s16->AudioBuffer, 4));
                Assert.Equal(0, fifo.FifoSize());

                FrameData* s32 = TestEncoder.AudioFrame(2, 2, 2000000000, 4);
                encoder.Current = s32;
                int* other = stackalloc int[] { 2000000000, 6 };
                fifo.FifoWrite((byte*)other, 8);
                // S32 sums clip too: 2000000000 + 2000000000 stops at int.MaxValue, while 4 + 6
                // gives 10.
                Assert.Equal(MixAudioReturn.Success, encoder.MixAudio(fifo, 1, 1));
                Assert.Equal(new[] { int.MaxValue, 10 }, new Span<int>((void*)s32->AudioBuffer, 2).ToArray());

                s32->SampleFormat = AVSampleFormat.AV_SAMPLE_FMT_FLT;
                fifo.FifoWrite((byte*)other, 8);
                // Float samples are not mixed; the call fails with the mixer format error.
                Assert.Equal(MixAudioReturn.Error, encoder.MixAudio(fifo, 1, 1));
                Assert.Equal("TEXT_MIXEDENCODER_ERROR_AUDIOMIXERFORMAT", encoder.LastError);
                encoder.DeleteCurrentFrame(true);

                encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_BGR24, 2, 2, 0);
                // A picture as the current frame is ignored rather than treated as an error.
                Assert.Equal(MixAudioReturn.Ignored, encoder.MixAudio(fifo, 1, 1));
                encoder.DeleteCurrentFrame(true);
                // s16 was replaced without being freed, so it is made current again in order to
                // delete it.
                encoder.Current = s16;
                encoder.DeleteCurrentFrame(true);
            }
        }

        [Fact]
        public void BeginTransitionMakesEachConstructorFormAndReplacesThePrevious()
        {
            using (TestEncoder encoder = new TestEncoder())
            {
                encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_YUV420P, 8, 8, 0);
                TransitionType[] kinds =
                {
                    TransitionType.AccordionHorizontalDouble, TransitionType.BubblesStatic, TransitionType.PageFlipLeft,
                    TransitionType.Spin, TransitionType.CircleFill, TransitionType.RollLeft, TransitionType.Ripple,
                    TransitionType.RollInTopLeft, TransitionType.SwingIn, TransitionType.AlphaBlend, TransitionType.WipeRight
                };
                double duration = 1.0;
                foreach (TransitionType kind in kinds)
                {
                    // Durations run from 2.0 to 12.0, so each check shows that Transition points
                    // at the newest transition; the width comes from the 8x8 current frame.
                    Assert.True(encoder.BeginTransition(null, kind, ++duration), kind.ToString());
                    Assert.Equal(duration, encoder.Transition->Duration);
                    Assert.Equal(8, encoder.Transition->Width);
                }
                CWipeTransition* wipe = (CWipeTransition*)encoder.Transition;
                // The last kind was WipeRight, so the remaining transition is read as a wipe, and
                // its Direction is expected to be 3.
                Assert.Equal(3, wipe->Direction);
                // TransitionType.None returns false and leaves no transition at all.
                Assert.False(encoder.BeginTransition(null, TransitionType.None, 2.0));
                Assert.True(encoder.Transition == null);
                encoder.DeleteCurrentFrame(true);
            }
        }

        [Fact]
        public void OverlayImageChangesOnlyTheCoveredPixels()
        {
            using (TestEncoder encoder = new TestEncoder())
            {
                encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_RGB24, 4, 3, 10);
                // The 4x3 base, filled with 10, is stored under baseInfo.ID, which is the target
                // OverlayImage is given.
                FrameInfo baseInfo = encoder.StoreCurrentFrame(false, true);
                encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_RGB24, 2, 2, 200);
                // The expectations place the 2x2 overlay at column 3, row 1 of the 4x3 base, where
                // only one column by two rows fits; those pixels must read 200 and all others 10.
                encoder.OverlayImage(baseInfo.ID, 4, 3, 3, 1, 2, 2, 100);
                encoder.DeleteCurrentFrame(true);

                Assert.True(encoder.LoadStoredFrame(baseInfo.ID, false));
                PictureHeader* picture = (PictureHeader*)encoder.Current->Picture;
                for (int y = 0; y < 3; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        byte expected = (x == 3 && y >= 1) ? (byte)200 : (byte)10;
                        // Byte x*3+1 is the middle byte of each 3-byte RGB24 pixel, and each row
                        // is LineSizes[0] bytes long.
                        Assert.Equal(expected, ((byte*)picture->Planes[0])[y * picture->LineSizes[0] + x * 3 + 1]);
                    }
                }
            }
        }

        [Fact]
        public void TimestampsAreSetTogetherAndAdvanceByTheFrameStep()
        {
            using (TestEncoder encoder = new TestEncoder())
            {
                // With no current frame the call throws, and Assert.Throws requires exactly
                // Exception, not a subclass.
                Assert.Throws<Exception>(() => encoder.IncrementCurrentFrameTimes());
                encoder.Current = TestEncoder.AudioFrame(1, 1, 0);
                encoder.SetFrameStep(40000, 0.04);
                // Sets the current time to 100 and 0.0001 s and the next time to 40100 and 0.0401
                // s, all in one call.
                encoder.SetCurrentFrameAllTimestamps(100, 0.0001, 40100, 0.0401);
                // After one step, the current and the next values both read 40100 and 0.0401, the
                // next times that were set.
                encoder.IncrementCurrentFrameTimes();
                Assert.Equal(40100ul, encoder.GetCurrentFramePTS());
                Assert.Equal(0.0401, encoder.GetCurrentFrameTime(), 9);
                Assert.Equal(40100ul, encoder.GetCurrentFrameNextPTS());
                Assert.Equal(0.0401, encoder.GetCurrentFrameNextSeconds(), 9);
            }
        }

        [Fact]
        public void ResetEncoderFreesEverythingAndCanRunTwice()
        {
            TestEncoder encoder = new TestEncoder();
            // A picture, a kept store entry, a copied entry and a transition are all left for
            // ResetEncoder to release.
            encoder.Current = TestEncoder.VideoFrame(AVPixelFormat.AV_PIX_FMT_YUVA420P, 4, 4, 1);
            FrameInfo shared = encoder.StoreCurrentFrame(false, true);
            encoder.StoreCurrentFrame(true, true);
            Assert.True(encoder.BeginTransition(null, TransitionType.Weave, 1.0));
            encoder.ResetEncoder();
            // After the reset there is no current frame, and the stored entry can no longer be
            // loaded.
            Assert.True(encoder.Current == null);
            Assert.False(encoder.LoadStoredFrame(shared.ID, false));
            // A second reset on the emptied encoder must run without error, and so must the
            // Dispose after it.
            encoder.ResetEncoder();
            encoder.Dispose();
        }
    }
}
