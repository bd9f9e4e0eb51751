/*
 * Decodes a video from its start and keeps the pixels of the latest frame not later than
 * MaxSeconds. The first frame is always kept, even if it starts after MaxSeconds. Later frames
 * replace it until one lies beyond MaxSeconds, which is dropped and stops decoding. The caller's
 * FileDecoderSettings is switched to BGR24 with audio ignored before use. A nested MediaEncoder
 * subclass reads the current frame's native picture.
 */
using System;
using System.IO;
using MediaSuite.Encoder;

namespace MediaSuite.Encoding
{
    /// <summary>
    /// A picture of a video: decodes at most MaxSeconds of it at the settings' OutputVideoSize as
    /// BGR24 and gives the last picture's pixels, rows of width * 3 bytes.
    /// </summary>
    public class Thumbnail
    {
        private readonly FileDecoderSettings m_settings;

        public int MaxSeconds { get; set; }

        public Thumbnail(FileDecoderSettings settings)
        {
            this.m_settings = settings;
            this.MaxSeconds = 10;
        }

        /// <summary>
        /// Reaches the decoded frames, which MediaEncoder keeps to itself.
        /// </summary>
        private class PictureDecoder : MediaEncoder
        {
            /// <summary>
            /// Copies plane 0 row by row: each source row starts LineSizes[0] bytes after the one
            /// before, which can be more than width × 3, and only the first width × 3 bytes of it
            /// are taken. A width of 100 gives 300-byte rows. The row offset is computed as a long.
            /// </summary>
            public unsafe byte[] CopyPicture()
            {
                FrameData* frame = this.m_CurrentFrameData;
                PictureHeader* picture = (PictureHeader*)frame->Picture;
                int rowBytes = frame->Width * 3;
                byte[] pixels = new byte[rowBytes * frame->Height];
                for (int y = 0; y < frame->Height; y++)
                {
                    new Span<byte>((byte*)picture->Planes[0] + (long)y * picture->LineSizes[0], rowBytes).CopyTo(new Span<byte>(pixels, y * rowBytes, rowBytes));
                }
                return pixels;
            }
        }

        public byte[] GenerateThumbnail()
        {
            // These change the caller's settings object, which keeps BGR24 and IgnoreAudio
            // afterwards.
            this.m_settings.VideoPixelFormat = MediaPixelFormat.BGR24;
            this.m_settings.IgnoreAudio = true;
            using (PictureDecoder decoder = new PictureDecoder())
            {
                if (!decoder.AddDecoder(this.m_settings))
                {
                    throw new InvalidDataException(decoder.LastError);
                }
                if (!decoder.HasVideo(this.m_settings.GuidID))
                {
                    throw new InvalidDataException("The file has no video.");
                }
                byte[] pixels = null;
                while (decoder.DecodeFrame(this.m_settings.GuidID))
                {
                    // The "pixels != null" test keeps at least one picture, even when the very
                    // first frame starts after MaxSeconds.
                    if (pixels != null && decoder.GetCurrentFrameTime() > this.MaxSeconds)
                    {
                        // The frame is released both before breaking and after each copy, so no
                        // decoded frame is left held.
                        decoder.DeleteCurrentFrame(true);
                        break;
                    }
                    pixels = decoder.CopyPicture();
                    decoder.DeleteCurrentFrame(true);
                }
                // Still null here only when no frame decoded at all.
                if (pixels == null)
                {
                    throw new InvalidDataException(decoder.LastError);
                }
                return pixels;
            }
        }
    }
}
