/*
 * Probes a file's length and formats by adding it as a decoder to a short-lived MediaEncoder,
 * reading the values the decoder found, and disposing the encoder before returning. If the file
 * can't be added, InvalidDataException carries the encoder's LastError. IsValidVideoPath and
 * IsValidAudioPath look only at the extension, ignoring case.
 */
using System;
using System.IO;
using MediaSuite.Encoder;

namespace MediaSuite.Encoding
{
    /// <summary>
    /// Duration, picture size, frame rate and audio format of a video file, probed through
    /// MediaEncoder; ThumbnailData holds a BGR24 picture when one was made.
    /// </summary>
    public class VideoInfo
    {
        /// <summary>
        /// Lowercase with the dot, as they are compared against Path.GetExtension after
        /// ToLowerInvariant; a path with no extension gives "" and matches none.
        /// </summary>
        private static readonly string[] EXTENSIONS = { ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".asf", ".mkv", ".webm", ".flv", ".mpg", ".mpeg", ".3gp", ".ts", ".vob", ".ogv" };

        public string Path { get; private set; }
        public TimeSpan Duration { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public double FrameRate { get; private set; }
        public int AudioChannels { get; private set; }
        public int AudioSampleRate { get; private set; }
        /// <summary>
        /// GetFromPath leaves this null; it has a public setter so a thumbnail made later can be
        /// stored here.
        /// </summary>
        public byte[] ThumbnailData { get; set; }

        public static bool IsValidVideoPath(string path)
        {
            return Array.IndexOf(EXTENSIONS, System.IO.Path.GetExtension(path).ToLowerInvariant()) >= 0;
        }

        public static VideoInfo GetFromPath(string path)
        {
            using (MediaEncoder encoder = new MediaEncoder())
            {
                // Neither kind of stream is ignored here, so the audio format is read from the
                // same decoder as the video.
                FileDecoderSettings settings = new FileDecoderSettings(path);
                if (!encoder.AddDecoder(settings))
                {
                    throw new InvalidDataException(encoder.LastError);
                }
                VideoInfo info = new VideoInfo();
                info.Path = path;
                // The decoder reports seconds; 0 when the container gives no duration.
                info.Duration = TimeSpan.FromSeconds(encoder.GetDurationSeconds(settings.GuidID));
                Resolution size = encoder.GetOriginalVideoSize(settings.GuidID);
                info.Width = size.Width;
                info.Height = size.Height;
                int numerator = 0;
                int denominator = 0;
                encoder.GetVideoDecoderFrameRate(settings.GuidID, ref numerator, ref denominator);
                // The rate is numerator over denominator, e.g. 30000/1001 gives about 29.97; a
                // denominator of 0 or less gives 0.
                info.FrameRate = denominator > 0 ? (double)numerator / denominator : 0;
                info.AudioChannels = encoder.GetAudioChannels(settings.GuidID);
                info.AudioSampleRate = encoder.GetAudioSampleRate(settings.GuidID);
                return info;
            }
        }
    }

    /// <summary>
    /// Duration and audio format of an audio file, probed through MediaEncoder.
    /// </summary>
    public class AudioInfo
    {
        private static readonly string[] EXTENSIONS = { ".mp3", ".wav", ".m4a", ".aac", ".flac", ".ogg", ".oga", ".opus", ".wma" };

        public string Path { get; private set; }
        public TimeSpan Duration { get; private set; }
        public int AudioChannels { get; private set; }
        public int AudioSampleRate { get; private set; }

        public static bool IsValidAudioPath(string path)
        {
            return Array.IndexOf(EXTENSIONS, System.IO.Path.GetExtension(path).ToLowerInvariant()) >= 0;
        }

        public static AudioInfo GetFromPath(string path)
        {
            using (MediaEncoder encoder = new MediaEncoder())
            {
                FileDecoderSettings settings = new FileDecoderSettings(path);
                // Only the audio stream is opened, so a video file also probes as audio.
                settings.IgnoreVideo = true;
                if (!encoder.AddDecoder(settings))
                {
                    throw new InvalidDataException(encoder.LastError);
                }
                AudioInfo info = new AudioInfo();
                info.Path = path;
                info.Duration = TimeSpan.FromSeconds(encoder.GetDurationSeconds(settings.GuidID));
                info.AudioChannels = encoder.GetAudioChannels(settings.GuidID);
                info.AudioSampleRate = encoder.GetAudioSampleRate(settings.GuidID);
                return info;
            }
        }
    }
}
