/*
 * Checks that FileEncoderSettings writes to a real temporary file and that its Seek handles set,
 * end and size requests, then compares the bytes on disk.
 */
using System;
using System.IO;
using MediaSuite.Encoding;
using Xunit;

namespace MediaSuite.Tests
{
    public class EncodingTests
    {
        [Fact]
        public void FileEncoderSettingsWritesSeeksAndReportsItsSize()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            FileEncoderSettings settings = new FileEncoderSettings(path);
            try
            {
                Assert.True(settings.CanSeek);
                Assert.True(settings.Open());
                // Only 4 of the 5 bytes are written, because size decides, not the array length.
                Assert.Equal(4, settings.Write(new byte[] { 1, 2, 3, 4, 9 }, 4));
                Assert.Equal(4, settings.Seek(0, settings.FFSEEK_SIZE));
                Assert.Equal(1, settings.Seek(1, settings.FFSEEK_SET));
                // The position is 1 here, so the 7 overwrites the second byte instead of
                // appending.
                settings.Write(new byte[] { 7 }, 1);
                // Counting from the end of the 4-byte file, -1 lands on position 3.
                Assert.Equal(3, settings.Seek(-1, settings.FFSEEK_END));
                Assert.True(settings.Close());
                Assert.Equal(new byte[] { 1, 7, 3, 4 }, File.ReadAllBytes(path));
            }
            finally
            {
                settings.Dispose();
                File.Delete(path);
            }
        }
    }
}
