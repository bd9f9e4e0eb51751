/*
 * A first-in, first-out byte queue kept in one native buffer, with its bookkeeping held in a
 * native block whose address the struct stores as an int. Construct must run first; every other
 * member reaches the state through that address. The held bytes always lie contiguously from
 * Start, so Write either grows the buffer through ReAlloc or moves the held bytes back to offset 0
 * before appending. Read takes bytes from Start and moves it forward. Dispose releases the buffer
 * and the state block.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A growable byte FIFO (FifoWrapper's); the 4-byte object holds a pointer to its state.
/// Read takes from the front and fails when fewer bytes are held.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
public unsafe struct CAVLib
{
    [StructLayout(LayoutKind.Sequential)]
    private struct FifoState
    {
        /// <summary>
        /// Buffer is the buffer's address, Capacity its size in bytes, and Start the offset of the
        /// oldest held byte. Count is the number of held bytes. Held bytes always occupy [Start,
        /// Start + Count) with no wrap-around.
        /// </summary>
        public int Buffer;
        public int Capacity;
        public int Start;
        public int Count;
    }

    private int m_State;

    private FifoState* State
    {
        get { return (FifoState*)this.m_State; }
    }

    public CAVLib* Construct()
    {
        // Returns a pointer to this struct, or null when the state block couldn't be allocated.
        this.m_State = (int)NativeRuntime.New((uint)sizeof(FifoState));
        fixed (CAVLib* self = &this)
        {
            return this.m_State == 0 ? null : self;
        }
    }

    /// <summary>
    /// A new, empty buffer of size bytes in place of the old one.
    /// </summary>
    public bool Alloc(int size)
    {
        // Anything held is dropped. Free leaves Start and Count at zero.
        this.Free();
        // At least one byte is asked for, so a size of 0 still gets a block while Capacity records
        // 0.
        byte* buffer = (byte*)NativeRuntime.New((uint)Math.Max(size, 1));
        if (buffer == null)
        {
            return false;
        }
        this.State->Buffer = (int)buffer;
        this.State->Capacity = size;
        return true;
    }

    public void Free()
    {
        NativeRuntime.Delete((void*)this.State->Buffer);
        *this.State = default(FifoState);
    }

    /// <summary>
    /// Grows the buffer to hold size bytes, keeping what it holds; it never shrinks.
    /// </summary>
    public bool ReAlloc(int size)
    {
        FifoState* state = this.State;
        // A request within the current capacity succeeds without moving anything, even if the held
        // bytes don't sit at the front.
        if (size <= state->Capacity)
        {
            return true;
        }
        byte* buffer = (byte*)NativeRuntime.New((uint)size);
        if (buffer == null)
        {
            return false;
        }
        if (state->Count > 0)
        {
            // The held bytes are copied to the front of the new buffer, which is why Start becomes
            // 0 below while Count stays.
            Buffer.MemoryCopy((byte*)state->Buffer + state->Start, buffer, size, state->Count);
        }
        NativeRuntime.Delete((void*)state->Buffer);
        state->Buffer = (int)buffer;
        state->Capacity = size;
        state->Start = 0;
        return true;
    }

    public int Size()
    {
        return this.State->Count;
    }

    public void Clear()
    {
        this.State->Start = 0;
        this.State->Count = 0;
    }

    public bool Write(byte* data, int size)
    {
        FifoState* state = this.State;
        // Ensures room for the bytes held plus the new ones. A negative size is rejected before
        // anything changes.
        if (size < 0 || !this.ReAlloc(state->Count + size))
        {
            return false;
        }
        // With Capacity 8, Start 5, Count 2 and a 3-byte write: 5 is within 8, so no growth, but 5
        // + 2 + 3 = 10 passes the end. The 2 bytes move to offset 0 and the new 3 go at offset 2.
        if (state->Start + state->Count + size > state->Capacity)
        {
            Buffer.MemoryCopy((byte*)state->Buffer + state->Start, (byte*)state->Buffer, state->Capacity, state->Count);
            state->Start = 0;
        }
        Buffer.MemoryCopy(data, (byte*)state->Buffer + state->Start + state->Count, size, size);
        state->Count += size;
        return true;
    }

    public bool Read(byte* data, int size)
    {
        FifoState* state = this.State;
        // A read asking for more bytes than are held fails without taking any.
        if (size < 0 || size > state->Count)
        {
            return false;
        }
        Buffer.MemoryCopy((byte*)state->Buffer + state->Start, data, size, size);
        state->Start += size;
        state->Count -= size;
        if (state->Count == 0)
        {
            state->Start = 0;
        }
        return true;
    }

    public void Dispose()
    {
        // m_State is zeroed afterwards, so a second Dispose does nothing.
        if (this.m_State != 0)
        {
            this.Free();
            NativeRuntime.Delete((void*)this.m_State);
            this.m_State = 0;
        }
    }
}
