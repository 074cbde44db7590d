using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace msclr.interop
{
    internal class context_node_base
    {
        public static bool _Needs_Context = true;

        public context_node_base()
        {
        }
    }

    /// <summary>
    /// Owns the objects created during a marshaling scope and disposes each IDisposable one in it
    /// when the context is disposed. Entries that are not IDisposable are skipped.
    /// </summary>
    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Returns a NativeString holding the string's UTF-8 text, valid until this context is
        /// disposed.
        /// </summary>
        public unsafe std.NativeString* marshal_as(string _from_object)
        {
            sbyte* result;
            _clean_up_list.AddLast(new NativeByteBuffer(&result, _from_object));
            return (std.NativeString*)result;
        }

        private void DisposeCleanUpList()
        {
            // --- perform user cleanup actions
            foreach (object o in _clean_up_list)
            {
                IDisposable disposable = o as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Cleanup runs only on an explicit Dispose; this class has no finalizer, so the disposing
        /// false path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCleanUpList();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class NativeByteBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        /// <summary>
        /// Copies the string into one unmanaged block: a 28-byte NativeString header whose text
        /// pointer and length describe the NUL-terminated UTF-8 bytes that follow it. The block's
        /// address goes back through _to_object and stays valid until this object is disposed.
        /// </summary>
        public unsafe NativeByteBuffer(sbyte** _to_object, string _from_object)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_from_object);
            _ptr = (sbyte*)Marshal.AllocHGlobal(sizeof(std.NativeString) + bytes.Length + 1);
            Marshal.Copy(bytes, 0, (IntPtr)(_ptr + sizeof(std.NativeString)), bytes.Length);
            _ptr[sizeof(std.NativeString) + bytes.Length] = 0;
            *(sbyte**)_ptr = _ptr + sizeof(std.NativeString);
            *(int*)(_ptr + 8) = bytes.Length;
            *_to_object = _ptr;
        }

        private void Destroy()
        {
            Release();
        }

        /// <summary>
        /// Skips the free when no buffer is attached: never, or already freed by an earlier Dispose.
        /// </summary>
        private unsafe void Release()
        {
            if (_ptr != null)
            {
                Module1.FreeNativeBuffer((void*)_ptr);
                _ptr = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class MarshaledUnicodeString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// Copies the string into unmanaged UTF-16 memory and hands its pointer back through
        /// _to_object. The pointer stays valid only until this object is disposed.
        /// </summary>
        public unsafe MarshaledUnicodeString(char** _to_object, string _from_object)
        {
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        private void Destroy()
        {
            Release();
        }

        /// <summary>
        /// The HGlobal block is freed on both dispose paths, once, so the native side must stop
        /// using the pointer before disposal.
        /// </summary>
        private void Release()
        {
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
