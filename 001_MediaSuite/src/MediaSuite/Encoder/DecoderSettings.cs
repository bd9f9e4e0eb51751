/*
 * Holds the options for one media decode as plain properties (stream choice, audio and video
 * output format, trimming, image filters, subtitles and overlays) and owns two unmanaged blocks
 * reached through pointers: a native decoder and a native settings structure. Dispose, with either
 * flag, ends in DisposeObject, which frees the decoder and then the settings block and nulls both
 * pointers. The virtual Open, Close, Read, Write and Seek members return fixed defaults here, so a
 * derived class overrides them to supply its own input. One settings object can refer to others
 * through BackgroundDecoderSettings and the overlay list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace MediaSuite.Encoder
{
    /// <summary>
    /// A mutable width and height pair; the fields are public, so every holder of a shared instance
    /// sees an in-place change.
    /// </summary>
    public class Resolution
    {
        public int Width;
        public int Height;

        public Resolution(int width, int height)
        {
            Width  = width;
            Height = height;
        }

        /// <summary>
        /// Writes zero explicitly, the same as the int defaults, so new Resolution() and new
        /// Resolution(0, 0) hold equal values.
        /// </summary>
        public Resolution()
        {
            Width  = 0; 
            Height = 0;
        }
    }

    public class DecoderSettings : ISettings, IDisposable
    {
        #region Surface Properties
        public int OutputAudioChannels { get; set; }
        public int OutputAudioSampleRate { get; set; }
        /// <summary>
        /// The U1 marshaling attributes make each bool cross to native code as a single byte
        /// instead of the four-byte default.
        /// </summary>
        public bool IgnoreAudio { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool IgnoreVideo { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool IgnoreSubtitle { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool DecodeSubtitle { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool BakeSubtitle { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public int AudioStreamIndex { get; set; }
        public int AudioStreamID { get; set; }
        public float AudioVolume { get; set; }
        public bool CreateBlankAudio { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public int VideoStreamIndex { get; set; }
        public int VideoStreamID { get; set; }
        public int SubtitleStreamIndex { get; set; }
        public int SubtitleStreamID { get; set; }
        /// <summary>
        /// Resolution is a class, so these properties hold references; changing Width on the
        /// returned object changes these settings without calling the setter.
        /// </summary>
        public Resolution OutputVideoSize { get; set; }
        public Resolution DisplayVideoSize { get; set; }
        public MediaPixelFormat VideoPixelFormat { get; set; }
        public int FrameRateNumerator { get; set; }
        public int FrameRateDenominator { get; set; }
        public int VideoFrameIndex { get; set; }
        public bool SyncVideo { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public string GuidID { get; set; }
        public string ProtocolName { get; set; }
        public bool StretchVideo { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool DeInterlace { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public long TrimStartByte { get; set; }
        public long TrimStopByte { get; set; }
        /// <summary>
        /// Typed as ValueType, these hold a boxed struct of any kind or null, and a reader must
        /// unbox to the exact stored type.
        /// </summary>
        public ValueType TrimStartTime { get; set; }
        public ValueType TrimStopTime { get; set; }
        public System.TimeSpan Duration { get; set; }
        public int ThreadCount { get; set; }
        public bool FastDecode { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public int ScaleFlags { get; set; }
        public int MaxAnalyze { get; set; }
        public int MaxProbe { get; set; }

        public bool CropVideo { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public Rect CropRect { get; set; }

        public bool PreConvertToYUV { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public float DiscontinuousThreshold { get; set; }

        public bool GrayScale { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool PhotoNegative { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool AnaglyphRedCyan { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool ReversedAnaglyphRedCyan { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool AnaglyphBlueYellow { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool ReverseAnaglyphBlueYellow { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool StackHorizontal { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public bool StackVertical { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double FocusAmount { get; set; }

        public int LevelsInMinimum { get; set; }
        public double LevelsGamma { get; set; }
        public int LevelsInMaximum { get; set; }
        public int LevelsOutMinimum { get; set; }
        public int LevelsOutMaximum { get; set; }

        public ValueType FadeInDuration { get; set; }
        public ValueType FadeOutDuration { get; set; }

        public ValueType EffectZoomStartRect { get; set; }
        public ValueType EffectZoomEndRect { get; set; }
        public double EffectZoomDuration { get; set; }
        public int EffectRotateDegree { get; set; }
        public System.Windows.Media.Color SubtitleTextColor { get; set; }
        public System.Windows.Media.Color SubtitleOutlineColor { get; set; }

        public bool ForcedSubtitlesOnly { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so adding or removing overlays
        /// through it changes these settings directly; with no setter, the list can only be
        /// replaced through the protected field.
        /// </summary>
        public List<OverlaySettings> OverlayList
        {
            get { return m_overlaySettingsList; }
        }

        /// <summary>
        /// Lets one settings object refer to another; disposing this object does not dispose the
        /// one held here.
        /// </summary>
        public DecoderSettings BackgroundDecoderSettings
        {
            get { return m_background_decoder_settings; }
            set { m_background_decoder_settings = value; }
        }
        #endregion

        #region Protected Properties
        private DecoderSettings m_background_decoder_settings;
        /// <summary>
        /// Raw unmanaged pointers owned by this object; DisposeObject frees what they point to, so
        /// a pointer assigned through the NativeSettings or NativeDecoder setters passes to this
        /// object's disposal.
        /// </summary>
        protected unsafe NativeDecoderSettings* m_nativeSettings;
        protected unsafe CNativeDecoder* m_nativeDecoder;
        protected string m_inputFile;
        protected System.IO.Stream m_stream;
        protected byte[] m_streamBuffer;
        protected List<OverlaySettings> m_overlaySettingsList;

        /// <summary>
        /// Not assigned in this class, so these read as 0 unless a derived class sets them.
        /// </summary>
        protected int READ_BUFFER_PADDING;
        protected int FFSEEK_SIZE;
        protected int FFSEEK_CUR;
        protected int FFSEEK_END;
        protected int FFSEEK_SET;
        #endregion

        public unsafe NativeDecoderSettings* NativeSettings
        {
            get
            {
                return m_nativeSettings;
            }
            set
            {
                m_nativeSettings = value;
            }
        }

        public virtual byte[] MarshalDataBuffer { get; set; }

        public virtual System.IO.Stream BaseStream { get; set; }

        public virtual bool CanRead { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        public virtual bool CanWrite { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        public virtual bool CanSeek { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// Finalizer path; the false flag changes nothing, since DisposeObject never reads its
        /// parameter.
        /// </summary>
        private void DisposeObjectOnFinalize()
        {
            DisposeObject(false);
        }

        /// <summary>
        /// Both branches end in DisposeObject, so explicit disposal and finalizer disposal free the
        /// same native memory.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                DisposeObject(true);
            }
            else
            {
                DisposeObjectOnFinalize();
            }
        }

        /// <summary>
        /// Frees the native decoder first and then the native settings; each pointer is nulled
        /// after freeing, so a repeated call finds both null and frees nothing.
        /// </summary>
        public unsafe void DisposeObject([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (this.m_nativeDecoder != null)
            {
                CNativeDecoder* nativeDecoder = this.m_nativeDecoder;
                if (nativeDecoder != null)
                {
                    // Called while the pointer is still live, before the decoder's memory is
                    // deleted.
                    CNativeDecoder.child_threads_exit(nativeDecoder);
                    NativeHeap.Delete((void*)nativeDecoder);
                }
                this.m_nativeDecoder = (CNativeDecoder*) null;
            }
            if (this.m_nativeSettings != null)
            {
                NativeDecoderSettings* decoderSettingsPtr = this.m_nativeSettings;
                // Reads three ints starting at byte offset 584 of the native settings block; the
                // first is treated as a pointer to a separate allocation, which is destroyed and
                // deleted only when nonzero.
                int* streamVector = (int*)((byte*)decoderSettingsPtr + 584);
                if (*streamVector != 0)
                {
                    NativeHeap.DestroyStreamVector(streamVector);
                    NativeHeap.Delete((void*)*streamVector);
                }
                // All three ints are cleared before the settings block itself is deleted.
                streamVector[0] = 0;
                streamVector[1] = 0;
                streamVector[2] = 0;
                NativeHeap.Delete((void*)decoderSettingsPtr);
                this.m_nativeSettings = (NativeDecoderSettings*) null;
            }
        }

        /// <summary>
        /// Default for a derived input source: reports success and does nothing.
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
        /// The base versions do no I/O: Read and Write report 0 bytes and Seek reports position 0,
        /// so a derived class overrides them to supply data.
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
            return 0L;
        }

        /// <summary>
        /// Empty hook that a derived class may override.
        /// </summary>
        public virtual void OnDecoderInitialized()
        {
        }

        public unsafe CNativeDecoder* NativeDecoder
        {
            get
            {
                return m_nativeDecoder;
            }
            set
            {
                m_nativeDecoder = value;
            }
        }

        /// <summary>
        /// The native value divided by 1000 is taken as milliseconds; for example 2,500,000 becomes
        /// 2500 ms, a 2.5-second TimeSpan. It uses m_nativeDecoder as is, so the decoder must be
        /// set and not yet disposed.
        /// </summary>
        public virtual unsafe System.TimeSpan GetStreamStartTime(int streamid)
        {
            return System.TimeSpan.FromMilliseconds((float)CNativeDecoder.GetStreamStartTime(this.m_nativeDecoder, streamid) / 1000.0);
        }

        /// <summary>
        /// Frees the native memory and then suppresses finalization, so the release does not run a
        /// second time from the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
