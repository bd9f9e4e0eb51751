using System;
using MediaSuite.Core;

namespace MediaSuite.Encoder
{
    public partial class MediaEncoder
    {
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
