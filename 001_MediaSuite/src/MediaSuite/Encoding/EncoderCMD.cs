/*
 * Maps each output type to a container, codecs and extension, then runs one decode-to-encode pass
 * in a fresh MediaEncoder. The input is opened as a decoder whose audio is resampled to stereo at
 * 44100 Hz. An encoder for the output is set up from the settings and from the streams the decoder
 * found. Frames then move one at a time from DecodeFrame to EncodeFrame, between WriteHeader and
 * WriteTrailer. Encode wraps that pass: thrown exceptions and reported failures alike become
 * LastError and a false result, and the partial output is removed. Cancel only sets a flag that
 * the frame loop reads, so another thread can call it while Encode runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MediaSuite.Encoder;

namespace MediaSuite.Encoding
{
    /// <summary>
    /// Converts one input file to one output file in the container and codecs of the chosen
    /// output, through MediaEncoder; reports progress, can be cancelled, and leaves no output
    /// behind when it fails or is cancelled.
    /// </summary>
    public class EncoderCMD
    {
        /// <summary>
        /// The decoder's resampled output and the encoder's audio input both use these two values,
        /// so samples reach the encoder already at its rate and channel count.
        /// </summary>
        private const int AUDIO_SAMPLE_RATE = 44100;
        private const int AUDIO_CHANNELS = 2;

        private readonly EncoderCMDSettings m_settings;
        /// <summary>
        /// Set by Cancel and read once per decoded frame in Convert; volatile so a write from
        /// another thread is seen by the loop. Encode clears it first, so a Cancel made before
        /// Encode starts has no effect.
        /// </summary>
        private volatile bool m_cancel;

        /// <summary>
        /// Called with the part done, 0 to 1.
        /// </summary>
        public Action<double> Progress;

        public string LastError { get; private set; }

        public EncoderCMD(EncoderCMDSettings settings)
        {
            this.m_settings = settings;
        }

        public void Cancel()
        {
            this.m_cancel = true;
        }

        /// <summary>
        /// The container, video codec (null for audio only), audio codec and file extension of an
        /// output type.
        /// </summary>
        private static string[] Format(EncoderCMDOutput output)
        {
            // A null video codec at index 1 marks an audio-only output, and Convert skips video
            // for it. Types with no case of their own (h264, iOS, android, blackberry) fall to the
            // default row, libx264 and aac in mp4.
            switch (output)
            {
                case EncoderCMDOutput.xbox: return new[] { "asf", "wmv2", "wmav2", ".wmv" };
                case EncoderCMDOutput.mpeg4: return new[] { "mp4", "mpeg4", "aac", ".mp4" };
                case EncoderCMDOutput.divx: return new[] { "avi", "mpeg4", "libmp3lame", ".avi" };
                case EncoderCMDOutput.mp3: return new[] { "mp3", null, "libmp3lame", ".mp3" };
                case EncoderCMDOutput.wav: return new[] { "wav", null, "pcm_s16le", ".wav" };
                case EncoderCMDOutput.m4a: return new[] { "ipod", null, "aac", ".m4a" };
                case EncoderCMDOutput.flac: return new[] { "flac", null, "flac", ".flac" };
                default: return new[] { "mp4", "libx264", "aac", ".mp4" };
            }
        }

        public static string GetExtension(EncoderCMDOutput output)
        {
            // Index 3 holds the extension with its leading dot, e.g. ".wmv" for xbox or ".mp4" for
            // h264.
            return Format(output)[3];
        }

        /// <summary>
        /// Converts input into output; false, with LastError, on failure or cancel.
        /// </summary>
        public bool Encode(string input, string output)
        {
            this.m_cancel = false;
            this.LastError = null;
            bool done = false;
            try
            {
                // Convert reports its own failures through Fail; anything it throws lands in the
                // catch below, so LastError is set either way.
                done = this.Convert(input, output);
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            // Any result but true, whether failed, thrown or cancelled, removes the output.
            // File.Delete does nothing for a missing file. IO and access errors here are swallowed
            // so the LastError already set is what the caller sees.
            if (!done)
            {
                try
                {
                    File.Delete(output);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return done;
        }

        /// <summary>
        /// Returns false so that callers can write "return this.Fail(...)", and so the trailer step
        /// can chain it after "||".
        /// </summary>
        private bool Fail(string error)
        {
            this.LastError = error;
            return false;
        }

        private bool Convert(string input, string output)
        {
            string[] format = Format(this.m_settings.OutputType);
            bool audioOnly = format[1] == null;
            using (MediaEncoder encoder = new MediaEncoder())
            {
                encoder.MediaStreamer = true;
                FileDecoderSettings source = new FileDecoderSettings(input);
                // For audio-only outputs the decoder is told to skip video, so no picture is
                // decoded or scaled.
                source.IgnoreVideo = audioOnly;
                source.OutputAudioChannels = AUDIO_CHANNELS;
                source.OutputAudioSampleRate = AUDIO_SAMPLE_RATE;
                if (!encoder.AddDecoder(source))
                {
                    return this.Fail(encoder.LastError);
                }
                // Video is encoded only when the output takes video and the source has it; a video
                // source converted to mp3 keeps just its audio. When neither stream is usable the
                // conversion stops with the output type named in the message.
                bool hasVideo = !audioOnly && encoder.HasVideo(source.GuidID);
                bool hasAudio = encoder.HasAudio(source.GuidID);
                if (!hasVideo && !hasAudio)
                {
                    return this.Fail("The input has nothing to convert to " + this.m_settings.OutputType + ".");
                }
                FileEncoderSettings target = new FileEncoderSettings(output);
                target.OutputFormat = format[0];
                target.EncodeVideo = hasVideo;
                target.EncodeAudio = hasAudio;
                target.VideoCodecName = format[1];
                target.AudioCodecName = format[2];
                target.AudioSampleRate = AUDIO_SAMPLE_RATE;
                target.AudioChannels = AUDIO_CHANNELS;
                target.AudioBitRate = 128000;
                // A ThreadCount of 0 or less becomes 1.
                target.EncoderThreads = Math.Max(this.m_settings.ThreadCount, 1);
                foreach (KeyValuePair<string, string> item in this.m_settings.MetaData)
                {
                    target.MetaData[item.Key] = item.Value;
                }
                // Only divx output gets an explicit fourcc; the other types keep the encoder's
                // default.
                if (this.m_settings.OutputType == EncoderCMDOutput.divx)
                {
                    target.VideoFourceCC = "DIVX";
                }
                // Picture size, frame rate and bit rate are set only when video is encoded.
                if (hasVideo)
                {
                    this.SetPicture(encoder, source.GuidID, target);
                }
                // "||" short-circuits, so WriteHeader runs only after AddEncoder has succeeded;
                // either failure reports the encoder's LastError.
                if (!encoder.AddEncoder(target) || !encoder.WriteHeader(target.GuidID))
                {
                    return this.Fail(encoder.LastError);
                }
                // Progress is reported only when this is positive, so a source of unknown duration
                // (0) gives no progress calls.
                double duration = encoder.GetDurationSeconds(source.GuidID);
                while (encoder.DecodeFrame(source.GuidID))
                {
                    // Checked after each decode and before its encode, so a cancel stops at the
                    // next frame, at most one frame later.
                    if (this.m_cancel)
                    {
                        return this.Fail("Cancelled.");
                    }
                    double time = encoder.GetCurrentFrameTime();
                    if (!encoder.EncodeFrame(target.GuidID))
                    {
                        return this.Fail(encoder.LastError);
                    }
                    if (this.Progress != null && duration > 0)
                    {
                        // Clamped so that a frame time past the probed duration, e.g. 61 s of 60
                        // s, still reports 1.0.
                        this.Progress(Math.Min(time / duration, 1.0));
                    }
                }
                // DecodeFrame returns false both at the end of the input and on a decode error;
                // only the end counts as success here.
                if (!encoder.IsDecoderEOF(source.GuidID))
                {
                    return this.Fail(encoder.LastError);
                }
                // The trailer is written only after the whole input has been encoded; a false
                // result turns into Fail with the encoder's error.
                return encoder.WriteTrailer(target.GuidID) || this.Fail(encoder.LastError);
            }
        }

        /// <summary>
        /// The output picture: the chosen size, or the source's, in even numbers; the source's
        /// frame rate as a time base.
        /// </summary>
        private void SetPicture(MediaEncoder encoder, string sourceGuid, FileEncoderSettings target)
        {
            Resolution size = encoder.GetOriginalVideoSize(sourceGuid);
            // The chosen size replaces the source's only when it is non-empty and both sides are
            // positive.
            if (!this.m_settings.VideoSize.IsEmpty && this.m_settings.VideoSize.Width > 0 && this.m_settings.VideoSize.Height > 0)
            {
                size = new Resolution((int)this.m_settings.VideoSize.Width, (int)this.m_settings.VideoSize.Height);
            }
            // "& ~1" clears the lowest bit, rounding each side down to an even number: 1281 × 721
            // becomes 1280 × 720.
            target.VideoSize = new Resolution(size.Width & ~1, size.Height & ~1);
            int numerator = 0;
            int denominator = 0;
            encoder.GetVideoDecoderFrameRate(sourceGuid, ref numerator, ref denominator);
            if (numerator > 0 && denominator > 0)
            {
                // Numerator and denominator are swapped on purpose: a frame rate of 30000/1001 fps
                // becomes a time base of 1001/30000 s per frame.
                target.VideoFrameRateNumerator = denominator;
                target.VideoFrameRateDenominator = numerator;
            }
            if (target.VideoCodecName != "libx264")
            {
                // libx264 keeps its own rate control; other codecs get four times the pixel count,
                // e.g. 1280 × 720 gives 3,686,400.
                target.VideoBitRate = target.VideoSize.Width * target.VideoSize.Height * 4;
            }
        }
    }
}
