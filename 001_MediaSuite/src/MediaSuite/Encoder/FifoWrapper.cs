/*
 * Wraps a native CAVLib FIFO buffer. The constructor allocates and constructs the native object,
 * then immediately calls Alloc with a fixed size. Each public Fifo method forwards directly to the
 * native object. These calls rely on m_Fifo being non-null, which holds from construction until
 * Dispose deletes and nulls it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MediaSuite.Encoder
{
    public class FifoWrapper: IDisposable
    {
        protected unsafe CAVLib* m_Fifo;

        /// <summary>
        /// Uses the same guarded pattern as the encoder: the raw block is deleted in finally only
        /// if Construct throws.
        /// </summary>
        unsafe public FifoWrapper()
        {
            CAVLib* memory = (CAVLib*)NativeRuntime.New(4u);
            CAVLib* fifo = null;
            bool constructed = false;
            try
            {
                if (memory != null)
                {
                    fifo = memory->Construct();
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    NativeRuntime.Delete((void*)memory);
                }
            }
            m_Fifo = fifo;
            m_Fifo->Alloc(298528);
        }

        /// <summary>
        /// This frees only the FIFO's buffer through the native Free. The wrapper object and m_Fifo
        /// stay in place, unlike Dispose.
        /// </summary>
        public unsafe void FifoFree()
        {
            m_Fifo->Free();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool FifoAlloc(int size)
        {
            return m_Fifo->Alloc(size);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool FifoReAlloc(int size)
        {
            return m_Fifo->ReAlloc(size);
        }

        public unsafe int FifoSize()
        {
            return m_Fifo->Size();
        }

        public unsafe void FifoClear()
        {
            m_Fifo->Clear();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool FifoWrite(byte *buffer, int size)
        {
            return m_Fifo->Write(buffer, size);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool FifoRead(byte* buffer, int size)
        {
            return m_Fifo->Read(buffer, size);
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {           
            // Releasing happens only when disposing is true. After deletion m_Fifo is nulled, so a
            // repeated Dispose skips the native calls.
            if (disposing)
            {
                CAVLib* fifo = this.m_Fifo;
                if (fifo != null)
                {
                    (fifo)->Dispose();
                    NativeRuntime.Delete((void*)fifo);
                    this.m_Fifo = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
			GC.SuppressFinalize(this);
        }
    }
}
