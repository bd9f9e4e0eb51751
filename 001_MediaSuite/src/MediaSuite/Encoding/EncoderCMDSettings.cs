using System.Collections.Generic;
using System.Windows;

namespace MediaSuite.Encoding
{
    /// <summary>
    /// The outputs a conversion can make, spelled as the program parses them.
    /// </summary>
    public enum EncoderCMDOutput
    {
        h264,
        iOS,
        android,
        blackberry,
        xbox,
        mpeg4,
        divx,
        mp3,
        wav,
        m4a,
        flac
    }

    /// <summary>
    /// What a conversion makes: the output type, its metadata, encoder threads and picture size
    /// (empty keeps the source's size).
    /// </summary>
    public class EncoderCMDSettings
    {
        public EncoderCMDOutput OutputType = EncoderCMDOutput.h264;
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();
        public int ThreadCount = 1;
        public Size VideoSize = Size.Empty;
    }
}
