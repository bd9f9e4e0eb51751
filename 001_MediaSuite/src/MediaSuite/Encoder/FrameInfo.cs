/*
 * Holds one frame's ID, timestamp, audio data size, new-stream and time-update flags, and decoder
 * GUID.
 */
using System.Text;

namespace MediaSuite.Encoder
{
    public class FrameInfo
    {
        public string ID;
        public double TimeStamp;
        public int AudioDataSize;
        public bool NewStream;
        public bool NeedsTimeUpdate;
        public string DecoderGuid;
       
        /// <summary>
        /// The values assigned match the CLR defaults. ID is not assigned and stays null.
        /// </summary>
        public FrameInfo()
        {
            this.NeedsTimeUpdate = false;
            this.AudioDataSize = 0;
            this.NewStream = false;
            this.TimeStamp = 0.0;
            this.DecoderGuid = null;
        }
    }
}
