/*
 * Drives native media decoding and encoding from managed code. Every decoder and encoder is a
 * settings object in the static SettingsDictionary, keyed by a guid string. Each public method
 * looks the key up, casts the value to DecoderSettings or EncoderSettings, and then either
 * forwards the native pointers it holds to Module1 routines or reads fields at fixed byte offsets
 * of the native settings block. Frames pass through one working slot, m_CurrentFrameData: audio is
 * built into it from a FIFO or split off it, parked frames are loaded into it, timestamps and
 * flags are read and written on it, and EncodeFrame hands it to the native encoder, with the byte
 * at offset 153 deciding whether it is freed afterwards. BeginTransition builds the single
 * m_CurrentTransition from fields of the current frame, so a frame must be current first, while
 * RemoveDecoder and RemoveEncoder release native objects under a lock on the settings object and
 * every dispose path ends in ResetEncoder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using MediaSuite.Core;

namespace MediaSuite.Encoder
{
    using System.Security.Permissions;

    using Microsoft.Win32.SafeHandles;

    // ReSharper disable once InconsistentNaming
    public partial class MediaEncoder : IDisposable
    {
        /// <summary>
        /// Local container that holds all the ids of the streams so we can have a single point of 
        /// cleanup.
        /// </summary>
        public readonly LockingList<string> m_LocalIDs = new LockingList<string>();
        /// <summary>
        /// Shared by every MediaEncoder instance because it is static, so a guid registered through
        /// one instance can be used or removed through any other. Values are cast to
        /// DecoderSettings or EncoderSettings by whichever method reads them. Passing an encoder
        /// guid to a decoder method, or the reverse, makes that cast throw InvalidCastException,
        /// and only GetEncoderExpectedAudioPTS catches it.
        /// </summary>
        public readonly static ConcurrentDictionary<string, ISettings> SettingsDictionary = new ConcurrentDictionary<string, ISettings>();
        protected unsafe FrameData* m_DecodedFrameData;
        /// <summary>
        /// The working frame that the frame, timestamp, mixing and encoding methods act on, held as
        /// a raw native pointer. LoadStoredFrame, CreateAudioFrameFifoInCurrentFrame and
        /// AssignTempFrameToCurrentFrame set it. DeleteCurrentFrame, EncodeFrame and RemoveEncoder
        /// set it to null after they free the frame. Getters that throw on null use the
        /// FRAMETIMEFRAMENULL text; the others return a neutral value instead.
        /// </summary>
        protected unsafe FrameData* m_CurrentFrameData;
        /// <summary>
        /// Holds one saved copy of the current-frame pointer for the two Assign methods. Only the
        /// pointer is saved, not the frame, so freeing the frame through one field leaves the other
        /// pointing at released memory.
        /// </summary>
        unsafe FrameData* m_TempFrameData;
        /// <summary>
        /// Parked frames keyed by id, stored as IntPtr to native frame blocks. LoadStoredFrame and
        /// GetPointerToStoredFrame remove an entry when bRemove is true, and also clear byte 154 of
        /// that frame. DeleteStoredFrame removes the entry and frees the frame as well.
        /// </summary>
        protected readonly Dictionary<string, IntPtr> m_StoredFrames = new Dictionary<string, IntPtr>();
        /// <summary>
        /// Queue of FrameInfo entries whose ID names a frame in m_StoredFrames. RemoveEncoder
        /// drains it by loading each ID as the current frame and freeing the frames that carry the
        /// delete flag.
        /// </summary>
        protected ExtendedQueue<FrameInfo> m_SecondaryAudioStreamsFrameQueue = new ExtendedQueue<FrameInfo>();
        protected ExtendedQueue<FrameInfo> m_TransitionVideoStreamsFrameQueue = new ExtendedQueue<FrameInfo>();
        protected ExtendedQueue<FrameInfo> m_PrimaryVideoStreamsFrameQueue = new ExtendedQueue<FrameInfo>();
        public bool SkipCleanup;
        /// <summary>
        /// When true, EncodeFrame reports a native encode failure by returning false instead of
        /// throwing an Exception.
        /// </summary>
        public bool MediaStreamer;
        /// <summary>
        /// Holds the localized text of the most recent failure from the methods that set it.
        /// Nothing here clears it on success, so read it only right after a call has returned
        /// false, null or an error code.
        /// </summary>
        public string LastError = "";
        /// <summary>
        /// PTS step that IncrementCurrentFrameTimes and IncrementStoredFrameTimes add per video
        /// frame. ConvertVideoSecondsToPTS multiplies it by a frame number.
        /// </summary>
        protected int m_EncoderVideoPTSIncrement;
        /// <summary>
        /// Seconds step added together with m_EncoderVideoPTSIncrement when frame times are
        /// advanced. The two steps are separate fields, so they must describe the same frame length
        /// for a frame's PTS and seconds to stay in agreement.
        /// </summary>
        protected double m_EncoderVideoSecondsIncrement;
        /// <summary>
        /// Encoder frame rate. ConvertVideoSecondsToPTS uses it to turn seconds into a frame
        /// number, and BeginTransition passes it as the first value to every transition
        /// constructor.
        /// </summary>
        protected double m_EncoderVideoFramesPerSecond;
        /// <summary>
        /// The single active transition. BeginTransition releases the previous one through
        /// Module1.zq and Module1.delete before building a new one. It leaves the field null when
        /// no case matched or when the allocation returned null.
        /// </summary>
        protected unsafe CTransition* m_CurrentTransition;

        /// <summary>
        /// Only RemoveDecoder takes this lock, so it orders decoder removals against each other and
        /// against nothing else in this class.
        /// </summary>
        protected object m_lockObject = new object();

        /// <summary>
        /// Finalizer-side path chosen by Dispose(false); it does the same work as the other dispose
        /// helpers by calling ResetEncoder.
        /// </summary>
        private void _finalize()
        {
            this.ResetEncoder();
        }

        /// <summary>
        /// Path chosen by Dispose(true); its work is identical to _finalize, since both delegate to
        /// ResetEncoder.
        /// </summary>
        private void _Disposer()
        {
            this.ResetEncoder();
        }

        /// <summary>
        /// Public cleanup entry that ignores its disposing argument and calls ResetEncoder
        /// directly. Unlike Dispose(), it does not call GC.SuppressFinalize.
        /// </summary>
        public void DisposeObject([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this.ResetEncoder();
        }

        /// <summary>
        /// Returns the queue object itself, not a copy, so callers who enqueue or dequeue change
        /// the encoder's own queue. TransitionVideoQueue and SecondaryAudioQueue below work the
        /// same way.
        /// </summary>
        public ExtendedQueue<FrameInfo> PrimaryVideoQueue
        {
            get
            {
                return this.m_PrimaryVideoStreamsFrameQueue;
            }
        }

        public ExtendedQueue<FrameInfo> TransitionVideoQueue
        {
            get
            {
                return this.m_TransitionVideoStreamsFrameQueue;
            }
        }

        public ExtendedQueue<FrameInfo> SecondaryAudioQueue
        {
            get
            {
                return this.m_SecondaryAudioStreamsFrameQueue;
            }
        }

        /// <summary>
        /// Exposes the PTS step that IncrementCurrentFrameTimes adds. Together with
        /// EncoderSecondsIncrement it lets callers advance their own timestamps in the same units.
        /// </summary>
        public int EncoderPTSIncrement
        {
            get
            {
                return this.m_EncoderVideoPTSIncrement;
            }
        }

        public double EncoderSecondsIncrement
        {
            get
            {
                return this.m_EncoderVideoSecondsIncrement;
            }
        }

        #region Decoder Methods

        /// <summary>
        /// Removes the decoder.
        /// </summary>
        /// <param name="DecoderGuid">The decoder GUID.</param>
        /// <returns>A bool</returns>
        public unsafe bool RemoveDecoder(string DecoderGuid)
        {
            // Declared before the outer lock so the finally block can dispose it. msclr.@lock
            // takes the monitor of the object it is given and releases it when disposed.
            msclr.@lock @lock = null;
            // Holding m_lockObject makes the key check, the lookup and the removal one step with
            // respect to other RemoveDecoder calls. Two removals of the same guid therefore cannot
            // both release the native objects: the second finds the key gone and returns false.
            lock (this.m_lockObject)
            {
                // An unknown guid frees nothing and reports false.
                if (!SettingsDictionary.ContainsKey(DecoderGuid))
                {
                    return false;
                }

                // If the guid belongs to an encoder, this cast throws InvalidCastException before
                // any lock on the settings object is taken.
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];

                // Holds the monitor of the settings object while its native pointers are released
                // and cleared. Any other code that locks the same object sees the pointers either
                // before release or after they were set to null, never halfway.
                @lock = new msclr.@lock(currSettings);
                try
                {
                    // The decoder is released before its settings block. Each pointer is cleared
                    // right after its release, so a later pass through this code finds null and
                    // skips the call.
                    if (currSettings.NativeDecoder != null)
                    {
                        var decoder = currSettings.NativeDecoder;
                        // Module1.nu receives the decoder pointer together with the value 1u;
                        // nothing is done with the pointer afterwards except clearing the field.
                        Module1.nu(decoder, 1u);

                        currSettings.NativeDecoder = null;
                    }

                    if (currSettings.NativeSettings != null)
                    {
                        var nativeDecoderSettings = currSettings.NativeSettings;
                        // Same release-then-clear order for the native settings block, which goes
                        // to Module1.nv with 1u.
                        Module1.nv(nativeDecoderSettings, 1u);

                        currSettings.NativeSettings = null;
                    }

                    // Both removals key on currSettings.GuidID rather than the DecoderGuid
                    // argument, so they rely on the settings object carrying the same id it was
                    // registered under.
                    this.m_LocalIDs.Remove(currSettings.GuidID);

                    ISettings old = currSettings;
                    // TryRemove returns false without throwing if the key is already gone; both
                    // its result and its out value are discarded.
                    SettingsDictionary.TryRemove(currSettings.GuidID, out old);
                }
                finally
                {
                    ((IDisposable)@lock).Dispose();
                }
            }

            // Reached only after the key was found and its native objects were released.
            return true;
        }
        #endregion

        #region Encoding Methods

        /// <summary>
        /// Releases a registered encoder's native encoder and settings block, unregisters its guid,
        /// and then empties the secondary audio queue, freeing the queued frames that carry the
        /// delete flag. It locks only the settings object, not m_lockObject. It returns false for
        /// an unknown guid and true otherwise.
        /// </summary>
        public unsafe bool RemoveEncoder(string EncoderGuid)
        {
            msclr.@lock @lock = null;
            // An unknown guid returns false before any lock is taken or any native call is made.
            if (!SettingsDictionary.ContainsKey(EncoderGuid))
            {
                return false;
            }
            // Throws InvalidCastException if the guid names a decoder rather than an encoder.
            var currSettings = (EncoderSettings)SettingsDictionary[EncoderGuid];
            @lock = new msclr.@lock(currSettings);
            try
            {
                // Close the Encoder
                if (currSettings.NativeEncoder != null)
                {
                    CNativeEncoder* m_Encoder = currSettings.NativeEncoder;
                    if (m_Encoder != null)
                    {
                        // The encoder goes through Module1.abx and then Module1.delete, in that
                        // order. The field is cleared afterwards so later lookups on this settings
                        // object see null.
                        Module1.abx(m_Encoder);
                        Module1.delete(m_Encoder);
                    }
                    currSettings.NativeEncoder = null;
                }

                // Close the Settings
                if (currSettings.NativeSettings != null)
                { 
                    NativeEncoderSettings* m_EncoderSettings = currSettings.NativeSettings;
                    if (m_EncoderSettings != null)
                    {
                        // The settings block is addressed as raw bytes. The object at byte 2900
                        // inside it is passed to Module1.rr as a NativeStorageBase before
                        // Module1.delete frees the whole block, so that inner object is handled
                        // while its memory is still allocated.
                        std.NativeSettingsStorage* m_EncoderSettingsGuid = (std.NativeSettingsStorage*)((byte*)m_EncoderSettings + 2900);
                        Module1.rr((std.NativeStorageBase*)m_EncoderSettingsGuid);
                        Module1.delete(m_EncoderSettings);
                    }
                    currSettings.NativeSettings = null;
                }

                // Unregisters by the settings object's own GuidID before the queue is drained. The
                // guid is therefore already absent from SettingsDictionary while the queued frames
                // are being released.
                this.m_LocalIDs.Remove(currSettings.GuidID);
                ISettings old = currSettings;
                SettingsDictionary.TryRemove(currSettings.GuidID, out old);

                // Cleanup the audio queue in the encoder
                while (this.m_SecondaryAudioStreamsFrameQueue.Count > 0)
                {
                    // Drains every entry in the secondary audio queue. The loop does not check
                    // which encoder a queued frame came from.
                    FrameInfo frameInfo = this.m_SecondaryAudioStreamsFrameQueue.Dequeue();
                    // Passing true makes the parked frame current and removes it from
                    // m_StoredFrames. If the ID is not stored, m_CurrentFrameData keeps whatever
                    // it pointed at before this iteration.
                    this.LoadStoredFrame(frameInfo.ID, true);
                    FrameData* currData = this.m_CurrentFrameData;
                    // Only frames whose byte 153 equals 1 are freed. Any other frame has already
                    // been taken out of the store and stays in the current slot until the next
                    // iteration replaces the pointer.
                    if (*((byte*)currData + 153) == 1)
                    {
                        FrameData* delete = currData;
                        // Release order used throughout this class. A frame of media type 0 has
                        // its ints at bytes 12 and 16 passed to Module1.aaz. A frame of type 1 has
                        // its int at byte 40 passed to Module1.aax. Any other type releases
                        // nothing extra. Finally Module1.delete frees the frame block itself.
                        int mediaType = *(int*)((byte*)delete + 4);
                        if (mediaType == 0)
                        {
                            int pixels = *(int*)((byte*)delete + 12);
                            int refCounted = *(int*)((byte*)delete + 16);
                            Module1.aaz(pixels, refCounted);
                        }
                        else if (mediaType == 1)
                        {
                            Module1.aax(*(int*)((byte*)delete + 40));
                        }
                        Module1.delete(delete);
                        // Clearing the slot keeps later current-frame methods from reading the
                        // block that was just freed.
                        this.m_CurrentFrameData = (FrameData*)0;
                    }
                }
            }
            finally
            {
                ((IDisposable)@lock).Dispose();
            }

            // Returns true once the encoder was found, however many queued frames were freed.
            return true;
        }

        /// <summary>
        /// Passes the current frame to the encoder registered under EncoderGuid through
        /// Module1.abc. On failure it stores the localized native message in LastError, then
        /// returns false when MediaStreamer is true and throws an Exception with that text
        /// otherwise. On success it frees the current frame only if byte 153 is 1; otherwise the
        /// frame stays current for the caller to reuse or delete.
        /// </summary>
        public unsafe bool EncodeFrame(string EncoderGuid)
        {
            // Comparing MediaStreamer against this constant is the same as testing MediaStreamer
            // for true.
            bool ignoreError = true;
            // A missing encoder sets LastError, logs, and returns false even when MediaStreamer is
            // false. Only native encode failures can throw.
            if (!SettingsDictionary.ContainsKey(EncoderGuid))
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_ENCODERNOTFOUND");
                Logger.WriteLine("No encoder found in dictionary.");
                return false;
            }

            var currSettings = (EncoderSettings)SettingsDictionary[EncoderGuid];
            CNativeEncoder* Encoder = currSettings.NativeEncoder;

            // A missing current frame is reported through LastError and a false return, never
            // thrown, and nothing is passed to the encoder.
            FrameData* frameData = this.m_CurrentFrameData;
            if (frameData == null)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMEDATANULL");
                return false;
            }

            bool success = Module1.abc(Encoder, frameData);
            if (!success)
            {
                // The native error text from Module1.zn is wrapped in a managed string and passed
                // to Lang.GetText, in the same way the TEXT_ keys are passed elsewhere in this
                // class.
                string sError = Lang.GetText(new string(Module1.zn(currSettings.NativeEncoder)));
                this.LastError = sError;

                // Check wether or not we want to ignore this error
                if (this.MediaStreamer == ignoreError)
                {
                    return false;
                }

                throw new Exception(sError);
            }
            FrameData* currData = this.m_CurrentFrameData;
            // Freeing happens only after a successful encode, and only for frames whose byte 153
            // is 1, such as audio frames built with bMarkForDelete true or queued parts from
            // SplitAndQueueCurrentAudioFrame.
            if (*((byte*)currData + 153) == 1)
            {
                FrameData* delete = currData;
                int mediaType = *(int*)((byte*)delete + 4);
                if (mediaType == 0)
                {
                    int pixels = *(int*)((byte*)delete + 12);
                    int refCounted = *(int*)((byte*)delete + 16);
                    Module1.aaz(pixels, refCounted);
                }
                else if (mediaType == 1)
                {
                    Module1.aax(*(int*)((byte*)delete + 40));
                }
                Module1.delete(delete);
                // The slot is cleared once the frame is released, so the next current-frame call
                // sees null rather than freed memory.
                this.m_CurrentFrameData = (FrameData*)0;
            }                
            // Also true when the frame was encoded but kept because its byte 153 was not 1.
            return true;
        }

        /// <summary>
        /// Runs Module1.abb on the registered encoder's native object and returns its result. A
        /// failure copies the native message into LastError but, unlike EncodeFrame, never throws,
        /// whatever MediaStreamer holds. An unknown guid is only logged and leaves LastError
        /// unchanged.
        /// </summary>
        public unsafe bool WriteHeader(string EncoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(EncoderGuid))
            {
                Logger.WriteLine("No encoder found in dictionary.");
                return false;
            }

            var currSettings = (EncoderSettings)SettingsDictionary[EncoderGuid];

            // NativeEncoder is passed to Module1.abb exactly as stored on the settings object.
            bool success = Module1.abb(currSettings.NativeEncoder);

            if (!success)
            {
                this.LastError = Lang.GetText(new string(Module1.zn(currSettings.NativeEncoder)));
            }

            return success;
        }

        /// <summary>
        /// Counterpart of WriteHeader using Module1.aba, with the same lookup, the same LastError
        /// handling and the same logged false for an unknown guid.
        /// </summary>
        public unsafe bool WriteTrailer(string EncoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(EncoderGuid))
            {
                Logger.WriteLine("No encoder found in dictionary.");
                return false;
            }

            var currSettings = (EncoderSettings)SettingsDictionary[EncoderGuid];

            bool success = Module1.aba(currSettings.NativeEncoder);

            if (!success)
            {
                this.LastError = Lang.GetText(new string(Module1.zn(currSettings.NativeEncoder)));
            }

            return success;
        }
        #endregion

        #region Decoder Public Methods

        /// <summary>
        /// Reports the byte at offset 887 of the native decoder settings, the same byte
        /// SetDecoderEOF sets to 1; any nonzero value counts as true. Unlike most decoder queries
        /// here, it checks only that the guid exists and does not test NativeDecoder before reading
        /// NativeSettings.
        /// </summary>
        public unsafe bool IsDecoderEOF(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            return *((byte*)currSettings.NativeSettings + 887) != 0;
        }


		/// <summary>
		/// Sets byte 887 of the settings block to 1 so IsDecoderEOF reports true. An unknown guid
		/// is ignored without any error.
		/// </summary>
		public unsafe void SetDecoderEOF(string DecoderGuid) { if (SettingsDictionary.ContainsKey(DecoderGuid)) { var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid]; *(sbyte*)((byte*)currSettings.NativeSettings + 887) = 1; } }

		/// <summary>
		/// Forwards the decoder pointer to Module1.abs when the guid exists. It returns nothing and
		/// does not test NativeDecoder for null first.
		/// </summary>
		public unsafe void AddDecoderStartCap(string DecoderGuid) { if (SettingsDictionary.ContainsKey(DecoderGuid)) { var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid]; Module1.abs(currSettings.NativeDecoder); } }

        /// <summary>
        /// Returns false for an unknown guid or a decoder without a native object. Otherwise it
        /// returns the result of Module1.abq called with the requested width and height.
        /// </summary>
        public unsafe bool DecoderResizeOutputVideo(string DecoderGuid, Resolution size)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];

            if (currSettings.NativeDecoder == null)
            {
                return false;
            }

            bool success = Module1.abq(currSettings.NativeDecoder, size.Width, size.Height);
            return success;
        }

        /// <summary>
        /// Overload taking a long, passed unchanged to the Module1.abr overload that takes a long.
        /// An integer argument binds here, while a double binds to the seconds overload below, so
        /// calling with 10 and with 10.0 reaches different Module1.abr overloads.
        /// </summary>
        public unsafe bool DecoderSetPosition(string DecoderGuid, long seekByte)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];

            if (currSettings.NativeDecoder == null)
            {
                return false;
            }

            bool success = Module1.abr(currSettings.NativeDecoder, seekByte);
            return success;
        }

        /// <summary>
        /// Seconds overload: the double goes to the Module1.abr overload that takes a double, with
        /// the same false fallbacks as the long version.
        /// </summary>
        public unsafe bool DecoderSetPosition(string DecoderGuid, double seconds)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];

            if (currSettings.NativeDecoder == null)
            {
                return false;
            }

            bool success = Module1.abr(currSettings.NativeDecoder, seconds);
            return success;
        }
        #endregion


        /// <summary>
        /// Turns a time into a PTS by counting whole encoder frames: frames per second times
        /// seconds, truncated to an int, times the encoder's PTS increment. For example, 25 fps,
        /// 2.5 s and an increment of 40000 give 62.5, truncated to 62, and 62 × 40000 = 2,480,000.
        /// A time that falls between frames maps to the start of the frame it lies in.
        /// </summary>
        public ulong ConvertVideoSecondsToPTS(double seconds)
        {
            var framePosition = this.m_EncoderVideoFramesPerSecond * seconds;
            // The (int) cast applies to framePosition alone, so truncation happens before the
            // multiply and the product is computed in int arithmetic before it is widened to
            // ulong.
            var pts = (int)framePosition * this.m_EncoderVideoPTSIncrement;
            return (ulong)pts;
        }

        /// <summary>
        /// Returns Module1.abp's value for the decoder. An unknown guid and a missing native
        /// decoder both give 0, so a 0 result cannot be told apart from a real zero duration.
        /// </summary>
        public unsafe ulong GetVideoStreamDurationPTS(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abp(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// Audio counterpart through Module1.abo, with the same 0 result for an unknown guid or
        /// missing decoder.
        /// </summary>
        public unsafe ulong GetAudioStreamDurationPTS(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abo(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// PTS of the decoder's next video frame from Module1.abn. Its 0 fallback is the same value
        /// a stream starting at zero would report.
        /// </summary>
        public unsafe ulong GetDecoderNextVideoPTS(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abn(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// Seconds form of the next video time, from Module1.abm. Its fallback is a double 0.0,
        /// whereas the PTS forms return ulong 0.
        /// </summary>
        public unsafe double GetDecoderNextVideoSeconds(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abm(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// Next audio PTS from Module1.abl, with the same 0 fallbacks as the video form.
        /// </summary>
        public unsafe ulong GetDecoderNextAudioPTS(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abl(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// Next audio time in seconds from Module1.abk, 0.0 when the guid or the native decoder is
        /// missing.
        /// </summary>
        public unsafe double GetDecoderNextAudioSeconds(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abk(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// First video frame PTS from Module1.abj. A missing decoder gives 0, indistinguishable
        /// from a first frame at zero.
        /// </summary>
        public unsafe ulong GetFirstVideoFramePTSFromDecoder(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abj(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// First audio frame PTS from Module1.abi, with the same 0 fallbacks as the video form.
        /// </summary>
        public unsafe ulong GetFirstAudioFramePTSFromDecoder(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            var duration = Module1.abi(currSettings.NativeDecoder);
            return duration;
        }

        /// <summary>
        /// Passes the offset to Module1.abh only when both the guid and the native decoder exist.
        /// Otherwise the call does nothing and reports nothing.
        /// </summary>
        public unsafe void SetDecoderTSOffset(string DecoderGuid, long pts)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                if (currSettings.NativeDecoder != null)
                {
                    Module1.abh(currSettings.NativeDecoder, pts);
                }
            }
        }

        #region Transition Methods
        // ReSharper disable once InconsistentNaming
        public unsafe bool BeginTransition(string DecoderGuid, TransitionType tranType, double duration)
        {
            // Check to see if an existing transition exists, and if so clear it out
            if (this.m_CurrentTransition != null)
            {
                // BeginTransition first releases any existing transition through Module1.zq and
                // then Module1.delete, so calling it twice never leaves two transitions alive. The
                // field is nulled immediately, which means an unmatched TransitionType or a null
                // allocation below ends with no transition and a false return.
                CTransition* m_CurrentTransition = this.m_CurrentTransition;

                Module1.zq(m_CurrentTransition);
                Module1.delete(m_CurrentTransition);

                this.m_CurrentTransition = null;
            }

            // Pick the transition that we want to use, setting the encoder framerate, duration, and pixel format
            switch (tranType)
            {
                // Every case follows one pattern. It requests a block of the given size from
                // Module1.@new and, when that is not null, runs the type's Module1 constructor on
                // it with the encoder frame rate, the requested duration, the current frame's
                // AVPixelFormat from int index 6 (byte 24), the ints at indexes 7 and 8 (bytes 28
                // and 32), and per-type values. The current frame must therefore be non-null.
                // AccordionHorizontalSingle passes true, false as its two flags.
                case TransitionType.AccordionHorizontalSingle:
                    {
                        // Starts as null so the finally block has a defined pointer to hand to
                        // Module1.delete even if Module1.@new throws before assigning it.
                        CAccordianTransition* tran = (CAccordianTransition*)0;
                        // Becomes true only after the constructor returns or the allocation comes
                        // back null. If the constructor throws, the flag is still false and the
                        // finally block frees the raw block, so no half-built transition is ever
                        // stored.
                        bool allocSucceeded = false;
                        try
                        {
                            // 56 bytes for an accordion transition; each case requests the block
                            // size of its own transition type.
                            tran = (CAccordianTransition*)Module1.@new(56u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                // Module1.aar builds the transition in the block and returns it.
                                // The returned pointer, cast to CTransition*, becomes the current
                                // transition.
                                var accordianTransition = Module1.aar(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)accordianTransition;
                            }
                            else
                            {
                                // A null allocation is not treated as an exception. The transition
                                // stays null, allocSucceeded is set so nothing is freed, and the
                                // method returns false at the end.
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Same accordion constructor with both trailing flags true; this case differs from
                // the single form only in the second flag.
                case TransitionType.AccordionHorizontalDouble:
                    {
                        CAccordianTransition* tran = (CAccordianTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CAccordianTransition*)Module1.@new(56u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var accordianTransition = Module1.aar(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)accordianTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The vertical accordion forms pass false as the first flag; this single form
                // passes false, false.
                case TransitionType.AccordionVerticalSingle:
                    {
                        CAccordianTransition* tran = (CAccordianTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CAccordianTransition*)Module1.@new(56u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var accordianTransition = Module1.aar(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)accordianTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, true: vertical, with the same second flag as the horizontal double case.
                case TransitionType.AccordionVerticalDouble:
                    {
                        CAccordianTransition* tran = (CAccordianTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CAccordianTransition*)Module1.@new(56u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var accordianTransition = Module1.aar(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)accordianTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Bubbles requests 0x448 bytes, far larger than any other transition block, and
                // Module1.aaq takes one trailing flag, false here.
                case TransitionType.Bubbles:
                    {
                        CBubblesTransition* tran = (CBubblesTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CBubblesTransition*)Module1.@new(0x448u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var bubblesTransition = Module1.aaq(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)bubblesTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Same bubbles block size and constructor as Bubbles; only the trailing flag
                // changes, to true.
                case TransitionType.BubblesStatic:
                    {
                        CBubblesTransition* tran = (CBubblesTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CBubblesTransition*)Module1.@new(0x448u);
                            if (tran != null)
                            {
                                FrameData* currData = this.m_CurrentFrameData;
                                var bubblesTransition = Module1.aaq(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)bubblesTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The center transitions use 64-byte blocks and Module1.aap with two flags;
                // CenterAppear passes true, false.
                case TransitionType.CenterAppear:
                    {
                        CCenterTransition* tran = (CCenterTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCenterTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var frameData = this.m_CurrentFrameData;
                                var centerTransition = Module1.aap(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)frameData)[6], ((int*)frameData)[7], ((int*)frameData)[8], true, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)centerTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, false: the first flag separates appear from disappear in the center
                // cases.
                case TransitionType.CenterDisappear:
                    {
                        CCenterTransition* tran = (CCenterTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCenterTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var frameData = this.m_CurrentFrameData;
                                var centerTransition = Module1.aap(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)frameData)[6], ((int*)frameData)[7], ((int*)frameData)[8], false, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)centerTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // true, true: the rotate variants set the second flag.
                case TransitionType.CenterAppearRotate:
                    {
                        CCenterTransition* tran = (CCenterTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCenterTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var frameData = this.m_CurrentFrameData;
                                var centerTransition = Module1.aap(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)frameData)[6], ((int*)frameData)[7], ((int*)frameData)[8], true, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)centerTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, true: disappear combined with the rotate flag.
                case TransitionType.CenterDisappearRotate:
                    {
                        CCenterTransition* tran = (CCenterTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCenterTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var frameData = this.m_CurrentFrameData;
                                var centerTransition = Module1.aap(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)frameData)[6], ((int*)frameData)[7], ((int*)frameData)[8], false, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)centerTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Crumple and fold share an 80-byte block and Module1.aao; CrumpleLeft passes
                // true, true.
                case TransitionType.CrumpleLeft:
                    {
                        CCrumpleTransition* tran = (CCrumpleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCrumpleTransition*)Module1.@new(80u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var transition = Module1.aao(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)transition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, true: the right-hand crumple clears only the first flag.
                case TransitionType.CrumpleRight:
                    {
                        CCrumpleTransition* tran = (CCrumpleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCrumpleTransition*)Module1.@new(80u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var transition = Module1.aao(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)transition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // true, false: the fold forms clear the second flag. The second flag therefore
                // separates crumple from fold, and the first separates left from right.
                case TransitionType.FoldLeft:
                    {
                        CCrumpleTransition* tran = (CCrumpleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCrumpleTransition*)Module1.@new(80u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var transition = Module1.aao(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)transition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, false: right-hand fold, with both flags cleared.
                case TransitionType.FoldRight:
                    {
                        CCrumpleTransition* tran = (CCrumpleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CCrumpleTransition*)Module1.@new(80u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var transition = Module1.aao(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)transition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Disco uses the same flag layout as the center cases: a 64-byte block,
                // Module1.aan, and true, false for appear.
                case TransitionType.DiscoAppear:
                    {
                        CDiscoTransition* tran = (CDiscoTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDiscoTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var discoTransition = Module1.aan(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)discoTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // true, true: appear with the rotate flag.
                case TransitionType.DiscoAppearRotate:
                    {
                        CDiscoTransition* tran = (CDiscoTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDiscoTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var discoTransition = Module1.aan(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)discoTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, false: disappear without rotation.
                case TransitionType.DiscoDisappear:
                    {
                        CDiscoTransition* tran = (CDiscoTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDiscoTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var discoTransition = Module1.aan(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)discoTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, true: disappear with rotation.
                case TransitionType.DiscoDisappearRotate:
                    {
                        CDiscoTransition* tran = (CDiscoTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDiscoTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var discoTransition = Module1.aan(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)discoTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The door cases build through Module1.aam in 64-byte blocks. Horizontal open
                // passes false, true, so horizontal is false in the first flag.
                case TransitionType.DoorHorizontalOpen:
                    {
                        CDoorTransition* tran = (CDoorTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDoorTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var doorTransition = Module1.aam(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)doorTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // false, false: horizontal close; the second flag separates open from close.
                case TransitionType.DoorHorizontalClose:
                    {
                        CDoorTransition* tran = (CDoorTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDoorTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var doorTransition = Module1.aam(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)doorTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // true, true: vertical open.
                case TransitionType.DoorVerticalOpen:
                    {
                        CDoorTransition* tran = (CDoorTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDoorTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var doorTransition = Module1.aam(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)doorTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // true, false: vertical close.
                case TransitionType.DoorVerticalClose:
                    {
                        CDoorTransition* tran = (CDoorTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CDoorTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var doorTransition = Module1.aam(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)doorTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Page flips pass an int from 0 to 3, followed by true, to Module1.aal in 64-byte
                // blocks; Up uses 0.
                case TransitionType.PageFlipUp:
                    {
                        CFlipPageTransition* tran = (CFlipPageTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipPageTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipPageTransition = Module1.aal(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipPageTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Down uses 1, the same value Down takes in the peel, push, funnel, shuffle,
                // sprite and wipe cases.
                case TransitionType.PageFlipDown:
                    {
                        CFlipPageTransition* tran = (CFlipPageTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipPageTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipPageTransition = Module1.aal(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipPageTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Left uses 2.
                case TransitionType.PageFlipLeft:
                    {
                        CFlipPageTransition* tran = (CFlipPageTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipPageTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipPageTransition = Module1.aal(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipPageTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Right uses 3.
                case TransitionType.PageFlipRight:
                    {
                        CFlipPageTransition* tran = (CFlipPageTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipPageTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipPageTransition = Module1.aal(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipPageTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The flip-turn cases use 88-byte blocks and Module1.aak with three trailing ints.
                // The horizontal flip puts 4 in the second slot and 0 in the other two.
                case TransitionType.HorizontalFlip:
                    {
                        CFlipTurnTransition* tran = (CFlipTurnTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipTurnTransition*)Module1.@new(88u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipTurnTransition = Module1.aak(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0, 4, 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipTurnTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The vertical flip moves the 4 into the first slot.
                case TransitionType.VerticalFlip:
                    {
                        CFlipTurnTransition* tran = (CFlipTurnTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipTurnTransition*)Module1.@new(88u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipTurnTransition = Module1.aak(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4, 0, 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipTurnTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Spin moves the 4 into the third slot, so exactly one of the three ints is
                // nonzero in each flip-turn case.
                case TransitionType.Spin:
                    {
                        CFlipTurnTransition* tran = (CFlipTurnTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFlipTurnTransition*)Module1.@new(88u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var flipTurnTransition = Module1.aak(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0, 0, 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)flipTurnTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // CircleFill is built as a marbles transition in a 72-byte block, with 0x40, 0 and
                // false as the extra arguments to Module1.aaj.
                case TransitionType.CircleFill:
                    {
                        CMarblesTransition* tran = (CMarblesTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CMarblesTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var marbles = Module1.aaj(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0x40, 0, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)marbles;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Four cases share a 72-byte paint block and Module1.aai, differing only in the
                // final int; Fence passes 1.
                case TransitionType.Fence:
                    {
                        CPaintTransition* tran = (CPaintTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPaintTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var paintTransition = Module1.aai(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)paintTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Paint passes 2.
                case TransitionType.Paint:
                    {
                        CPaintTransition* tran = (CPaintTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPaintTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var paintTransition = Module1.aai(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)paintTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Rings passes 3. It is a different transition from Ring, which goes through the
                // scratch constructor with 7.
                case TransitionType.Rings:
                    {
                        CPaintTransition* tran = (CPaintTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPaintTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var paintTransition = Module1.aai(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)paintTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Bricks passes 4, the highest value given to Module1.aai here; no case passes 0.
                case TransitionType.Bricks:
                    {
                        CPaintTransition* tran = (CPaintTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPaintTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var paintTransition = Module1.aai(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)paintTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The peel and roll cases share a 72-byte block and Module1.aah with a direction
                // int, 0x40, 10 and a final flag; PeelUp passes direction 0 and false.
                case TransitionType.PeelUp:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0, 0x40, 10, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PeelDown is direction 1, still with false.
                case TransitionType.PeelDown:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1, 0x40, 10, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PeelLeft is direction 2.
                case TransitionType.PeelLeft:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2, 0x40, 10, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PeelRight is direction 3.
                case TransitionType.PeelRight:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3, 0x40, 10, false);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The roll cases repeat the peel directions and numbers with the final flag set to
                // true; RollUp uses direction 0.
                case TransitionType.RollUp:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0, 0x40, 10, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollDown: direction 1, flag true.
                case TransitionType.RollDown:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1, 0x40, 10, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollLeft: direction 2, flag true.
                case TransitionType.RollLeft:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2, 0x40, 10, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollRight: direction 3, flag true.
                case TransitionType.RollRight:
                    {
                        CPeelTransition* tran = (CPeelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPeelTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var peelTransition = Module1.aah(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3, 0x40, 10, true);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)peelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The funnel cases pass a direction from 0 to 3 to Module1.aag in 64-byte blocks;
                // Up is 0.
                case TransitionType.FunnelUp:
                    {
                        CFunnelTransition* tran = (CFunnelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFunnelTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var funnelTransition = Module1.aag(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)funnelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // FunnelDown is 1.
                case TransitionType.FunnelDown:
                    {
                        CFunnelTransition* tran = (CFunnelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFunnelTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var funnelTransition = Module1.aag(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)funnelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // FunnelLeft is 2.
                case TransitionType.FunnelLeft:
                    {
                        CFunnelTransition* tran = (CFunnelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFunnelTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var funnelTransition = Module1.aag(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)funnelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // FunnelRight is 3.
                case TransitionType.FunnelRight:
                    {
                        CFunnelTransition* tran = (CFunnelTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CFunnelTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var funnelTransition = Module1.aag(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)funnelTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The push cases follow the funnel numbering through Module1.aaf; PushUp is 0.
                case TransitionType.PushUp:
                    {
                        CPushTransition* tran = (CPushTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPushTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var pushTransition = Module1.aaf(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)pushTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PushDown is 1.
                case TransitionType.PushDown:
                    {
                        CPushTransition* tran = (CPushTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPushTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var pushTransition = Module1.aaf(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)pushTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PushLeft is 2.
                case TransitionType.PushLeft:
                    {
                        CPushTransition* tran = (CPushTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPushTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var pushTransition = Module1.aaf(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)pushTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // PushRight is 3.
                case TransitionType.PushRight:
                    {
                        CPushTransition* tran = (CPushTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CPushTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var pushTransition = Module1.aaf(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)pushTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Ripple takes an 80-byte block and passes 0x40 three times to Module1.aae.
                case TransitionType.Ripple:
                    {
                        CRippleTransition* tran = (CRippleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CRippleTransition*)Module1.@new(80u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var rippleTransition = Module1.aae(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0x40, 0x40, 0x40);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)rippleTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The scratch-based cases share a 64-byte block and Module1.aad with one int.
                // Static passes 2, and across these cases the values used are 2 and 4 through 9.
                case TransitionType.Static:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Slash passes 4.
                case TransitionType.Slash:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Laser passes 5.
                case TransitionType.Laser:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Fountain passes 6.
                case TransitionType.Fountain:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Ring passes 7 to the scratch constructor; Rings is a different case that goes
                // through the paint constructor.
                case TransitionType.Ring:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // VerticalLine passes 8.
                case TransitionType.VerticalLine:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 8);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // HorizontalLine passes 9, the highest value any scratch case uses.
                case TransitionType.HorizontalLine:
                    {
                        CScratchTransition* tran = (CScratchTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CScratchTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var scratchTransition = Module1.aad(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 9);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)scratchTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // Shuffle uses the shared 0 to 3 direction numbering through Module1.aac;
                // ShuffleUp is 0.
                case TransitionType.ShuffleUp:
                    {
                        CShuffleTransition* tran = (CShuffleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CShuffleTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var shuffleTransition = Module1.aac(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)shuffleTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // ShuffleDown is 1.
                case TransitionType.ShuffleDown:
                    {
                        CShuffleTransition* tran = (CShuffleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CShuffleTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var shuffleTransition = Module1.aac(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)shuffleTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // ShuffleLeft is 2.
                case TransitionType.ShuffleLeft:
                    {
                        CShuffleTransition* tran = (CShuffleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CShuffleTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var shuffleTransition = Module1.aac(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)shuffleTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // ShuffleRight is 3.
                case TransitionType.ShuffleRight:
                    {
                        CShuffleTransition* tran = (CShuffleTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CShuffleTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var shuffleTransition = Module1.aac(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)shuffleTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The roll-in cases use Module1.aab with a corner int and the same 0x40, 10 pair
                // the peel cases pass; TopLeft is corner 4.
                case TransitionType.RollInTopLeft:
                    {
                        CSlantRollIn* tran = (CSlantRollIn*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollIn*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantRollTransition = Module1.aab(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4, 0x40, 10);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantRollTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollInTopRight is corner 5.
                case TransitionType.RollInTopRight:
                    {
                        CSlantRollIn* tran = (CSlantRollIn*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollIn*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantRollTransition = Module1.aab(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5, 0x40, 10);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantRollTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollInBottomLeft is corner 6.
                case TransitionType.RollInBottomLeft:
                    {
                        CSlantRollIn* tran = (CSlantRollIn*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollIn*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantRollTransition = Module1.aab(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6, 0x40, 10);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantRollTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollInBottomRight is corner 7.
                case TransitionType.RollInBottomRight:
                    {
                        CSlantRollIn* tran = (CSlantRollIn*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollIn*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantRollTransition = Module1.aab(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7, 0x40, 10);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantRollTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The roll-out cases pass 200, 200 to Module1.aaa and number the corners
                // differently from roll-in. TopRight is 4 here, while TopLeft is 4 for roll-in, so
                // copying a corner value between the two families swaps left and right.
                case TransitionType.RollOutTopRight:
                    {
                        CSlantRollOutTransition* tran = (CSlantRollOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollOutTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var roll = Module1.aaa(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4, 200, 200);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)roll;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollOutTopLeft is 5.
                case TransitionType.RollOutTopLeft:
                    {
                        CSlantRollOutTransition* tran = (CSlantRollOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollOutTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var roll = Module1.aaa(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5, 200, 200);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)roll;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollOutBottomRight is 6.
                case TransitionType.RollOutBottomRight:
                    {
                        CSlantRollOutTransition* tran = (CSlantRollOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollOutTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var roll = Module1.aaa(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6, 200, 200);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)roll;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // RollOutBottomLeft is 7.
                case TransitionType.RollOutBottomLeft:
                    {
                        CSlantRollOutTransition* tran = (CSlantRollOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantRollOutTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var roll = Module1.aaa(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7, 200, 200);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)roll;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // The slant wipes use Module1.zz in 64-byte blocks and follow the roll-out corner
                // numbering; TopLeft is 5.
                case TransitionType.SlantWipeTopLeft:
                    {
                        CSlantWipeTransition* tran = (CSlantWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantWipeTransition = Module1.zz(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantWipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlantWipeTopRight is 4.
                case TransitionType.SlantWipeTopRight:
                    {
                        CSlantWipeTransition* tran = (CSlantWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantWipeTransition = Module1.zz(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantWipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlantWipeBottomLeft is 7.
                case TransitionType.SlantWipeBottomLeft:
                    {
                        CSlantWipeTransition* tran = (CSlantWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantWipeTransition = Module1.zz(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantWipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlantWipeBottomRight is 6.
                case TransitionType.SlantWipeBottomRight:
                    {
                        CSlantWipeTransition* tran = (CSlantWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlantWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slantWipeTransition = Module1.zz(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slantWipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The slide-in cases pass 0 to 8 to Module1.zy: edges 0 to 3 as Top, Bottom,
                // Right, Left, then corners 4 to 7, then center 8; Top is 0. Right comes before
                // Left in this numbering, unlike the Up, Down, Left, Right order of push and wipe.
                case TransitionType.SlideInTop:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInBottom is 1.
                case TransitionType.SlideInBottom:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInRight is 2.
                case TransitionType.SlideInRight:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInLeft is 3.
                case TransitionType.SlideInLeft:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInTopRight is 4, matching the roll-out and slant-wipe corner numbering.
                case TransitionType.SlideInTopRight:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInTopLeft is 5.
                case TransitionType.SlideInTopLeft:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInBottomRight is 6.
                case TransitionType.SlideInBottomRight:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInBottomLeft is 7.
                case TransitionType.SlideInBottomLeft:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideInCenter is 8, the only value above 7.
                case TransitionType.SlideInCenter:
                    {
                        CSlideInTransition* tran = (CSlideInTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideInTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideInTransition = Module1.zy(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 8);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideInTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The slide-out cases use Module1.zx with exactly the slide-in numbering;
                // SlideOutTop is 0.
                case TransitionType.SlideOutTop:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutBottom is 1.
                case TransitionType.SlideOutBottom:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutRight is 2.
                case TransitionType.SlideOutRight:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutLeft is 3.
                case TransitionType.SlideOutLeft:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutTopRight is 4.
                case TransitionType.SlideOutTopRight:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 4);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutTopLeft is 5.
                case TransitionType.SlideOutTopLeft:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 5);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutBottomRight is 6.
                case TransitionType.SlideOutBottomRight:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 6);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutBottomLeft is 7.
                case TransitionType.SlideOutBottomLeft:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 7);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SlideOutCenter is 8.
                case TransitionType.SlideOutCenter:
                    {
                        CSlideOutTransition* tran = (CSlideOutTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSlideOutTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var slideOutTransition = Module1.zx(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 8);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)slideOutTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The sprite cases use Module1.zw in 64-byte blocks with Up 0, Down 1, Left 2,
                // Right 3; SpriteUp is 0.
                case TransitionType.SpriteUp:
                    {
                        CSpriteTransition* tran = (CSpriteTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSpriteTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var spriteTransition = Module1.zw(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)spriteTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SpriteDown is 1.
                case TransitionType.SpriteDown:
                    {
                        CSpriteTransition* tran = (CSpriteTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSpriteTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var spriteTransition = Module1.zw(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)spriteTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SpriteLeft is 2.
                case TransitionType.SpriteLeft:
                    {
                        CSpriteTransition* tran = (CSpriteTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSpriteTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var spriteTransition = Module1.zw(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)spriteTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SpriteRight is 3.
                case TransitionType.SpriteRight:
                    {
                        CSpriteTransition* tran = (CSpriteTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSpriteTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var spriteTransition = Module1.zw(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)spriteTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The swing cases use a 72-byte block and Module1.zv with a flag followed by 2, 2;
                // SwingOut passes true.
                case TransitionType.SwingOut:
                    {
                        CSwingTransition* tran = (CSwingTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSwingTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var swingTransition = Module1.zv(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], true, 2, 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)swingTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // SwingIn differs from SwingOut only in passing false.
                case TransitionType.SwingIn:
                    {
                        CSwingTransition* tran = (CSwingTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSwingTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var swingTransition = Module1.zv(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], false, 2, 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)swingTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Swirl uses an 88-byte block and Module1.zu; clockwise passes 1.
                case TransitionType.SwirlClockWise:
                    {
                        CSwirlTransition* tran = (CSwirlTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSwirlTransition*)Module1.@new(88u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var swirlTransition = Module1.zu(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)swirlTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Anticlockwise passes 0.
                case TransitionType.SwirlAntiClockWise:
                    {
                        CSwirlTransition* tran = (CSwirlTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CSwirlTransition*)Module1.@new(88u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var swirlTransition = Module1.zu(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)swirlTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The venetian-blind cases pass 0 to 3 to Module1.zt in 72-byte blocks; Horizontal
                // is 0.
                case TransitionType.VenetianBlindsHorizontal:
                    {
                        CVenetianBlindsTransition* tran = (CVenetianBlindsTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CVenetianBlindsTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var blindTransition = Module1.zt(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)blindTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // VenetianBlindsVertical is 1.
                case TransitionType.VenetianBlindsVertical:
                    {
                        CVenetianBlindsTransition* tran = (CVenetianBlindsTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CVenetianBlindsTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var blindTransition = Module1.zt(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)blindTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // VenetianBlindsCheckered is 2.
                case TransitionType.VenetianBlindsCheckered:
                    {
                        CVenetianBlindsTransition* tran = (CVenetianBlindsTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CVenetianBlindsTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var blindTransition = Module1.zt(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)blindTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // VenetianBlindsDiamond is 3.
                case TransitionType.VenetianBlindsDiamond:
                    {
                        CVenetianBlindsTransition* tran = (CVenetianBlindsTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CVenetianBlindsTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var blindTransition = Module1.zt(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)blindTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The weave cases pass 0 to 3 to Module1.zs in 72-byte blocks. WeaveVertical is 0,
                // the reverse of the venetian-blind order, where Horizontal is 0.
                case TransitionType.WeaveVertical:
                    {
                        CWeaveTransition* tran = (CWeaveTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWeaveTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var weaveTransition = Module1.zs(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)weaveTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // WeaveHorizontal is 1.
                case TransitionType.WeaveHorizontal:
                    {
                        CWeaveTransition* tran = (CWeaveTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWeaveTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var weaveTransition = Module1.zs(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)weaveTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // WeaveJigsaw is 2.
                case TransitionType.WeaveJigsaw:
                    {
                        CWeaveTransition* tran = (CWeaveTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWeaveTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var weaveTransition = Module1.zs(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)weaveTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // Plain Weave is 3.
                case TransitionType.Weave:
                    {
                        CWeaveTransition* tran = (CWeaveTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWeaveTransition*)Module1.@new(72u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var weaveTransition = Module1.zs(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)weaveTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // The wipe cases use Module1.zr in 64-byte blocks with Up 0, Down 1, Left 2, Right
                // 3; WipeUp is 0.
                case TransitionType.WipeUp:
                    {
                        CWipeTransition* tran = (CWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var wipeTransition = Module1.zr(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 0);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)wipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // WipeDown is 1.
                case TransitionType.WipeDown:
                    {
                        CWipeTransition* tran = (CWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var wipeTransition = Module1.zr(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 1);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)wipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // WipeLeft is 2.
                case TransitionType.WipeLeft:
                    {
                        CWipeTransition* tran = (CWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var wipeTransition = Module1.zr(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 2);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)wipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
                // WipeRight is 3.
                case TransitionType.WipeRight:
                    {
                        CWipeTransition* tran = (CWipeTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CWipeTransition*)Module1.@new(64u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var wipeTransition = Module1.zr(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8], 3);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)wipeTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;

                // AlphaBlend is the only case with no arguments beyond the common six, in a
                // 56-byte block like the accordion cases.
                case TransitionType.AlphaBlend:
                    {
                        CAlphaBlendTransition* tran = (CAlphaBlendTransition*)0;
                        bool allocSucceeded = false;
                        try
                        {
                            tran = (CAlphaBlendTransition*)Module1.@new(56u);
                            if (tran != null)
                            {
                                var currData = this.m_CurrentFrameData;
                                var alphaBlendTransition = Module1.aas(tran, this.m_EncoderVideoFramesPerSecond, duration, (AVPixelFormat)((int*)currData)[6], ((int*)currData)[7], ((int*)currData)[8]);
                                allocSucceeded = true;
                                this.m_CurrentTransition = (CTransition*)alphaBlendTransition;
                            }
                            else
                            {
                                this.m_CurrentTransition = null;
                                allocSucceeded = true;
                            }
                        }
                        finally
                        {
                            if (!allocSucceeded)
                            {
                                Module1.delete(tran);
                            }
                        }
                    }
                    break;
            }

            // True exactly when a case matched and both the allocation and the construction
            // succeeded. A constructor that throws propagates its exception after the finally
            // block has freed the block.
            if (this.m_CurrentTransition != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Decoder queries

        /// <summary>
        /// Reads the byte at offset 884 of the native decoder settings. The guard tests
        /// NativeDecoder while the value comes from NativeSettings, so a decoder without a native
        /// decoder object reports false even if its settings block holds a nonzero byte there.
        /// </summary>
        public unsafe bool HasAudio(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return false;
            }
            bool hasAudio = *((byte*)currSettings.NativeSettings + 884) != 0;
            return hasAudio;
        }

        /// <summary>
        /// Int at settings offset 952, the same field CreateAudioFrameFifoInCurrentFrame copies
        /// into byte 52 of a new audio frame; 0 for an unknown guid or a missing decoder.
        /// </summary>
        public unsafe int GetAudioSampleRate(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            int sampleRate = *(int*)((byte*)currSettings.NativeSettings + 952);
            return sampleRate;
        }

        /// <summary>
        /// Int at offset 948. CreateAudioFrameFifoInCurrentFrame copies it to byte 64 of the frames
        /// it builds, and MixAudio reads it there to choose 2 bytes per sample for value 1 and 4
        /// bytes for value 2.
        /// </summary>
        public unsafe int GetAudioSampleFormat(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            int iSampleFormat = *(int*)((byte*)currSettings.NativeSettings + 948);
            return iSampleFormat;
        }

        /// <summary>
        /// Int at offset 944. It is copied to byte 56 of the frames built from a FIFO and serves as
        /// the channel count in the byte-rate arithmetic of the audio split methods.
        /// </summary>
        public unsafe int GetAudioChannels(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }
            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            int channels = *(int*)((byte*)currSettings.NativeSettings + 944);
            return channels;
        }

        /// <summary>
        /// Int at offset 956 of the settings block, 0 when the guid or the native decoder is
        /// missing.
        /// </summary>
        public unsafe int GetAudioFrameSize(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            int frameSize = *(int*)((byte*)currSettings.NativeSettings + 956);
            return frameSize;
        }

        /// <summary>
        /// Reads byte 885, the same byte GetCurrentFrameTime(string) uses to choose between its two
        /// time fields.
        /// </summary>
        public unsafe bool HasVideo(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return false;
            }
            bool hasVideo = *((byte*)currSettings.NativeSettings + 885) != 0;
            return hasVideo;
        }

        /// <summary>
        /// Starts from a default Resolution, which is returned unchanged for an unknown guid or a
        /// missing decoder, so callers get the default field values rather than an error.
        /// </summary>
        public unsafe Resolution GetOriginalVideoSize(string DecoderGuid)
        {
            var resolution = new Resolution();

            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return resolution;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return resolution;
            }
            // Width and height come from two adjacent ints at offsets 888 and 892.
            resolution.Width = *(int*)((byte*)currSettings.NativeSettings + 888);
            resolution.Height = *(int*)((byte*)currSettings.NativeSettings + 892);
            return resolution;
        }

        public unsafe Resolution GetOutputVideoSize(string DecoderGuid)
        {
            var resolution = new Resolution();

            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return resolution;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return resolution;
            }
            // The output size is read from offsets 300 and 296, with the width at the higher
            // offset, the reverse order of the fields GetOriginalVideoSize reads.
            resolution.Width = *(int*)((byte*)currSettings.NativeSettings + 300);
            resolution.Height = *(int*)((byte*)currSettings.NativeSettings + 296);
            return resolution;
        }

        /// <summary>
        /// Both ref values are zeroed first, so the caller gets 0/0 for an unknown guid or a
        /// missing decoder and must guard before dividing by the denominator.
        /// </summary>
        public unsafe void GetVideoDecoderFrameRate(string DecoderGuid, ref int frameRateNumerator, ref int frameRateDenominator)
        {
            frameRateNumerator = 0;
            frameRateDenominator = 0;

            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {

                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                if (currSettings.NativeDecoder != null)
                {
                    // The numerator and denominator are the ints at offsets 916 and 920 of the
                    // settings block.
                    frameRateNumerator = *(int*)((byte*)currSettings.NativeSettings + 916);
                    frameRateDenominator = *(int*)((byte*)currSettings.NativeSettings + 920);
                }
            }
        }

        /// <summary>
        /// Derives a per-frame PTS step in millionths of a second from the float frame rate at
        /// offset 912: 1 / rate × 1,000,000, truncated by the cast to ulong. At 25 fps the step is
        /// 40000; at 29.97 it is 33366.7, truncated to 33366.
        /// </summary>
        public unsafe ulong GetVideoDecoderPTSIncrement(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            float frameRate = *(float*)((byte*)currSettings.NativeSettings + 912);
            double increment = ((1.0 / ((double)frameRate)) * 1000000.0);
            return ((ulong)increment);
        }

        /// <summary>
        /// Prefers the double at offset 368 when it is greater than zero and otherwise falls back
        /// to the double at offset 904, so a zero or negative first value is never returned.
        /// </summary>
        public unsafe double GetDurationSeconds(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return 0;
            }
            if (*(double*)((byte*)currSettings.NativeSettings + 368) > 0.0)
            {
                return *(double*)((byte*)currSettings.NativeSettings + 368);
            }
            return *(double*)((byte*)currSettings.NativeSettings + 904);
        }
        #endregion

        #region Frame Memory Methods

        /// <summary>
        /// Frees the current frame when it carries the byte-153 flag or when forceDelete is true,
        /// using the release order described in RemoveEncoder, and then clears the slot. With
        /// neither condition met the frame stays in place; an empty slot makes the call a no-op.
        /// </summary>
        public unsafe void DeleteCurrentFrame([MarshalAs(UnmanagedType.U1)] bool forceDelete)
        {
            // forceDelete == true is the same as testing forceDelete.
            bool bWillForce = true;
            FrameData* curFrame = this.m_CurrentFrameData;
            if (curFrame != null && (*((byte*)curFrame + 153) == 1 || forceDelete == bWillForce))
            {
                FrameData* delete = curFrame;
                int mediaType = *(int*)((byte*)delete + 4);
                if (mediaType == 0)
                {
                    int pixels = *(int*)((byte*)delete + 12);
                    int refCounted = *(int*)((byte*)delete + 16);
                    Module1.aaz(pixels, refCounted);
                }
                else if (mediaType == 1)
                {
                    Module1.aax(*(int*)((byte*)delete + 40));
                }
                // The payload is released before the frame block, because the payload pointers are
                // read from inside that block.
                Module1.delete(delete);
                this.m_CurrentFrameData = (FrameData*)0;
            }
        }

        /// <summary>
        /// Stores the current frame through StoreCurrentFrame with the same copy and delete flags,
        /// then tags the returned FrameInfo with the decoder guid. The result is used without a
        /// null check, so StoreCurrentFrame must return an object.
        /// </summary>
        public FrameInfo StoreCurrentFrameForDecoder([MarshalAs(UnmanagedType.U1)] bool bCopyFrame, [MarshalAs(UnmanagedType.U1)] bool bMarkForDelete, string DecoderGuid)
        {
            var frameInfo = StoreCurrentFrame(bCopyFrame, bMarkForDelete);
            frameInfo.DecoderGuid = DecoderGuid;
            return frameInfo;
        }

        /// <summary>
        /// Makes a parked frame the current one. With bRemove true it also drops the id from
        /// m_StoredFrames and clears byte 154 of the frame, so the block belongs to the current
        /// slot alone. With false the frame stays parked and both places point at it. Returns false
        /// for an unknown id or a null entry.
        /// </summary>
        public unsafe bool LoadStoredFrame(string id, [MarshalAs(UnmanagedType.U1)] bool bRemove)
        {
            bool bWillRemove = true;
            if (!this.m_StoredFrames.ContainsKey(id))
            {
                return false;
            }
            void* frameData;
            IntPtr frame = this.m_StoredFrames[id];
            frameData = frame.ToPointer();
            // The slot is assigned before the null test, so a stored null pointer empties the
            // current slot even though the method returns false. An unknown id returns earlier and
            // leaves the slot untouched.
            this.m_CurrentFrameData = (FrameData*)frameData;

            if (frameData == null)
            {
                return false;
            }
            // Comparing against the local true is the same as testing bRemove directly.
            if (bRemove == bWillRemove)
            {
                this.m_StoredFrames.Remove(id);
                *(sbyte*)((byte*)this.m_CurrentFrameData + 154) = 0;
            }
            return true;
        }

        /// <summary>
        /// Same lookup and optional removal as LoadStoredFrame, but it hands the pointer back to
        /// the caller and leaves m_CurrentFrameData alone.
        /// </summary>
        protected unsafe FrameData* GetPointerToStoredFrame(string id, [MarshalAs(UnmanagedType.U1)] bool bRemove)
        {
            bool bWillRemove = true;
            if (!this.m_StoredFrames.ContainsKey(id))
            {
                return null;
            }
            void* currFramePtr;
            IntPtr currFrame = this.m_StoredFrames[id];
            currFramePtr = currFrame.ToPointer();

            var frameData = (FrameData*)currFramePtr;

            if (frameData == null)
            {
                return null;
            }
            // With bRemove true, the dictionary no longer references the frame, so the caller
            // becomes responsible for freeing it.
            if (bRemove == bWillRemove)
            {
                this.m_StoredFrames.Remove(id);
                *(sbyte*)((byte*)frameData + 154) = 0;
            }
            return frameData;
        }

        /// <summary>
        /// Frees a parked frame using the release order described in RemoveEncoder and removes its
        /// id. An entry holding a null pointer stays in the dictionary, and an unknown id is
        /// ignored.
        /// </summary>
        public unsafe void DeleteStoredFrame(string id)
        {
            if (this.m_StoredFrames.ContainsKey(id))
            {
                void* framePtr;
                IntPtr frame = this.m_StoredFrames[id];
                framePtr = frame.ToPointer();

                var frameData = (FrameData*)framePtr;
                if (frameData != null)
                {
                    FrameData* delete = frameData;
                    int mediaType = *(int*)((byte*)delete + 4);
                    if (mediaType == 0)
                    {
                        int pixels = *(int*)((byte*)delete + 12);
                        int refCounted = *(int*)((byte*)delete + 16);
                        Module1.aaz(pixels, refCounted);
                    }
                    else if (mediaType == 1)
                    {
                        Module1.aax(*(int*)((byte*)delete + 40));
                    }
                    Module1.delete(delete);

                    // The entry is removed only after the block is freed, and only inside the
                    // non-null branch.
                    this.m_StoredFrames.Remove(id);
                }
            }
        }

        /// <summary>
        /// Makes an independent copy of the current frame. It requests a 160-byte block (0xa0),
        /// runs Module1.qx on it, and lets CopyFrameData duplicate the header and payload. Returns
        /// null when there is no current frame, and null with LastError set when the copy fails.
        /// </summary>
        private unsafe FrameData* CopyFromCurrentFrame()
        {
            if (this.m_CurrentFrameData == null)
            {
                return null;
            }
            FrameData* allocatedFrame;
            FrameData* newFrame = (FrameData*)Module1.@new(0xa0u);
            bool allocSucceeded = false;
            // allocSucceeded covers only Module1.qx: if that throws, the raw block is deleted in
            // finally. A null block leaves allocatedFrame null, which CopyFrameData then rejects.
            try
            {
                if (newFrame != null)
                {
                    allocatedFrame = Module1.qx(newFrame);
                }
                else
                {
                    allocatedFrame = null;
                }
                allocSucceeded = true;
            }
            finally
            {
                if (!allocSucceeded)
                {
                    Module1.delete(newFrame);
                }
            }
            // On a failed copy only the frame block is deleted here; CopyFrameData has already
            // passed any video payload it created to Module1.aaz.
            if (!this.CopyFrameData(this.m_CurrentFrameData, allocatedFrame))
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_COPYFRAME");
                Module1.delete(allocatedFrame);
                return null;
            }
            return allocatedFrame;
        }

        /// <summary>
        /// Saves only the pointer; the frame itself is not copied.
        /// </summary>
        public unsafe void AssignCurrentFrameToTempFrame()
        {
            this.m_TempFrameData = this.m_CurrentFrameData;
        }

        /// <summary>
        /// Restores the saved pointer as it is. m_TempFrameData keeps its value, so both fields
        /// point at the same frame afterwards.
        /// </summary>
        public unsafe void AssignTempFrameToCurrentFrame()
        {
            this.m_CurrentFrameData = this.m_TempFrameData;
        }

        /// <summary>
        /// Releases a frame's payload by media type, and the frame block too when DeleteFrameStruct
        /// is true. It clears neither m_CurrentFrameData nor m_StoredFrames, so a caller that
        /// passes a frame held in one of them must clear that reference itself.
        /// </summary>
        private unsafe void DeleteFrameData(FrameData* inFrameData, [MarshalAs(UnmanagedType.U1)] bool DeleteFrameStruct)
        {
            bool bDelete = true;

            int mediaType = *(int*)((byte*)inFrameData + 4);
            if (mediaType == 0)
            {
                int pixels = *(int*)((byte*)inFrameData + 12);
                int refCounted = *(int*)((byte*)inFrameData + 16);
                Module1.aaz(pixels, refCounted);
            }
            else if (mediaType == 1)
            {
                Module1.aax(*(int*)((byte*)inFrameData + 40));
            }
            if (DeleteFrameStruct == bDelete)
            {
                Module1.delete(inFrameData);
            }
        }

        /// <summary>
        /// Copies a frame into an existing block: first a raw 160-byte copy of the header, then a
        /// fresh payload so the two frames do not share buffers. Video payloads come from
        /// Module1.zp and audio payloads from Module1.aay; any other media type returns false. Both
        /// pointers must be non-null.
        /// </summary>
        private unsafe bool CopyFrameData(FrameData* inFrameData, FrameData* outFrameData)
        {
            if (inFrameData == null || outFrameData == null)
            {
                return false;
            }

            // After this raw copy the output's payload fields still hold the input's pointers
            // until the branches below overwrite them.
            Module1.memcpy_s(outFrameData, 160u, inFrameData, 160u);
            int mediaType = *(int*)((byte*)inFrameData + 4);
            // Video: Module1.zp receives the input's int at byte 12, its pixel format at byte 24,
            // the ints at bytes 28 and 32, and the address of the output's byte 16. Its result is
            // stored at the output's byte 12.
            if (mediaType == 0)
            {
                *(int*)((byte*)outFrameData + 12) = (int)Module1.zp(*(int*)((byte*)inFrameData + 12), (AVPixelFormat)(*(int*)((byte*)inFrameData + 24)), *(int*)((byte*)inFrameData + 28), *(int*)((byte*)inFrameData + 32), (byte**)((byte*)outFrameData + 16));
                // Success requires both output fields to be nonzero; otherwise they are passed to
                // Module1.aaz and the copy reports false.
                if (*(int*)((byte*)outFrameData + 12) != 0 && *(int*)((byte*)outFrameData + 16) != 0)
                {
                    return true;
                }
                Module1.aaz(*(int*)((byte*)outFrameData + 12), *(int*)((byte*)outFrameData + 16));
                return false;
            }
            if (mediaType != 1)
            {
                return false;
            }
            // Audio: Module1.aay receives the input buffer at byte 40 and its size at byte 44. The
            // returned pointer is stored at the output's byte 40 as a 32-bit int, and the size
            // field keeps its copied value.
            var pcmBuffer = Module1.aay(*(int*)((byte*)inFrameData + 40), *(int*)((byte*)inFrameData + 44));
            *(int*)((byte*)outFrameData + 40) = (int)pcmBuffer;
            return pcmBuffer != null;
        }

        /// <summary>
        /// Forwards the decoder and pts to Module1.aav and returns its result; false for an unknown
        /// guid or a missing native decoder.
        /// </summary>
        public unsafe bool AddDecoderAudio(string DecoderGuid, long pts)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];

            if (currSettings.NativeDecoder == null)
                return false;
            return Module1.aav(currSettings.NativeDecoder, pts);
        }

        /// <summary>
        /// Counterpart through Module1.aau, with the same false fallbacks.
        /// </summary>
        public unsafe bool RemoveDecoderAudio(string DecoderGuid, long pts)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
                return false;
            return Module1.aau(currSettings.NativeDecoder, pts);
        }
        #endregion

        #region Frame PTS/Seconds queries

        /// <summary>
        /// Seconds of the current frame, the double at byte 112. Unlike GetCurrentFrameType and
        /// GetCurrentFrameDataSize, a missing frame throws here instead of returning a neutral
        /// value.
        /// </summary>
        public unsafe double GetCurrentFrameTime()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }

            return *(double*)((byte*)curFrameData + 112);
        }

        /// <summary>
        /// Reads a time from the decoder settings rather than from a frame. When byte 885, the byte
        /// HasVideo reads, is nonzero, the double at 928 is returned; otherwise the double at 936.
        /// -1.0 marks an unknown guid or a missing decoder, so it can be told apart from time zero.
        /// </summary>
        public unsafe double GetCurrentFrameTime(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return -1.0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return -1.0;
            }
            if (*((byte*)currSettings.NativeSettings + 885) != 0)
            {
                return *(double*)((byte*)currSettings.NativeSettings + 928);
            }
            return *(double*)((byte*)currSettings.NativeSettings + 936);
        }

        /// <summary>
        /// PTS of the current frame, the long at byte 104, reinterpreted as ulong; a negative
        /// stored value comes back as a very large number.
        /// </summary>
        public unsafe ulong GetCurrentFramePTS()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }

            return (ulong)(*(long*)((byte*)curFrameData + 104));
        }

        /// <summary>
        /// Next PTS, the long at byte 120, which the FIFO and split methods set to the frame's PTS
        /// plus its length.
        /// </summary>
        public unsafe ulong GetCurrentFrameNextPTS()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }

            return (ulong)(*(long*)((byte*)curFrameData + 120));
        }

        /// <summary>
        /// Next seconds, the double at byte 128. CreateAudioFrameFifoInCurrentFrame and
        /// WritePartOfCurrentFrameToFifo set it to next PTS / 1,000,000.
        /// </summary>
        public unsafe double GetCurrentFrameNextSeconds()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }

            return *(double*)((byte*)curFrameData + 128);
        }

        /// <summary>
        /// Maps the int at byte 4 to FrameType: 0 is Video, 1 is Audio, and any other value is
        /// Unknown; an empty slot gives None.
        /// </summary>
        public unsafe FrameType GetCurrentFrameType()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                return FrameType.None;
            }

            int fType = *(int*)((byte*)curFrameData + 4);

            if (fType == 0)
            {
                return FrameType.Video;
            }

            if (fType == 1)
            {
                return FrameType.Audio;
            }

            return FrameType.Unknown;
        }

        /// <summary>
        /// Three outcomes: 0 when no frame is current, -1 when the frame is not audio, and
        /// otherwise the audio byte count at offset 44. A real empty audio frame also gives 0.
        /// </summary>
        public unsafe int GetCurrentFrameDataSize()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                return 0;
            }
            if (*(int*)((byte*)curFrameData + 4) != 1)
            {
                return -1;
            }
            return *(int*)((byte*)curFrameData + 44);
        }

        /// <summary>
        /// Byte 156 of the current frame, set by SetCurrentFrameToPicture; false when nothing is
        /// current.
        /// </summary>
        public unsafe bool IsCurrentFramePicture()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                return false;
            }

            return *((byte*)curFrameData + 156) != 0;
        }

        /// <summary>
        /// Marks the current frame by setting byte 156 to 1; an empty slot is ignored without
        /// error.
        /// </summary>
        public unsafe void SetCurrentFrameToPicture()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData != null)
            {
                *(sbyte*)((byte*)curFrameData + 156) = 1;
            }
        }

        /// <summary>
        /// Writes the media-type int at byte 4: Video becomes 0, Audio 1, anything else -1. The
        /// release code picks which payload to free from this field, so it must match the payload
        /// the frame really holds; -1 makes release skip the payload altogether.
        /// </summary>
        public unsafe void SetCurrentFrameToNewFrameType(FrameType frameType)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData != null)
            {
                if (frameType == FrameType.Video)
                {
                    *(int*)((byte*)curFrameData + 4) = 0;
                }
                else if (frameType == FrameType.Audio)
                {
                    *(int*)((byte*)curFrameData + 4) = 1;
                }
                else
                {
                    *(int*)((byte*)curFrameData + 4) = -1;
                }
            }
        }

        /// <summary>
        /// Byte 136 of the current frame, where any nonzero value means true; a missing frame
        /// throws.
        /// </summary>
        public unsafe bool GetCurrentFrameDiscontinuous()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            return *((byte*)curFrameData + 136) != 0;
        }
        #endregion

        #region PTS and Seconds Methods

        /// <summary>
        /// Returns Module1.zd for the decoder, or 0 for an unknown guid. These offset getters and
        /// setters pass NativeDecoder on without the null test the query methods above apply.
        /// </summary>
        public unsafe long GetDecoderVideoPTSOffset(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            return Module1.zd(currSettings.NativeDecoder);
        }

        /// <summary>
        /// Audio offset from Module1.zf, with 0 for an unknown guid.
        /// </summary>
        public unsafe long GetDecoderAudioPTSOffset(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            return Module1.zf(currSettings.NativeDecoder);
        }

        /// <summary>
        /// Subtitle offset from Module1.zh, with 0 for an unknown guid.
        /// </summary>
        public unsafe long GetDecoderSubtitlePTSOffset(string DecoderGuid)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return 0;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            long offset = Module1.zh(currSettings.NativeDecoder);
            return offset;
        }

        /// <summary>
        /// The setters act only for a known guid and silently ignore any other; the video offset
        /// goes to Module1.zc.
        /// </summary>
        public unsafe void SetDecoderVideoPTSOffset(string DecoderGuid, long newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zc(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Audio offset goes to Module1.ze.
        /// </summary>
        public unsafe void SetDecoderAudioPTSOffset(string DecoderGuid, long newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.ze(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Subtitle offset goes to Module1.zg.
        /// </summary>
        public unsafe void SetDecoderSubtitlePTSOffset(string DecoderGuid, long newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zg(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// The next-PTS offsets take ulong values, unlike the signed offsets above; the video value
        /// goes to Module1.zk.
        /// </summary>
        public unsafe void SetDecoderVideoNextPTSOffset(string DecoderGuid, ulong newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zk(currSettings.NativeDecoder, newPTS);
            }

        }

        /// <summary>
        /// Audio next-PTS offset goes to Module1.zl.
        /// </summary>
        public unsafe void SetDecoderAudioNextPTSOffset(string DecoderGuid, ulong newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zl(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Subtitle next-PTS offset goes to Module1.zm.
        /// </summary>
        public unsafe void SetDecoderSubtitleNextPTSOffset(string DecoderGuid, ulong newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zm(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Forwards the decoder to Module1.abt when the guid exists; there is no result to check.
        /// </summary>
        public unsafe void ResetDecoderPTSCorrection(string DecoderGuid)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.abt(currSettings.NativeDecoder);
            }
        }

        /// <summary>
        /// Video start-cap offset goes to Module1.zi.
        /// </summary>
        public unsafe void SetDecoderVideoStartCapOffset(string DecoderGuid, long newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zi(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Audio start-cap offset goes to Module1.zj.
        /// </summary>
        public unsafe void SetDecoderAudioStartCapOffset(string DecoderGuid, long newPTS)
        {
            if (SettingsDictionary.ContainsKey(DecoderGuid))
            {
                var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
                Module1.zj(currSettings.NativeDecoder, newPTS);
            }
        }

        /// <summary>
        /// Stores pts as the long at byte 104. The seconds field at byte 112 is left unchanged, so
        /// the two can disagree until SetCurrentFrameSeconds or SetCurrentFrameAllTimestamps runs.
        /// </summary>
        public unsafe void SetCurrentFramePTS(ulong pts)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            *(long*)((byte*)curFrameData + 104) = (long)pts;
        }

        /// <summary>
        /// Counterpart that writes only the seconds field at byte 112, leaving the PTS alone.
        /// </summary>
        public unsafe void SetCurrentFrameSeconds(double seconds)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            *(double*)((byte*)curFrameData + 112) = seconds;
        }

        /// <summary>
        /// Writes all four time fields of the current frame in one call: PTS at 104, seconds at
        /// 112, next PTS at 120, next seconds at 128. Nothing ties them together, so the caller
        /// must pass consistent values.
        /// </summary>
        public unsafe void SetCurrentFrameAllTimestamps(ulong pts, double seconds, ulong nextPTS, double nextSeconds)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            *(long*)((byte*)curFrameData + 104) = (long)pts;
            *(double*)((byte*)this.m_CurrentFrameData + 112) = seconds;
            *(long*)((byte*)this.m_CurrentFrameData + 120) = (long)nextPTS;
            *(double*)((byte*)this.m_CurrentFrameData + 128) = nextSeconds;
        }

        /// <summary>
        /// Advances the current frame's PTS and seconds by one encoder video step, while next PTS
        /// and next seconds stay as they were. With a step of 40000 and 0.04, a frame at PTS 80000
        /// and 0.08 s moves to 120000 and 0.12 s.
        /// </summary>
        public unsafe void IncrementCurrentFrameTimes()
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            *(long*)((byte*)curFrameData + 104) += this.m_EncoderVideoPTSIncrement;
            // This pointer addresses the seconds double at byte 112 even though it is typed
            // FrameData*; it is dereferenced as a double.
            FrameData* secondsField = (FrameData*)((byte*)this.m_CurrentFrameData + 112);
            *(double*)secondsField += this.m_EncoderVideoSecondsIncrement;
        }

        /// <summary>
        /// Same one-step advance applied to a parked frame found by id; an unknown id or a null
        /// entry is ignored.
        /// </summary>
        public unsafe void IncrementStoredFrameTimes(string id)
        {
            if (this.m_StoredFrames.ContainsKey(id))
            {
                void* framePtr;
                IntPtr frame = this.m_StoredFrames[id];
                framePtr = frame.ToPointer();

                var frameData = (FrameData*)framePtr;
                if (frameData != null)
                {
                    *(long*)((byte*)frameData + 104) += this.m_EncoderVideoPTSIncrement;
                    *(double*)((byte*)frameData + 112) += this.m_EncoderVideoSecondsIncrement;
                }
            }
        }

        /// <summary>
        /// Seconds of a parked frame, or -1.0 when the id is unknown or its pointer is null.
        /// </summary>
        public unsafe double GetStoredFrameTime(string id)
        {
            if (!this.m_StoredFrames.ContainsKey(id))
            {
                return -1.0;
            }
            void* framePtr;
            IntPtr frame = this.m_StoredFrames[id];
            framePtr = frame.ToPointer();
            var frameData = (FrameData*)framePtr;
            if (frameData == null)
            {
                return -1.0;
            }
            return *(double*)((byte*)frameData + 112);
        }

        /// <summary>
        /// Writes val into byte 155 of the current frame as a bool; a missing frame throws.
        /// </summary>
        public unsafe void SetCurrentFrameNewStream([MarshalAs(UnmanagedType.U1)] bool val)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                throw new Exception(Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMETIMEFRAMENULL"));
            }
            *(bool*)((byte*)curFrameData + 155) = val;
        }
        #endregion

        #region Encoder Specific Methods
        /// <summary>
        /// Passes the parked base frame's int at byte 12, the current frame's int at byte 12 and
        /// its pixel format at byte 24, plus the given sizes and position, to Module1.abg. Only the
        /// base frame is looked up by id; the current frame is read without a null check, so a
        /// frame must be current.
        /// </summary>
        public unsafe void OverlayImage(string BaseImageStoredID, int baseWidth, int baseHeight, int overlayX, int overlayY, int overlayWidth, int overlayHeight, int Opacity)
        {
            if (this.m_StoredFrames.ContainsKey(BaseImageStoredID))
            {
                void* framePtr;
                IntPtr frame = this.m_StoredFrames[BaseImageStoredID];
                framePtr = frame.ToPointer();
                var frameData = (FrameData*)framePtr;
                if (frameData != null)
                {
                    FrameData* currentFrame = this.m_CurrentFrameData;
                    // Both frames contribute only their byte-12 field, and the pixel format comes
                    // from the current frame alone, so the two frames are expected to share that
                    // format.
                    Module1.abg(*(int*)((byte*)frameData + 12), *(int*)((byte*)currentFrame + 12), (AVPixelFormat)(*(int*)((byte*)currentFrame + 24)), baseWidth, baseHeight, overlayX, overlayY, overlayWidth, overlayHeight);
                }
            }
        }

        /// <summary>
        /// Reads one frame's worth of bytes from the FIFO and has Module1.zo combine them with the
        /// current audio frame's buffer, passing frame1Volume with the current frame's data and
        /// frame2Volume with the FIFO data. The frame's byte count at offset 44 sets how much is
        /// read, and the sample format at byte 64 sets the bytes per sample. A current frame is
        /// required.
        /// </summary>
        public unsafe MixAudioReturn MixAudio(FifoWrapper audioFifoBuffer, double frame1Volume, double frame2Volume)
        {
            // Non-audio frames give Ignored before anything is read from the FIFO.
            if (*(int*)((byte*)this.m_CurrentFrameData + 4) != 1)
            {
                return MixAudioReturn.Ignored;
            }
            int frameSize = *(int*)((byte*)this.m_CurrentFrameData + 44);
            // InsufficiantData leaves the FIFO untouched, so the same bytes are still there on a
            // later call.
            if (audioFifoBuffer.FifoSize() < frameSize)
            {
                return MixAudioReturn.InsufficiantData;
            }
            // The temporary buffer from Module1.aat is released through Module1.aax on every path
            // below, after success and after every failure.
            byte* mixBuffer = Module1.aat(frameSize);
            if (!audioFifoBuffer.FifoRead(mixBuffer, *(int*)((byte*)this.m_CurrentFrameData + 44)))
            {
                Module1.aax(mixBuffer);
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_FIFOAUDIOREAD");
                return MixAudioReturn.Error;
            }
            FrameData* frameData = this.m_CurrentFrameData;
            // Only sample formats 1 and 2 are mixed. Any other format is an Error, reported after
            // the FIFO bytes have already been consumed.
            int sampleFormat = *(int*)((byte*)frameData + 64);
            if (sampleFormat == 2)
            {
                int channels = *(int*)((byte*)frameData + 56);
                // Format 2 uses four bytes per sample per channel: 4096 bytes of stereo audio give
                // 4096 / (2 << 2) = 512 samples per channel.
                int sampleCount = *(int*)((byte*)frameData + 44) / (channels << 2);
                bool mixed = Module1.zo(*(int*)((byte*)frameData + 40), (AVSampleFormat)sampleFormat, channels, frame1Volume, mixBuffer, (AVSampleFormat)sampleFormat, channels, frame2Volume, sampleCount);
                Module1.aax(mixBuffer);
                if (!mixed)
                {
                    this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOMIXER");
                    return MixAudioReturn.Error;
                }
                return MixAudioReturn.Success;
            }
            else
            {
                if (sampleFormat != 1)
                {
                    Module1.aax(mixBuffer);
                    this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOMIXERFORMAT");
                    return MixAudioReturn.Error;
                }
                int channels = *(int*)((byte*)frameData + 56);
                // Format 1 uses two bytes per sample per channel, so the same 4096 stereo bytes
                // give 4096 / (2 << 1) = 1024 samples.
                int sampleCount = *(int*)((byte*)frameData + 44) / (channels << 1);
                bool mixed = Module1.zo(*(int*)((byte*)frameData + 40), (AVSampleFormat)sampleFormat, channels, frame1Volume, mixBuffer, (AVSampleFormat)sampleFormat, channels, frame2Volume, sampleCount);
                Module1.aax(mixBuffer);
                if (!mixed)
                {
                    this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOMIXER");
                    return MixAudioReturn.Error;
                }
                return MixAudioReturn.Success;
            }
        }

        /// <summary>
        /// Appends the whole current audio frame to a FIFO. The FIFO is first grown to its present
        /// size plus the frame's byte count, and then the buffer at byte 40 is written. Returns
        /// false for no frame, a non-audio frame or a failed reallocation, and otherwise
        /// FifoWrite's result.
        /// </summary>
        public unsafe bool WriteCurrentFrameToFifo(FifoWrapper fifoBuffer)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                return false;
            }
            if (*(int*)((byte*)curFrameData + 4) != 1)
            {
                return false;
            }
            if (!fifoBuffer.FifoReAlloc(fifoBuffer.FifoSize() + *(int*)((byte*)this.m_CurrentFrameData + 44)))
            {
                return false;
            }
            curFrameData = this.m_CurrentFrameData;
            // The buffer pointer is kept as a 32-bit int at byte 40 and is cast back to byte* for
            // the write.
            return fifoBuffer.FifoWrite((byte*)*(int*)((byte*)curFrameData + 40), *(int*)((byte*)curFrameData + 44));
        }

        /// <summary>
        /// Keeps the first newCurrentSize bytes in the current audio frame, appends the rest to the
        /// FIFO, shortens the frame, and recomputes its end time. A size at or beyond the frame's
        /// length changes nothing and returns true.
        /// </summary>
        public unsafe bool WritePartOfCurrentFrameToFifo(FifoWrapper fifoBuffer, int newCurrentSize)
        {
            var curFrameData = this.m_CurrentFrameData;

            if (curFrameData == null)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_INVALIDFRAMESPLIT");
                return false;
            }
            int frameSize = *(int*)((byte*)curFrameData + 44);
            if (frameSize <= 0)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOSIZE");
                return false;
            }
            if (newCurrentSize >= frameSize)
            {
                return true;
            }
            // Odd sizes are rounded down to an even byte count, so a request of 1001 keeps 1000
            // bytes.
            if (newCurrentSize % 2 != 0)
            {
                newCurrentSize--;
            }
            // With 4000 bytes and a request of 1000, the remaining 3000 bytes go to the FIFO.
            int remainingSize = frameSize - newCurrentSize;
            if (!fifoBuffer.FifoReAlloc(fifoBuffer.FifoSize() + remainingSize))
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOSPLITFIFOALLOC");
                return false;
            }
            // The FIFO receives the tail that starts right after the kept bytes, at buffer +
            // newCurrentSize.
            fifoBuffer.FifoWrite((byte*)(*(int*)((byte*)this.m_CurrentFrameData + 40) + newCurrentSize), remainingSize);
            // Kept duration in millionths of a second: bytes divided by (channels at byte 56 × the
            // value at byte 52, shifted left once). The multiply happens before the shift, so the
            // whole product is doubled. With 2 and 48000 the divisor is 192000, so 96000 kept
            // bytes last 0.5 s, or 500000.
            double keptDuration = ((double)newCurrentSize / (double)(*(int*)((byte*)curFrameData + 56) * *(int*)((byte*)curFrameData + 52) << 1)) * 1000000.0;
            var currentFrame = this.m_CurrentFrameData;
            *(int*)((byte*)currentFrame + 44) = newCurrentSize;
            FrameData* updatedFrame = this.m_CurrentFrameData;
            // Next PTS becomes the frame's PTS plus the kept duration truncated to a whole number.
            // A frame at 2,000,000 that keeps 0.5 s ends at 2,500,000, and next seconds becomes
            // 2.5.
            long keptPts = (long)keptDuration;
            *(long*)((byte*)updatedFrame + 120) = *(long*)((byte*)updatedFrame + 104) + keptPts;
            curFrameData = this.m_CurrentFrameData;
            *(double*)((byte*)curFrameData + 128) = *(long*)((byte*)curFrameData + 120) / 1000000.0;
            return true;
        }

        /// <summary>
        /// Builds a new audio frame in the current slot from everything the FIFO holds, filling its
        /// fields from the decoder's native settings and from Module1 queries on the decoder. The
        /// slot is overwritten without freeing whatever was current, so an earlier frame must have
        /// been stored or deleted first. Byte 153 takes bMarkForDelete, which later decides whether
        /// EncodeFrame frees the frame.
        /// </summary>
        public unsafe bool CreateAudioFrameFifoInCurrentFrame(string DecoderGuid, FifoWrapper fifo, ulong pts, [MarshalAs(UnmanagedType.U1)] bool bMarkForDelete)
        {
            if (!SettingsDictionary.ContainsKey(DecoderGuid))
            {
                return false;
            }

            var currSettings = (DecoderSettings)SettingsDictionary[DecoderGuid];
            if (currSettings.NativeDecoder == null)
            {
                return false;
            }
            NativeDecoderSettings* decoderSettings = currSettings.NativeSettings;
            byte* source;
            // Same 160-byte block and Module1.qx setup that CopyFromCurrentFrame and
            // SplitAndQueueCurrentAudioFrame use.
            FrameData* newFrame = (FrameData*)Module1.@new(0xa0u);
            bool allocSucceeded = false;
            try
            {
                FrameData* frame;
                if (newFrame != null)
                {
                    frame = Module1.qx(newFrame);
                    allocSucceeded = true;
                }
                else
                {
                    frame = null;
                    allocSucceeded = true;
                }
                // The new frame becomes current inside the try, before the FIFO is read.
                this.m_CurrentFrameData = frame;
            }
            finally
            {
                if (!allocSucceeded)
                {
                    Module1.delete(newFrame);
                }
            }
            // The whole FIFO content becomes one frame, so its size is fixed at this moment.
            int dataSize = fifo.FifoSize();
            source = Module1.aat(dataSize);
            if (source == null)
            {
                // If the payload buffer cannot be obtained, the new frame block is deleted and the
                // slot cleared, so this failure leaves no current frame at all.
                Module1.delete(this.m_CurrentFrameData);
                this.m_CurrentFrameData = (FrameData*)0;
                return false;
            }
            // Field layout filled after the read: type 1 at byte 4, channels from settings 944 at
            // 56, the buffer at 40 and its size at 44, Module1.za at 48, the sample format from
            // 948 at 64, the value at 952 at 52, Module1.zb at 60, the delete flag at 153, pts at
            // 104 and pts / 1,000,000 as seconds at 112.
            fifo.FifoRead(source, dataSize);
            *(int*)((byte*)this.m_CurrentFrameData + 4) = 1;
            *(int*)((byte*)this.m_CurrentFrameData + 56) = *(int*)((byte*)decoderSettings + 944);
            *(int*)((byte*)this.m_CurrentFrameData + 40) = (int)source;
            *(int*)((byte*)this.m_CurrentFrameData + 44) = dataSize;
            *(int*)((byte*)this.m_CurrentFrameData + 48) = Module1.za(currSettings.NativeDecoder);
            *(int*)((byte*)this.m_CurrentFrameData + 64) = *(int*)((byte*)decoderSettings + 948);
            *(int*)((byte*)this.m_CurrentFrameData + 52) = *(int*)((byte*)decoderSettings + 952);
            *(int*)((byte*)this.m_CurrentFrameData + 60) = Module1.zb(currSettings.NativeDecoder);
            *(bool*)((byte*)this.m_CurrentFrameData + 153) = bMarkForDelete;
            *(long*)((byte*)this.m_CurrentFrameData + 104) = (long)pts;
            *(double*)((byte*)this.m_CurrentFrameData + 112) = pts / 1000000.0;
            *(long*)((byte*)this.m_CurrentFrameData + 120) = 1000000L / (*(int*)((byte*)decoderSettings + 960) / 8) * dataSize / (*(int*)((byte*)decoderSettings + 952) * *(int*)((byte*)decoderSettings + 944)) + (long)pts;
            // The next PTS stored just above is pts plus 1,000,000 / (settings 960 / 8) × dataSize
            // / (settings 952 × settings 944), in long integer arithmetic evaluated left to right.
            // With 16, 48000 and 2 in those fields, 192000 bytes give 500000 × 192000 / 96000 =
            // 1,000,000 added to pts. A value below 8 at 960 makes the first divisor zero and
            // throws DivideByZeroException.
            FrameData* audioFrame = this.m_CurrentFrameData;
            *(double*)((byte*)audioFrame + 128) = *(long*)((byte*)audioFrame + 120) / 1000000.0;
            *(long*)((byte*)this.m_CurrentFrameData + 96) = (long)Module1.yx(currSettings.NativeDecoder);
            // Byte 96 receives Module1.yx's result just before the method reports success.
            return true;
        }

        /// <summary>
        /// Cuts the current audio frame in two. The first newCurrentSize bytes stay current, and
        /// the next newQueueSize bytes move into a new frame that is stored through StoreFrame and
        /// returned as a FrameInfo. Both parts get timestamps so the queued part starts where the
        /// kept part ends. Returns null with LastError set on invalid input or allocation failure.
        /// </summary>
        public unsafe FrameInfo SplitAndQueueCurrentAudioFrame(int newCurrentSize, int newQueueSize)
        {
            var curFrameData = this.m_CurrentFrameData;

            FrameData* Root;
            if (curFrameData == null)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOSPLITINVALIDFRAME");
                return null;
            }
            // frameSize is the byte count at offset 44; a zero or negative size ends the split
            // with LastError set.
            int frameSize = *(int*)((byte*)curFrameData + 44);
            if (frameSize <= 0)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_AUDIOSIZE");
                return null;
            }
            // When the two requested parts exceed the frame, the queued part is shrunk to what
            // remains. With a 4000-byte frame, requests of 3000 and 2000 become 3000 and 1000.
            if (newCurrentSize + newQueueSize > frameSize)
            {
                // A kept size at or beyond the frame is pulled back to frameSize - 2, leaving two
                // bytes to queue: for 4000 bytes, a request of 5000 becomes 3998 and 2. A frame of
                // 2 bytes or fewer cannot be split.
                if (newCurrentSize >= frameSize)
                {
                    newCurrentSize = frameSize - 2;
                    if (newCurrentSize <= 0)
                    {
                        this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_NOTENOUGHAUDIOFORSPLIT");
                        return null;
                    }
                }
                newQueueSize = frameSize - newCurrentSize;
            }
            // Both sizes are then rounded down to even byte counts. The queued copy starts right
            // after the rounded kept part, so bytes past their sum are dropped: 4000 bytes with
            // requests of 3001 and 2000 become 3001 and 999, then 3000 and 998, and bytes 3998 and
            // 3999 go to neither part.
            if (newCurrentSize % 2 != 0)
            {
                newCurrentSize--;
            }
            if (newQueueSize % 2 != 0)
            {
                newQueueSize--;
            }
            // The new frame block follows the same Module1.@new and Module1.qx pattern as
            // CopyFromCurrentFrame.
            FrameData* newFrame = (FrameData*)Module1.@new(0xa0u);
            bool allocSucceeded = false;
            try
            {
                if (newFrame != null)
                {
                    Root = Module1.qx(newFrame);
                    allocSucceeded = true;
                }
                else
                {
                    Root = null;
                    allocSucceeded = true;
                }
            }
            finally
            {
                if (!allocSucceeded)
                {
                    Module1.delete(newFrame);
                }
            }
            // The queued part gets its own buffer from Module1.aat, so freeing one frame does not
            // free the other's audio.
            byte* queuedBuffer = Module1.aat(newQueueSize);
            // No null test is needed here, because a missing current frame already returned at the
            // top.
            FrameData* source = this.m_CurrentFrameData;
            int bytesPerSecond;
            // On buffer failure the new frame block is deleted and the current frame is left as it
            // was.
            if (queuedBuffer == null)
            {
                Module1.delete(Root);
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_QUEUEDAUDIOFRAMEALLOC");
                return null;
            }
            // Copies the queued bytes before the current frame is shortened, starting at offset
            // newCurrentSize of the current buffer.
            Module1.memcpy_s(queuedBuffer, (uint)newQueueSize, (void*)(*(int*)((byte*)source + 40) + newCurrentSize), (uint)newQueueSize);
            // The whole 160-byte header is copied into Root while the current frame still has its
            // original size and times; the fields that must differ are overwritten below.
            Module1.memcpy_s(Root, 160u, source, 160u);
            int channels = *(int*)((byte*)source + 56);
            // Bytes per second as channels × the value at byte 52, shifted left once: 2 and 48000
            // give 192000.
            bytesPerSecond = channels * *(int*)((byte*)source + 52) << 1;
            *(int*)((byte*)source + 44) = newCurrentSize;
            double byteRate = ((double)bytesPerSecond);
            // The kept part's next PTS is its PTS plus newCurrentSize / byteRate seconds in
            // millionths, written as subtracting a negated value. With 96000 kept bytes at 192000
            // per second and a PTS of 1,000,000, the next PTS becomes 1,500,000 and next seconds
            // 1.5.
            var currentFrameData2 = this.m_CurrentFrameData;
            *(long*)((byte*)currentFrameData2 + 120) = *(long*)((byte*)currentFrameData2 + 104) - (long)(newCurrentSize / byteRate * -1000000.0);
            // After the current frame's next seconds is set, Root takes its own buffer pointer and
            // size and gets bytes 153 and 154 set to 1. Byte 153 is the flag EncodeFrame and
            // DeleteCurrentFrame test before freeing a frame.
            var AFrame = this.m_CurrentFrameData;
            *(double*)((byte*)AFrame + 128) = *(long*)((byte*)AFrame + 120) / 1000000.0;
            *(int*)((byte*)Root + 40) = (int)queuedBuffer;
            *(int*)((byte*)Root + 44) = newQueueSize;
            *(sbyte*)((byte*)Root + 153) = 1;
            *(sbyte*)((byte*)Root + 154) = 1;
            // Queued length in seconds: 96000 queued bytes at 192000 per second last 0.5 s.
            double queuedSeconds = ((double)newQueueSize / (double)byteRate);
            // Root starts exactly where the kept part now ends, taking the kept part's next PTS
            // and next seconds as its own PTS and seconds. In the example its end is 0.5 s later,
            // at 2,000,000 and 2.0.
            AFrame = this.m_CurrentFrameData;
            *(long*)((byte*)Root + 104) = *(long*)((byte*)AFrame + 120);
            var currentFrameData = this.m_CurrentFrameData;
            *(double*)((byte*)Root + 112) = *(double*)((byte*)currentFrameData + 128);
            *(long*)((byte*)Root + 120) = *(long*)((byte*)Root + 104) - (long)(queuedSeconds * -1000000.0);
            *(double*)((byte*)Root + 128) = *(double*)((byte*)Root + 112) + queuedSeconds;

            // StoreFrame receives the new frame and true, and its FrameInfo is what the caller
            // gets back.
            return StoreFrame(Root, true);
        }

        /// <summary>
        /// Finds an encoder and returns Module1.abd for its native encoder. With a null guid it
        /// walks the dictionary keys and uses the first whose value casts to EncoderSettings;
        /// decoder entries make the cast throw and the catch moves on to the next key. Returns 0
        /// when no encoder is found.
        /// </summary>
        public unsafe ulong GetEncoderExpectedAudioPTS(string EncoderGuid)
        {
            // count tracks the skipped non-encoder entries; reaching the dictionary's Count means
            // every entry was checked without finding an encoder.
            int count = 0;
            string key = EncoderGuid;
            if (EncoderGuid == null)
            {

                // The enumerator is advanced by hand and bounded by Count rather than by
                // MoveNext's result.
                var dict = MediaEncoder.SettingsDictionary.Keys.GetEnumerator();
                while (count < MediaEncoder.SettingsDictionary.Count)
                {
                    dict.MoveNext();
                    key = dict.Current;
                    try
                    {
                        ISettings result = MediaEncoder.SettingsDictionary[key];
                        // The cast serves only as a type probe: when it succeeds the loop breaks,
                        // leaving key on this entry.
                        EncoderSettings encoderSettings = (EncoderSettings)result;
                        break;
                    }
                    catch (InvalidCastException)
                    {
                    }
                    count++;
                }
            }

            // Also true when a guid was given and the dictionary is empty, since both values are
            // 0, so that case returns 0 without setting LastError.
            if (count == MediaEncoder.SettingsDictionary.Count)
            {
                return 0uL;
            }

            // An explicit guid that is absent gets LastError, a log line and 0, the same value a
            // real zero from the encoder would produce.
            if (!MediaEncoder.SettingsDictionary.ContainsKey(key))
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_ENCODERNOTFOUND");
                Logger.WriteLine("No encoder found in dictionary.");
                return 0uL;
            }

            // The cast can still throw for an explicit guid that names a decoder, because only the
            // search loop catches InvalidCastException.
            var currSettings = (EncoderSettings)SettingsDictionary[key];
            // NativeEncoder goes to Module1.abd as stored, and its value is returned unchanged.
            ulong expectedPts = Module1.abd(currSettings.NativeEncoder);

            return expectedPts;
        }
        #endregion
        /// <summary>
        /// Follows the usual dispose shape: disposing selects _Disposer, otherwise _finalize is
        /// used, and both call ResetEncoder, so the managed and finalizer paths do the same work.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this._Disposer();
            }
            else
            {
                this._finalize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize follows the release so the runtime does not run finalization for
            // this object afterwards.
            GC.SuppressFinalize(this);
        }

    }
}
