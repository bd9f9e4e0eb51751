using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// The one allocator of the Encoder's native memory. FrameData and the native settings keep
/// pointers in 4-byte int fields, so every block lies below 2 GB: each allocation is a mapping of
/// its own, tried at rising hints from 0x10000000, skipping ranges already taken.
/// </summary>
public static unsafe class NativeRuntime
{
    private const long LOW_START = 0x10000000L;
    private const long LOW_END = 0x7FFF0000L;
    private static readonly long GRANULARITY = OperatingSystem.IsWindows() ? 0x10000L : Environment.SystemPageSize;

    private static readonly object m_lock = new object();
    private static readonly Dictionary<IntPtr, long> m_sizes = new Dictionary<IntPtr, long>();
    private static long m_nextHint = LOW_START;

    public static void* New(uint size)
    {
        long length = (Math.Max(size, 1u) + GRANULARITY - 1) & ~(GRANULARITY - 1);
        lock (m_lock)
        {
            long hint = m_nextHint;
            bool wrapped = false;
            while (true)
            {
                if (hint + length > LOW_END)
                {
                    if (wrapped)
                    {
                        return null;
                    }
                    wrapped = true;
                    hint = LOW_START;
                }
                void* block = MapAt(hint, length);
                if (block != null)
                {
                    m_sizes[(IntPtr)block] = length;
                    m_nextHint = hint + length;
                    return block;
                }
                hint = NextFreeHint(hint, length);
            }
        }
    }

    /// <summary>
    /// Past the end of a block of ours that the range meets, else one step on (a mapping that
    /// is not ours).
    /// </summary>
    private static long NextFreeHint(long hint, long length)
    {
        foreach (KeyValuePair<IntPtr, long> block in m_sizes)
        {
            long start = (long)block.Key;
            if (start < hint + length && hint < start + block.Value)
            {
                return start + block.Value;
            }
        }
        return hint + GRANULARITY;
    }

    public static void Delete(void* block)
    {
        if (block == null)
        {
            return;
        }
        lock (m_lock)
        {
            long length;
            if (!m_sizes.Remove((IntPtr)block, out length))
            {
                return;
            }
            if (OperatingSystem.IsWindows())
            {
                VirtualFree(block, UIntPtr.Zero, MEM_RELEASE);
            }
            else
            {
                munmap(block, (UIntPtr)(ulong)length);
            }
            if ((long)block < m_nextHint)
            {
                m_nextHint = (long)block;
            }
        }
    }

    private static void* MapAt(long hint, long length)
    {
        if (OperatingSystem.IsWindows())
        {
            return VirtualAlloc((void*)hint, (UIntPtr)(ulong)length, MEM_RESERVE | MEM_COMMIT, PAGE_READWRITE);
        }
        void* block = mmap((void*)hint, (UIntPtr)(ulong)length, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
        if (block == (void*)-1)
        {
            return null;
        }
        // A kernel without MAP_FIXED_NOREPLACE treats the address as a plain hint.
        if ((long)block != hint)
        {
            munmap(block, (UIntPtr)(ulong)length);
            return null;
        }
        return block;
    }

    private const int PROT_READ = 1;
    private const int PROT_WRITE = 2;
    private const int MAP_PRIVATE = 0x02;
    private const int MAP_ANONYMOUS = 0x20;
    private const int MAP_FIXED_NOREPLACE = 0x100000;
    private const uint MEM_COMMIT = 0x1000;
    private const uint MEM_RESERVE = 0x2000;
    private const uint MEM_RELEASE = 0x8000;
    private const uint PAGE_READWRITE = 0x04;

    [DllImport("libc.so.6", SetLastError = true)]
    private static extern void* mmap(void* addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [DllImport("libc.so.6", SetLastError = true)]
    private static extern int munmap(void* addr, UIntPtr length);

    [DllImport("kernel32", SetLastError = true)]
    private static extern void* VirtualAlloc(void* address, UIntPtr size, uint allocationType, uint protect);

    [DllImport("kernel32", SetLastError = true)]
    private static extern bool VirtualFree(void* address, UIntPtr size, uint freeType);
}

/// <summary>
/// The names the decoder settings and the marshalling helpers use for the same allocator.
/// </summary>
public static unsafe class NativeHeap
{
    public static void Delete(void* block)
    {
        NativeRuntime.Delete(block);
    }

    public static void Free(void* block)
    {
        NativeRuntime.Delete(block);
    }

    /// <summary>
    /// Destroys the elements of a stream vector (begin, end, capacity); its elements are stream
    /// indexes, so nothing but the end moves.
    /// </summary>
    public static void DestroyStreamVector(int* vector)
    {
        vector[1] = vector[0];
    }
}

namespace msclr
{
    /// <summary>
    /// Holds an object's monitor from construction until Dispose.
    /// </summary>
    public class @lock : IDisposable
    {
        private object m_target;

        public @lock(object target)
        {
            System.Threading.Monitor.Enter(target);
            this.m_target = target;
        }

        public void Dispose()
        {
            if (this.m_target != null)
            {
                System.Threading.Monitor.Exit(this.m_target);
                this.m_target = null;
            }
        }
    }
}

namespace std
{
    /// <summary>
    /// A UTF-16 string in native memory: a pointer to its characters and its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeStorageBase
    {
        public int Characters;
        public int Length;

        public void Release()
        {
            NativeRuntime.Delete((void*)this.Characters);
            this.Characters = 0;
            this.Length = 0;
        }

        public void Assign(string text)
        {
            this.Release();
            char* characters = (char*)NativeRuntime.New((uint)(text.Length + 1) * 2);
            for (int i = 0; i < text.Length; i++)
            {
                characters[i] = text[i];
            }
            this.Characters = (int)characters;
            this.Length = text.Length;
        }

        public override string ToString()
        {
            return this.Characters == 0 ? null : new string((char*)this.Characters, 0, this.Length);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NativeSettingsStorage
    {
        public NativeStorageBase Storage;
    }
}
