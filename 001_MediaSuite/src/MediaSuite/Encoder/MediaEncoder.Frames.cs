using System;
using MediaSuite.Core;

namespace MediaSuite.Encoder
{
    public partial class MediaEncoder
    {
        /// <summary>
        /// Registers the decoder settings under their GuidID (a new one when they have none) and
        /// opens their source through the hooks into a native decoder.
        /// </summary>
        public unsafe bool AddDecoder(DecoderSettings settings)
        {
            if (string.IsNullOrEmpty(settings.GuidID))
            {
                settings.GuidID = Guid.NewGuid().ToString();
            }
            SettingsDictionary[settings.GuidID] = settings;
            DecoderOptions options = new DecoderOptions();
            options.VideoStreamIndex = settings.VideoStreamIndex;
            options.AudioStreamIndex = settings.AudioStreamIndex;
            options.IgnoreVideo = settings.IgnoreVideo;
            options.IgnoreAudio = settings.IgnoreAudio;
            options.OutputWidth = settings.OutputVideoSize != null ? settings.OutputVideoSize.Width : 0;
            options.OutputHeight = settings.OutputVideoSize != null ? settings.OutputVideoSize.Height : 0;
            options.PixelFormat = (AVPixelFormat)settings.VideoPixelFormat;
            options.OutputChannels = settings.OutputAudioChannels;
            options.OutputSampleRate = settings.OutputAudioSampleRate;
            options.ThreadCount = settings.ThreadCount;
            NativeDecoderSettings* nativeSettings;
            string error;
            CNativeDecoder* decoder = DecoderEngine.Open(settings.GuidID, options, &nativeSettings, out error);
            if (decoder == null)
            {
                ISettings old;
                SettingsDictionary.TryRemove(settings.GuidID, out old);
                this.LastError = Lang.GetText(error);
                return false;
            }
            nativeSettings->DurationOverride = settings.Duration.TotalSeconds;
            settings.NativeDecoder = decoder;
            settings.NativeSettings = nativeSettings;
            this.m_LocalIDs.Add(settings.GuidID);
            settings.OnDecoderInitialized();
            return true;
        }

        /// <summary>
        /// Registers the encoder settings under their GuidID (a new one when they have none) and
        /// opens their output through the hooks; the encoder's frame step follows its time base.
        /// </summary>
        public unsafe bool AddEncoder(EncoderSettings settings)
        {
            if (string.IsNullOrEmpty(settings.GuidID))
            {
                settings.GuidID = Guid.NewGuid().ToString();
            }
            NativeEncoderSettings* nativeSettings = (NativeEncoderSettings*)NativeRuntime.New((uint)sizeof(NativeEncoderSettings));
            if (nativeSettings == null || settings.NativeEncoder == null)
            {
                NativeRuntime.Delete(nativeSettings);
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_ENCODERNOTFOUND");
                return false;
            }
            *nativeSettings = default(NativeEncoderSettings);
            nativeSettings->GuidID.Storage.Assign(settings.GuidID);
            SettingsDictionary[settings.GuidID] = settings;
            if (!EncoderEngine.Open(settings.NativeEncoder, nativeSettings))
            {
                ISettings old;
                SettingsDictionary.TryRemove(settings.GuidID, out old);
                nativeSettings->GuidID.Storage.Release();
                NativeRuntime.Delete(nativeSettings);
                this.LastError = Lang.GetText(new string(Module1.zn(settings.NativeEncoder)));
                return false;
            }
            settings.NativeSettings = nativeSettings;
            this.m_LocalIDs.Add(settings.GuidID);
            double secondsPerFrame = (double)settings.VideoFrameRateNumerator / settings.VideoFrameRateDenominator;
            this.m_EncoderVideoFramesPerSecond = 1.0 / secondsPerFrame;
            this.m_EncoderVideoSecondsIncrement = secondsPerFrame;
            this.m_EncoderVideoPTSIncrement = (int)(secondsPerFrame * 1000000.0);
            return true;
        }

        /// <summary>
        /// Decodes the next frame and makes it the current frame, marked for delete; false at the
        /// end (the EOF flag is then set) or on an error.
        /// </summary>
        public unsafe bool DecodeFrame(string DecoderGuid)
        {
            ISettings found;
            DecoderSettings settings = SettingsDictionary.TryGetValue(DecoderGuid, out found) ? found as DecoderSettings : null;
            DecoderEngine engine = settings == null || settings.NativeDecoder == null ? null : NativeHandles.Get(settings.NativeDecoder->Handle) as DecoderEngine;
            if (engine == null)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_DECODERNOTFOUND");
                return false;
            }
            FrameData* frame = engine.Decode();
            if (frame == null)
            {
                if (!settings.NativeSettings->EOF)
                {
                    this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_DECODEFRAME");
                }
                return false;
            }
            frame->MarkForDelete = true;
            this.m_DecodedFrameData = frame;
            this.m_CurrentFrameData = frame;
            return true;
        }

        /// <summary>
        /// Stores the current frame, or a copy of it, under a new id. Without a copy the store
        /// and the current frame share one frame.
        /// </summary>
        public unsafe FrameInfo StoreCurrentFrame(bool bCopyFrame, bool bMarkForDelete)
        {
            FrameData* frame = bCopyFrame ? this.CopyFromCurrentFrame() : this.m_CurrentFrameData;
            if (frame == null)
            {
                this.LastError = Lang.GetText("TEXT_MIXEDENCODER_ERROR_FRAMEDATANULL");
                return new FrameInfo();
            }
            return this.StoreFrame(frame, bMarkForDelete);
        }

        /// <summary>
        /// The store takes the frame under a new id and marks it held (154); bMarkForDelete sets
        /// its delete mark (153).
        /// </summary>
        protected unsafe FrameInfo StoreFrame(FrameData* frame, bool bMarkForDelete)
        {
            string id = Guid.NewGuid().ToString();
            frame->Stored = true;
            frame->MarkForDelete = bMarkForDelete;
            this.m_StoredFrames[id] = (IntPtr)frame;
            FrameInfo info = new FrameInfo();
            info.ID = id;
            info.TimeStamp = frame->Seconds;
            info.AudioDataSize = frame->MediaType == 1 ? frame->AudioDataSize : 0;
            info.NewStream = frame->NewStream;
            return info;
        }

        /// <summary>
        /// Removes every decoder and encoder this encoder added, frees the stored frames, the
        /// current frame and the current transition. A second call finds nothing left.
        /// </summary>
        public unsafe void ResetEncoder()
        {
            foreach (string id in this.m_LocalIDs.ToArray())
            {
                ISettings settings;
                if (SettingsDictionary.TryGetValue(id, out settings) && settings is EncoderSettings)
                {
                    this.RemoveEncoder(id);
                }
                else
                {
                    this.RemoveDecoderById(id);
                }
                this.m_LocalIDs.Remove(id);
            }
            foreach (IntPtr frame in this.m_StoredFrames.Values)
            {
                if ((FrameData*)frame == this.m_CurrentFrameData)
                {
                    this.m_CurrentFrameData = null;
                }
                if (frame != IntPtr.Zero)
                {
                    this.DeleteFrameData((FrameData*)frame, true);
                }
            }
            this.m_StoredFrames.Clear();
            if (this.m_CurrentFrameData != null)
            {
                this.DeleteFrameData(this.m_CurrentFrameData, true);
                this.m_CurrentFrameData = null;
            }
            this.m_DecodedFrameData = null;
            this.m_TempFrameData = null;
            if (this.m_CurrentTransition != null)
            {
                Module1.zq(this.m_CurrentTransition);
                Module1.delete(this.m_CurrentTransition);
                this.m_CurrentTransition = null;
            }
            while (this.m_PrimaryVideoStreamsFrameQueue.Count > 0)
            {
                this.m_PrimaryVideoStreamsFrameQueue.Dequeue();
            }
            while (this.m_TransitionVideoStreamsFrameQueue.Count > 0)
            {
                this.m_TransitionVideoStreamsFrameQueue.Dequeue();
            }
            while (this.m_SecondaryAudioStreamsFrameQueue.Count > 0)
            {
                this.m_SecondaryAudioStreamsFrameQueue.Dequeue();
            }
        }

        /// <summary>
        /// RemoveDecoder names DecoderSettings, a WPF-bound type; it is reached only when a decoder
        /// was added, so ResetEncoder loads where WPF does not.
        /// </summary>
        private void RemoveDecoderById(string id)
        {
            this.RemoveDecoder(id);
        }
    }
}
