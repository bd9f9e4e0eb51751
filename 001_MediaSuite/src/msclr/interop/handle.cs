/*
 * Provides disposable helpers that own memory for marshaling: marshal_context keeps a list of
 * objects and disposes each disposable one, while NativePointerHolder and UnicodeStringMarshaler
 * each release one unmanaged allocation. Each Dispose clears the pointer, handle or list it
 * released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        /// <summary>
        /// Static, so one value is shared by every derived type.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    ///<summary>
    /// Instances of this type manage the lifetime of all
    /// marshaling contexts created through it
    ///</summary>
    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Items are disposed in insertion order; non-disposable items are skipped but still
        /// removed by Clear, so a second dispose finds an empty list.
        /// </summary>
        private void CleanUp()
        {
            foreach (object item in _clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            _clean_up_list.Clear();
        }

        /// <summary>
        /// With false nothing is released; the listed objects are left to their own disposal.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class ScopeMarker
        {
            public ScopeMarker()
            {
            }
        }
    }

    internal class NativePointerHolder : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void ReleasePointer()
        {
            NativeHeap.Free((void*)_ptr);
        }

        /// <summary>
        /// Both branches free the same pointer, which is then cleared so a second call frees nothing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free((void*)_ptr);
            }
            else
            {
                ReleasePointer();
            }
            _ptr = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// StringToHGlobalUni copies the string into a new null-terminated UTF-16 unmanaged buffer,
        /// and the pointer written to *_to_object is valid only until this object is disposed. For
        /// a null string the handle is IntPtr.Zero, the caller receives a null pointer, and
        /// disposal frees nothing.
        /// </summary>
        public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
        {
            IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
            _ip = ip;
            *_to_object = (char*)_ip.ToPointer();
        }

        /// <summary>
        /// The guard keeps a zero handle from reaching FreeHGlobal.
        /// </summary>
        private void FreeString()
        {
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        /// <summary>
        /// Both branches free the same buffer; the handle is then reset, so a second dispose frees
        /// nothing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                if (_ip != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_ip);
                }
            }
            else
            {
                FreeString();
            }
            _ip = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
