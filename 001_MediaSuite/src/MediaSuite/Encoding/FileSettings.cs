/*
 * Backs MediaEncoder's decoder and encoder settings with a file. The decoder side opens the path
 * read-only; the encoder side creates or truncates it for read-write. Both keep the open
 * FileStream in BaseStream, which Open sets and Close disposes and clears. They share that Close
 * and the Seek logic through FileHooks.
 */
using System.IO;
using MediaSuite.Encoder;

namespace MediaSuite.Encoding
{
    /// <summary>
    /// The hooks both file settings share, on their BaseStream.
    /// </summary>
    internal static class FileHooks
    {
        /// <summary>
        /// A whence value that asks for the stream's size instead of a move. All other whence
        /// values are cast to SeekOrigin, so 0, 1 and 2 mean Begin, Current and End, matching the
        /// codes the decoder constructor sets.
        /// </summary>
        public const int FFSEEK_SIZE = 65536;

        public static bool Close(ISettings settings)
        {
            // A null BaseStream still returns true, so closing twice, or before Open, is harmless.
            if (settings.BaseStream != null)
            {
                settings.BaseStream.Dispose();
                settings.BaseStream = null;
            }
            return true;
        }

        public static long Seek(ISettings settings, long pos, int whence)
        {
            return whence == FFSEEK_SIZE ? settings.BaseStream.Length : settings.BaseStream.Seek(pos, (SeekOrigin)whence);
        }
    }

    /// <summary>
    /// Decoder settings whose hooks read a file.
    /// </summary>
    public class FileDecoderSettings : DecoderSettings
    {
        public FileDecoderSettings(string path)
        {
            this.m_inputFile = path;
            this.FFSEEK_SIZE = FileHooks.FFSEEK_SIZE;
            this.FFSEEK_CUR = 1;
            this.FFSEEK_END = 2;
            this.FFSEEK_SET = 0;
            // The hooks read through this byte array of 32768 bytes.
            this.MarshalDataBuffer = new byte[32768];
            this.CanRead = true;
            this.CanSeek = true;
            // -1 names no stream for either kind.
            this.VideoStreamIndex = -1;
            this.AudioStreamIndex = -1;
            this.VideoPixelFormat = MediaPixelFormat.YUV420P;
        }

        public FileDecoderSettings(VideoInfo info)
            : this(info.Path)
        {
        }

        public override bool Open()
        {
            // FileStream throws when the file is missing or locked, and that exception leaves
            // Open. FileShare.Read lets other readers open the file meanwhile.
            this.BaseStream = new FileStream(this.m_inputFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            return true;
        }

        public override bool Close()
        {
            return FileHooks.Close(this);
        }

        public override int Read(byte[] buf, int size)
        {
            // Returns the number of bytes actually read, 0 at the end of the file.
            return this.BaseStream.Read(buf, 0, size);
        }

        public override long Seek(long pos, int whence)
        {
            return FileHooks.Seek(this, pos, whence);
        }
    }

    /// <summary>
    /// Encoder settings whose hooks write a file.
    /// </summary>
    public class FileEncoderSettings : EncoderSettings
    {
        public FileEncoderSettings(string path)
        {
            this.m_outputFile = path;
            this.CanSeek = true;
        }

        public override bool Open()
        {
            // FileMode.Create replaces any existing file, so output starts empty.
            this.BaseStream = new FileStream(this.m_outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            return true;
        }

        public override bool Close()
        {
            return FileHooks.Close(this);
        }

        public override int Write(byte[] buf, int size)
        {
            this.BaseStream.Write(buf, 0, size);
            // FileStream.Write writes everything or throws, so the full size is reported.
            return size;
        }

        public override long Seek(long pos, int whence)
        {
            return FileHooks.Seek(this, pos, whence);
        }
    }
}
