/*
 * Holds an encoder's output, video, audio, subtitle and format settings alongside pointers to a
 * native encoder object and a native settings block. The constructor allocates and constructs the
 * native encoder and creates a 16384-byte marshal buffer. The virtual Open, Close, Read, Write and
 * Seek members return fixed values here. Dispose and the finalizer both route through
 * Dispose(bool) to DisposeObject, which tears down and frees each native object and nulls its
 * pointer, so later calls skip it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using MediaSuite;
using System.IO;


namespace MediaSuite.Encoder
{
    public class EncoderSettings: ISettings, IDisposable
    {    
        /// <summary>
        /// Allocates a raw native block with NativeRuntime.New and constructs a CNativeEncoder in
        /// it. On success, ownership passes to m_nativeEncoder. The try/finally deletes the raw
        /// block if Construct throws, so a failed construction leaves no orphaned allocation.
        /// </summary>
        public unsafe EncoderSettings () 
        {        
            CNativeEncoder* memory = (CNativeEncoder*)NativeRuntime.New(1912u);
            CNativeEncoder* encoder = null;
            bool constructed = false;
            try
            {
                if (memory != null)
                {
                    // If New returned null, Construct is skipped and encoder stays null, so
                    // m_nativeEncoder ends up null and DisposeObject has nothing to free.
                    encoder = memory->Construct();
                }
                // This flag is set only after Construct returns normally, so an exception from
                // Construct leaves it false and the finally block releases the memory.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    NativeRuntime.Delete((void*)memory);
                }
            }
            m_nativeEncoder = encoder;
            // This assignment goes through the virtual MarshalDataBuffer setter, so an override in
            // a derived type runs before that type's own constructor body.
            MarshalDataBuffer = new byte[16384];
            BaseStream = null;
        }

        /// <summary>
        /// The finalizer passes false but still reaches DisposeObject, so the native encoder and
        /// settings are freed even when Dispose is never called.
        /// </summary>
        ~EncoderSettings()
        {
            Dispose(false);      
        }
        
		public void Dispose() 
        {
            Dispose(true);
			// Suppressing finalization after the native objects are released keeps the finalizer
			// from walking the same teardown a second time.
			GC.SuppressFinalize(this);
		}
        /// <summary>
        /// MarshalAs U1 makes the bool marshal as a single byte. Open and Close report success
        /// unconditionally.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Open()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Close()
        {
            return true;
        }

        /// <summary>
        /// Read and Write ignore the buffer and size and report zero bytes, and Seek returns 0 for
        /// any position and whence.
        /// </summary>
        public virtual int Read(byte[] buf, int size)
        {
            return 0;
        }

        public virtual int Write(byte[] buf, int size)
        {
            return 0;
        }

        public virtual long Seek(long pos, int whence)
        {
            return 0;
        }
  
        public int FFSEEK_SIZE = 65536;
        /// <summary>
        /// The values 1, 2 and 0 match the C stdio SEEK_CUR, SEEK_END and SEEK_SET whence codes.
        /// </summary>
        public int FFSEEK_CUR = 1;
        public int FFSEEK_END = 2;
        public int FFSEEK_SET = 0;
        
        protected string m_outputStream;
        protected string m_outputFile;
        /// <summary>
        /// This pointer is never allocated in this class. It only arrives through the
        /// NativeSettings setter, and DisposeObject then releases and deletes it.
        /// </summary>
        protected unsafe NativeEncoderSettings* m_nativeSettings;
        protected unsafe CNativeEncoder* m_nativeEncoder;

        /// <summary>
        /// The setter stores the new pointer without touching the previous one. DisposeObject
        /// disposes and deletes whichever pointer is held at that time.
        /// </summary>
        unsafe public CNativeEncoder* NativeEncoder
        {
            get { return m_nativeEncoder; }
            set { m_nativeEncoder = value; }
        }

        //fields
        private string GuidIDField;
        public string GuidID
        {
            get
            {
                return this.GuidIDField;
            }
            set
            {
                this.GuidIDField = value;
            }
        }
        public string ProtocolName;
        public string OutputFormat;
        public string VideoFourceCC;
        public string VideoCodecName = null;
        public int VideoBitRate;
        public int VideoBitRateMax = 0;
        public Resolution VideoSize = new Resolution();
        public int VideoGopSize = 12;
        public int VideoFrameRateNumerator = 1001;
        public int VideoFrameRateDenominator = 30000;
        public bool SyncVideoFPS = true;
        public MediaPixelFormat VideoPixelFormat = MediaPixelFormat.YUV420P;
        /// <summary>
        /// Unlike MetaData, this dictionary is not created here and stays null until assigned.
        /// </summary>
        public Dictionary<string, string> VideoParamaters;

        protected byte[] MarshalDataBufferField;
        public virtual byte[] MarshalDataBuffer
        {
            get
            {
                return this.MarshalDataBufferField;
            }
            set
            {
                this.MarshalDataBufferField = value;
            }
        }

        private Stream BaseStreamField;
        public virtual Stream BaseStream
        {
            get
            {
                return this.BaseStreamField;
            }
            set
            {
                this.BaseStreamField = value;
            }
        }

        /// <summary>
        /// CanRead and CanWrite start true and CanSeek starts false. None of these flags is
        /// consulted by Read, Write or Seek in this class.
        /// </summary>
        private bool CanReadField = true;
        public virtual bool CanRead
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.CanReadField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.CanReadField = value;
            }
        }

        private bool CanWriteField = true;
        public virtual bool CanWrite
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.CanWriteField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.CanWriteField = value;
            }
        }

        private bool CanSeekField = false;
        public virtual bool CanSeek
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.CanSeekField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.CanSeekField = value;
            }
        }   

        unsafe public NativeEncoderSettings* NativeSettings
        {
            get { return m_nativeSettings; }
            set { m_nativeSettings = value; }
        }        

        private string AudioCodecNameField = null;
        public string AudioCodecName
        {
            get
            {
                return this.AudioCodecNameField;
            }
            set
            {
                this.AudioCodecNameField = value;
            }
        }
        private int AudioBitRateField = 0;
        public int AudioBitRate
        {
            get
            {
                return this.AudioBitRateField;
            }
            set
            {
                this.AudioBitRateField = value;
            }
        }
        private int AudioSampleRateField = 0;
        public int AudioSampleRate
        {
            get
            {
                return this.AudioSampleRateField;
            }
            set
            {
                this.AudioSampleRateField = value;
            }
        }

        private int AudioChannelsField = 0;
        public int AudioChannels
        {
            get
            {
                return this.AudioChannelsField;
            }
            set
            {
                this.AudioChannelsField = value;
            }
        }
        /// <summary>
        /// Audio fields start at zero or null, except AudioSync, which starts at 25.
        /// </summary>
        private int AudioSyncField = 25;
        public int AudioSync
        {
            get
            {
                return this.AudioSyncField;
            }
            set
            {
                this.AudioSyncField = value;
            }
        }
        private Dictionary<string, string> AudioParamatersField = null;
        public Dictionary<string, string> AudioParamaters
        {
            get
            {
                return this.AudioParamatersField;
            }
            set
            {
                this.AudioParamatersField = value;
            }
        }
        //subtitles
        private string SubtitleCodecNameField = null;
        public string SubtitleCodecName
        {
            get
            {
                return this.SubtitleCodecNameField;
            }
            set
            {
                this.SubtitleCodecNameField = value;
            }
        }
        /// <summary>
        /// By default video and audio are encoded and subtitles are not.
        /// </summary>
        private bool EncodeVideoField = true;
        public bool EncodeVideo
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.EncodeVideoField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.EncodeVideoField = value;
            }
        }
        private bool EncodeAudioField = true;
        public bool EncodeAudio
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.EncodeAudioField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.EncodeAudioField = value;
            }
        }
        private bool EncodeSubtitleField = false;
        public bool EncodeSubtitle
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.EncodeSubtitleField;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.EncodeSubtitleField = value;
            }
        }

        //codec specific settings
        private int EncoderThreadsField = 8;
        public int EncoderThreads
        {
            get
            {
                return this.EncoderThreadsField;
            }
            set
            {
                this.EncoderThreadsField = value;
            }
        } 

        //format specific settings
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();
        /// <summary>
        /// Typed as ValueType, so it holds any boxed struct value; it starts null.
        /// </summary>
        private ValueType MaxDelayField = null;
        public ValueType MaxDelay
        {
            get
            {
                return this.MaxDelayField;
            }
            set
            {
                this.MaxDelayField = value;
            }
        } 

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseOnDispose();
            }
            else
            {
                this.ReleaseOnFinalize();
            }
        }

        private void ReleaseOnDispose()
        {
            this.DisposeObject(true);
        }

        private void ReleaseOnFinalize()
        {
            this.DisposeObject(false);
        }

        /// <summary>
        /// This method is public, so it can run outside Dispose. Because each pointer is nulled
        /// after deletion, calling it again does nothing.
        /// </summary>
        public unsafe void DisposeObject([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            CNativeEncoder* encoder;
            NativeEncoderSettings* settings;
        
            if (m_nativeEncoder != null)
            {
                encoder = m_nativeEncoder;
                if (encoder != null)
                {
                    // The native Dispose runs before Delete so its teardown executes while the
                    // memory is still valid.
                    encoder->Dispose();
                    NativeRuntime.Delete((void*)encoder);
                }
                m_nativeEncoder = null;
            }

            if (m_nativeSettings != null)
            {
                settings = m_nativeSettings;
                // The storage object sits at a fixed byte offset of 2900 inside the settings
                // block, so this depends on the native layout. It is released before the enclosing
                // block is deleted.
                std.NativeSettingsStorage* storage = (std.NativeSettingsStorage*)((byte*)settings + 2900);
                ((std.NativeStorageBase*)storage)->Release();
                NativeRuntime.Delete((void*)settings);
                m_nativeSettings = null;
            }           
        }
    }
}
